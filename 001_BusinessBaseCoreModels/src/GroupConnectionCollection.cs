/*
 * Builds a fixed table of report groups, each with a module and a comma-separated list of the
 * group names it connects to. The constructor adds 55 entries in source order: 30 for Total, 12
 * for Fund, 3 for Ledger and 10 for Service. A group name is not unique on its own: "Address
 * Information" occurs under three modules, and "Portfolio Information" and "Mirror Booking
 * Information" under two each. GroupName and Module together are unique, so a lookup needs both to
 * be sure of its entry. An empty ConnectedGroups string marks a group with no connections.
 */
using System;
using System.Collections.Generic;


namespace BusinessBaseCore.Models
{
    public class GroupConnectionCollection
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the list exists when the Add
        /// calls start, and each instance gets its own list.
        /// </summary>
        public IList<GroupConnection> GroupConnectionList = new List<GroupConnection>();

        /// <summary>
        /// Entries are appended in the order written, so list order groups them by module: indexes
        /// 0 to 29 are Total, 30 to 41 Fund, 42 to 44 Ledger and 45 to 54 Service.
        /// </summary>
        public GroupConnectionCollection()
        {
            // ConnectedGroups is "" here. Splitting that string on commas gives one empty string,
            // not an empty array, so code that splits it has to handle that case.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Address Information", ConnectedGroups = "", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Portfolio Information", ConnectedGroups = "", Module = Modules.Total });
            // Names in ConnectedGroups are separated by bare commas with no spaces, so each split
            // piece matches a GroupName exactly. Trade lists Position Information, and Position
            // (further down) lists Trade Information, so following connections recursively can
            // loop back to the start.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Trade Information", ConnectedGroups = "Position Information,Transaction Information,Address Information,Portfolio Information,Currency Information,Instrument Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Currency Information", ConnectedGroups = "", Module = Modules.Total });
            // Graph Amount and Graph Change connect to the same three groups, while Graph Rate,
            // between them, connects to none.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Graph Amount Information", ConnectedGroups = "Address Information,Portfolio Information,Currency Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Graph Rate Information", ConnectedGroups = "", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Graph Change Information", ConnectedGroups = "Address Information,Portfolio Information,Currency Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "TWR Information", ConnectedGroups = "Address Information,Portfolio Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "History Information", ConnectedGroups = "", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Future Information", ConnectedGroups = "Address Information,Portfolio Information,Currency Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Index Information", ConnectedGroups = "Address Information,Portfolio Information,Currency Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Limits Information", ConnectedGroups = "Address Information,Portfolio Information,Currency Information", Module = Modules.Total });
            // This entry names Instrument Information, which is added later in the list, so
            // connected names can refer forward. Resolving them needs the whole list to be built
            // first.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Transaction Information", ConnectedGroups = "Address Information,Portfolio Information,Currency Information,Instrument Information", Module = Modules.Total });
            // Position connects to Trade and Transaction, and Transaction in turn connects to four
            // groups. A transitive walk from Position therefore reaches Address, Portfolio,
            // Currency and Instrument by more than one path.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Position Information", ConnectedGroups = "Trade Information,Transaction Information,Address Information,Portfolio Information,Currency Information,Instrument Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Periodic Performance Information", ConnectedGroups = "Address Information,Portfolio Information,Currency Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Performance Investor Information", ConnectedGroups = "Address Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Performance Symbol Information", ConnectedGroups = "Address Information,Stock Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "ProReport Information", ConnectedGroups = "Address Information", Module = Modules.Total });
            // This Total entry connects to three groups, and the Fund entry of the same name
            // connects only to Address Information. A search by name alone finds this one first,
            // at index 18.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Mirror Booking Information", ConnectedGroups = "Address Information,Currency Information,Portfolio Information", Module = Modules.Total });
            // Hedge Position has the same six connections as Trade Information, apart from the
            // first name, which is Position Information rather than Trade Information.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Hedge Position Information", ConnectedGroups = "Position Information,Transaction Information,Address Information,Portfolio Information,Currency Information,Instrument Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Security Finance Investor Information", ConnectedGroups = "Address Information", Module = Modules.Total });
            // Security Finance Symbol connects to Security Finance Investor, which itself connects
            // to Address Information, so the chain is two levels deep.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Security Finance Symbol Information", ConnectedGroups = "Address Information,Security Finance Investor Information,Instrument Information", Module = Modules.Total });
            // Instrument Information has no connections of its own, yet several entries before and
            // after it name it.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Instrument Information", ConnectedGroups = "", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Bonds Event Information", ConnectedGroups = "Instrument Information", Module = Modules.Total });
            // Tax Position, Tax Realisation and Tax Buy list the same three connections. Tax
            // Account lists only the first two of them.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Tax Position Information", ConnectedGroups = "Instrument Information,Address Information,Batch Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Tax Realisation Information", ConnectedGroups = "Instrument Information,Address Information,Batch Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Tax Account Information", ConnectedGroups = "Instrument Information,Address Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Tax Buy Information", ConnectedGroups = "Instrument Information,Address Information,Batch Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Report Dates Information", ConnectedGroups = "Address Information", Module = Modules.Total });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Tax Values Information", ConnectedGroups = "Address Information", Module = Modules.Total });
            // This is the first Fund entry. Fund Information has no connections of its own, and
            // seven of the Fund entries after it name it.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Fund Information", ConnectedGroups = "", Module = Modules.Fund });
            // "Transaction Fund Information" and "Fund Transaction Information" are two distinct
            // names with different connections, so the word order matters in any match.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Transaction Fund Information", ConnectedGroups = "Fund Information,Address Information,Portfolio Information", Module = Modules.Fund });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Fund Transaction Information", ConnectedGroups = "Fund Information", Module = Modules.Fund });
            // The Fund entries name Address Information and Portfolio Information, but the Fund
            // module has no entry of either name. Those names exist only under Total, Ledger and
            // Service.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Investor Information", ConnectedGroups = "Address Information", Module = Modules.Fund });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Dealer Information", ConnectedGroups = "Address Information", Module = Modules.Fund });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Total Overview Information", ConnectedGroups = "Address Information,Portfolio Information", Module = Modules.Fund });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Realized Information", ConnectedGroups = "Fund Information,Address Information,Portfolio Information", Module = Modules.Fund });
            // Same name as the Total entry at index 18. Its Module is Fund and its only connection
            // is Address Information.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Mirror Booking Information", ConnectedGroups = "Address Information", Module = Modules.Fund });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Daily Fee Information", ConnectedGroups = "Fund Information", Module = Modules.Fund });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Status Report Information", ConnectedGroups = "Fund Information,Address Information,Portfolio Information", Module = Modules.Fund });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Daily Interest Information", ConnectedGroups = "Fund Information", Module = Modules.Fund });
            GroupConnectionList.Add(new GroupConnection { GroupName = "NAV Information", ConnectedGroups = "Fund Information", Module = Modules.Fund });
            //Ledger
            GroupConnectionList.Add(new GroupConnection { GroupName = "Address Information", ConnectedGroups = "", Module = Modules.Ledger });
            // Ledger Information connects to the Ledger module's own Address Information entry,
            // added just before it.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Ledger Information", ConnectedGroups = "Address Information", Module = Modules.Ledger });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Ledger Account Information", ConnectedGroups = "", Module = Modules.Ledger });
            //Service
            GroupConnectionList.Add(new GroupConnection { GroupName = "Address Information", ConnectedGroups = "", Module = Modules.Service });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Memo Information", ConnectedGroups = "Address Information", Module = Modules.Service });
            // Service uses the name "Currency2 Information", so a match on "Currency Information"
            // finds only the Total entry.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Currency2 Information", ConnectedGroups = "", Module = Modules.Service });
            // The second "Portfolio Information" entry. It is told apart from the Total one only
            // by its Module.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Portfolio Information", ConnectedGroups = "", Module = Modules.Service });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Category Information", ConnectedGroups = "", Module = Modules.Service });
            // Both names connected here belong to entries added earlier in the Service block.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Address Category Information", ConnectedGroups = "Address Information,Category Information", Module = Modules.Service });
            GroupConnectionList.Add(new GroupConnection { GroupName = "MarketModel Information", ConnectedGroups = "Address Information", Module = Modules.Service });
            GroupConnectionList.Add(new GroupConnection { GroupName = "Address Change Information", ConnectedGroups = "", Module = Modules.Service });
            // Category Change has the same two connections as Address Category, while Address
            // Change, just above, has none.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Category Change Information", ConnectedGroups = "Address Information,Category Information", Module = Modules.Service });
            // Import Files Information is the last entry, at index 54, and has no connections.
            GroupConnectionList.Add(new GroupConnection { GroupName = "Import Files Information", ConnectedGroups = "", Module = Modules.Service });
        }
    }
}
