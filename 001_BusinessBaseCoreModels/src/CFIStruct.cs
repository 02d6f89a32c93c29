/*
 * Builds six in-memory lookup tables that turn the letters of an instrument classification code,
 * up to six characters long, into descriptive text. One table covers the leading letter, one the
 * first two letters, and four the letters at positions three to six. The constructor fills every
 * table and exposes them as public fields, so a caller creates an instance and then reads keys
 * from it; no method here performs a lookup. The attribute tables scope each letter by the
 * two-letter group and pad the skipped positions with spaces. For the code "ESVUFR" the keys are
 * "E", "ES", "ESV", "ES U", "ES  F" and "ES   R".
 */
using System;
using System.Collections.Generic;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Nothing here is static, so each instance carries its own six tables, all built by the
    /// constructor. Two instances never share entries, and a change made through one instance's
    /// fields does not show in another. The fields are plain mutable references, so code holding an
    /// instance can replace a whole table or call Add and Remove after construction. Dictionary
    /// supports concurrent readers only while no thread modifies it, so an instance shared between
    /// threads must not be changed once other threads can see it.
    /// </summary>
    public class CFIStruct
    {
        /// <summary>
        /// Maps the leading letter of a code to its category name. The dictionary uses the default
        /// string comparer, which is ordinal and case-sensitive, so a lookup with "e" finds nothing
        /// and callers must pass the upper-case letter. Reading a missing key through the indexer
        /// throws KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public Dictionary<string, string> Categories;
        /// <summary>
        /// Maps the first two letters of a code to its group name. The first letter of each key
        /// here is itself a Categories key, so a group key already carries its category. The same
        /// text recurs under different prefixes, for example "Rates" under "SR", "HR", "JR" and
        /// "KR". The group text alone therefore cannot tell a swap from a forward, and it should be
        /// shown together with the category name.
        /// </summary>
        public Dictionary<string, string> Groups;
        /// <summary>
        /// Maps the first three letters of a code straight to text, with no padding, because the
        /// first attribute letter sits right after the group. Most values read "label : meaning",
        /// as "ESV" gives "Voting Right : Voting". A letter's meaning depends on its group: "V"
        /// after "ES" is a voting right, while after "DB" it is a variable interest type.
        /// </summary>
        public Dictionary<string, string> Attribute1;
        /// <summary>
        /// Maps the fourth letter of a code, keyed as the two group letters, one space and the
        /// letter, as in "ES U". The space stands in for the third position. Because that letter is
        /// blanked, every code in a group that shares its fourth letter reads the same text here,
        /// whatever its third letter is.
        /// </summary>
        public Dictionary<string, string> Attribute2;
        /// <summary>
        /// Maps the fifth letter of a code, keyed as the two group letters, two spaces and the
        /// letter, as in "ES  F"; the spaces blank positions three and four. Getting the space
        /// count wrong makes a lookup miss, because a key with one space follows Attribute2's
        /// layout and is never present here.
        /// </summary>
        public Dictionary<string, string> Attribute3;
        /// <summary>
        /// Maps the sixth letter of a code, keyed as the two group letters, three spaces and the
        /// letter, as in "ES   R". Across the four attribute tables, the key for position n (1 to
        /// 4) is the group, then n−1 spaces, then the code's letter at index n+1. For "DBFTFB" the
        /// fourth-attribute key is therefore "DB   B", which reads "Form : Bearer".
        /// </summary>
        public Dictionary<string, string> Attribute4;

        /// <summary>
        /// Fills all six tables in a fixed order: categories, groups, then the four attribute
        /// tables. Dictionary.Add throws ArgumentException when a key is already present. An entry
        /// added here that repeats an existing key therefore makes the constructor throw, and no
        /// instance is produced. This work runs on every construction, so each new instance
        /// rebuilds every entry from scratch.
        /// </summary>
        public CFIStruct() {
            // Nothing later in the constructor reads Categories or any other table; the tables are
            // independent, so the order of the regions does not change the result.
            Categories= new Dictionary<string, string>();
            Categories.Add("E", "Equities");
            Categories.Add("C", "Collective investment vehicles");
            Categories.Add("D", "Debt instruments");
            Categories.Add("R", "Entitlement (rights)");
            // Listed options under "O" and non-listed or complex options under "H" are separate
            // categories, so the category letter alone separates them, and their group keys never
            // share a prefix.
            Categories.Add("O", "Listed options");
            Categories.Add("F", "Futures");
            Categories.Add("S", "Swaps");
            Categories.Add("H", "Non-listed and complex listed options");
            // The spot, forward, strategy and financing categories ("I", "J", "K", "L") all have
            // group entries, but only "I" and "L" codes reach any attribute table. A code starting
            // with "J" or "K", like one starting with "S" or "H", matches no attribute key at all.
            Categories.Add("I", "Spot");
            Categories.Add("J", "Forwards");
            Categories.Add("K", "Strategies");
            Categories.Add("L", "Financing");
            // For every "T" group, Attribute4 holds only "X". In Attribute3, "TI" is the only "T"
            // group with entries other than "X".
            Categories.Add("T", "Referential instruments");
            Categories.Add("M", "Others (miscellaneous)");
            #region Groups
            // Group keys are the category letter followed by a group letter, and the category
            // scopes the group letter: "M" after "E" is miscellaneous equities, while after "M" it
            // is "Other assets". Dictionary does not guarantee enumeration order by contract, so
            // code that lists groups should not depend on the order of these Add calls.
            Groups = new Dictionary<string, string>();
            // The equity groups follow "E". "ES", "EP", "EC", "EF", "EL", "ER" and "EV" share the
            // voting-right letters in Attribute1. "ED" and "EY" use that position for an
            // instrument dependency and a certificate type instead, and "EU" uses it for a
            // closed/open-end flag.
            Groups.Add("ES","Common/Ordinary shares");
            Groups.Add("EP","Preferred/Preference shares");
            Groups.Add("EC","Common/Ordinary convertible shares");
            Groups.Add("EF","Preferred / Preference convertible shares");
            Groups.Add("EL","Limited partnership units");
            Groups.Add("ED","Depositary receipts on equities");
            Groups.Add("EY","Structured instruments (participation)");
            Groups.Add("ER","Preference shares");
            Groups.Add("EV","Preference convertibles shares");
            Groups.Add("EU","Units");
            Groups.Add("EM","Others (miscellaneous)");
            // The fund groups "CI", "CH", "CB", "CE", "CS", "CF" and "CP" have identical letter
            // sets and texts in all four attribute tables, so fund codes read alike whatever the
            // prefix. "CM" has only "X" in the first three attribute tables and the fund letters
            // in Attribute4.
            Groups.Add("CI","Standard (vanilla)investment funds/mutual funds");
            Groups.Add("CH","Hedge funds");
            Groups.Add("CB","Real estate investment trusts (REITs)");
            Groups.Add("CE","Exchange-traded funds (ETFs)");
            Groups.Add("CS","Pension funds");
            Groups.Add("CF","Funds of funds");
            Groups.Add("CP","Private equity funds");
            Groups.Add("CM","Others (miscellaneous)");
            // Among the debt groups, "DC", "DW" and "DT" appear in no attribute table, so such a
            // code resolves its category and group but no attribute key. Depositary receipts on
            // debt ("DD") carry each characteristic one position later than bonds do, as the "DD"
            // entries in Attribute2 to Attribute4 show.
            Groups.Add("DB","Bonds");
            Groups.Add("DC","Convertible bonds");
            Groups.Add("DW","Bonds with warrants attached");
            Groups.Add("DT","Medium term notes");
            Groups.Add("DS","Structured products (capital protection)");
            Groups.Add("DE","Structured products (without capital protection)");
            Groups.Add("DG","Mortgage-backed securities");
            Groups.Add("DA","Asset-backed securities");
            Groups.Add("DN","Municipal bonds");
            Groups.Add("DD","Depositary receipts on debt instruments");
            Groups.Add("DM","Other (miscellaneous)");
            Groups.Add("DY","Money Market Instruments");
            // Among the entitlement groups, "RW" and "RF" have descriptive entries in all four
            // attribute tables. "RA", "RS" and "RP" hold "X" in the fourth and fifth positions but
            // have form letters in the sixth. "RM" has no sixth-position key at all.
            Groups.Add("RA","Allotments (Bonus Rights)");
            Groups.Add("RS","Subscription Rights");
            Groups.Add("RP","Purchase Rights");
            Groups.Add("RW","Warrants");
            Groups.Add("RF","Mini-future certificates/constant leverage certificates");
            Groups.Add("RD","Depositary receipts on entitlements");
            Groups.Add("RM","Other (miscellaneous)");
            // Of the option groups, only "OC" and "OM" appear in the attribute tables. A code
            // starting with "OP" therefore resolves its category and group but no attribute key.
            Groups.Add("OC","Call options");
            Groups.Add("OP","Put options");
            Groups.Add("OM","Other (miscellaneous)");
            // Futures split into financial ("FF") and commodity ("FC") groups. Both use the same
            // delivery letters in Attribute2, the same standardized letters in Attribute3 and only
            // "X" in Attribute4. Attribute1 gives each its own list of underlying assets.
            Groups.Add("FF","Financial futures");
            Groups.Add("FC","Commodities futures");
            // The swap groups here and the non-listed option groups under "H" use the same second
            // letters R, T, E, C, F and M with the same texts. Only the category letter tells them
            // apart, and neither category has attribute entries.
            Groups.Add("SR","Rates");
            Groups.Add("ST","Commodities");
            Groups.Add("SE","Equity");
            Groups.Add("SC","Credit");
            Groups.Add("SF","Foreign exchange (FX)");
            Groups.Add("SM","Other (miscellaneous)");
            Groups.Add("HR","Rates");
            Groups.Add("HT","Commodities");
            Groups.Add("HE","Equity");
            Groups.Add("HC","Credit");
            Groups.Add("HF","Foreign exchange (FX)");
            Groups.Add("HM","Other (miscellaneous)");
            // Spot groups: Attribute4 gives "IF" physical delivery, while "IT" has only "X" there.
            Groups.Add("IF","Foreign exchange");
            Groups.Add("IT","Commodities");
            // Forward groups under "J" and strategy groups under "K" reuse the letters E, F, C, R
            // and T with the texts used under "S" and "H", and "K" adds Y for mixed assets and M
            // for others. For the letters these four categories share, the second letter names the
            // same asset class in each.
            Groups.Add("JE","Equity");
            Groups.Add("JF","Foreign exchange");
            Groups.Add("JC","Credit");
            Groups.Add("JR","Rates");
            Groups.Add("JT","Commodities");
            Groups.Add("KR","Rates");
            Groups.Add("KT","Commodities");
            Groups.Add("KE","Equity");
            Groups.Add("KC","Credit");
            Groups.Add("KF","Foreign exchange");
            Groups.Add("KY","Mixed assets");
            Groups.Add("KM","Other (miscellaneous)");
            // Only "LS" has Attribute1 entries, where it names the collateral asset, so an "LL" or
            // "LR" code finds no third-position key. All three financing groups have delivery
            // letters in Attribute4.
            Groups.Add("LL","Loan-lease");
            Groups.Add("LR","Repurchase agreements");
            Groups.Add("LS","Securities lending");
            // For the referential groups, the Attribute1 entries describe the reference itself,
            // such as a currency type or an index's asset class.
            Groups.Add("TC","Currencies");
            Groups.Add("TT","Commodities");
            Groups.Add("TR","Interest rates");
            Groups.Add("TI","Indices");
            Groups.Add("TB","Baskets");
            Groups.Add("TD","Stock dividends");
            Groups.Add("TM","Others (miscellaneous)");
            // "MC" takes a component mix in Attribute1, and "MM" takes a further grouping there,
            // with only "X" in every later position.
            Groups.Add("MC","Combined instruments");
            Groups.Add("MM","Other assets");
            #endregion
            #region Attribute1
            // Third-position table, keyed by the whole first three letters. Each key yields one
            // text, but the same text appears under many keys; "Closed/open-end : Open-end" is the
            // value for "EUO", "CIO", "CHO", "CBO" and others. Reverse lookups from text to key
            // are therefore ambiguous.
            Attribute1 = new Dictionary<string, string>();
            // The voting-right letters V, N, R and E repeat for "ES", "EP", "EC", "EF" and "EL"
            // here and for "ER" and "EV" further down. A code beginning "EPN" therefore reads
            // "Voting Right : Non-Voting", the same text that "ESN" gives.
            Attribute1.Add("ESV", "Voting Right : Voting");
            Attribute1.Add("ESN", "Voting Right : Non-Voting");
            Attribute1.Add("ESR", "Voting Right : Restricted");
            Attribute1.Add("ESE", "Voting Right : Enhanced voting");
            Attribute1.Add("EPV", "Voting Right : Voting");
            Attribute1.Add("EPN", "Voting Right : Non-Voting");
            Attribute1.Add("EPR", "Voting Right : Restricted");
            Attribute1.Add("EPE", "Voting Right : Enhanced voting");
            Attribute1.Add("ECV", "Voting Right : Voting");
            Attribute1.Add("ECN", "Voting Right : Non-Voting");
            Attribute1.Add("ECR", "Voting Right : Restricted");
            Attribute1.Add("ECE", "Voting Right : Enhanced voting");
            Attribute1.Add("EFV", "Voting Right : Voting");
            Attribute1.Add("EFN", "Voting Right : Non-Voting");
            Attribute1.Add("EFR", "Voting Right : Restricted");
            Attribute1.Add("EFE", "Voting Right : Enhanced voting");
            Attribute1.Add("ELV", "Voting Right : Voting");
            Attribute1.Add("ELN", "Voting Right : Non-Voting");
            Attribute1.Add("ELR", "Voting Right : Restricted");
            Attribute1.Add("ELE", "Voting Right : Enhanced voting");
            // For depositary receipts on equities, the third letter names the share type the
            // receipt depends on, reusing the second letters of the equity groups. "EDS" matches
            // "ES", "EDP" matches "EP", and so on, with "M" for others.
            Attribute1.Add("EDS", "Instrument Dependency : Common/Ordinary Shares");
            Attribute1.Add("EDP", "Instrument Dependency : Preferred/Preference Shares");
            Attribute1.Add("EDC", "Instrument Dependency : Common/Ordinary Convertible Shares");
            Attribute1.Add("EDF", "Instrument Dependency : Preferred/Preference Convertible Shares");
            Attribute1.Add("EDL", "Instrument Dependency : Limited Partnership Units");
            Attribute1.Add("EDM", "Instrument Dependency : Others (Misc.)");
            // Structured participation instruments ("EY") use the third letter for a certificate
            // type, A to E plus M. Their later positions hold distribution, repayment and
            // underlying-asset letters in the following tables.
            Attribute1.Add("EYA", "Type : Tracker Certificate");
            Attribute1.Add("EYB", "Type : Outperforming Certificate");
            Attribute1.Add("EYC", "Type : Bonus Certificate");
            Attribute1.Add("EYD", "Type : Outperformance Bonus Certificate");
            Attribute1.Add("EYE", "Type : Twin-Win-Certificate");
            Attribute1.Add("EYM", "Type : Others (Misc.)");
            Attribute1.Add("ERV", "Voting Right : Voting");
            Attribute1.Add("ERN", "Voting Right : Non-Voting");
            Attribute1.Add("ERR", "Voting Right : Restricted");
            Attribute1.Add("ERE", "Voting Right : Enhanced voting");
            Attribute1.Add("EVV", "Voting Right : Voting");
            Attribute1.Add("EVN", "Voting Right : Non-Voting");
            Attribute1.Add("EVR", "Voting Right : Restricted");
            Attribute1.Add("EVE", "Voting Right : Enhanced voting");
            // Units ("EU") carry the closed/open-end flag with the letters C and O that the fund
            // groups under "C" use for the same flag. "EUO" and "CIO" both read "Closed/open-end :
            // Open-end".
            Attribute1.Add("EUC", "Closed/open-end : Closed-end");
            Attribute1.Add("EUO", "Closed/open-end : Open-end");
            // The letter "X" marks a position that does not apply to the group. The "X" entries in
            // this table carry text without a "label : " prefix, so code that splits values on " :
            // " must handle a missing separator.
            Attribute1.Add("EMX", "Not Appl./Undefined");
            // Bonds ("DB") use the third letter for the interest type: F fixed, Z zero or
            // discounted, V variable, C cash payment, K payment in kind, and M others. "DG", "DA",
            // "DM" and "DY" also list F, Z and V, with the same texts.
            Attribute1.Add("DBF", "Type of interest : Fixed rate");
            Attribute1.Add("DBZ", "Type of interest : Zero rate / discounted rate");
            Attribute1.Add("DBV", "Type of interest : Variable");
            Attribute1.Add("DBC", "Type of interest : Cash payment");
            Attribute1.Add("DBK", "Type of interest : Payment in kind");
            Attribute1.Add("DBM", "Type of interest : Others (Misc.)");
            // Structured products with capital protection ("DS") and without it ("DE") take a
            // product type here, A to D or A to E, with M for others. The letters overlap but the
            // texts differ, so "DSA" and "DEA" name different products.
            Attribute1.Add("DSA", "Type : Capital Protection Certificate with Participation");
            Attribute1.Add("DSB", "Type : Capital Protection Convertible Certificate");
            Attribute1.Add("DSC", "Type : Barrier Capital Protection Certificate");
            Attribute1.Add("DSD", "Type : Capital Protection Certificate with Coupons");
            Attribute1.Add("DSM", "Type : Others (Misc.)");
            Attribute1.Add("DEA", "Type : Discount Certificate");
            Attribute1.Add("DEB", "Type : Barrier Discount Certificate");
            Attribute1.Add("DEC", "Type : Reverse Convertible");
            Attribute1.Add("DED", "Type : Barrier Reverse Convertible");
            Attribute1.Add("DEE", "Type : Express Certificate");
            Attribute1.Add("DEM", "Type : Others (Misc.)");
            Attribute1.Add("DGF", "Type of interest : Fixed rate");
            Attribute1.Add("DGZ", "Type of interest : Zero rate / discounted rate");
            Attribute1.Add("DGV", "Type of interest : Variable");
            Attribute1.Add("DAF", "Type of interest : Fixed rate");
            Attribute1.Add("DAZ", "Type of interest : Zero rate / discounted rate");
            Attribute1.Add("DAV", "Type of interest : Variable");
            Attribute1.Add("DMF", "Type of interest : Fixed rate");
            Attribute1.Add("DMZ", "Type of interest : Zero rate / discounted rate");
            Attribute1.Add("DMV", "Type of interest : Variable");
            // For depositary receipts on debt, the third letter names the debt group the receipt
            // depends on, mostly reusing the debt groups' second letters: "DDB" for bonds, "DDT"
            // for medium-term notes. Asset-backed securities use "Q" here, not "A".
            Attribute1.Add("DDB", "Instrument dependency : Bonds");
            Attribute1.Add("DDC", "Instrument dependency : Convertible Bonds");
            Attribute1.Add("DDW", "Instrument dependency : Bonds with Warrants Attached");
            Attribute1.Add("DDT", "Instrument dependency : Medium-Term Notes");
            Attribute1.Add("DDY", "Instrument dependency : Money Market Instruments");
            Attribute1.Add("DDG", "Instrument dependency : Mortgage-Backed Securities");
            Attribute1.Add("DDQ", "Instrument dependency : Asset-Backed Securities");
            Attribute1.Add("DDN", "Instrument dependency : Municipal Bonds");
            Attribute1.Add("DDM", "Instrument dependency : Others (Misc.)");
            Attribute1.Add("DYF", "Type of interest : Fixed rate");
            Attribute1.Add("DYZ", "Type of interest : Zero rate / discounted rate");
            Attribute1.Add("DYV", "Type of interest : Variable");
            Attribute1.Add("DYK", "Payment in Kind : Variable");
            // These "DM" entries use B, P and M for an instrument type, beside the F, Z and V
            // interest-type letters added for "DM" above. Both sets sit under the same prefix, so
            // a "DM" code's third letter can come from either list.
            Attribute1.Add("DMB", "Type : Bank Loan");
            Attribute1.Add("DMP", "Type : Promissory Note");
            Attribute1.Add("DMM", "Type : Others (Misc.)");
            // Each fund group from "CI" to "CP" gets the same letters O, C and M, giving seven
            // near-identical blocks. Adding a letter for one group takes a separate Add under each
            // prefix that should accept it.
            Attribute1.Add("CIO", "Closed/open-end : Open-end");
            Attribute1.Add("CIC", "Closed/open-end : Closed-end");
            Attribute1.Add("CIM", "Closed/open-end : Others (Misc.)");
            Attribute1.Add("CHO", "Closed/open-end : Open-end");
            Attribute1.Add("CHC", "Closed/open-end : Closed-end");
            Attribute1.Add("CHM", "Closed/open-end : Others (Misc.)");
            Attribute1.Add("CBO", "Closed/open-end : Open-end");
            Attribute1.Add("CBC", "Closed/open-end : Closed-end");
            Attribute1.Add("CBM", "Closed/open-end : Others (Misc.)");
            Attribute1.Add("CEO", "Closed/open-end : Open-end");
            Attribute1.Add("CEC", "Closed/open-end : Closed-end");
            Attribute1.Add("CEM", "Closed/open-end : Others (Misc.)");
            Attribute1.Add("CSO", "Closed/open-end : Open-end");
            Attribute1.Add("CSC", "Closed/open-end : Closed-end");
            Attribute1.Add("CSM", "Closed/open-end : Others (Misc.)");
            Attribute1.Add("CFO", "Closed/open-end : Open-end");
            Attribute1.Add("CFC", "Closed/open-end : Closed-end");
            Attribute1.Add("CFM", "Closed/open-end : Others (Misc.)");
            Attribute1.Add("CPO", "Closed/open-end : Open-end");
            Attribute1.Add("CPC", "Closed/open-end : Closed-end");
            Attribute1.Add("CPM", "Closed/open-end : Others (Misc.)");
            Attribute1.Add("CMX", "Not Appl./Undefined");
            Attribute1.Add("CAX", "Not Appl./Undefined");
            // The only Attribute1 key for allotment rights ("RA") is "RAX".
            Attribute1.Add("RAX", "Not Appl./Undefined");
            Attribute1.Add("RSS", "Asset : Common/Ordinary Shares");
            Attribute1.Add("RSP", "Asset : Preferred/Preference Shares");
            Attribute1.Add("RSC", "Asset : Common/Ordinary Convertible Shares");
            Attribute1.Add("RSF", "Asset : Preferred/Preference Convertible Shares");
            Attribute1.Add("RSB", "Asset : Bonds");
            Attribute1.Add("RSI", "Asset : Combined Instruments");
            Attribute1.Add("RSM", "Asset : Others (Misc.)");
            Attribute1.Add("RPS", "Asset : Common/Ordinary Shares");
            Attribute1.Add("RPP", "Asset : Preferred/Preference Shares");
            Attribute1.Add("RPC", "Asset : Common/Ordinary Convertible Shares");
            Attribute1.Add("RPF", "Asset : Preferred/Preference Convertible Shares");
            Attribute1.Add("RPB", "Asset : Bonds");
            Attribute1.Add("RPI", "Asset : Combined Instruments");
            Attribute1.Add("RPM", "Asset : Others (Misc.)");
            Attribute1.Add("RWB", "Underlying asset : Baskets");
            Attribute1.Add("RWS", "Underlying asset : Equities");
            Attribute1.Add("RWD", "Underlying asset : Debt Instruments/Interest Rates");
            Attribute1.Add("RWT", "Underlying asset : Commodities");
            Attribute1.Add("RWC", "Underlying asset : Currencies");
            Attribute1.Add("RWI", "Underlying asset : Indices");
            Attribute1.Add("RWM", "Underlying asset : Others (Misc.)");
            Attribute1.Add("RFB", "Underlying asset : Baskets");
            Attribute1.Add("RFS", "Underlying asset : Equities");
            Attribute1.Add("RFD", "Underlying asset : Debt Instruments/Interest Rates");
            Attribute1.Add("RFT", "Underlying asset : Commodities");
            Attribute1.Add("RFC", "Underlying asset : Currencies");
            Attribute1.Add("RFI", "Underlying asset : Indices");
            Attribute1.Add("RFM", "Underlying asset : Others (Misc.)");
            // Depositary receipts on entitlements ("RD") name the right they depend on, reusing
            // the second letters of "RA", "RS", "RP" and "RW" as "A", "S", "P" and "W".
            Attribute1.Add("RDA", "Instrument dependency : Allotment (Bonus) Rights");
            Attribute1.Add("RDS", "Instrument dependency : Subscription Rights");
            Attribute1.Add("RDP", "Instrument dependency : Purchase Rights");
            Attribute1.Add("RDW", "Instrument dependency : Warrants");
            Attribute1.Add("RDM", "Instrument dependency : Others (Misc.)");
            Attribute1.Add("RMX", "Not Appl./Undefined");
            // Call options take an exercise style here: A American, E European, B Bermudan.
            // Warrants and mini-futures use the same three letters for exercise style in
            // Attribute4, with M added there.
            Attribute1.Add("OCA", "Exercise option style : American");
            Attribute1.Add("OCE", "Exercise option style : European");
            Attribute1.Add("OCB", "Exercise option style : Bermudan");
            Attribute1.Add("OMX", "Not Appl./Undefined");
            // Financial futures name their underlying with eleven letters; "O", "F" and "W" cover
            // options, futures and swaps as underlyings. Commodity futures use a separate list
            // below, so "S" reads "Stock-Equities" for "FF" but "Services" for "FC".
            Attribute1.Add("FFB", "Underlying Asset : Baskets");
            Attribute1.Add("FFS", "Underlying Asset : Stock-Equities");
            Attribute1.Add("FFD", "Underlying Asset : Debt Instruments");
            Attribute1.Add("FFC", "Underlying Asset : Currencies");
            Attribute1.Add("FFI", "Underlying Asset : Indices");
            Attribute1.Add("FFO", "Underlying Asset : Options");
            Attribute1.Add("FFF", "Underlying Asset : Futures");
            Attribute1.Add("FFW", "Underlying Asset : Swaps");
            Attribute1.Add("FFN", "Underlying Asset : Interest Rates");
            Attribute1.Add("FFV", "Underlying Asset : Stock Dividend");
            Attribute1.Add("FFM", "Underlying Asset : Others (Misc.)");
            // Commodity futures and referential commodities ("TT", further down) share the letters
            // E, A, I, S, N, P, H and M with identical texts. Spot commodities ("IT") use a
            // different list, with J for energy and K for metals.
            Attribute1.Add("FCE", "Underlying Asset : Extraction Resources");
            Attribute1.Add("FCA", "Underlying Asset : Agriculture");
            Attribute1.Add("FCI", "Underlying Asset : Industrial Products");
            Attribute1.Add("FCS", "Underlying Asset : Services");
            Attribute1.Add("FCN", "Underlying Asset : Environmental");
            Attribute1.Add("FCP", "Underlying Asset : Polypropylene Products");
            Attribute1.Add("FCH", "Underlying Asset : Generated Resources");
            Attribute1.Add("FCM", "Underlying Asset : Others (Misc.)");
            // "IFX" is the only Attribute1 key for spot foreign exchange.
            Attribute1.Add("IFX", "Not Appl./Undefined");
            Attribute1.Add("ITA", "Underlying Asset : Agriculture");
            Attribute1.Add("ITJ", "Underlying Asset : Energy");
            Attribute1.Add("ITK", "Underlying Asset : Metals");
            Attribute1.Add("ITN", "Underlying Asset : Environmental");
            Attribute1.Add("ITP", "Underlying Asset : Polypropylene Products");
            Attribute1.Add("ITS", "Underlying Asset : Fertilizer");
            Attribute1.Add("ITT", "Underlying Asset : Paper");
            Attribute1.Add("ITM", "Underlying Asset : Others (Misc.)");
            // Securities lending names the collateral asset here with ten letters: C, G, P, T, E,
            // L, D, W, K and M.
            Attribute1.Add("LSC", "Underlying Asset : Cash collateral");
            Attribute1.Add("LSG", "Underlying Asset : Govt. bonds");
            Attribute1.Add("LSP", "Underlying Asset : Corporate bonds");
            Attribute1.Add("LST", "Underlying Asset : Convertible bonds");
            Attribute1.Add("LSE", "Underlying Asset : Equity");
            Attribute1.Add("LSL", "Underlying Asset : Letter of credit");
            Attribute1.Add("LSD", "Underlying Asset : Cert. of deposit");
            Attribute1.Add("LSW", "Underlying Asset : Warrants");
            Attribute1.Add("LSK", "Underlying Asset : Money Market instruments");
            Attribute1.Add("LSM", "Underlying Asset : Others (Misc.)");
            // Currencies ("TC") take a currency type N, L, C or M. Interest rates ("TR") below use
            // N, V, F, R and M, so "N" reads national currency for one and nominal for the other.
            Attribute1.Add("TCN", "Type : National Currency");
            Attribute1.Add("TCL", "Type : Legacy Currency");
            Attribute1.Add("TCC", "Type : Bullion Coins");
            Attribute1.Add("TCM", "Type : Others (Misc.)");
            Attribute1.Add("TTE", "Underlying Asset : Extraction Resources");
            Attribute1.Add("TTA", "Underlying Asset : Agriculture");
            Attribute1.Add("TTI", "Underlying Asset : Industrial Products");
            Attribute1.Add("TTS", "Underlying Asset : Services");
            Attribute1.Add("TTN", "Underlying Asset : Environmental");
            Attribute1.Add("TTP", "Underlying Asset : Polypropylene Products");
            Attribute1.Add("TTH", "Underlying Asset : Generated Resources");
            Attribute1.Add("TTM", "Underlying Asset : Others (Misc.)");
            Attribute1.Add("TRN", "Type : Nominal");
            Attribute1.Add("TRV", "Type : Variable");
            Attribute1.Add("TRF", "Type : Fixed");
            Attribute1.Add("TRR", "Type : Real");
            Attribute1.Add("TRM", "Type : Others (Misc.)");
            Attribute1.Add("TIE", "Asset class : Equities");
            Attribute1.Add("TID", "Asset class : Debt");
            Attribute1.Add("TIF", "Asset class : Collective Investment Vehicles");
            Attribute1.Add("TIR", "Asset class : Real Estate");
            Attribute1.Add("TIT", "Asset class : Commodities");
            Attribute1.Add("TIC", "Asset class : Currencies");
            Attribute1.Add("TIM", "Asset class : Others (Misc.)");
            Attribute1.Add("TBE", "Composition : Equities");
            Attribute1.Add("TBD", "Composition : Debt");
            Attribute1.Add("TBF", "Composition : Collective Investment Vehicles");
            Attribute1.Add("TBI", "Composition : Indices");
            Attribute1.Add("TBT", "Composition : Commodities");
            Attribute1.Add("TBC", "Composition : Currencies");
            Attribute1.Add("TBM", "Composition : Others (Misc.)");
            // Stock dividends ("TD") name the equity type with S, P, C, F, L and M, matching the
            // equity group letters, plus K for collective investment vehicles.
            Attribute1.Add("TDS", "Type of equity : Common Ordinary Shares");
            Attribute1.Add("TDP", "Type of equity : Preferred/Preference Shares");
            Attribute1.Add("TDC", "Type of equity : Common Ordinary Convertible Shares");
            Attribute1.Add("TDF", "Type of equity : Preferred/Preference Convertible Shares");
            Attribute1.Add("TDL", "Type of equity : Limited Partnership Units");
            Attribute1.Add("TDK", "Type of equity : Collective Investment Vehicles");
            Attribute1.Add("TDM", "Type of equity : Others (Misc.)");
            Attribute1.Add("TMX", "Not Appl./Undefined");
            // Combined instruments ("MC") describe the component mix with S, B, H, A, W, U and M.
            Attribute1.Add("MCS", "Component : Combination of Shares");
            Attribute1.Add("MCB", "Component : Combination of Bonds");
            Attribute1.Add("MCH", "Component : Share and Bond");
            Attribute1.Add("MCA", "Component : Share and Warrant");
            Attribute1.Add("MCW", "Component : Warrant and Warrant");
            Attribute1.Add("MCU", "Component : Fund Units and Other Components");
            Attribute1.Add("MCM", "Component : Others (Misc.)");
            // Other assets ("MM") take a further grouping here; the later tables hold only "X" for
            // "MM".
            Attribute1.Add("MMR", "Further grouping : Real Estate Deeds");
            Attribute1.Add("MMI", "Further grouping : Insurance Policies");
            Attribute1.Add("MME", "Further grouping : Escrow Receipts");
            Attribute1.Add("MMT", "Further grouping : Trade Finance Instruments");
            Attribute1.Add("MMN", "Further grouping : Carbon Credit");
            Attribute1.Add("MMP", "Further grouping : Precious Metal Receipts");
            Attribute1.Add("MMS", "Further grouping : Other OTC Derivative Products");
            Attribute1.Add("MMM", "Further grouping : Others (Misc.)");
            #endregion
            #region Attribute2
            // Fourth-position table. The same letter can mean different things in different
            // groups: "ES T" and "EC T" are ownership restrictions, while "EP T" reads "Redemption
            // : Redeemable / Extendible".
            Attribute2 = new Dictionary<string, string>();
            // Common shares ("ES", "EC") and limited partnership units ("EL") use T and U for
            // restricted or free ownership, and "MC" at the end of this table reuses the same
            // pair.
            Attribute2.Add("ES T", "Ownership : Restrictions");
            Attribute2.Add("ES U", "Ownership : Free");
            // The preference groups "EP", "EF", "ER" and "EV" share the seven redemption letters
            // R, E, T, G, A, C and N with identical texts. Some letters stand for combinations;
            // "A", for example, is redeemable, exchangeable and extendible together.
            Attribute2.Add("EP R", "Redemption : Redeemable");
            Attribute2.Add("EP E", "Redemption : Extendible");
            Attribute2.Add("EP T", "Redemption : Redeemable / Extendible");
            Attribute2.Add("EP G", "Redemption : Exchangeable");
            Attribute2.Add("EP A", "Redemption : Redeemable / Exchangeable / Extendible");
            Attribute2.Add("EP C", "Redemption : Redeemable/Exchangeable");
            Attribute2.Add("EP N", "Redemption : Perpetual");
            Attribute2.Add("EC T", "Ownership : Restrictions");
            Attribute2.Add("EC U", "Ownership : Free");
            Attribute2.Add("EF R", "Redemption : Redeemable");
            Attribute2.Add("EF E", "Redemption : Extendible");
            Attribute2.Add("EF T", "Redemption : Redeemable / Extendible");
            Attribute2.Add("EF G", "Redemption : Exchangeable");
            Attribute2.Add("EF A", "Redemption : Redeemable / Exchangeable / Extendible");
            Attribute2.Add("EF C", "Redemption : Redeemable/Exchangeable");
            Attribute2.Add("EF N", "Redemption : Perpetual");
            Attribute2.Add("EL T", "Ownership : Restrictions");
            Attribute2.Add("EL U", "Ownership : Free");
            // Depositary receipts on equities describe redemption or conversion of the underlying
            // with R, N, B, D and X. Unlike the other "X" entries in this table, this "X" carries
            // a label before "Not Appl./Undefined".
            Attribute2.Add("ED R", "Redemption / Conversion of the Underlying Asset : Redeemable");
            Attribute2.Add("ED N", "Redemption / Conversion of the Underlying Asset : Perpetual");
            Attribute2.Add("ED B", "Redemption / Conversion of the Underlying Asset : Convertible");
            Attribute2.Add("ED D", "Redemption / Conversion of the Underlying Asset : Convertible/Redeemable");
            Attribute2.Add("ED X", "Redemption / Conversion of the Underlying Asset : Not Appl./Undefined");
            // Structured participation instruments give a distribution letter: D dividends, Y no
            // payments, M others. "DS" uses the same D, Y and M texts later in this table and adds
            // F and V for fixed and variable interest.
            Attribute2.Add("EY D", "Distribution : Dividend Payments");
            Attribute2.Add("EY Y", "Distribution : No Payments");
            Attribute2.Add("EY M", "Distribution : Others (Misc.)");
            Attribute2.Add("ER R", "Redemption : Redeemable");
            Attribute2.Add("ER E", "Redemption : Extendible");
            Attribute2.Add("ER T", "Redemption : Redeemable / Extendible");
            Attribute2.Add("ER G", "Redemption : Exchangeable");
            Attribute2.Add("ER A", "Redemption : Redeemable / Exchangeable / Extendible");
            Attribute2.Add("ER C", "Redemption : Redeemable/Exchangeable");
            Attribute2.Add("ER N", "Redemption : Perpetual");
            Attribute2.Add("EV R", "Redemption : Redeemable");
            Attribute2.Add("EV E", "Redemption : Extendible");
            Attribute2.Add("EV T", "Redemption : Redeemable / Extendible");
            Attribute2.Add("EV G", "Redemption : Exchangeable");
            Attribute2.Add("EV A", "Redemption : Redeemable / Exchangeable / Extendible");
            Attribute2.Add("EV C", "Redemption : Redeemable/Exchangeable");
            Attribute2.Add("EV N", "Redemption : Perpetual");
            Attribute2.Add("EU I", "Distribution policy : Income funds");
            Attribute2.Add("EU G", "Distribution policy : Growth funds");
            Attribute2.Add("EU M", "Distribution policy : Mixed funds");
            Attribute2.Add("EM X", "Not appl./Undefined");
            // The guarantee letters T, G, S, U, P, N, O, Q, J and C repeat for "DB", "DG", "DA",
            // "DN" and "DY" in this table. For "DD" the same ten letters and texts sit in
            // Attribute3 instead, since its third letter already names the instrument it depends
            // on.
            Attribute2.Add("DB T", "Guarantee : Government / State Guarantee");
            Attribute2.Add("DB G", "Guarantee : Joint Guarantee");
            Attribute2.Add("DB S", "Guarantee : Secured");
            Attribute2.Add("DB U", "Guarantee : Unsecured / Unguaranteed");
            Attribute2.Add("DB P", "Guarantee : Negative Pledge");
            Attribute2.Add("DB N", "Guarantee : Senior");
            Attribute2.Add("DB O", "Guarantee : Senior Subordinated");
            Attribute2.Add("DB Q", "Guarantee : Junior");
            Attribute2.Add("DB J", "Guarantee : Junior Subordinated");
            Attribute2.Add("DB C", "Guarantee :  Supranational");
            // Protected structured products ("DS") give a distribution letter here. Unprotected
            // ones ("DE") have no Attribute2 entry, so their fourth letter finds no key.
            Attribute2.Add("DS F", "Distribution : Fixed Interest Payments");
            Attribute2.Add("DS D", "Distribution : Dividend Payments");
            Attribute2.Add("DS V", "Distribution : Variable Interest Payments");
            Attribute2.Add("DS Y", "Distribution : No Payments");
            Attribute2.Add("DS M", "Distribution : Others (Misc.)");
            Attribute2.Add("DG T", "Guarantee : Government / State Guarantee");
            Attribute2.Add("DG G", "Guarantee : Joint Guarantee");
            Attribute2.Add("DG S", "Guarantee : Secured");
            Attribute2.Add("DG U", "Guarantee : Unsecured / Unguaranteed");
            Attribute2.Add("DG P", "Guarantee : Negative Pledge");
            Attribute2.Add("DG N", "Guarantee : Senior");
            Attribute2.Add("DG O", "Guarantee : Senior Subordinated");
            Attribute2.Add("DG Q", "Guarantee : Junior");
            Attribute2.Add("DG J", "Guarantee : Junior Subordinated");
            Attribute2.Add("DG C", "Guarantee :  Supranational");
            Attribute2.Add("DA T", "Guarantee : Government / State Guarantee");
            Attribute2.Add("DA G", "Guarantee : Joint Guarantee");
            Attribute2.Add("DA S", "Guarantee : Secured");
            Attribute2.Add("DA U", "Guarantee : Unsecured / Unguaranteed");
            Attribute2.Add("DA P", "Guarantee : Negative Pledge");
            Attribute2.Add("DA N", "Guarantee : Senior");
            Attribute2.Add("DA O", "Guarantee : Senior Subordinated");
            Attribute2.Add("DA Q", "Guarantee : Junior");
            Attribute2.Add("DA J", "Guarantee : Junior Subordinated");
            Attribute2.Add("DA C", "Guarantee :  Supranational");
            Attribute2.Add("DN T", "Guarantee : Government / State Guarantee");
            Attribute2.Add("DN G", "Guarantee : Joint Guarantee");
            Attribute2.Add("DN S", "Guarantee : Secured");
            Attribute2.Add("DN U", "Guarantee : Unsecured / Unguaranteed");
            Attribute2.Add("DN P", "Guarantee : Negative Pledge");
            Attribute2.Add("DN N", "Guarantee : Senior");
            Attribute2.Add("DN O", "Guarantee : Senior Subordinated");
            Attribute2.Add("DN Q", "Guarantee : Junior");
            Attribute2.Add("DN J", "Guarantee : Junior Subordinated");
            Attribute2.Add("DN C", "Guarantee :  Supranational");
            // For "DD" the fourth letter gives the interest or payment type with F, Z, V and C,
            // the letters bonds use in Attribute1.
            Attribute2.Add("DD F", "Type of interest/cash payment : Fixed Rate");
            Attribute2.Add("DD Z", "Type of interest/cash payment : Zero Rate/Discounted");
            Attribute2.Add("DD V", "Type of interest/cash payment : Variable");
            Attribute2.Add("DD C", "Type of interest/cash payment : Cash Payment");
            Attribute2.Add("DY T", "Guarantee : Government / State Guarantee");
            Attribute2.Add("DY G", "Guarantee : Joint Guarantee");
            Attribute2.Add("DY S", "Guarantee : Secured");
            Attribute2.Add("DY U", "Guarantee : Unsecured / Unguaranteed");
            Attribute2.Add("DY P", "Guarantee : Negative Pledge");
            Attribute2.Add("DY N", "Guarantee : Senior");
            Attribute2.Add("DY O", "Guarantee : Senior Subordinated");
            Attribute2.Add("DY Q", "Guarantee : Junior");
            Attribute2.Add("DY J", "Guarantee : Junior Subordinated");
            Attribute2.Add("DY C", "Guarantee :  Supranational");
            // Other debt ("DM") has only "X" here and in Attribute3, while its third and sixth
            // letters are described.
            Attribute2.Add("DM X", "Not appl./Undefined");
            Attribute2.Add("CI I", "Distribution Policy : Income Funds");
            Attribute2.Add("CI G", "Distribution Policy : Accumulation Funds");
            Attribute2.Add("CI J", "Distribution Policy : Mixed Funds");
            Attribute2.Add("CH I", "Distribution Policy : Income Funds");
            Attribute2.Add("CH G", "Distribution Policy : Accumulation Funds");
            Attribute2.Add("CH J", "Distribution Policy : Mixed Funds");
            Attribute2.Add("CB I", "Distribution Policy : Income Funds");
            Attribute2.Add("CB G", "Distribution Policy : Accumulation Funds");
            Attribute2.Add("CB J", "Distribution Policy : Mixed Funds");
            Attribute2.Add("CE I", "Distribution Policy : Income Funds");
            Attribute2.Add("CE G", "Distribution Policy : Accumulation Funds");
            Attribute2.Add("CE J", "Distribution Policy : Mixed Funds");
            Attribute2.Add("CS I", "Distribution Policy : Income Funds");
            Attribute2.Add("CS G", "Distribution Policy : Accumulation Funds");
            Attribute2.Add("CS J", "Distribution Policy : Mixed Funds");
            Attribute2.Add("CF I", "Distribution Policy : Income Funds");
            Attribute2.Add("CF G", "Distribution Policy : Accumulation Funds");
            Attribute2.Add("CF J", "Distribution Policy : Mixed Funds");
            Attribute2.Add("CP I", "Distribution Policy : Income Funds");
            Attribute2.Add("CP G", "Distribution Policy : Accumulation Funds");
            Attribute2.Add("CP J", "Distribution Policy : Mixed Funds");
            Attribute2.Add("CM X", "Not appl./Undefined");
            Attribute2.Add("RA X", "Not appl./Undefined");
            Attribute2.Add("RS X", "Not appl./Undefined");
            Attribute2.Add("RP X", "Not appl./Undefined");
            // Warrants name a warrant type with T, N or C, while mini-futures ("RF") below name a
            // barrier dependency type with T, N and M. The letters T and N appear in both, but
            // their texts differ.
            Attribute2.Add("RW T", "Type : Traditional Warrants");
            Attribute2.Add("RW N", "Type : Naked Warrants");
            Attribute2.Add("RW C", "Type : Covered Warrants");
            Attribute2.Add("RF T", "Barrier dependency type : Barrier Underlying Based");
            Attribute2.Add("RF N", "Barrier dependency type : Barrier Instrument Based");
            Attribute2.Add("RF M", "Barrier dependency type : Others (Misc.)");
            Attribute2.Add("RD X", "Not appl./Undefined");
            Attribute2.Add("RM X", "Not appl./Undefined");
            // Call options name the underlying with eleven letters, the same list financial
            // futures use in Attribute1 except one: "OC" has T for commodities where "FF" has V
            // for stock dividend.
            Attribute2.Add("OC B", "Underlying asset : Baskets");
            Attribute2.Add("OC S", "Underlying asset : Stock-Equities");
            Attribute2.Add("OC D", "Underlying asset : Debt Instruments");
            Attribute2.Add("OC T", "Underlying asset : Commodities");
            Attribute2.Add("OC C", "Underlying asset : Currencies");
            Attribute2.Add("OC I", "Underlying asset : Indices");
            Attribute2.Add("OC O", "Underlying asset : Options");
            Attribute2.Add("OC F", "Underlying asset : Futures");
            Attribute2.Add("OC W", "Underlying asset : Swaps");
            Attribute2.Add("OC N", "Underlying asset :  Interest Rates");
            Attribute2.Add("OC M", "Underlying asset :  Others (Misc.)");
            Attribute2.Add("OM X", "Not appl./Undefined");
            // Financial and commodity futures share the delivery letters P physical, C cash and N
            // non-deliverable. Call options use the same three letters and texts in Attribute3,
            // one position later, and add E for elect at exercise.
            Attribute2.Add("FF P", "Delivery : Physical");
            Attribute2.Add("FF C", "Delivery : Cash");
            Attribute2.Add("FF N", "Delivery : Non-Deliverable");
            Attribute2.Add("FC P", "Delivery : Physical");
            Attribute2.Add("FC C", "Delivery : Cash");
            Attribute2.Add("FC N", "Delivery : Non-Deliverable");
            // The spot groups and "LL" have only "X" here.
            Attribute2.Add("IF X", "Not appl./Undefined");
            Attribute2.Add("IT X", "Not appl./Undefined");
            Attribute2.Add("LL X", "Not appl./Undefined");
            // Repurchase agreements and securities lending give a termination letter. "F" for
            // flexible exists only under "LR", so "LS F" finds no key.
            Attribute2.Add("LR F", "Termination : Flexible");
            Attribute2.Add("LR N", "Termination : Overnight");
            Attribute2.Add("LR O", "Termination : Open");
            Attribute2.Add("LR T", "Termination : Term");
            Attribute2.Add("LS N", "Termination : Overnight");
            Attribute2.Add("LS O", "Termination : Open");
            Attribute2.Add("LS T", "Termination : Term");
            Attribute2.Add("TC X", "Not appl./Undefined");
            Attribute2.Add("TT X", "Not appl./Undefined");
            // Interest-rate references ("TR") give a calculation frequency from daily to annually,
            // with "N" for monthly, since within "TR" the letter "M" reads "Others (Misc.)".
            Attribute2.Add("TR D", "Freq. of calculation : Daily");
            Attribute2.Add("TR W", "Freq. of calculation : Weekly");
            Attribute2.Add("TR N", "Freq. of calculation : Monthly");
            Attribute2.Add("TR Q", "Freq. of calculation : Quarterly");
            Attribute2.Add("TR S", "Freq. of calculation : Semi-Annually");
            Attribute2.Add("TR A", "Freq. of calculation : Annually");
            Attribute2.Add("TR M", "Freq. of calculation : Others (Misc.)");
            // Indices give a weighting type P, C, E, F or M here and an index return type P, N, G
            // or M in Attribute3. So "TI P" is price-weighted while "TI  P" is price return; only
            // the number of spaces separates the two keys.
            Attribute2.Add("TI P", "Weighting type : Price Weighted");
            Attribute2.Add("TI C", "Weighting type : Capitalization Weighted");
            Attribute2.Add("TI E", "Weighting type : Equal Weighted");
            Attribute2.Add("TI F", "Weighting type : Modified Market Capitalization Weighted");
            Attribute2.Add("TI M", "Weighting type : Others (Misc.)");
            Attribute2.Add("TB X", "Not appl./Undefined");
            Attribute2.Add("TD X", "Not appl./Undefined");
            Attribute2.Add("TM X", "Not appl./Undefined");
            // Combined instruments reuse the T/U ownership letters of the common-share groups.
            Attribute2.Add("MC T", "Ownership : Restrictions");
            Attribute2.Add("MC U", "Ownership : Free");
            Attribute2.Add("MM X", "Not appl./Undefined");
            #endregion
            #region Attribute3
            // Fifth-position table; the two spaces blank the third and fourth letters of the code.
            Attribute3 = new Dictionary<string, string>();
            // Common shares give a payment status, F fully paid or O nil paid; "EC" and "EL" below
            // add P for partly paid.
            Attribute3.Add("ES  F", "Payment Status : Fully Paid");
            Attribute3.Add("ES  O", "Payment Status : Nil Paid");
            // Preference groups and "ED" give an income letter: F fixed, C cumulative fixed, P
            // participating, Q cumulative participating, A adjustable or variable, N normal, U
            // auction, D dividends. The texts repeat per prefix, so each prefix is its own block
            // of Add calls.
            Attribute3.Add("EP  F", "Income : Fixed Rate");
            Attribute3.Add("EP  C", "Income : Cumulative, Fixed Rate");
            Attribute3.Add("EP  P", "Income : Participating");
            Attribute3.Add("EP  Q", "Income : Cumulative, Participating");
            Attribute3.Add("EP  A", "Income : Adjustable/Variable Rate");
            Attribute3.Add("EP  N", "Income : Normal Rate");
            Attribute3.Add("EP  U", "Income : Auction Rate");
            Attribute3.Add("EP  D", "Income : Dividends");
            Attribute3.Add("EC  F", "Payment Status : Fully Paid");
            Attribute3.Add("EC  O", "Payment Status : Nil Paid");
            Attribute3.Add("EC  P", "Payment Status : Partly Paid");
            Attribute3.Add("EF  F", "Income : Fixed Rate");
            Attribute3.Add("EF  C", "Income : Cumulative, Fixed Rate");
            Attribute3.Add("EF  P", "Income : Participating");
            Attribute3.Add("EF  Q", "Income : Cumulative, Participating");
            Attribute3.Add("EF  A", "Income : Adjustable/Variable Rate");
            Attribute3.Add("EF  N", "Income : Normal Rate");
            Attribute3.Add("EF  U", "Income : Auction Rate");
            Attribute3.Add("EF  D", "Income : Dividends");
            Attribute3.Add("EL  F", "Payment Status : Fully Paid");
            Attribute3.Add("EL  O", "Payment Status : Nil Paid");
            Attribute3.Add("EL  P", "Payment Status : Partly Paid");
            Attribute3.Add("ED  F", "Income : Fixed Rate");
            Attribute3.Add("ED  C", "Income : Cumulative, Fixed Rate");
            Attribute3.Add("ED  P", "Income : Participating");
            Attribute3.Add("ED  Q", "Income : Cumulative, Participating");
            Attribute3.Add("ED  A", "Income : Adjustable/Variable Rate");
            Attribute3.Add("ED  N", "Income : Normal Rate");
            Attribute3.Add("ED  U", "Income : Auction Rate");
            Attribute3.Add("ED  D", "Income : Dividends");
            // Structured participation instruments give a repayment form: F cash, V physical, E
            // elect at settlement, M others.
            Attribute3.Add("EY  F", "Repayment : Cash Repayment");
            Attribute3.Add("EY  V", "Repayment : Physical Repayment");
            Attribute3.Add("EY  E", "Repayment : Elect at Settlement");
            Attribute3.Add("EY  M", "Repayment : Others (Misc.)");
            Attribute3.Add("ER  C", "Income : Cumulative, Fixed Rate");
            Attribute3.Add("ER  P", "Income : Participating");
            Attribute3.Add("ER  Q", "Income : Cumulative, Participating");
            Attribute3.Add("ER  A", "Income : Adjustable/Variable Rate");
            Attribute3.Add("ER  N", "Income : Normal Rate");
            Attribute3.Add("ER  U", "Income : Auction Rate");
            Attribute3.Add("ER  D", "Income : Dividends");
            Attribute3.Add("EV  F", "Income : Fixed Rate");
            Attribute3.Add("EV  C", "Income : Cumulative, Fixed Rate");
            Attribute3.Add("EV  P", "Income : Participating");
            Attribute3.Add("EV  Q", "Income : Cumulative, Participating");
            Attribute3.Add("EV  A", "Income : Adjustable/Variable Rate");
            Attribute3.Add("EV  N", "Income : Normal Rate");
            Attribute3.Add("EV  U", "Income : Auction Rate");
            Attribute3.Add("EV  D", "Income : Dividends");
            // Units name the type of assets held with R, S, M, C and D.
            Attribute3.Add("EU  R", "Assets : Real estate");
            Attribute3.Add("EU  S", "Assets : Securities");
            Attribute3.Add("EU  M", "Assets : Mixed-general");
            Attribute3.Add("EU  C", "Assets : Commodities");
            Attribute3.Add("EU  D", "Assets : Derivatives");
            // "EM  X" marks the fifth position as not applicable for miscellaneous equities, while
            // Attribute4 still gives "EM" form letters in the sixth position.
            Attribute3.Add("EM  X", "Not Appl./Undefined");
            // The redemption set (F, G, C, D, A, B, T, L, P, Q, R, E) is spread over keys for each
            // debt group. "DB" lists all twelve letters, as "DG", "DA" and "DN" do.
            Attribute3.Add("DB  F", "Redemption/Reimbursement : Fixed Maturity");
            Attribute3.Add("DB  G", "Redemption/Reimbursement : Fixed Maturity with Call Feature");
            Attribute3.Add("DB  C", "Redemption/Reimbursement : Fixed Maturity with Put Feature");
            Attribute3.Add("DB  D", "Redemption/Reimbursement : Fixed Maturity with Put and Call");
            Attribute3.Add("DB  A", "Redemption/Reimbursement : Amortization Plan");
            Attribute3.Add("DB  B", "Redemption/Reimbursement : Amortization Plan with Call Feature");
            Attribute3.Add("DB  T", "Redemption/Reimbursement : Amortization Plan with Put Feature");
            Attribute3.Add("DB  L", "Redemption/Reimbursement : Amortization Plan with Put and Call");
            Attribute3.Add("DB  P", "Redemption/Reimbursement : Perpetual");
            Attribute3.Add("DB  Q", "Redemption/Reimbursement :  Perpetual with Call Feature");
            Attribute3.Add("DB  R", "Redemption/Reimbursement :  Perpetual with Put Feature");
            Attribute3.Add("DB  E", "Redemption/Reimbursement :  Extendible");
            // Protected structured products give a repayment type F, V or M, while unprotected
            // ones ("DE") below use R, S, C, T and M. Of these letters, the two groups share only
            // "M".
            Attribute3.Add("DS  F", "Repayment : Fixed Cash Repayment (Only Protected Capital Level)");
            Attribute3.Add("DS  V", "Repayment : Variable Cash Repayment");
            Attribute3.Add("DS  M", "Repayment : Others (Misc.)");
            Attribute3.Add("DE  R", "Repayment : Repayment in Cash");
            Attribute3.Add("DE  S", "Repayment : Repayment in Assets");
            Attribute3.Add("DE  C", "Repayment : Repayment in Assets and Cash");
            Attribute3.Add("DE  T", "Repayment : Repayment in Assets or Cash");
            Attribute3.Add("DE  M", "Repayment : Others (Misc.)");
            Attribute3.Add("DG  ", "Redemption/Reimbursement : ");
            Attribute3.Add("DG  F", "Redemption/Reimbursement : Fixed Maturity");
            Attribute3.Add("DG  G", "Redemption/Reimbursement : Fixed Maturity with Call Feature");
            Attribute3.Add("DG  C", "Redemption/Reimbursement : Fixed Maturity with Put Feature");
            Attribute3.Add("DG  D", "Redemption/Reimbursement : Fixed Maturity with Put and Call");
            Attribute3.Add("DG  A", "Redemption/Reimbursement : Amortization Plan");
            Attribute3.Add("DG  B", "Redemption/Reimbursement : Amortization Plan with Call Feature");
            Attribute3.Add("DG  T", "Redemption/Reimbursement : Amortization Plan with Put Feature");
            Attribute3.Add("DG  L", "Redemption/Reimbursement : Amortization Plan with Put and Call");
            Attribute3.Add("DG  P", "Redemption/Reimbursement : Perpetual");
            Attribute3.Add("DG  Q", "Redemption/Reimbursement :  Perpetual with Call Feature");
            Attribute3.Add("DG  R", "Redemption/Reimbursement :  Perpetual with Put Feature");
            Attribute3.Add("DG  E", "Redemption/Reimbursement :  Extendible");
            Attribute3.Add("DA  F", "Redemption/Reimbursement : Fixed Maturity");
            Attribute3.Add("DA  G", "Redemption/Reimbursement : Fixed Maturity with Call Feature");
            Attribute3.Add("DA  C", "Redemption/Reimbursement : Fixed Maturity with Put Feature");
            Attribute3.Add("DA  D", "Redemption/Reimbursement : Fixed Maturity with Put and Call");
            Attribute3.Add("DA  A", "Redemption/Reimbursement : Amortization Plan");
            Attribute3.Add("DA  B", "Redemption/Reimbursement : Amortization Plan with Call Feature");
            Attribute3.Add("DA  T", "Redemption/Reimbursement : Amortization Plan with Put Feature");
            Attribute3.Add("DA  L", "Redemption/Reimbursement : Amortization Plan with Put and Call");
            Attribute3.Add("DA  P", "Redemption/Reimbursement : Perpetual");
            Attribute3.Add("DA  Q", "Redemption/Reimbursement :  Perpetual with Call Feature");
            Attribute3.Add("DA  R", "Redemption/Reimbursement :  Perpetual with Put Feature");
            Attribute3.Add("DA  E", "Redemption/Reimbursement :  Extendible");
            Attribute3.Add("DN  F", "Redemption/Reimbursement : Fixed Maturity");
            Attribute3.Add("DN  G", "Redemption/Reimbursement : Fixed Maturity with Call Feature");
            Attribute3.Add("DN  C", "Redemption/Reimbursement : Fixed Maturity with Put Feature");
            Attribute3.Add("DN  D", "Redemption/Reimbursement : Fixed Maturity with Put and Call");
            Attribute3.Add("DN  A", "Redemption/Reimbursement : Amortization Plan");
            Attribute3.Add("DN  B", "Redemption/Reimbursement : Amortization Plan with Call Feature");
            Attribute3.Add("DN  T", "Redemption/Reimbursement : Amortization Plan with Put Feature");
            Attribute3.Add("DN  L", "Redemption/Reimbursement : Amortization Plan with Put and Call");
            Attribute3.Add("DN  P", "Redemption/Reimbursement : Perpetual");
            Attribute3.Add("DN  Q", "Redemption/Reimbursement :  Perpetual with Call Feature");
            Attribute3.Add("DN  R", "Redemption/Reimbursement :  Perpetual with Put Feature");
            Attribute3.Add("DN  E", "Redemption/Reimbursement :  Extendible");
            // For "DD" the fifth letter is the guarantee, using the letters and texts other debt
            // groups use in Attribute2. The code "DDBFTF" reads bonds from "DDB", fixed rate from
            // "DD F", government guarantee from "DD  T" and fixed maturity from "DD   F".
            Attribute3.Add("DD  T", "Guarantee : Government / State Guarantee");
            Attribute3.Add("DD  G", "Guarantee : Joint Guarantee");
            Attribute3.Add("DD  S", "Guarantee : Secured");
            Attribute3.Add("DD  U", "Guarantee : Unsecured / Unguaranteed");
            Attribute3.Add("DD  P", "Guarantee : Negative Pledge");
            Attribute3.Add("DD  N", "Guarantee : Senior");
            Attribute3.Add("DD  O", "Guarantee : Senior Subordinated");
            Attribute3.Add("DD  Q", "Guarantee : Junior");
            Attribute3.Add("DD  J", "Guarantee : Junior Subordinated");
            Attribute3.Add("DD  C", "Guarantee :  Supranational");
            // Money-market instruments have only "X" in the fifth position.
            Attribute3.Add("DY  X", "Not Appl./Undefined");
            Attribute3.Add("DM  X", "Not Appl./Undefined");
            // The fund groups name the asset focus with ten letters: R, B, E, V, L, C, D, F, K and
            // M. The list repeats identically for each of the seven fund prefixes.
            Attribute3.Add("CI  R", "Asset : Real Estate");
            Attribute3.Add("CI  B", "Asset : Debt Instruments");
            Attribute3.Add("CI  E", "Asset : Equities");
            Attribute3.Add("CI  V", "Asset : Convertible Securities");
            Attribute3.Add("CI  L", "Asset : Mixed");
            Attribute3.Add("CI  C", "Asset : Commodities");
            Attribute3.Add("CI  D", "Asset : Derivatives");
            Attribute3.Add("CI  F", "Asset : Referential Instruments");
            Attribute3.Add("CI  K", "Asset : Credits");
            Attribute3.Add("CI  M", "Asset :  Others (Misc.)");
            Attribute3.Add("CH  R", "Asset : Real Estate");
            Attribute3.Add("CH  B", "Asset : Debt Instruments");
            Attribute3.Add("CH  E", "Asset : Equities");
            Attribute3.Add("CH  V", "Asset : Convertible Securities");
            Attribute3.Add("CH  L", "Asset : Mixed");
            Attribute3.Add("CH  C", "Asset : Commodities");
            Attribute3.Add("CH  D", "Asset : Derivatives");
            Attribute3.Add("CH  F", "Asset : Referential Instruments");
            Attribute3.Add("CH  K", "Asset : Credits");
            Attribute3.Add("CH  M", "Asset :  Others (Misc.)");
            Attribute3.Add("CB  R", "Asset : Real Estate");
            Attribute3.Add("CB  B", "Asset : Debt Instruments");
            Attribute3.Add("CB  E", "Asset : Equities");
            Attribute3.Add("CB  V", "Asset : Convertible Securities");
            Attribute3.Add("CB  L", "Asset : Mixed");
            Attribute3.Add("CB  C", "Asset : Commodities");
            Attribute3.Add("CB  D", "Asset : Derivatives");
            Attribute3.Add("CB  F", "Asset : Referential Instruments");
            Attribute3.Add("CB  K", "Asset : Credits");
            Attribute3.Add("CB  M", "Asset :  Others (Misc.)");
            Attribute3.Add("CE  R", "Asset : Real Estate");
            Attribute3.Add("CE  B", "Asset : Debt Instruments");
            Attribute3.Add("CE  E", "Asset : Equities");
            Attribute3.Add("CE  V", "Asset : Convertible Securities");
            Attribute3.Add("CE  L", "Asset : Mixed");
            Attribute3.Add("CE  C", "Asset : Commodities");
            Attribute3.Add("CE  D", "Asset : Derivatives");
            Attribute3.Add("CE  F", "Asset : Referential Instruments");
            Attribute3.Add("CE  K", "Asset : Credits");
            Attribute3.Add("CE  M", "Asset :  Others (Misc.)");
            Attribute3.Add("CS  R", "Asset : Real Estate");
            Attribute3.Add("CS  B", "Asset : Debt Instruments");
            Attribute3.Add("CS  E", "Asset : Equities");
            Attribute3.Add("CS  V", "Asset : Convertible Securities");
            Attribute3.Add("CS  L", "Asset : Mixed");
            Attribute3.Add("CS  C", "Asset : Commodities");
            Attribute3.Add("CS  D", "Asset : Derivatives");
            Attribute3.Add("CS  F", "Asset : Referential Instruments");
            Attribute3.Add("CS  K", "Asset : Credits");
            Attribute3.Add("CS  M", "Asset :  Others (Misc.)");
            Attribute3.Add("CF  R", "Asset : Real Estate");
            Attribute3.Add("CF  B", "Asset : Debt Instruments");
            Attribute3.Add("CF  E", "Asset : Equities");
            Attribute3.Add("CF  V", "Asset : Convertible Securities");
            Attribute3.Add("CF  L", "Asset : Mixed");
            Attribute3.Add("CF  C", "Asset : Commodities");
            Attribute3.Add("CF  D", "Asset : Derivatives");
            Attribute3.Add("CF  F", "Asset : Referential Instruments");
            Attribute3.Add("CF  K", "Asset : Credits");
            Attribute3.Add("CF  M", "Asset :  Others (Misc.)");
            Attribute3.Add("CP  R", "Asset : Real Estate");
            Attribute3.Add("CP  B", "Asset : Debt Instruments");
            Attribute3.Add("CP  E", "Asset : Equities");
            Attribute3.Add("CP  V", "Asset : Convertible Securities");
            Attribute3.Add("CP  L", "Asset : Mixed");
            Attribute3.Add("CP  C", "Asset : Commodities");
            Attribute3.Add("CP  D", "Asset : Derivatives");
            Attribute3.Add("CP  F", "Asset : Referential Instruments");
            Attribute3.Add("CP  K", "Asset : Credits");
            Attribute3.Add("CP  M", "Asset :  Others (Misc.)");
            Attribute3.Add("CM  X", "Not Appl./Undefined");
            Attribute3.Add("RA  X", "Not Appl./Undefined");
            Attribute3.Add("RS  X", "Not Appl./Undefined");
            Attribute3.Add("RP  X", "Not Appl./Undefined");
            // Warrants give call, put or both. Mini-futures use C and P for long and short, so "RW
            // C" reads Call while "RF  C" reads Long.
            Attribute3.Add("RW  C", "Call / Put : Call");
            Attribute3.Add("RW  P", "Call / Put : Put");
            Attribute3.Add("RW  B", "Call / Put : Call and Put");
            Attribute3.Add("RF  C", "Long / short : Long");
            Attribute3.Add("RF  P", "Long / short : Short");
            Attribute3.Add("RF  M", "Long / short : Others (Misc.)");
            Attribute3.Add("RD  X", "Not Appl./Undefined");
            Attribute3.Add("RM  X", "Not Appl./Undefined");
            Attribute3.Add("OC  P", "Delivery : Physical");
            Attribute3.Add("OC  C", "Delivery : Cash");
            Attribute3.Add("OC  N", "Delivery : Non-Deliverable");
            Attribute3.Add("OC  E", "Delivery : Elect at Exercise");
            Attribute3.Add("OM  X", "Not Appl./Undefined");
            // Futures give standardized or not with S and N. Call options carry the same S/N
            // choice one position later, in Attribute4, under the label "Standard".
            Attribute3.Add("FF  S", "Standardized / Non-Standardized : Standardized");
            Attribute3.Add("FF  N", "Standardized / Non-Standardized : Non-Standardized");
            Attribute3.Add("FC  S", "Standardized / Non-Standardized : Standardized");
            Attribute3.Add("FC  N", "Standardized / Non-Standardized : Non-Standardized");
            // From here to the end of the region every group has only "X" except "TI", which has
            // index return types.
            Attribute3.Add("IF  X", "Not Appl./Undefined");
            Attribute3.Add("IT  X", "Not Appl./Undefined");
            Attribute3.Add("LL  X", "Not appl./Undefined");
            Attribute3.Add("LR  X", "Not appl./Undefined");
            Attribute3.Add("LS  X", "Not appl./Undefined");
            Attribute3.Add("TC  X", "Not appl./Undefined");
            Attribute3.Add("TT  X", "Not appl./Undefined");
            Attribute3.Add("TR  X", "Not appl./Undefined");
            Attribute3.Add("TI  P", "Index return type : Price Return");
            Attribute3.Add("TI  N", "Index return type : Net Total Return");
            Attribute3.Add("TI  G", "Index return type : Gross Total Return");
            Attribute3.Add("TI  M", "Index return type : Others (Misc.)");
            Attribute3.Add("TB  X", "Not appl./Undefined");
            Attribute3.Add("TD  X", "Not appl./Undefined");
            Attribute3.Add("TM  X", "Not appl./Undefined");
            Attribute3.Add("MC  X", "Not appl./Undefined");
            Attribute3.Add("MM  X", "Not appl./Undefined");
            #endregion
            #region Attribute4
            // Sixth-position table; the three spaces blank the third to fifth letters of the code.
            // Many equity, debt, entitlement and combined groups use the form letters B bearer, R
            // registered, N bearer/registered and M others here.
            Attribute4 = new Dictionary<string, string>();
            Attribute4.Add("ES   B", "Form : Bearer");
            Attribute4.Add("ES   R", "Form : Registered");
            Attribute4.Add("ES   N", "Form : Bearer/Registered");
            Attribute4.Add("ES   M", "Form : Others (Misc.)");
            Attribute4.Add("EP   B", "Form : Bearer");
            Attribute4.Add("EP   R", "Form : Registered");
            Attribute4.Add("EP   N", "Form : Bearer/Registered");
            Attribute4.Add("EP   M", "Form : Others (Misc.)");
            Attribute4.Add("EC   B", "Form : Bearer");
            Attribute4.Add("EC   R", "Form : Registered");
            Attribute4.Add("EC   N", "Form : Bearer/Registered");
            Attribute4.Add("EC   M", "Form : Others (Misc.)");
            Attribute4.Add("EF   B", "Form : Bearer");
            Attribute4.Add("EF   R", "Form : Registered");
            Attribute4.Add("EF   N", "Form : Bearer/Registered");
            Attribute4.Add("EF   M", "Form : Others (Misc.)");
            Attribute4.Add("EL   B", "Form : Bearer");
            Attribute4.Add("EL   R", "Form : Registered");
            Attribute4.Add("EL   N", "Form : Bearer/Registered");
            Attribute4.Add("EL   M", "Form : Others (Misc.)");
            Attribute4.Add("ED   B", "Form : Bearer");
            Attribute4.Add("ED   R", "Form : Registered");
            Attribute4.Add("ED   N", "Form : Bearer/Registered");
            Attribute4.Add("ED   M", "Form : Others (Misc.)");
            // Structured participation instruments name an underlying asset here instead of a
            // form, using nine letters with N for interest rates. "DS" below uses seven letters,
            // where "D" covers debt instruments and interest rates together.
            Attribute4.Add("EY   B", "Underlying asset : Baskets");
            Attribute4.Add("EY   S", "Underlying asset : Equities");
            Attribute4.Add("EY   D", "Underlying asset : Debt Instruments");
            Attribute4.Add("EY   G", "Underlying asset : Derivatives");
            Attribute4.Add("EY   T", "Underlying asset : Commodities");
            Attribute4.Add("EY   C", "Underlying asset : Currencies");
            Attribute4.Add("EY   I", "Underlying asset : Indices");
            Attribute4.Add("EY   N", "Underlying asset : Interest rates");
            Attribute4.Add("EY   M", "Underlying asset : Others (Misc.)");
            Attribute4.Add("ER   B", "Form : Bearer");
            Attribute4.Add("ER   R", "Form : Registered");
            Attribute4.Add("ER   N", "Form : Bearer/Registered");
            Attribute4.Add("ER   M", "Form : Others (Misc.)");
            Attribute4.Add("EV   B", "Form : Bearer");
            Attribute4.Add("EV   R", "Form : Registered");
            Attribute4.Add("EV   N", "Form : Bearer/Registered");
            Attribute4.Add("EV   M", "Form : Others (Misc.)");
            Attribute4.Add("EU   B", "Form : Bearer");
            Attribute4.Add("EU   R", "Form : Registered");
            Attribute4.Add("EU   N", "Form : Bearer/Registered");
            // Units add Z and A for bearer and registered depository receipts to the four form
            // letters.
            Attribute4.Add("EU   Z", "Form : Bearer depository receipt");
            Attribute4.Add("EU   A", "Form : Registered depository receipt");
            Attribute4.Add("EU   M", "Form : Others (Misc.)");
            Attribute4.Add("EM   B", "Form : Bearer");
            Attribute4.Add("EM   R", "Form : Registered");
            Attribute4.Add("EM   N", "Form : Bearer/Registered");
            Attribute4.Add("EM   M", "Form : Others (Misc.)");
            Attribute4.Add("DB   B", "Form : Bearer");
            Attribute4.Add("DB   R", "Form : Registered");
            Attribute4.Add("DB   N", "Form : Bearer/Registered");
            Attribute4.Add("DB   M", "Form : Others (Misc.)");
            Attribute4.Add("DS   B", "Underlying asset : Baskets");
            Attribute4.Add("DS   S", "Underlying asset : Equities");
            Attribute4.Add("DS   D", "Underlying asset : Debt Instruments / Interest Rates");
            Attribute4.Add("DS   T", "Underlying asset : Commodities");
            Attribute4.Add("DS   C", "Underlying asset : Currencies");
            Attribute4.Add("DS   I", "Underlying asset : Indices");
            Attribute4.Add("DS   M", "Underlying asset : Others (Misc.)");
            Attribute4.Add("DG   B", "Form : Bearer");
            Attribute4.Add("DG   R", "Form : Registered");
            Attribute4.Add("DG   N", "Form : Bearer/Registered");
            Attribute4.Add("DG   M", "Form : Others (Misc.)");
            Attribute4.Add("DA   B", "Form : Bearer");
            Attribute4.Add("DA   R", "Form : Registered");
            Attribute4.Add("DA   N", "Form : Bearer/Registered");
            Attribute4.Add("DA   M", "Form : Others (Misc.)");
            Attribute4.Add("DN   B", "Form : Bearer");
            Attribute4.Add("DN   R", "Form : Registered");
            Attribute4.Add("DN   N", "Form : Bearer/Registered");
            Attribute4.Add("DN   M", "Form : Others (Misc.)");
            // For "DD" the sixth letter is the redemption type, using the twelve letters other
            // debt groups use in Attribute3.
            Attribute4.Add("DD   F", "Redemption/Reimbursement : Fixed Maturity");
            Attribute4.Add("DD   G", "Redemption/Reimbursement : Fixed Maturity with Call Feature");
            Attribute4.Add("DD   C", "Redemption/Reimbursement : Fixed Maturity with Put Feature");
            Attribute4.Add("DD   D", "Redemption/Reimbursement : Fixed Maturity with Put and Call");
            Attribute4.Add("DD   A", "Redemption/Reimbursement : Amortization Plan");
            Attribute4.Add("DD   B", "Redemption/Reimbursement : Amortization Plan with Call Feature");
            Attribute4.Add("DD   T", "Redemption/Reimbursement : Amortization Plan with Put Feature");
            Attribute4.Add("DD   L", "Redemption/Reimbursement : Amortization Plan with Put and Call");
            Attribute4.Add("DD   P", "Redemption/Reimbursement : Perpetual");
            Attribute4.Add("DD   Q", "Redemption/Reimbursement :  Perpetual with Call Feature");
            Attribute4.Add("DD   R", "Redemption/Reimbursement :  Perpetual with Put Feature");
            Attribute4.Add("DD   E", "Redemption/Reimbursement :  Extendible");
            Attribute4.Add("DY   B", "Form : Bearer");
            Attribute4.Add("DY   R", "Form : Registered");
            Attribute4.Add("DY   N", "Form : Bearer/Registered");
            Attribute4.Add("DY   M", "Form : Others (Misc.)");
            Attribute4.Add("DM   B", "Form : Bearer");
            Attribute4.Add("DM   R", "Form : Registered");
            Attribute4.Add("DM   N", "Form : Bearer/Registered");
            Attribute4.Add("DM   M", "Form : Others (Misc.)");
            // Each fund group, "CM" included, takes S, Q, U or Y for shares or units. Q and Y are
            // the variants whose text adds "for QI".
            Attribute4.Add("CI   S", "Security Type and Investors Restrictions : Shares");
            Attribute4.Add("CI   Q", "Security Type and Investors Restrictions : Shares for QI");
            Attribute4.Add("CI   U", "Security Type and Investors Restrictions : Units");
            Attribute4.Add("CI   Y", "Security Type and Investors Restrictions : Units for QI");
            Attribute4.Add("CH   S", "Security Type and Investors Restrictions : Shares");
            Attribute4.Add("CH   Q", "Security Type and Investors Restrictions : Shares for QI");
            Attribute4.Add("CH   U", "Security Type and Investors Restrictions : Units");
            Attribute4.Add("CH   Y", "Security Type and Investors Restrictions : Units for QI");
            Attribute4.Add("CB   S", "Security Type and Investors Restrictions : Shares");
            Attribute4.Add("CB   Q", "Security Type and Investors Restrictions : Shares for QI");
            Attribute4.Add("CB   U", "Security Type and Investors Restrictions : Units");
            Attribute4.Add("CB   Y", "Security Type and Investors Restrictions : Units for QI");
            Attribute4.Add("CE   S", "Security Type and Investors Restrictions : Shares");
            Attribute4.Add("CE   Q", "Security Type and Investors Restrictions : Shares for QI");
            Attribute4.Add("CE   U", "Security Type and Investors Restrictions : Units");
            Attribute4.Add("CE   Y", "Security Type and Investors Restrictions : Units for QI");
            Attribute4.Add("CS   S", "Security Type and Investors Restrictions : Shares");
            Attribute4.Add("CS   Q", "Security Type and Investors Restrictions : Shares for QI");
            Attribute4.Add("CS   U", "Security Type and Investors Restrictions : Units");
            Attribute4.Add("CS   Y", "Security Type and Investors Restrictions : Units for QI");
            Attribute4.Add("CF   S", "Security Type and Investors Restrictions : Shares");
            Attribute4.Add("CF   Q", "Security Type and Investors Restrictions : Shares for QI");
            Attribute4.Add("CF   U", "Security Type and Investors Restrictions : Units");
            Attribute4.Add("CF   Y", "Security Type and Investors Restrictions : Units for QI");
            Attribute4.Add("CP   S", "Security Type and Investors Restrictions : Shares");
            Attribute4.Add("CP   Q", "Security Type and Investors Restrictions : Shares for QI");
            Attribute4.Add("CP   U", "Security Type and Investors Restrictions : Units");
            Attribute4.Add("CP   Y", "Security Type and Investors Restrictions : Units for QI");
            Attribute4.Add("CM   S", "Security Type and Investors Restrictions : Shares");
            Attribute4.Add("CM   Q", "Security Type and Investors Restrictions : Shares for QI");
            Attribute4.Add("CM   U", "Security Type and Investors Restrictions : Units");
            Attribute4.Add("CM   Y", "Security Type and Investors Restrictions : Units for QI");
            Attribute4.Add("RA   B", "Form : Bearer");
            Attribute4.Add("RA   R", "Form : Registered");
            Attribute4.Add("RA   N", "Form : Bearer/Registered");
            Attribute4.Add("RA   M", "Form : Others (Misc.)");
            Attribute4.Add("RS   B", "Form : Bearer");
            Attribute4.Add("RS   R", "Form : Registered");
            Attribute4.Add("RS   N", "Form : Bearer/Registered");
            Attribute4.Add("RS   M", "Form : Others (Misc.)");
            Attribute4.Add("RP   B", "Form : Bearer");
            Attribute4.Add("RP   R", "Form : Registered");
            Attribute4.Add("RP   N", "Form : Bearer/Registered");
            Attribute4.Add("RP   M", "Form : Others (Misc.)");
            // Warrants and mini-futures end with an exercise style, using the A/E/B letters call
            // options use in Attribute1, plus M.
            Attribute4.Add("RW   A", "Exercise Option Style : American");
            Attribute4.Add("RW   E", "Exercise Option Style : European");
            Attribute4.Add("RW   B", "Exercise Option Style : Bermudan");
            Attribute4.Add("RW   M", "Exercise Option Style : Others (Misc.)");
            Attribute4.Add("RF   A", "Exercise Option Style : American");
            Attribute4.Add("RF   E", "Exercise Option Style : European");
            Attribute4.Add("RF   B", "Exercise Option Style : Bermudan");
            Attribute4.Add("RF   M", "Exercise Option Style : Others (Misc.)");
            Attribute4.Add("RD   B", "B = Bearer : Bearer");
            Attribute4.Add("RD   R", "R = Registered : Registered");
            Attribute4.Add("RD   N", "N = Bearer/Registered : Bearer/Registered");
            Attribute4.Add("RD   M", "M = Others (Misc.) : Others (Misc.)");
            // Call options end with standardized or not. "OM", both futures groups, "IT" and the
            // referential groups have only "X" here.
            Attribute4.Add("OC   S", "Standard : Standardized");
            Attribute4.Add("OC   N", "Standard : Non-Standardized");
            Attribute4.Add("OM   X", "Not appl./Undefined");
            Attribute4.Add("FF   X", "Not appl./Undefined");
            Attribute4.Add("FC   X", "Not appl./Undefined");
            // Spot foreign exchange offers only "P", physical delivery. Loan-lease offers P, C and
            // N with the futures delivery texts.
            Attribute4.Add("IF   P", "Delivery : Physical");
            Attribute4.Add("IT   X", "Not appl./Undefined");
            Attribute4.Add("LL   P", "Delivery : Physical");
            Attribute4.Add("LL   C", "Delivery : Cash");
            Attribute4.Add("LL   N", "Delivery : Non-Deliverable");
            // Repurchase agreements and securities lending give a settlement style; "F", free of
            // payment, exists only under "LS".
            Attribute4.Add("LR   D", "Delivery : Delivery versus payment");
            Attribute4.Add("LR   H", "Delivery : Hold-in-custody");
            Attribute4.Add("LR   T", "Delivery : Tri-party");
            Attribute4.Add("LS   D", "Delivery : DvP / Delivery versus payment");
            Attribute4.Add("LS   F", "Delivery : Free of payment");
            Attribute4.Add("LS   H", "Delivery : Hold-in-custody");
            Attribute4.Add("LS   T", "Delivery : Tri-party");
            Attribute4.Add("TC   X", "Not appl./Undefined");
            Attribute4.Add("TT   X", "Not appl./Undefined");
            Attribute4.Add("TR   X", "Not appl./Undefined");
            Attribute4.Add("TI   X", "Not appl./Undefined");
            Attribute4.Add("TB   X", "Not appl./Undefined");
            Attribute4.Add("TD   X", "Not appl./Undefined");
            Attribute4.Add("TM   X", "Not appl./Undefined");
            // Combined instruments end with the share groups' form letters, and "MM" has only "X".
            Attribute4.Add("MC   B", "Form : Bearer");
            Attribute4.Add("MC   R", "Form : Registered");
            Attribute4.Add("MC   N", "Form : Bearer/Registered");
            Attribute4.Add("MC   M", "Form : Others (Misc.)");
            Attribute4.Add("MM   X", "Not appl./Undefined");
            #endregion
        }
       





    }
}
