/*
 * Reads settings and command-line switches into the shared StartParameters. It queries the
 * instrument and transaction tables to decide which symbols need prices and turns each into a
 * provider quote code, calls a web quote API for search and summary data, and tags instruments
 * with a link type. It also builds two XML export files. The query and lookup methods read the
 * StartParameters values that InitializeStartParameters fills, so it needs to run before them.
 * During a price run, AddXMLInfo collects each history row and its export instrument (through
 * AddInstrumentPB) in the lists of Program.commonMarketDataRep, and CreateXMLFiles later writes
 * those lists out.
 */
using System.Data;
using BusinessBaseCore.Models;
using CommonUtilsCore;
using DatabaseDefinitionCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using RestSharp;
using System.Reflection;
using System.Globalization;
using System.Xml.Serialization;

namespace MarketDataProviderCore
{
    /// <summary>
    /// Holds per-run caches for the XML export and reads and writes the shared static
    /// StartParameters and Program.Configuration, so changes made here are seen by every other user
    /// of those statics.
    /// </summary>
    public class CommonMarketDataRepository : LoggerUtils
    {
        /// <summary>
        /// Instrument rows loaded by AddInstrumentPB, one per symbol looked up; CreateXMLFiles uses
        /// them to link each history row's Symbol back to its ISIN, exchange code and currency.
        /// </summary>
        public IList<Instruments> tazInstruments = new List<Instruments>();
        /// <summary>
        /// Export instruments kept unique by the triple VP_NO, TS_EXCH_ID and ISO_CURR;
        /// AddInstrumentPB skips a second instrument with the same triple, so the first history row
        /// seen sets its prices.
        /// </summary>
        public IList<InstrumentPB> pbInstruments = new List<InstrumentPB>();
        /// <summary>
        /// History rows appended by AddXMLInfo in arrival order; CreateXMLFiles turns each one into
        /// a separate entry in the history file.
        /// </summary>
        public IList<History> historicRates = new List<History>();

        /// <summary>
        /// Loads configuration only when the static Program.Configuration is still null, so the
        /// first instance reads the file and later instances reuse that result.
        /// </summary>
        public CommonMarketDataRepository()
        {
            if (Program.Configuration == null)
            {
                Console.WriteLine("CommonMarketDataRepository : var builder = new ConfigurationBuilder().AddJsonFile('appsettings.json');");
                // The JSON file is added as required, so Build throws if the file is missing from
                // the working directory.
                var builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
                Console.WriteLine("CommonMarketDataRepository : Program.Configuration = builder.Build();");
                Program.Configuration = builder.Build();
            }
        } //Constructor

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling each apostrophe; null
        /// becomes an empty string. Example: O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string? value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Fills StartParameters in three passes: values from configuration, then command-line
        /// switches that override them, then a default link-type filter when no symbol filter was
        /// set. Switches can only turn flags on, never off.
        /// </summary>
        public void InitializeStartParameters(string[] args)
        {
            // SymbolCriteria is the SQL fragment that GetInstrumentsRecords appends to its WHERE
            // clause; each filter written here begins with " AND ".
            StartParameters.SymbolCriteria = "";
            // Forward slashes in the installation path are turned into backslashes.
            StartParameters.GarrofenPath = Program.Configuration.GetValue<string>("MarketDataProvider:GarrofenPath").Replace("/", @"\");
            StartParameters.IncludeCurrency = Program.Configuration.GetValue<bool>("MarketDataProvider:IncludeCurrency");
            StartParameters.PricesFromLast = Program.Configuration.GetValue<bool>("MarketDataProvider:PricesFromLast");
            StartParameters.UpdateInstruments = Program.Configuration.GetValue<bool>("MarketDataProvider:UpdateInstruments");
            StartParameters.WriteXMLFiles = Program.Configuration.GetValue<bool>("MarketDataProvider:WriteXMLFiles");
            StartParameters.InstrumentXMLPath = Program.Configuration.GetValue<string>("MarketDataProvider:InstrumentXMLPath");
            StartParameters.HistoryXMLPath = Program.Configuration.GetValue<string>("MarketDataProvider:HistoryXMLPath");
            StartParameters.RunSilent = Program.Configuration.GetValue<bool>("MarketDataProvider:RunSilent");
            StartParameters.SymbolList = Program.Configuration.GetValue<string>("MarketDataProvider:SymbolList");
            StartParameters.ResetRICCodes = Program.Configuration.GetValue<bool>("MarketDataProvider:ResetRICCodes");
            StartParameters.DoNotOverwriteHistoricPrices = Program.Configuration.GetValue<bool>("MarketDataProvider:DoNotOverwriteHistoricPrices");
            //---------Millistream parameters----------------

            StartParameters.UseMillistream = Program.Configuration.GetValue<bool>("MarketDataProvider:Millistream:UseMillistream");
            StartParameters.SetMillistreamCode = Program.Configuration.GetValue<bool>("MarketDataProvider:Millistream:SetMillistreamCode");
            StartParameters.MillistreamPassword = Program.Configuration.GetValue<string>("MarketDataProvider:Millistream:MillistreamPassword");
            StartParameters.MillistreamUser = Program.Configuration.GetValue<string>("MarketDataProvider:Millistream:MillistreamUser");
            StartParameters.MillistreamDomain = Program.Configuration.GetValue<string>("MarketDataProvider:Millistream:MillistreamDomain");
            StartParameters.MillistreamPort = Program.Configuration.GetValue<string>("MarketDataProvider:Millistream:MillistreamPort");
            // When the key is absent, the URL becomes an empty string instead of null.
            StartParameters.MillistreamUrl = Program.Configuration.GetValue<string>("MarketDataProvider:Millistream:MillistreamUrl") ?? "";
            //---------RapidAPI parameters--------------

            StartParameters.UseRapidAPI = Program.Configuration.GetValue<bool>("MarketDataProvider:RapidAPI:UseRapidAPI");
            StartParameters.SetRapidAPICode = Program.Configuration.GetValue<bool>("MarketDataProvider:RapidAPI:SetRapidAPICode");
            StartParameters.RapidAPIKey = Program.Configuration.GetValue<string>("MarketDataProvider:RapidAPI:RapidAPIKey");
            // The two RapidAPI URLs, and the Yahoo URL below, fall back to a fixed base address
            // when their key is absent from configuration.
            StartParameters.RapidAPIQuoteUrl = Program.Configuration.GetValue<string>("MarketDataProvider:RapidAPI:RapidAPIQuoteUrl") ?? "https://yahoo-finance15.p.rapidapi.com";
            StartParameters.RapidAPIStockUrl = Program.Configuration.GetValue<string>("MarketDataProvider:RapidAPI:RapidAPIStockUrl") ?? "https://apidojo-yahoo-finance-v1.p.rapidapi.com";
            //---------Yahoo parameters---------------

            StartParameters.UseYahoo = Program.Configuration.GetValue<bool>("MarketDataProvider:Yahoo:UseYahoo");
            StartParameters.YahooKey = Program.Configuration.GetValue<string>("MarketDataProvider:Yahoo:YahooKey");
            StartParameters.YahooUrl = Program.Configuration.GetValue<string>("MarketDataProvider:Yahoo:YahooUrl") ?? "https://yfapi.net";
            StartParameters.SetYahooCode = Program.Configuration.GetValue<bool>("MarketDataProvider:Yahoo:SetYahooCode");
            // This value replaces the empty criteria set at the top; a configured symbol list is
            // then appended to it.
            StartParameters.SymbolCriteria = Program.Configuration.GetValue<string>("MarketDataProvider:SymbolCriteria");

            // Dates in configuration use the day.month.year pattern; an empty or unparsable start
            // date falls back to a fixed default start.
            if (Program.Configuration["StartDate"] == "")
                StartParameters.StartDate = new DateTime(1990, 1, 1);
            else
            {
                if (DateTime.TryParseExact(Program.Configuration.GetValue<string>("MarketDataProvider:StartDate"), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date1))
                {
                    StartParameters.StartDate = date1;
                }
                else
                    StartParameters.StartDate = new DateTime(1990, 1, 1);
            }

            // An empty or unparsable end date falls back to today's date without a time part.
            if (Program.Configuration["EndDate"] == "")
                StartParameters.EndDate = DateTime.Now.Date;
            else
            {
                if (DateTime.TryParseExact(Program.Configuration.GetValue<string>("MarketDataProvider:EndDate"), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date1))
                {
                    StartParameters.EndDate = date1;
                }
                else
                    StartParameters.EndDate = DateTime.Now.Date;
            }

            // Turns a configured list such as "EQNR;DNB" into " AND Symbol IN ('EQNR','DNB')":
            // semicolons become commas, each entry is quoted through SqlText, and the quoted
            // entries are joined with commas.
            if (StartParameters.SymbolList != "")
            {
                string symbolList = StartParameters.SymbolList;
                symbolList = symbolList.Replace(";", ",");
                // Empty entries are kept, so "A,,B" yields 'A','','B'.
                symbolList = string.Join("','", symbolList.Split(',').Select(s => SqlText(s)));
                symbolList = "'" + symbolList;
                symbolList += "'";
                // Appends to the configured SymbolCriteria, whereas the SymbolList switch below
                // replaces the criteria outright.
                StartParameters.SymbolCriteria = StartParameters.SymbolCriteria + " AND Symbol IN (" + symbolList + ")";
            }
            // Get startup parameters for running as console
            if (args != null && args.Length > 0)
            {
                // Switches are matched exactly and case-sensitively, except the Millistream and
                // RapidAPIKey value switches, which ignore case.
                foreach (var argument in args)
                {
                    // All forward slashes are removed, so "/RunSilent" matches "RunSilent"; this
                    // also strips slashes from any value given after "=".
                    var arg = argument.Replace("/", "");
                    // An argument with a backslash anywhere after its first character is taken as
                    // the application path; such an argument can still match the checks below.
                    if (arg.IndexOf(@"\") > 0)
                    {
                        DatabaseHandler.StartParameters.ApplicationPath = arg;
                    }

                    if (arg == "IncludeCurrency")
                        StartParameters.IncludeCurrency = true;
                    if (arg == "PricesFromLast")
                        StartParameters.PricesFromLast = true;
                    if (arg == "UpdateInstruments")
                        StartParameters.UpdateInstruments = true;
                    if (arg == "WriteXMLFiles")
                        StartParameters.WriteXMLFiles = true;
                    // These two switches set the XML folder to an empty string, so Path.Combine in
                    // CreateXMLFiles resolves the file names against the working directory.
                    if (arg == "InstrumentXMLPath")
                        StartParameters.InstrumentXMLPath = @"";
                    if (arg == "HistoryXMLPath")
                        StartParameters.HistoryXMLPath = @"";
                    if (arg == "RunSilent")
                        StartParameters.RunSilent = true;
                    if (arg == "SetYahooCode")
                        StartParameters.SetYahooCode = true;
                    if (arg == "SetRapidAPICode")
                        StartParameters.SetRapidAPICode = true;
                    if (arg == "SetMillistreamCode")
                        StartParameters.SetMillistreamCode = true;
                    if (arg == "UseYahoo")
                        StartParameters.UseYahoo = true;
                    if (arg == "UseRapidAPI")
                        StartParameters.UseRapidAPI = true;
                    if (arg == "UseMillistream")
                        StartParameters.UseMillistream = true;
                    if (arg == "ResetRICCodes")
                        StartParameters.ResetRICCodes = true;
                    if (arg == "DoNotOverwriteHistoricPrices")
                        StartParameters.DoNotOverwriteHistoricPrices = true;

                    // The text after the first "=" is passed to Parse.ParseDate with the format
                    // string shown.
                    if (arg.StartsWith("StartDate="))
                    {
                        arg = arg.Substring(arg.IndexOf("=") + 1);
                        StartParameters.StartDate = Parse.ParseDate(arg, "mm.DD.yyyy");
                    }
                    if (arg.StartsWith("EndDate="))
                    {
                        arg = arg.Substring(arg.IndexOf("=") + 1);
                        StartParameters.EndDate = Parse.ParseDate(arg, "mm.DD.yyyy");
                    }
                    // Value switches keep everything after the first "=", so a value that itself
                    // contains "=" is kept whole.
                    if (arg.StartsWith("MillistreamUser=", StringComparison.OrdinalIgnoreCase))
                    {
                        arg = arg.Substring(arg.IndexOf("=") + 1);
                        StartParameters.MillistreamUser = arg;
                    }
                    if (arg.StartsWith("MillistreamPassword=", StringComparison.OrdinalIgnoreCase))
                    {
                        arg = arg.Substring(arg.IndexOf("=") + 1);
                        StartParameters.MillistreamPassword = arg;
                    }
                    if (arg.StartsWith("MillistreamDomain=", StringComparison.OrdinalIgnoreCase))
                    {
                        arg = arg.Substring(arg.IndexOf("=") + 1);
                        StartParameters.MillistreamDomain = arg;
                    }
                    if (arg.StartsWith("MillistreamPort=", StringComparison.OrdinalIgnoreCase))
                    {
                        arg = arg.Substring(arg.IndexOf("=") + 1);
                        StartParameters.MillistreamPort = arg;
                    }
                    if (arg.StartsWith("RapidAPIKey=", StringComparison.OrdinalIgnoreCase))
                    {
                        arg = arg.Substring(arg.IndexOf("=") + 1);
                        StartParameters.RapidAPIKey = arg;
                    }
                    // Builds the same quoted IN list as the configured SymbolList, but assigns it,
                    // discarding any criteria set earlier from configuration.
                    if (arg.StartsWith("SymbolList") && arg.Contains("="))
                    {
                        arg = arg.Substring(arg.IndexOf("=") + 1);
                        arg = arg.Replace(";", ",");
                        arg = string.Join("','", arg.Split(',').Select(s => SqlText(s)));
                        arg = "'" + arg;
                        arg += "'";
                        if (arg != "")
                            StartParameters.SymbolCriteria = " AND Symbol IN (" + arg + ")";
                    }
                }
            }

            // Only when no symbol criteria exist yet, each provider that is in use and not in its
            // Set…Code mode adds its name to a link-type list. For example, UseYahoo and
            // UseRapidAPI both on, with neither Set flag, give 'Yahoo','RapidAPI', followed by a
            // trailing comma.
            string linkTypes = "";
            if (StartParameters.SymbolCriteria == "" && !StartParameters.SetYahooCode && StartParameters.UseYahoo)
            {
                linkTypes += "'Yahoo',";
            }
            if (StartParameters.SymbolCriteria == "" && !StartParameters.SetMillistreamCode && StartParameters.UseMillistream)
            {
                linkTypes += "'Millistream',";
            }
            if (StartParameters.SymbolCriteria == "" && !StartParameters.SetRapidAPICode && StartParameters.UseRapidAPI)
            {
                linkTypes += "'RapidAPI',";
            }
            // The trailing comma is dropped through Parse.LeftBut, and the list becomes " AND
            // LinkType IN (...)". A single provider yields the exact one-type form that
            // GetIgnorePosCrit treats as "no symbol filter".
            if (linkTypes != "")
            {
                linkTypes = Parse.LeftBut(linkTypes, 1);
                StartParameters.SymbolCriteria = " AND LinkType IN (" + linkTypes + ")";
            }
        }

        /// <summary>
        /// Returns a new list with the three provider names on each call, so callers may change it
        /// freely.
        /// </summary>
        public IEnumerable<string> GetProviders()
        {
            List<string> providers = new List<string>()
            {
                "Millistream",
                "RapidAPI",
                "Yahoo"
            };

            return providers;
        }

        public Dictionary<string, string> GetValuationMethods()
        {
            // Keys come from the ValuationMethods constants; two constants with the same value
            // would make this initializer throw.
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { ValuationMethods.QMP, "Quoted market price" },
                { ValuationMethods.QMPS, "Quoted market price for similar assets" },
                { ValuationMethods.AVM, "Alternative valuation methods" },
                { ValuationMethods.AEM, "Adjusted equity methods" },
                { ValuationMethods.IEM, "IFRS equity method" }
            };
            return values;
        }
        /// <summary>
        /// Sends a search request for the text to the autocomplete endpoint under
        /// StartParameters.YahooUrl, with fixed region and language parameters and the key in a
        /// header. Returns the parsed result list.
        /// </summary>
        public List<YahooSearchResult>? GetInstrumentsFromWeb(string searchText)
        {
            try
            {
                string url = StartParameters.YahooUrl + "/v6/finance/autocomplete";

                var client = new RestClient(url);
                var request = new RestRequest(url, Method.Get);
                request.AddParameter("region", "NO");
                request.AddParameter("lang", "no");
                request.AddParameter("query", searchText);
                request.AddHeader("accept", "application/json");
                request.AddHeader("x-api-key", StartParameters.YahooKey);

                RestResponse response = client.Execute(request);

                // Null content, invalid JSON or a missing ResultSet all throw here; the catch
                // below turns them into an empty list.
                var result = (YahooSearch?)JsonConvert.DeserializeObject<YahooSearch>(response.Content!)!;
                return result!.ResultSet!.Result;
            }
            catch (Exception ex)
            {
                // Any failure is logged and an empty list is returned, so callers cannot tell a
                // failed call from a search with no hits.
                WriteLine("Error in GetYahooSearchResult:" + ex.Message + ", " + ex.InnerException);
                return new List<YahooSearchResult>();
            }
        }

        /// <summary>
        /// Fetches the summary for one symbol through the shared repository instance and returns
        /// its first result. An empty object is returned when there is no summary or when anything
        /// throws.
        /// </summary>
        public YahooQuoteResult? GetInstrumentFromWeb(string yahooSymbol)
        {
            try
            {
                // Creates the shared instance on first use; its constructor loads configuration if
                // that has not happened yet.
                if (Program.commonMarketDataRep == null)
                    Program.commonMarketDataRep = new();    
                YahooQuoteSummary? quoteSummary = Program.commonMarketDataRep.GetYahooQuoteSummary(yahooSymbol);
                // GetYahooQuoteSummary returns an empty object on failure, so a null quoteSummary
                // here marks a failed or empty response. A null result from it throws instead and
                // is caught.
                if (quoteSummary!.quoteSummary != null)
                {
                    // Indexing an empty result list throws, which the catch below turns into an
                    // empty object.
                    return quoteSummary!.quoteSummary.result![0]!;
                }

                return new();
            }
            catch (Exception ex)
            {
                WriteLine("Error in GetYahooSearchResult:" + ex.Message + ", " + ex.InnerException);
                return new();
            }
        }
        /// <summary>
        /// Requests the named summary modules for one symbol from the quoteSummary endpoint and
        /// deserializes the whole response. On any exception it returns a new empty object rather
        /// than null.
        /// </summary>
        public YahooQuoteSummary? GetYahooQuoteSummary(string symbol)
        {
            try
            {
                string url = StartParameters.YahooUrl + "/v11/finance/quoteSummary/" + symbol;

                var client = new RestClient(url);
                var request = new RestRequest(url, Method.Get);
                request.AddParameter("region", "NO");
                request.AddParameter("lang", "no");
                // The module list sets which sections appear in the response, such as price,
                // quoteType and esgScores; a section left out here is absent from the deserialized
                // object.
                request.AddParameter("modules", "summaryDetail,fundProfile,assetProfile,institutionOwnership,fundOwnership,price,quoteType,esgScores");
                request.AddHeader("accept", "application/json");
                request.AddHeader("x-api-key", StartParameters.YahooKey);

                RestResponse response = client.Execute(request);

                // An empty response body can deserialize to null, which is returned to the caller
                // as is.
                YahooQuoteSummary? result = (YahooQuoteSummary?)JsonConvert.DeserializeObject<YahooQuoteSummary>(response.Content!)!;
                return result;
            }
            catch (Exception ex)
            {
                WriteLine("Error in GetYahooQuoteSummary:" + ex.Message + ", " + ex.InnerException);
                return new();
            }
        }
        /// <summary>
        /// Selects one row per distinct instrument in the Stocks, Bonds, Derivat or Index modules
        /// that is an index or has any transaction, unless GetIgnorePosCrit lifts that condition.
        /// Instruments expiring before the cut-off date are left out, and the result is narrowed by
        /// SymbolCriteria or by link type.
        /// </summary>
        public DataTable GetInstrumentsRecords(string linkType)
        {
            // The cut-off is the last day of the year two years back: run any day of year Y,
            // instruments with an expiry on or before December 31 of Y-2 are excluded.
            DateTime limitDate = new DateTime(DateTime.Now.Year - 2, 12, 31);

            WriteLine(DateTime.Now.ToString("g") + " : Updating market rates with Link Type " + linkType + " in Garrofen installation at " + StartParameters.GarrofenPath);
            WriteLine("Finding symbols to update...");
            // When "OR 1=1" is returned, it is placed inside the index-or-has-transactions group,
            // making that whole group true, so every instrument in the four modules passes it.
            string ignorePosCrit = GetIgnorePosCrit(linkType);
            WriteLine("Adding position criteria : " + ignorePosCrit);
            string sqlStr = "SELECT DISTINCT Instruments.Symbol,Instruments.Module,Instruments.ISIN,Instruments.CurrencyCode,Instruments.Country,Instruments.RICCode,Instruments.ExchangeCode " +
                "FROM Instruments " +
                "WHERE " +
                "(Instruments.Module IN ('Stocks','Bonds','Derivat','Index')) " +
                "AND (Instruments.Sector IN ('Indeks','Index') OR Instruments.Module='Index' OR EXISTS (SELECT TOP 1 Transactions.Symbol FROM Transactions WHERE Transactions.Symbol=Instruments.Symbol)" + ignorePosCrit + ") " +
                "AND (Instruments.ExpiryDate IS NULL OR Instruments.ExpiryDate>" + Parse.ParseToDatabaseDate(limitDate) + ")";
            // Criteria not already starting with " AND " (compared ignoring case) get one
            // prepended, so plain conditions from configuration also fit.
            if (StartParameters.SymbolCriteria != "")
            {
                if (!StartParameters.SymbolCriteria.ToUpper().StartsWith(" AND "))
                    sqlStr = sqlStr + " AND ";
                sqlStr = sqlStr + StartParameters.SymbolCriteria;
            }
            // Without any criteria, only instruments that are unlinked or already linked to this
            // link type are selected; the IS NULL test is needed because an equality test never
            // matches NULL.
            if (StartParameters.SymbolCriteria == "")
            {
                sqlStr += " AND (LinkType='' OR LinkType IS NULL OR LinkType='" + SqlText(linkType) + "')";
            }
            return DatabaseHandler.Databases.TotalBase.OpenDataTable(sqlStr);
        }
        /// <summary>
        /// Returns "OR 1=1", which drops the need for a transaction, whenever some symbol criteria
        /// are set other than exactly " AND LinkType='&lt;linkType&gt;'" or the
        /// " AND LinkType IN ('&lt;linkType&gt;')" that InitializeStartParameters writes. Returns an
        /// empty string when there are no criteria or only that single-type filter.
        /// </summary>
        public string GetIgnorePosCrit(string linkType)
        {
            // The two compared forms must match exactly and case-sensitively; for example " AND
            // LinkType IN ('Yahoo','RapidAPI')" with linkType Yahoo counts as a symbol filter and
            // yields "OR 1=1".
            string ignorePosCrit = "";
            // Cannot ignore position if symbol list or symbol criteria is given
            if (StartParameters.SymbolCriteria != " AND LinkType='" + linkType + "'" && StartParameters.SymbolCriteria != " AND LinkType IN ('" + linkType + "')")
            {
                // Empty criteria keep the position requirement, so only indexes and instruments
                // with transactions are considered.
                if (StartParameters.SymbolCriteria != "")
                    ignorePosCrit = "OR 1=1";
            }
            return ignorePosCrit;
        }
        /// <summary>
        /// Builds the quote codes to request for one link type. symbolCodeList holds unique codes,
        /// currencyCodeList holds the currencies added, and symbolGarrofenYahoo maps each local
        /// symbol or currency code to its quote code. Each instrument from GetInstrumentsRecords is
        /// kept if it has a position, is an index, or the position rule is lifted.
        /// </summary>
        public void GetSymbolsToUpdateFromYahoo(string linkType, out List<string> symbolCodeList, out List<string> currencyCodeList, out Dictionary<string, string> symbolGarrofenYahoo, string baseCurrency)
        {
            // The outputs are created before the try, so callers always get non-null collections,
            // even when the scan fails part way.
            symbolCodeList = new List<string>();
            currencyCodeList = new List<string>();
            symbolGarrofenYahoo = new Dictionary<string, string>();

            try
            {
                int u = 0;
                string ignorePosCrit = GetIgnorePosCrit(linkType);
                DataTable dtInstr = GetInstrumentsRecords(linkType);

                // A null or empty table only logs a hint; the outputs stay empty.
                if (dtInstr != null && dtInstr.Rows.Count > 0)
                {
                    e.ProgressMax = dtInstr.Rows.Count;
                    string logInfo = "Creating list of symbols with position to update (" + dtInstr.Rows.Count.ToString() + " tazInstruments found)...";
                    CommonUtilsCore.GlobalLog.StaticLog.Log(logInfo, CommonUtilsCore.Logger.LogLevel.Debug, "UpdateHistoricPrice");
                    WriteLine(logInfo);
                    foreach (DataRow dtRow in dtInstr.Rows)
                    {
                        u++;
                        e.ProgressValue = u;
                        string Symbol = dtRow["Symbol"].ToString();
                        string tazModule = dtRow["Module"].ToString();
                        string currencyCode = dtRow["CurrencyCode"].ToString();
                        string country = dtRow["Country"].ToString();
                        string ISIN = dtRow["ISIN"].ToString();
                        string yahooCode = dtRow["RICCode"].ToString();
                        string rticCode = yahooCode;
                        // The SQL already limits rows to these four modules, so this test passes
                        // for every returned row.
                        if (tazModule == Modules.Stocks || tazModule == Modules.Bonds || tazModule == Modules.Derivat || tazModule == Modules.Index)
                        {
                            // The position is the sum of Number over the symbol's transactions,
                            // excluding rows whose TransnumberBuy is -999; a missing sum is read
                            // as zero.
                            decimal totalPos = Parse.ParseDecimal(DatabaseHandler.Databases.TotalBase.FinnFeltVerdi("Transactions", "Symbol='" + SqlText(Symbol) + "' AND TransnumberBuy<>-999", "Sum(Number) TotPos", "TotPos")?.ToString() ?? "0");
                            // Positions within 0.01 of zero count as closed; for example, a net of
                            // 0.005 shares is skipped unless the instrument is an index or
                            // positions are ignored.
                            if (Math.Abs(totalPos) > (decimal)0.01 || ignorePosCrit != "" || tazModule == Modules.Index)
                            {
                                // A stored RICCode that already contains a dot is used unchanged;
                                // otherwise a code is built from a two-letter market prefix
                                // (preDot) and a base code, then given a market suffix.
                                if (!rticCode.Contains('.'))
                                {
                                    string preDot = "";
                                    // preDot comes from the first two letters of a symbol shaped
                                    // like "SE.VOLV" (unless it starts with "EU"), else from the
                                    // ISIN's first two letters when the ISIN is longer than 7
                                    // characters. Failing both, it is the text before the symbol's
                                    // first dot, or "NO" when the symbol has no dot.
                                    if (Symbol.Length > 2 && Symbol.Substring(2, 1) == "." && Parse.Left(Symbol, 2) != "EU")
                                    {
                                        preDot = Symbol[..2].ToUpper();
                                    }
                                    else if (ISIN.Length > 7)
                                        preDot = ISIN[..2].ToUpper();
                                    else if (Symbol.IndexOf('.') >= 0)
                                        preDot = Symbol[..Symbol.IndexOf('.')];
                                    else
                                        preDot = "NO";

                                    // The base code is the stored RICCode when present, otherwise
                                    // the part of the symbol after its first dot, otherwise the
                                    // whole symbol; for "SE.VOLV B" this gives "VOLV B".
                                    if (yahooCode != "")
                                        rticCode = yahooCode;
                                    else if (Symbol.IndexOf('.') >= 0)
                                        rticCode = Symbol[(Symbol.IndexOf('.') + 1)..];
                                    else
                                        rticCode = Symbol;
                                    string railsCode;
                                    // The suffix is first looked up in CountryCodes by StockCode
                                    // equal to preDot, or by country name for symbols starting
                                    // with "EU"; an empty result falls back to a lookup by country
                                    // name.
                                    if (Parse.Left(Symbol, 2) != "EU")
                                        railsCode = DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("CountryCodes", "StockCode='" + SqlText(preDot) + "'", "YahooCode")?.ToString() ?? "";
                                    else
                                        railsCode = DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("CountryCodes", "Country='" + SqlText(country) + "'", "YahooCode")?.ToString() ?? "";

                                    if (railsCode == "")
                                    {
                                        railsCode = DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("CountryCodes", "Country='" + SqlText(country) + "'", "YahooCode")?.ToString() ?? "";
                                    }
                                    // When neither lookup gives a suffix, a fixed table maps
                                    // preDot to one. Later matches overwrite earlier ones, and
                                    // prefixes not listed leave the suffix empty.
                                    if (preDot != "" && railsCode == "")
                                    {
                                        if (preDot == "NO")
                                            railsCode = "OL";
                                        // Because && binds tighter than ||, any instrument whose
                                        // ISIN starts with "SE" gets "ST" here, whatever its
                                        // preDot, unless a later line for that preDot overrides
                                        // it. "SE" with a country other than Sweden and a
                                        // non-Swedish ISIN gets "SW".
                                        if (preDot == "SE" && country == "Sweden" || Parse.Left(ISIN ?? "",2)=="SE")
                                            railsCode = "ST";
                                        else if (preDot == "SE")
                                            railsCode = "SW";
                                        if (preDot == "SS")
                                            railsCode = "ST";
                                        if (preDot == "FI")
                                            railsCode = "HE";
                                        if (preDot == "FH")
                                            railsCode = "HE";
                                        if (preDot == "DK")
                                            railsCode = "CO";
                                        if (preDot == "DC")
                                            railsCode = "CO";
                                        if (preDot == "GB")
                                            railsCode = "L";
                                        if (preDot == "UK")
                                            railsCode = "L";
                                        if (preDot == "LN")
                                            railsCode = "L";
                                        if (preDot == "JP")
                                            railsCode = "T";
                                        if (preDot == "JT")
                                            railsCode = "T";
                                        if (preDot == "FR")
                                            railsCode = "PA";
                                        if (preDot == "GY")
                                            railsCode = "DE";
                                        if (preDot == "SP")
                                            railsCode = "SI";
                                        if (preDot == "HK")
                                            railsCode = "HK";
                                        if (preDot == "GF")
                                            railsCode = "F";
                                        if (preDot == "NA")
                                            railsCode = "AS";
                                        if (preDot == "IM")
                                            railsCode = "MI";
                                        if (preDot == "KQ")
                                            railsCode = "KQ";
                                    }
                                    // US instruments get no suffix. Example: "VOLV B" with suffix
                                    // "ST" becomes "VOLV B.ST", and the two replaces below make it
                                    // "VOLVB.ST".
                                    if (railsCode != "" && preDot != "US")
                                    {
                                        rticCode = rticCode + "." + railsCode;
                                    }
                                    rticCode = rticCode.Replace(" ", "");
                                    rticCode = rticCode.Replace("/", "");
                                }

                                // A code already in the list is skipped, so a second symbol that
                                // maps to the same code is not added to the map.
                                if (!symbolCodeList.Contains(rticCode))
                                {
                                    symbolCodeList.Add(rticCode);
                                    symbolGarrofenYahoo.Add(Symbol!, rticCode!);
                                    WriteLine(string.Format("Adding instrument {0}, {3} {1} (position={2})", Symbol, rticCode, totalPos.ToString(), linkType));
                                }
                            }
                            // Currency pairs are collected for every instrument in the loop,
                            // including those skipped for lack of position, once per currency and
                            // never for the base currency.
                            if (StartParameters.IncludeCurrency && !currencyCodeList.Contains(currencyCode) && currencyCode != baseCurrency)
                            {
                                string sCurrLink = DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("Currency2", "Code='" + SqlText(currencyCode) + "'", "LinkType")?.ToString() ?? "";
                                // Only currencies linked to this link type, or not linked at all
                                // in Currency2, are requested.
                                if (sCurrLink == linkType || sCurrLink == "")
                                {
                                    currencyCodeList.Add(currencyCode);
                                    // The pair code is the currency, then the base currency, then
                                    // "=X"; USD against base NOK gives "USDNOK=X". The map stores
                                    // it under the currency code.
                                    string sRails = currencyCode + baseCurrency + "=X";
                                    symbolCodeList.Add(sRails);
                                    symbolGarrofenYahoo.Add(currencyCode, sRails);
                                    WriteLine(string.Format("Adding currency {0}, YahooCode {1}", currencyCode, sRails));
                                }
                            }
                        }
                    }
                }
                else
                    WriteLine("No Instruments with Link Type Yahoo found. Set parameter SetYahooCode to true in appsettings.json to set Yahoo as Link Type on all tazInstruments with asset and exists in Yahoo.");
            }
            catch (Exception ex)
            {
                // Any exception ends the scan; the outputs keep whatever was added before it.
                WriteLine("Error finding symbols to update! " + ex.Message);
            }
        }
        /// <summary>
        /// Sets or clears the link type on the instrument tables and returns the sum of what each
        /// UpdateTable call returns. The symbol "*" clears linkType from every row that has it.
        /// Which tables are touched depends on the UseReplicatedData option: one Instruments table,
        /// or the separate Stocks, Bonds and Options tables.
        /// </summary>
        public int UpdateLinkType(string garrofenSymbol, string module, string linkType)
        {
            int retval = 0;
            string symbolText = SqlText(garrofenSymbol);
            string linkTypeText = SqlText(linkType);
            // The option value is read from the service database on every call.
            if (Parse.ParseBool(DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("Options", "", "UseReplicatedData")?.ToString() ?? ""))
            {
                // Forex symbols are currency codes and are tagged in Currency2 by Code; in this
                // branch the module test comes before the "*" test.
                if (module.ToUpper() != Modules.Forex.ToUpper())
                {
                    if (garrofenSymbol != "*")
                    {
                        // The extra IS NULL test matters because LinkType<>'x' is not true for
                        // NULL in SQL, so rows with no link type would be missed without it.
                        if (DatabaseHandler.AllowedModules.Total)
                            retval = retval + DatabaseHandler.Databases.TotalBase.UpdateTable("Instruments", "LinkType='" + linkTypeText + "'", "Symbol='" + symbolText + "' AND (LinkType<>'" + linkTypeText + "' OR LinkType='' OR LinkType IS NULL)");
                    }
                    else
                    {
                        // Clearing with "*" blanks linkType in Instruments and in Currency2.
                        if (DatabaseHandler.AllowedModules.Total)
                            retval = retval + DatabaseHandler.Databases.TotalBase.UpdateTable("Instruments", "LinkType=''", "LinkType='" + linkTypeText + "'");
                        retval = retval + DatabaseHandler.Databases.ServiceBase.UpdateTable("Currency2", "LinkType=''", "LinkType='" + linkTypeText + "'");
                    }
                }
                else
                    retval = retval + DatabaseHandler.Databases.ServiceBase.UpdateTable("Currency2", "LinkType='" + linkTypeText + "'", "Code='" + symbolText + "'");
            }
            else
            {
                // Module names are compared ignoring case; Index instruments are stored in the
                // Stocks table in this layout.
                if (garrofenSymbol != "*")
                {
                    if (DatabaseHandler.AllowedModules.Stocks)
                        if (module.ToUpper() == Modules.Stocks.ToUpper() || module.ToUpper() == Modules.Index.ToUpper())
                            retval = retval + DatabaseHandler.Databases.TotalBase.UpdateTable("Stocks", "LinkType='" + linkTypeText + "'", "Symbol='" + symbolText + "' AND (LinkType<>'" + linkTypeText + "' OR LinkType='' OR LinkType IS NULL)");
                    if (DatabaseHandler.AllowedModules.Bonds)
                        if (module.ToUpper() == Modules.Bonds.ToUpper())
                            retval = retval + DatabaseHandler.Databases.TotalBase.UpdateTable("Bonds", "LinkType='" + linkTypeText + "'", "Symbol='" + symbolText + "' AND (LinkType<>'" + linkTypeText + "' OR LinkType='' OR LinkType IS NULL)");
                    // Derivative rows are matched on Ticker rather than Symbol.
                    if (DatabaseHandler.AllowedModules.Derivat)
                        if (module.ToUpper() == Modules.Derivat.ToUpper())
                            retval = retval + DatabaseHandler.Databases.TotalBase.UpdateTable("Options", "LinkType='" + linkTypeText + "'", "Ticker='" + symbolText + "' AND (LinkType<>'" + linkTypeText + "' OR LinkType='' OR LinkType IS NULL)");
                    // FOREX-module symbols are currency codes and are tagged in Currency2.
                    if (module.ToUpper() == Modules.Forex.ToUpper())
                        retval = retval + DatabaseHandler.Databases.ServiceBase.UpdateTable("Currency2", "LinkType='" + linkTypeText + "'", "Code='" + symbolText + "'");
                }
                else
                {
                    // Clearing with "*" resets linkType in each permitted module table and in
                    // Currency2; Currency2 is always updated, with no module permission check.
                    if (DatabaseHandler.AllowedModules.Stocks)
                        retval = retval + DatabaseHandler.Databases.TotalBase.UpdateTable("Stocks", "LinkType=''", "LinkType='" + linkTypeText + "'");
                    if (DatabaseHandler.AllowedModules.Bonds)
                        retval = retval + DatabaseHandler.Databases.TotalBase.UpdateTable("Bonds", "LinkType=''", "LinkType='" + linkTypeText + "'");
                    if (DatabaseHandler.AllowedModules.Derivat)
                        retval = retval + DatabaseHandler.Databases.TotalBase.UpdateTable("Options", "LinkType=''", "LinkType='" + linkTypeText + "'");
                    retval = retval + DatabaseHandler.Databases.ServiceBase.UpdateTable("Currency2", "LinkType=''", "LinkType='" + linkTypeText + "'");
                }
            }
            return retval;
        }

        /// <summary>
        /// Treats the value as seconds after the Unix epoch in UTC and converts the result to the
        /// machine's local zone; 86400 gives one day after the epoch, shifted by the local offset.
        /// </summary>
        public DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        /// <summary>
        /// Writes Instruments.xml and HistoricPrices.xml, replacing any existing files. Each
        /// history row is matched to the PB instrument made from the instrument with its Symbol,
        /// by ISIN, exchange and currency. Rows without a match are left out of the history file.
        /// </summary>
        public bool CreateXMLFiles()
        {
            // Both files are written with a new StreamWriter, which overwrites an existing file;
            // write errors are not caught and reach the caller.
            var pbInstrCol = new InstrumentsPB
            {
                InstrumentList = pbInstruments.ToList()
            };

            XmlSerializer serializer = new XmlSerializer(typeof(InstrumentsPB));
            using (StreamWriter writer = new StreamWriter(Path.Combine(StartParameters.InstrumentXMLPath, "Instruments.xml")))
            {
                serializer.Serialize(writer, pbInstrCol);
            }

            // Create PB format XML file with HistoricPrices
            var pbHistoryCol = new InstrumentsPB
            {
                InstrumentList = new List<InstrumentPB>()
            };

            // Each history row becomes a separate export entry, so an instrument with prices on
            // five dates appears five times in the history file.
            foreach (var tazHist in historicRates)
            {
                // retrieve PB instrument to include other attributes
                Instruments? tazInstr = tazInstruments.FirstOrDefault(t => t.Symbol == tazHist.Symbol);
                // If no instrument was loaded for the symbol, every comparison is against null;
                // export instruments always have a non-empty VP_NO, so such rows find no match.
                InstrumentPB? sourceInstr = pbInstruments.FirstOrDefault(
                    x => x.VP_NO == tazInstr?.ISIN && x.TS_EXCH_ID == tazInstr?.ExchangeCode && x.ISO_CURR == tazInstr?.CurrencyCode);
                if (sourceInstr != null)
                {
                    InstrumentPB targetInstr = new InstrumentPB();
                    // The copy keeps the matched instrument's descriptive fields, and only the
                    // price and timestamp fields are replaced with this row's values.
                    targetInstr = Parse.CloneObject(sourceInstr, targetInstr);
                    targetInstr.CLOSE_PRICE = tazHist.Rate;
                    // Timestamps use only the date, so the time part is always 000000, in the form
                    // yyyyMMdd followed by six zeros.
                    targetInstr.CLOSE_TIMESTAMP = tazHist.RateDate.Date.ToString("yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    targetInstr.LAST_RATE = tazHist.Rate;
                    targetInstr.LAST_TIMESTAMP = tazHist.RateDate.Date.ToString("yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    targetInstr.THEORETICAL_PRICE = tazHist.Rate;
                    targetInstr.THEORETICAL_TIMESTAMP = tazHist.RateDate.Date.ToString("yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    pbHistoryCol.InstrumentList.Add(targetInstr);
                }
            }
            XmlSerializer serHist = new XmlSerializer(typeof(InstrumentsPB));
            // Built from the same type as the instruments file, so both files share one XML
            // layout.
            using (StreamWriter writer = new StreamWriter(Path.Combine(StartParameters.HistoryXMLPath, "HistoricPrices.xml")))
            {
                serHist.Serialize(writer, pbHistoryCol);
            }
            // Returns true on every path that completes; failures surface as exceptions instead.
            return true;
        }

        /// <summary>
        /// Records a history row for the XML export when WriteXMLFiles is on, otherwise does
        /// nothing except copy it. Always returns true.
        /// </summary>
        public bool AddXMLInfo(History hist)
        {
            // A copy is stored so later changes to the caller's object do not alter the collected
            // row.
            History targetInstr = new History();
            targetInstr = Parse.CloneObject(hist, targetInstr);
            if (StartParameters.WriteXMLFiles)
            {
                // Rows go to the lists of the shared Program.commonMarketDataRep, not to this
                // instance, and are silently dropped if that instance is null.
                Program.commonMarketDataRep?.historicRates.Add(targetInstr);
                // Only the first row for a symbol triggers AddInstrumentPB; the instrument is
                // cached there even when validation fails, so later rows skip the lookup. A symbol
                // missing from the database is retried on every row.
                var tazSymobl = Program.commonMarketDataRep?.tazInstruments.FirstOrDefault(s => s.Symbol == hist.Symbol);
                if (tazSymobl == null)
                    Program.commonMarketDataRep?.AddInstrumentPB(hist.Symbol, targetInstr);
            }
            return true;
        }

        /// <summary>
        /// Loads the instrument by symbol, caches it, and adds an export instrument built from it,
        /// priced from this history row. Returns false when the row is missing or ISIN, exchange
        /// code or currency is empty. Returns true when the instrument is added or its triple
        /// already exists.
        /// </summary>
        public bool AddInstrumentPB(string tazSymbol, History hist)
        {
            Instruments? tazInstr = DatabaseHandler.Databases.TotalBase.CreateObjectFromDatabaseTable<Instruments>("Instruments", "*", "Symbol='" + SqlText(tazSymbol) + "'", "", "", "Instruments");
            if (tazInstr != null)
            {
                // Cached before validation, so CreateXMLFiles can still look it up even if it is
                // rejected below.
                tazInstruments.Add(tazInstr);
                // A missing exchange code is derived before the check below, so that check fails
                // only if derivation also yields empty. Without an ISIN the ISIN check rejects it.
                if ((tazInstr.ExchangeCode ?? "") == "" && !tazInstr.ISIN.IsNullOrEmpty())
                    tazInstr.ExchangeCode = GetExchangeCode(tazInstr);
                if (tazInstr.ISIN.IsNullOrEmpty())
                {
                    WriteLine(string.Format("Adding PB Instrument FAILED, missing ISIN in Garrofen for instrument with Symbol {0}", tazSymbol));
                    return false;
                }
                if (tazInstr.ExchangeCode.IsNullOrEmpty())
                {
                    WriteLine(string.Format("Adding PB Instrument FAILED, missing Exchange Code in Garrofen for instrument with Symbol {0}", tazSymbol));
                    return false;
                }
                if (tazInstr.CurrencyCode.IsNullOrEmpty())
                {
                    WriteLine(string.Format("Adding PB Instrument FAILED, missing Currency Code in Garrofen for instrument with Symbol {0}", tazSymbol));
                    return false;
                }

                // An existing export instrument with the same ISIN, exchange and currency is kept
                // unchanged, so its prices stay those of the first history row seen.
                InstrumentPB? instr = pbInstruments.FirstOrDefault(
                    s => s.VP_NO == tazInstr.ISIN && s.TS_EXCH_ID == tazInstr.ExchangeCode && s.ISO_CURR == tazInstr.CurrencyCode);

                if (instr == null)
                {
                    InstrumentPB instPB = new InstrumentPB
                    {
                        VP_NO = tazInstr.ISIN,
                        TS_EXCH_ID = tazInstr.ExchangeCode,
                        ISO_CURR = tazInstr.CurrencyCode,
                        VP_NAME = tazInstr.SymbolName,
                        TICKER_CODE = tazInstr.Ticker ?? tazInstr.Symbol ?? "",
                    };
                    // ?? only replaces null, so an empty Ticker string is caught here and replaced
                    // by Symbol, then by InstrumentCode if Symbol is also empty.
                    if (instPB.TICKER_CODE == "")
                        instPB.TICKER_CODE = tazInstr.Symbol ?? "";
                    if (instPB.TICKER_CODE == "")
                        instPB.TICKER_CODE = tazInstr.InstrumentCode;
                    instPB.VP_TYPE = GetVPType(tazInstr);
                    // The group code is a fixed value for every instrument added here.
                    instPB.VP_GROUP = "99";
                    instPB.INSTRUMENT_SOURCE = tazInstr.LinkType;
                    // The sector is copied when it parses to a positive number or is literally "0"
                    // or "00"; any other value leaves SECTOR_CODE unset.
                    if (Parse.ParseInt(tazInstr.IssuerSector) > 0 || tazInstr.IssuerSector?.ToString() == "00" || tazInstr.IssuerSector?.ToString() == "0")
                    {
                        instPB.SECTOR_CODE = tazInstr.IssuerSector;
                    }
                    instPB.VP_COMMENT = "Updated from MarketDataProvider";
                    // Filling in the country also changes the cached instrument object, so later
                    // readers of tazInstruments see "Norway" too.
                    if (tazInstr.Country.IsNullOrEmpty())
                        tazInstr.Country = "Norway";
                    instPB.COUNTRY_CODE = GetCountryISOCode(tazInstr.Country);
                    instPB.SEDOL_NO = tazInstr.Sedol?.ToString();
                    if (tazInstr.ESGScore != null)
                    {
                        instPB.ESG_SCORE = Parse.ParseDecimal(tazInstr.ESGScore.ToString());
                    }
                    // All three price fields get the same rate and the same date-only timestamp.
                    instPB.CLOSE_PRICE = hist.Rate;
                    instPB.CLOSE_TIMESTAMP = hist.RateDate.Date.ToString("yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    instPB.LAST_RATE = hist.Rate;
                    instPB.LAST_TIMESTAMP = hist.RateDate.Date.ToString("yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    instPB.THEORETICAL_PRICE = hist.Rate;
                    instPB.THEORETICAL_TIMESTAMP = hist.RateDate.Date.ToString("yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    pbInstruments.Add(instPB);
                    WriteLine(string.Format("Adding PB Instrument VP_NO {0}, TS_EXCH_ID {1}, ISO_CURR {2}, TICKER_CODE {3}, VP_NAME {4}, VP_TYPE {5}", instPB.VP_NO, instPB.TS_EXCH_ID, instPB.ISO_CURR, instPB.TICKER_CODE, instPB.VP_NAME, instPB.VP_TYPE));
                }
                return true;
            }

            WriteLine(string.Format("Adding PB Instrument FAILED, not found any Garrofen instrument with Symbol {0}", tazSymbol));
            return false;
        }
        /// <summary>
        /// Picks a type code from module and sector; a null instrument, Stocks with any other
        /// sector, and modules not listed all keep the default.
        /// </summary>
        private string GetVPType(Instruments? tazInstr)
        {
            string retVal = "00"; // Ukjent
            //---------Aksjer-------------------
            if (tazInstr != null)
            {
                if (tazInstr.Module == Modules.Stocks)
                {
                    // Sector checks are exact and case-sensitive, so "etf" keeps the default.
                    if (tazInstr.Sector == "ETF")
                    {
                        retVal = "22";
                    }
                    else if (tazInstr.Sector == "Index" || tazInstr.Sector == "Indeks")
                    {
                        retVal = "25";
                    }
                }
                else if (tazInstr.Module == Modules.Bonds)
                {
                    retVal = "09";
                }
                else if (tazInstr.Module == Modules.Fund)
                {
                    retVal = "19";
                }
                else if (tazInstr.Module == Modules.Forex)
                {
                    retVal = "21";
                }
                else if (tazInstr.Module == Modules.Index)
                {
                    retVal = "25";
                }
            }
            return retVal;
        }
        /// <summary>
        /// Maps a quote type string to a module; matching is exact and case-sensitive. FUND, null,
        /// empty and unknown types all map to Stocks; for example "INDEX" gives Index, and "etf"
        /// gives Stocks.
        /// </summary>
        public string GetModuleByType(string? quoteType)
        {
            string retVal = Modules.Stocks;
            if ((quoteType ?? "") != "")
            {
                if (quoteType == "EQUITY")
                {
                    retVal = Modules.Stocks;
                }
                else if (quoteType == "FUND")
                {
                    retVal = Modules.Stocks;
                }
                else if (quoteType == "INDEX")
                {
                    retVal = Modules.Index;
                }
                else if (quoteType == "FIXED INCOME")
                {
                    retVal = Modules.Bonds;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Picks an exchange code from currency or ISIN country. The first matching branch wins,
        /// and the default is XOSE. A EUR instrument goes to XHEL unless its ISIN is German or
        /// Swiss. A null ISIN makes the checks throw.
        /// </summary>
        private string GetExchangeCode(Instruments? tazInstr)
        {
            // Branch order decides the result when currency and ISIN disagree: a NOK instrument
            // with a Swedish ISIN gets XOSE, and a USD instrument with a Finnish ISIN gets XNYS.
            string retVal;
            retVal = "XOSE"; // Default
            if (tazInstr != null)
            {
                if (tazInstr.CurrencyCode == "NOK" || tazInstr.ISIN.ToUpper().StartsWith("NO"))
                {
                    retVal = "XOSE";
                }
                else if (tazInstr.CurrencyCode == "SEK" || tazInstr.ISIN.ToUpper().StartsWith("SE"))
                {
                    retVal = "XSTO";
                }
                else if (tazInstr.CurrencyCode == "DKK" || tazInstr.ISIN.ToUpper().StartsWith("DK"))
                {
                    retVal = "XCSE";
                }
                else if (tazInstr.CurrencyCode == "USD" || tazInstr.ISIN.ToUpper().StartsWith("US"))
                {
                    retVal = "XNYS";
                }
                else if (tazInstr.CurrencyCode == "GBP" || tazInstr.ISIN.ToUpper().StartsWith("UK"))
                {
                    retVal = "XLON";
                }
                else if (tazInstr.CurrencyCode == "JPY" || tazInstr.ISIN.ToUpper().StartsWith("JP"))
                {
                    retVal = "XJAS";
                }
                else if (tazInstr.ISIN.ToUpper().StartsWith("FI") || (tazInstr.CurrencyCode == "EUR" && !tazInstr.ISIN.ToUpper().StartsWith("DE") && !tazInstr.ISIN.ToUpper().StartsWith("CH")))
                {
                    // Reached only after the NOK, SEK, DKK, USD, GBP and JPY branches fail, so a
                    // Finnish ISIN in one of those currencies never gets here.
                    retVal = "XHEL";
                }
                else if (tazInstr.ISIN.ToUpper().StartsWith("DE"))
                {
                    // Reached by any ISIN starting with "DE" that is not in one of the earlier
                    // currencies; the last branch then takes the remaining EUR instruments and
                    // ISINs starting with "CH".
                    retVal = "XRTR";
                }
                else if (tazInstr.CurrencyCode == "EUR" || tazInstr.ISIN.ToUpper().StartsWith("CH"))
                {
                    retVal = "XICB";
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns "NOR" for an empty name; otherwise the ISOCode stored in CountryCodes for that
        /// country, if any.
        /// </summary>
        private string GetCountryISOCode(string country)
        {
            if (country.IsNullOrEmpty())
                return "NOR";

            CountryCode? code = DatabaseHandler.Databases.ServiceBase.CreateObjectFromDatabaseTable<CountryCode>("CountryCodes", "*", "Country='" + SqlText(country) + "'", "", "", "CountryCodes");
            if (code != null && !code.ISOCode.IsNullOrEmpty())
            {
                return code.ISOCode;
            }
            // With no stored code, the upper-cased name is cut to three characters by Parse.Left;
            // "Sweden" gives "SWE".
            return Parse.Left(country.ToUpper(), 3);
        }
    }
}
