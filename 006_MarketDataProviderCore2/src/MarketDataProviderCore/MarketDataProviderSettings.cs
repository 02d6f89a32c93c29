/*
 * Exposes the application's settings by reading appsettings.json once at construction, then
 * looking each value up in that loaded configuration on every property read. Values live under the
 * MarketDataProvider section and its Millistream, RapidAPI and Yahoo subsections. StartDate and
 * EndDate parse their strings with fixed fallbacks, while SymbolCriteria and IsConsoleApp are held
 * in memory instead. The file also declares the classes XmlSerializer maps a milliresult document
 * onto: a collection of instruments, each carrying its price fields and a list of dated closing
 * prices.
 */
using BusinessBaseCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace MarketDataProviderCore
{
    public class MarketDataProviderSettings
    {
        IConfiguration Configuration;
        public event LoggerUtils.ConsoleWriter WriteConsole;
        string garrofenPath;
        bool pricesFromLast;
        bool updateInstruments;
        bool writeXMLFiles;
        bool includeCurrency;
        bool resetRICCodes;
        bool doNotOverwriteHistoricPrices;
        string symbolList;
        bool useMillistream;
        string millistreamUser;
        string millistreamPassword;
        string millistreamDomain;
        string millistreamPort;
        bool setMillistreamCode;
        bool runSilent;
        string instrumentXMLPath;
        string historyXMLPath;
        bool useRapidAPI;
        bool setRapidAPICode;
        string rapidAPIKey;
        bool useYahoo;
        bool setYahooCode;
        string yahooKey;

        public MarketDataProviderSettings()
        {
            // The file is added as required, so Build throws FileNotFoundException when
            // appsettings.json can't be found; without reloadOnChange, later edits to the file
            // aren't picked up.
            IConfigurationBuilder builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
            Configuration = builder.Build();
        }

        /// <summary>
        /// Like every configuration-backed getter here, this reads the key afresh on each access; a
        /// missing string key yields null and a missing bool key yields false, while a bool value
        /// that can't be converted throws.
        /// </summary>
        public string GarrofenPath
        {
            get { return Configuration.GetValue<string>("MarketDataProvider:GarrofenPath"); }
            set { garrofenPath = value; }
        }

        public bool IncludeCurrency
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:IncludeCurrency"); }
            set { includeCurrency = value; }
        }

        /// <summary>
        /// SymbolCriteria and IsConsoleApp aren't read from configuration, so they keep their
        /// defaults (null and false) until code assigns them.
        /// </summary>
        public string SymbolCriteria { get; set; }
        public bool IsConsoleApp { get; set; }

        public bool UpdateInstruments
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:UpdateInstruments"); }
            set { updateInstruments = value; }
        }

        public bool PricesFromLast
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:PricesFromLast"); }
            set { pricesFromLast = value; }
        }

        public bool WriteXMLFiles
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:WriteXMLFiles"); }
            set { writeXMLFiles = value; }
        }


        public string InstrumentXMLPath
        {
            get { return Configuration.GetValue<string>("MarketDataProvider:InstrumentXMLPath"); }
            set { instrumentXMLPath = value; }
        }

        public string HistoryXMLPath
        {
            get { return Configuration.GetValue<string>("MarketDataProvider:HistoryXMLPath"); }
            set { historyXMLPath = value; }
        }

        public bool ResetRICCodes
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:ResetRICCodes"); }
            set { resetRICCodes = value; }
        }

        public bool DoNotOverwriteHistoricPrices
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:DoNotOverwriteHistoricPrices"); }
            set { doNotOverwriteHistoricPrices = value; }
        }

        public string SymbolList
        {
            get { return Configuration.GetValue<string>("MarketDataProvider:SymbolList"); }
            set { symbolList = value; }
        }


        public DateTime StartDate
        {
            get
            {
                // An empty value returns the fixed default at once; a missing key gives null,
                // which isn't equal to "" but then fails TryParseExact and reaches the same
                // default.
                if (Configuration.GetValue<string>("MarketDataProvider:StartDate") == "")
                    return new DateTime(1990, 01, 01);

                DateTime parsedDate;

                // The format is exact: a two-digit day, a two-digit month and a four-digit year
                // separated by dots, read with the invariant culture. A single-digit day without a
                // leading zero, or a dash-separated value, fails and falls back to the default
                // instead of throwing.
                if (DateTime.TryParseExact(Configuration.GetValue<string>("MarketDataProvider:StartDate"), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                    return parsedDate;

                return new DateTime(1990, 01, 01);
            }
        }

        public DateTime EndDate
        {
            get
            {
                // Empty, missing or unparseable EndDate values all give the current local date at
                // midnight, so by default the range runs up to today; parsing follows the same
                // dd.MM.yyyy rule as StartDate.
                if (Configuration.GetValue<string>("MarketDataProvider:EndDate") == "")
                    return DateTime.Now.Date;

                DateTime parsedDate;

                if (DateTime.TryParseExact(Configuration.GetValue<string>("MarketDataProvider:EndDate"), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                    return parsedDate;

                return DateTime.Now.Date;
            }
        }



        public bool UseMillistream
        {
            // Keys in this group use the nested Millistream subsection, so each configuration path
            // has three levels separated by colons.
            get { return Configuration.GetValue<bool>("MarketDataProvider:Millistream:UseMillistream"); }
            set { useMillistream = value; }
        }

        public string MillistreamUser
        {
            get { return Configuration.GetValue<string>("MarketDataProvider:Millistream:MillistreamUser"); }
            set { millistreamUser = value; }
        }

        public string MillistreamPassword
        {
            get { return Configuration.GetValue<string>("MarketDataProvider:Millistream:MillistreamPassword"); }
            set { millistreamPassword = value; }
        }

        public string MillistreamDomain
        {
            get { return Configuration.GetValue<string>("MarketDataProvider:Millistream:MillistreamDomain"); }
            set { millistreamDomain = value; }
        }


        public string MillistreamPort
        {
            // Kept as a string, with no conversion to a number here.
            get { return Configuration.GetValue<string>("MarketDataProvider:Millistream:MillistreamPort"); }
            set { millistreamPort = value; }
        }
        public bool SetMillistreamCode
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:Millistream:SetMillistreamCode"); }
            set { setMillistreamCode = value; }
        }


        public bool RunSilent
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:RunSilent"); }
            set { runSilent = value; }
        }

        #region RapidAPI


        /// <summary>
        /// The RapidAPI and Yahoo settings follow the same pattern: a Use flag, a Set…Code flag and
        /// a key string, each read from its own subsection.
        /// </summary>
        public bool UseRapidAPI
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:RapidAPI:UseRapidAPI"); }
            set { useRapidAPI = value; }
        }

        public bool SetRapidAPICode
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:RapidAPI:SetRapidAPICode"); }
            set { setRapidAPICode = value; }
        }


        public string RapidAPIKey
        {
            get { return Configuration.GetValue<string>("MarketDataProvider:RapidAPI:RapidAPIKey"); }
            set { rapidAPIKey = value; }
        }

        #endregion

        #region Yahoo


        public bool UseYahoo
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:Yahoo:UseYahoo"); }
            set { useYahoo = value; }
        }

        public bool SetYahooCode
        {
            get { return Configuration.GetValue<bool>("MarketDataProvider:Yahoo:SetYahooCode"); }
            set { setYahooCode = value; }
        }


        public string YahooKey
        {
            get { return Configuration.GetValue<string>("MarketDataProvider:Yahoo:YahooKey"); }
            set { yahooKey = value; }
        }

        #endregion

        public void SaveSettings()
        {
        }
    }


    #region Millistream 
    /// <summary>
    /// Root of a milliresult document; every instrument child directly under it becomes one array
    /// entry, with no wrapper element.
    /// </summary>
    [Serializable]
    [XmlRoot("milliresult")]
    public class MillistreamInstrumentCollection
    {
        [XmlElement("instrument")]
        public MillistreamInstrument[] MillistreamInstruments;
    }

    [Serializable]
    public class MillistreamInstrument
    {
        /// <summary>
        /// Properties without attributes bind to child elements named exactly as these lower-case
        /// property names, so element names must match in case.
        /// </summary>
        public int insref { get; set; }

        public string symbol { get; set; }

        public string name { get; set; }

        public string isin { get; set; }

        public decimal lastprice { get; set; }

        public decimal bidprice { get; set; }

        public decimal bidquantity { get; set; }

        public decimal askprice { get; set; }

        public decimal askquantity { get; set; }

        public decimal dayhighprice { get; set; }

        public decimal daylowprice { get; set; }

        public decimal quantity { get; set; }

        public decimal turnover { get; set; }

        public string time { get; set; }

        public int company { get; set; }

        public int instrumenttype { get; set; }

        public int instrumentsubtype { get; set; }

        public string issuecurrency { get; set; }

        public string list { get; set; }

        public int marketplace { get; set; }

        public decimal numberofshares { get; set; }

        public int sector { get; set; }

        public string sectorsymbol { get; set; }

        /// <summary>
        /// Repeated history elements sit directly inside instrument and fill this array.
        /// </summary>
        [XmlElement("history")]
        public MillistreamHistory[] MillistreamHistories;
    }

    [Serializable]
    public class MillistreamHistory
    {
        /// <summary>
        /// Read from a date attribute on the history element rather than from a child element;
        /// XmlSerializer parses it as an XML date/time value.
        /// </summary>
        [XmlAttribute]
        public DateTime date { get; set; }

        public decimal closeprice { get; set; }
    }


    #endregion
}
