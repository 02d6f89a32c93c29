/*
 * Holds the run's settings as static members with defaults, shared by the repositories for the
 * whole process. RapidAPIMarketDataRepository reads the date range, the flags and the RapidAPI key
 * and URLs from here while it runs.
 */
using System;

namespace MarketDataProviderCore
{
    public static class StartParameters
    {
        public static string ApplicationPath;
        public static bool IncludeCurrency { get; set; } = false;
        /// <summary>
        /// When true, history resumes the day after the last stored date instead of starting at the
        /// fixed minimum date.
        /// </summary>
        public static bool PricesFromLast { get; set; } = false;
        public static bool UpdateInstruments { get; set; } = false;
      
        public static bool WriteXMLFiles { get; set; } = false;
        public static string InstrumentXMLPath { get; set; } = "";
        public static string HistoryXMLPath { get; set; } = "";
     
        public static string SymbolList { get; set; } = "";
        public static string SymbolCriteria { get; set; } = "";
        public static bool RunSilent { get; set; } = false;
     
        public static bool IsConsoleApp { get; set; } = true;
        
        public static bool SetYahooCode { get; set; } = false;
        public static bool SetMillistreamCode { get; set; } = false;
        /// <summary>
        /// When true, each stored symbol's link type is set to RapidAPI and the updated count is
        /// reported.
        /// </summary>
        public static bool SetRapidAPICode { get; set; } = false;
     
        public static bool Repair;
        public static bool UseYahoo { get; set; } = true;
        public static bool UseMillistream { get; set; } = false;
        public static bool UseRapidAPI { get; set; } = false;
        /// <summary>
        /// Together with EndDate, this defaults to today. By default the current rate is saved, and
        /// StartDate, not being before today, leaves the computed history start unchanged.
        /// </summary>
        public static DateTime StartDate { get; set; } = DateTime.Today;
        public static DateTime EndDate { get; set; } = DateTime.Today;
        public static string MillistreamUser { get; set; } = "";
        public static string MillistreamPassword { get; set; } = "";
        public static string MillistreamDomain { get; set; } = "";
        public static string MillistreamPort { get; set; } = "";
        /// <summary>
        /// Sent as the x-rapidapi-key header on every RapidAPI request.
        /// </summary>
        public static string RapidAPIKey { get; set; } = "";
        public static string YahooKey { get; set; } = "";
        /// <summary>
        /// Addresses of the providers' web services; the settings default to the providers' own hosts.
        /// MillistreamUrl, when set, stands for https://&lt;MillistreamDomain&gt;.millistream.com&lt;:MillistreamPort&gt;.
        /// </summary>
        public static string YahooUrl { get; set; } = "https://yfapi.net";
        /// <summary>
        /// Base for the quote and history-period calls.
        /// </summary>
        public static string RapidAPIQuoteUrl { get; set; } = "https://yahoo-finance15.p.rapidapi.com";
        /// <summary>
        /// Base for the summary and chart-history calls.
        /// </summary>
        public static string RapidAPIStockUrl { get; set; } = "https://apidojo-yahoo-finance-v1.p.rapidapi.com";
        public static string MillistreamUrl { get; set; } = "";
      
        public static string StartReport;
        public static bool Print;
        public static bool Debug;
        public static bool Silent;
        public static string Investor;
        public static string Portfolio;
        public static string StartExport;
        public static string GarrofenPath { get; set; } = "";
        public static string JobID;
        public static string PrinterName;
        /// <summary>
        /// When true, a run first resets the RapidAPI link type through UpdateLinkType.
        /// </summary>
        public static bool ResetRICCodes { get; set; } = false;
        /// <summary>
        /// Passed unchanged to every SaveHistory call.
        /// </summary>
        public static bool DoNotOverwriteHistoricPrices { get; set; } = false;
    }
}
