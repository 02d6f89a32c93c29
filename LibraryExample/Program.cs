// The library example: the part of a back-office program that calls 001-005. It opens the five databases from the
// installation folder's SQLINFO.SYS through DatabaseHandler.InitializeDatabase, as MarketDataProvider does, runs the
// job of ../shared/JOBS.md that its first argument names with the arguments after it, and prints what comes back.
//
//   ./run-library-example.sh <job id> [arguments]      (see README.md)
using System.Collections;
using System.Data;
using System.Globalization;
using BusinessBaseCore.Models;
using CommonUtilsCore;
using DatabaseDefinitionCore;

namespace LibraryExample
{
    public static partial class Program
    {
        /// <summary>
        /// Runs with the relative folder "example" as the installation.
        /// </summary>
        public static int Main(string[] args) => Run("example", args);

        /// <summary>Runs one job from the installation folder (a relative path without "/", as the code has it).</summary>
        public static int Run(string installation, string[] args)
        {
            // No job id prints the usage and exits 2, the same code as an unknown job.
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: <job id> [arguments]");
                return 2;
            }
            // The logger is set before the databases are opened.
            GlobalLog.StaticLog = new Logger();
            // ServiceBase is cleared before InitializeDatabase, which receives the folder as a
            // one-element array; failure exits 1.
            DatabaseHandler.Databases.ServiceBase = null;
            if (!DatabaseHandler.InitializeDatabase(new[] { installation }))
            {
                Console.WriteLine("The databases could not be opened from " + installation);
                return 1;
            }
            // Runs once, after the databases open and before any job.
            SettingsRepository.XMLReadHelpColumns();
            PointRegistersHere();
            // Everything after the job id: for example, "CF2 BOND1 2024-06-30 98.5" gives a =
            // BOND1, 2024-06-30, 98.5. An argument missing from a job's list throws
            // IndexOutOfRangeException instead of printing the usage.
            string[] a = args.Skip(1).ToArray();
            // Matching is case-insensitive through ToUpperInvariant, so "cf1" runs CF1.
            switch (args[0].ToUpperInvariant())
            {
                case "H1": // symbol date rate [currency]
                    // The currency is optional: with only three arguments null is passed, and its
                    // rate is not printed.
                    HistoricPrices(a[0], Date(a[1]), Number(a[2]), a.Length > 3 ? a[3] : null);
                    break;
                case "I1": // symbol name currency sector; an account with a balance is named by Money rows of the example
                    InstrumentMasterData(a[0], a[1], a[2], a[3], Date(a[4]));
                    break;
                case "T1": // investor transnumber
                    // Asynchronous jobs are blocked on with Wait, so their exceptions arrive
                    // wrapped in AggregateException.
                    ListTrades(a[0], long.Parse(a[1])).Wait();
                    break;
                case "T3": // transnumber
                    DeleteTrade(long.Parse(a[0])).Wait();
                    break;
                case "T4": // investor symbol broker number rate
                    Brokerage(a[0], a[1], a[2], Number(a[3]), Number(a[4]));
                    break;
                case "C1": // investor new-account currency
                    InvestmentAccounts(a[0], a[1], a[2]);
                    break;
                case "C2": // account investor amount date
                    MoneyLegs(a[0], a[1], Number(a[2]), Date(a[3])).Wait();
                    break;
                case "C3": // investor fromDate toDate
                    CashBalances(a[0], Date(a[1]), Date(a[2]));
                    break;
                case "PO1": // investor date
                    Positions(a[0], Date(a[1])).Wait();
                    break;
                case "PO2": // investor fromDate toDate
                    Income(a[0], Date(a[1]), Date(a[2])).Wait();
                    break;
                case "PO3": // investor
                    PortfolioDataset(a[0]);
                    break;
                case "S1": // investor code name
                    Portfolios(a[0], a[1], a[2]);
                    break;
                case "S2": // investor text
                    Memos(a[0], a[1]).Wait();
                    break;
                case "S3": // category group
                    Categories(a[0], a[1]);
                    break;
                case "S4": // user setting value
                    // The setting is parsed as an int with the current culture, unlike Number,
                    // which uses the invariant culture.
                    UserSettings(a[0], int.Parse(a[1]), a[2]);
                    break;
                case "S5": // mic description
                    Markets(a[0], a[1]);
                    break;
                case "S6": // gics cfi
                    Classifications(a[0], a[1]);
                    break;
                case "S7": // firstName lastName email
                    People(a[0], a[1], a[2]).Wait();
                    break;
                case "S8":
                    PerformanceQueue();
                    break;
                case "B1": // investor fromDate toDate
                    // B1 and B2 differ only in the undo flag, as CA2 and CA3 do below.
                    Book(a[0], Date(a[1]), Date(a[2]), false).Wait();
                    break;
                case "B2": // investor fromDate toDate
                    Book(a[0], Date(a[1]), Date(a[2]), true).Wait();
                    break;
                case "B3": // investor
                    LedgerSetUp(a[0]);
                    break;
                case "MP1": // name name
                    ModelPortfolios(a[0], a[1]);
                    break;
                case "RB1": // investor otherInvestor
                    Rebalancing(a[0], a[1]);
                    break;
                case "O1": // symbol amount date
                    Orders(a[0], Number(a[1]), Date(a[2]));
                    break;
                case "CF1": // symbol date
                    CashFlowSchedule(a[0], Date(a[1]));
                    break;
                case "CF2": // symbol date price
                    BondAnalytics(a[0], Date(a[1]), Number(a[2]));
                    break;
                case "CF3": // date
                    InterestRisk(Date(a[0]));
                    break;
                case "CA1": // splitSymbol dividendSymbol date
                    RegisterCorporateActions(a[0], a[1], Date(a[2]));
                    break;
                case "CA2": // splitSymbol dividendSymbol date
                    ExecuteCorporateActions(a[0], a[1], Date(a[2]), false).Wait();
                    break;
                case "CA3": // splitSymbol dividendSymbol date
                    ExecuteCorporateActions(a[0], a[1], Date(a[2]), true).Wait();
                    break;
                case "F1": // fund date
                    FundData(a[0], Date(a[1]));
                    break;
                case "F2": // fund investor date
                    ShareholderDeals(a[0], a[1], Date(a[2]));
                    break;
                case "F3": // name
                    FeeModels(a[0]);
                    break;
                case "F4": // date
                    FeeRun(Date(a[0])).Wait();
                    break;
                case "N1": // fund date
                    ComputeNav(a[0], Date(a[1])).Wait();
                    break;
                case "N2": // fund date
                    SaveNav(a[0], Date(a[1])).Wait();
                    break;
                case "N3": // fund date
                    PublishNav(a[0], Date(a[1])).Wait();
                    break;
                case "T2": // symbol investor date number rate saleNumber saleRate
                    Trades(a[0], a[1], Date(a[2]), Number(a[3]), Number(a[4]), Number(a[5]), Number(a[6])).Wait();
                    break;
                case "X1": // startDate endDate cfiCategory currencyCode exchangeCode
                    FirdsFiles(Date(a[0]), Date(a[1]), a[2], a[3], a[4]);
                    break;
                case "X2": // countryCode lei entityName
                    LeiLookup(a[0], a[1], a[2]);
                    break;
                case "X3": // entityTypeCode countryCode country serviceName name
                    Custodians(a[0], a[1], a[2], a[3], a[4]);
                    break;
                case "X4": // countryCode mic
                    MicList(a[0], a[1]);
                    break;
                case "R1":
                    ReportCatalogue();
                    break;
                case "R2": // investor
                    ReportSetUp(a[0]);
                    break;
                case "R3": // investor fromDate toDate
                    ReportRun(a[0], Date(a[1]), Date(a[2]));
                    break;
                case "R4": // investor toDate
                    ReportRender(a[0], Date(a[1]));
                    break;
                case "D1": // symbol
                    SchemaUpdate(a[0]);
                    break;
                case "D2": // table
                    SchemaReading(a[0]);
                    break;
                // Unknown ids print a message and exit 2, after the databases were already opened.
                default:
                    Console.WriteLine("Unknown job " + args[0]);
                    return 2;
            }
            // 0 means only that a known job returned without throwing; errors a call reports in
            // its answer are just printed.
            return 0;
        }

        private static void HistoricPrices(string symbol, DateTime date, decimal rate, string currency)
        {
            // Saves a rate, saves the same day again at rate + 1, tries a save without a symbol,
            // reads it back, and ends by deleting it and reading once more.
            var history = new HistoryRepository();
            Show("SaveHistory", history.SaveHistory(new History { Symbol = symbol, RateDate = date, Rate = rate }, null));
            Show("SaveHistory again", history.SaveHistory(new History { Symbol = symbol, RateDate = date, Rate = rate + 1 }, null));
            Show("SaveHistory without a symbol", history.SaveHistory(new History { RateDate = date, Rate = rate }, null));
            Show("GetHistory", history.GetHistory(symbol, date, true));
            Show("GetHistoryList", history.GetHistoryList(symbol, date.AddDays(-7), date));
            Show("GetHistoricRate " + symbol, history.GetHistoricRate(symbol, date));
            if (currency != null)
                Show("GetHistoricRate " + currency, history.GetHistoricRate(currency, date));
            // Quotes in the symbol are doubled inside the SQL literal, so O'X becomes 'O''X'; the
            // module found there selects the price tables.
            string module = DatabaseHandler.Databases.TotalBase.GetFieldValue("Instruments", "Module", "Symbol='" + symbol.Replace("'", "''") + "'");
            // Both tables use the module and date; the labels and the last flag, true then false,
            // are what differ.
            Show("GetPriceTable Last updated rates " + module, history.GetPriceTable("Last updated rates", module, "", date, true));
            Show("GetPriceTable New rates " + module, history.GetPriceTable("New rates", module, "", date, false));
            Show("DeleteHistory", history.DeleteHistory(new History { Symbol = symbol, RateDate = date }));
            Show("GetHistory after DeleteHistory", history.GetHistory(symbol, date, true));
        }

        /// <summary>
        /// Only yyyy-MM-dd is accepted: 2024-06-30 parses, while 2024-6-30 or 30.06.2024 throws
        /// FormatException.
        /// </summary>
        private static DateTime Date(string text) => DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// The invariant culture keeps "." as the decimal point, so 98.5 parses as 98.5 on any
        /// machine.
        /// </summary>
        private static decimal Number(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>Prints a call's answer: a value, an object's filled properties, a list's items or a table's rows.</summary>
        public static void Show(string call, object value)
        {
            Console.WriteLine(call + ":");
            // Order matters: string comes before IEnumerable because a string is a sequence of
            // chars and would otherwise print one char per line. ValueType catches boxed numbers,
            // dates and booleans.
            switch (value)
            {
                case null:
                    Console.WriteLine("  (null)");
                    break;
                case string or ValueType:
                    Console.WriteLine("  " + Text(value));
                    break;
                case DataTable table:
                    // Each row is one line of column=value pairs in column order, followed by the
                    // row count.
                    foreach (DataRow row in table.Rows)
                        Console.WriteLine("  " + string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName + "=" + Text(row[c]))));
                    Console.WriteLine($"  ({table.Rows.Count} rows)");
                    break;
                // Lazy sequences, such as the Select projections passed in, are enumerated here
                // once, so projection code runs during printing.
                case IEnumerable items:
                    // A plain IEnumerable carries no count, so items are counted as they print.
                    int n = 0;
                    foreach (object item in items)
                    {
                        Console.WriteLine("  " + Fields(item));
                        n++;
                    }
                    Console.WriteLine($"  ({n} items)");
                    break;
                // Any other object prints as one line of its filled properties.
                default:
                    Console.WriteLine("  " + Fields(value));
                    break;
            }
        }

        /// <summary>
        /// Scalars go straight to Text; otherwise public properties without index parameters are
        /// read by reflection, skipping null, DBNull and empty strings. For example, Symbol "A",
        /// Rate null and Note "" print "Symbol=A". Indexers are excluded because GetValue would
        /// need their arguments.
        /// </summary>
        private static string Fields(object item) => item is null or string or ValueType ? Text(item) :
            string.Join(", ", item.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => (p.Name, Value: p.GetValue(item))).Where(p => p.Value != null && p.Value is not DBNull && !(p.Value is string s && s == ""))
                .Select(p => p.Name + "=" + Text(p.Value)));

        /// <summary>
        /// DateTime is matched before IFormattable, which it also implements, so a midnight value
        /// prints as a date only: 2024-03-15 00:00 prints "2024-03-15", while 14:05 prints
        /// "2024-03-15 14:05:00". Other formattable values use the invariant culture, so 1.5m
        /// prints "1.5"; null prints "".
        /// </summary>
        private static string Text(object value) => value switch
        {
            DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? ""
        };
    }
}
