/*
 * Pulls latest and historical prices from the Millistream web service for instruments that hold
 * positions, and stores them as history rows, optionally with currency pairs and Yahoo-based
 * instrument details. UpdateHistoricPrice drives the run: it reads instrument rows through the
 * shared market data repository, resolves each to a Millistream insref (a stored code or an ISIN
 * match), queues those with a position, and then sends one quote request for all queued insrefs.
 * For each returned quote it scales the last price, saves today's rate, and fetches and saves
 * daily closes from a computed start date through StartParameters.EndDate.
 * GetMillistreamInstruments and GetMillistreamHistoricalPrices build request URLs from
 * StartParameters and deserialize the XML reply into MillistreamInstrumentCollection.
 * AddProviderInstrument merges a Yahoo quote summary into the Instruments table when
 * StartParameters.UpdateInstruments is set.
 */
using System;
using System.Data;
using DatabaseDefinitionCore;
using CommonUtilsCore;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using DBConnectionCore;
using System.Xml.Serialization;
using System.Net;
using RestSharp;
using Newtonsoft.Json;
using System.IO;
using static CommonUtilsCore.Logger;
using Microsoft.IdentityModel.Tokens;
using System.Data.Common;

namespace MarketDataProviderCore
{        
    /// <summary>
    /// UpdateHistoricPrice returns nothing; its outcome is reported only through WriteLine messages
    /// and the summary counts written before SaveLog.
    /// </summary>
    public class MillistreamMarketDataRepository : LoggerUtils, IMarketDataRepository
    {
        /// <summary>
        /// Assigned a new HistoryRepository at the start of each UpdateHistoricPrice call and used
        /// there for every SaveHistory, so it is only set once that method has begun.
        /// </summary>
        private BusinessBaseCore.Models.HistoryRepository histRep;

        /// <summary>
        /// clearLog only decides whether ClearLog runs before anything is written. Failures while
        /// building the work list or while storing one quote are caught and written as messages,
        /// and the run goes on to the summary.
        /// </summary>
        public void UpdateHistoricPrice(bool clearLog)
        {
            histRep = new BusinessBaseCore.Models.HistoryRepository();

            // runInstruments holds the insrefs, as strings, for the batch quote request.
            // symbolInsRefList maps each local symbol or currency code to its insref and is
            // searched in reverse when quotes come back. foundInsRefList records insrefs that
            // reached the history step, and every other mapped insref is reported as not found.
            List<string> runInstruments = new List<string>();
            List<string> isinList = new List<string>();
            // run_currencyList keeps each transaction currency once, mapped to the base.
            // runCurrency holds the joined pair, such as USD followed by NOK, which the currency
            // step reads later.
            Dictionary<string, string> run_currencyList = new Dictionary<string, string>();
            List<string> runCurrency = new List<string>();
            Dictionary<string, int> symbolInsRefList = new Dictionary<string, int>();
            // Maps a currency code to a fixed insref string. It is filled only when the base
            // currency is NOK, so with any other base no currency quotes are queued, even with
            // IncludeCurrency set.
            Dictionary<string, string> garrofenCurrencyList = new Dictionary<string, string>();
            MillistreamMarketDataRepository.MillistreamInstrumentCollection insList = new MillistreamInstrumentCollection();
            MillistreamMarketDataRepository.MillistreamInstrumentCollection curInstruments = new MillistreamInstrumentCollection();
            MillistreamMarketDataRepository.MillistreamInstrumentCollection curInstruments2 = new MillistreamInstrumentCollection();
            List<int> foundInsRefList = new List<int>();

            int NoPricesUpdated = 0;
            int NoNotUpdated = 0;
            int NoHistPricesUpdated = 0;
            double hoursToAdd = 0;

            // Earliest start for any history request: the last day of the year two before the
            // current one. A run in year Y allows closes from the last day of Y−2 onward.
            DateTime minFromDate = new DateTime(DateTime.Now.Year - 2, 12, 31);
            // Upper bound for history requests and for the rows kept from them. The latest price
            // is saved only when EndDate equals today.
            DateTime maxToDate = StartParameters.EndDate;

            // An empty or missing BaseCurrency option falls back to NOK, which also enables the
            // fixed currency map below.
            String baseCurrency = DatabaseHandler.Databases.ServiceBase.GetFieldValue("SELECT TOP 1 BaseCurrency FROM Options WHERE NOT BaseCurrency IS NULL", "BaseCurrency")?.ToString() ?? "";
            if (baseCurrency == "")
                baseCurrency = "NOK";

            if (baseCurrency == "NOK")
            {
                garrofenCurrencyList.Add("USD", "132");
                garrofenCurrencyList.Add("EUR", "149");
                garrofenCurrencyList.Add("GBP", "102946");
                garrofenCurrencyList.Add("SEK", "102956");
                garrofenCurrencyList.Add("JPY", "117167");
                garrofenCurrencyList.Add("CHF", "117425");
                garrofenCurrencyList.Add("DKK", "117879");
                garrofenCurrencyList.Add("AUD", "117992");
                garrofenCurrencyList.Add("CAD", "118106");
                garrofenCurrencyList.Add("TRY", "461939");
            }

            if (clearLog)
                ClearLog();

            //  Reset LinkType if asked for
            if (StartParameters.ResetRICCodes)
            {
                // UpdateLinkType is called with "*" for both symbol and module; the count it
                // returns is only reported.
                WriteLine(String.Format("Reset LinkType for LinkType='Millistream'"));
                int NoInstrumentUpdated = Program.commonMarketDataRep.UpdateLinkType("*", "*",  "Millistream");
                WriteLine(String.Format("LinkType reset for {0} tazInstruments", NoInstrumentUpdated));
            }

            // Find all tazInstruments that is connected to Millistream IDC, that has active positions, and if requested, set link type
            try
            {
                int RecordCnt = 0;

                // A non-empty ignorePosCrit lets instruments without an open position be queued
                // too (see the position test below).
                string ignorePosCrit = Program.commonMarketDataRep.GetIgnorePosCrit("Millistream");

                DataTable dt1 = Program.commonMarketDataRep.GetInstrumentsRecords("Millistream");

                // With no rows, only a hint about /SetMillistreamCode is written, and the later
                // fetch is skipped because nothing gets queued.
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    // Set link type if asked for (only those with valid position)
                    if (StartParameters.SetMillistreamCode == true)
                    {
                        // Each non-empty ISIN is collected for the single ISIN lookup below, with
                        // CR/LF pairs removed before it is stored.
                        foreach (DataRow ins1 in dt1.Rows)
                        {
                            if (!isinList.Contains(ins1["ISIN"].ToString()) && ins1["ISIN"].ToString() != "")
                                isinList.Add(ins1["ISIN"].ToString().Replace("\r\n", ""));
                        }

                        // One quote request for all ISINs. GetMillistreamInstruments returns an
                        // empty collection on any error, so a null array here means either no
                        // match or a failed call.
                        curInstruments = GetMillistreamInstruments(null, isinList, null, null);
                        if (curInstruments == null || curInstruments.MillistreamInstruments == null)
                        {
                            String s = "No instruments found for the ISIN list " + string.Join(",", isinList);
                            GlobalLog.StaticLog.Log(s, LogLevel.Critical, "UpdateHistoricPrice");
                            WriteLine(s);
                        }
                    }

                    e.ProgressMax = dt1.Rows.Count;

                    String s1 = "Creating list of symbols with position to update ("; ;
                    s1 += dt1.Rows.Count + " tazInstruments found)...";
                    GlobalLog.StaticLog.Log(s1, LogLevel.Critical, "UpdateHistoricPrice");
                    WriteLine(s1);

                    foreach (DataRow ins1 in dt1.Rows)
                    {
                        RecordCnt++;
                        e.ProgressValue = RecordCnt;

                        String Symbol = ins1["Symbol"].ToString();
                        String cinsType = ins1["Module"].ToString();
                        String ins1Currency = ins1["CurrencyCode"].ToString();
                        String ins1Country = ins1["Country"].ToString();
                        string instrumentISIN = ins1["ISIN"].ToString();

                        // RICCode holds the stored code used as the insref. A value that does not
                        // parse to a non-zero int is replaced by the ISIN match below.
                        string code = ins1["RICCode"].ToString();

                        // curInstruments is filled only in SetMillistreamCode mode. Otherwise its
                        // array stays null, no row is queued, and the message after this block is
                        // written once for each row.
                        if (curInstruments.MillistreamInstruments != null)
                        {
                            // Only these modules are priced, and only rows that pass this check
                            // contribute a currency.
                            if (cinsType == Modules2.Stocks || cinsType == Modules2.Bonds || cinsType == Modules2.Derivat || cinsType == "Index")
                            {
                                // Net position is the sum of Number over the symbol's
                                // transactions, excluding rows with TransnumberBuy -999. A symbol
                                // with no transactions reads as 0.
                                decimal position = Parse.ParseDecimal(DatabaseHandler.Databases.TotalBase.FinnFeltVerdi("Transactions",
                                                                        "Symbol='" + Symbol.Replace("'", "''") + "' AND TransnumberBuy<>-999"
                                                                        , "Sum(Number) TotPos", "TotPos")?.ToString() ?? "0");
                                // A row is queued when the absolute position exceeds 0.01; a
                                // position of 0.005, for example, is treated as closed. When
                                // ignorePosCrit is set, every row is queued.
                                if (Math.Abs(position) > 0.01M || ignorePosCrit != "")
                                {
                                    // With no usable stored code, the insref of the first ISIN
                                    // match is used; with no match, code is left empty so the row
                                    // is not queued.
                                    if (Parse.ParseInt(code) == 0)
                                    {
                                        MillistreamInstrument curInstrument = curInstruments.MillistreamInstruments.FirstOrDefault(i => i.isin == instrumentISIN);

                                        if (curInstrument != null)
                                            code = curInstrument.insref.ToString();
                                        else
                                            code = "";
                                    }

                                    // Each insref is queued once. If a Symbol is already in
                                    // symbolInsRefList under a different code, Add throws; the
                                    // catch below reports it, and the remaining rows are not
                                    // scanned.
                                    if (code != "0" && !runInstruments.Contains(code) && code != "")
                                    {
                                        runInstruments.Add(code);
                                        symbolInsRefList.Add(Symbol, Parse.ParseInt(code));
                                        WriteLine(string.Format("Adding instrument {0}, MillistreamCode {1} (position={2})", Symbol, code, position.ToString()));
                                    }
                                }

                                // This sits inside the module check but outside the position test,
                                // so a priced-module row contributes its currency even without a
                                // position.
                                if (StartParameters.IncludeCurrency == true)
                                {
                                    // kun hvis instrumentets transaksjonsvaluta ikke er basisvalutaen
                                    if (!run_currencyList.ContainsKey(ins1Currency) && ins1Currency != baseCurrency)
                                    {
                                        // check that the currency is on Millistream
                                        string linkType = (DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("Currency2", "Code='" + ins1Currency.Replace("'", "''") + "'", "LinkType"))?.ToString() ?? "";
                                        // A currency is accepted when its Currency2 LinkType is
                                        // Millistream, empty or missing, and each is added once.
                                        // For example, USD with base NOK adds the pair USDNOK.
                                        if (linkType == "Millistream" || linkType == "")
                                        {
                                            run_currencyList.Add(ins1Currency, baseCurrency);
                                            runCurrency.Add(ins1Currency + baseCurrency);
                                            WriteLine(string.Format("Adding currency {0}", ins1Currency + baseCurrency));
                                        }
                                    }
                                }
                            }
                        }

                        if (curInstruments.MillistreamInstruments == null)
                            WriteLine("No Millistream instruments found!");
                    }
                } else
                    WriteLine("No Instruments with Link Type Millistream found. Include start parameter /SetMillistreamCode to set Millistream as Link Type on all tazInstruments with asset and exists in Millistream.");
            }
            catch (Exception ex)
            {
                // Any exception stops the scan here, and instruments queued before the failure are
                // still fetched.
                WriteLine("Error finding symbols to update! " + ex.Message);
            }

            // Check which symbols were not updated
            int NoNoLongerQuoted = 0;

            // When nothing is queued, no request is sent and only the zero counts are printed.
            if (runInstruments.Count > 0)
            {
                // handle the currencies
                if (StartParameters.IncludeCurrency == true)
                {
                    foreach (String currencyInstrument in runCurrency)
                    {
                        // Each pair is the transaction currency followed by the base, so at least
                        // six characters are needed. The insref from the currency map is queued
                        // like an instrument and recorded under the key returned by Left(3).
                        if (currencyInstrument.Length >= 6)
                        {
                            // hent ut mot vilken annen valuta det enkelte instrumentet skal konverteres mot
                            string toInstrument = "";
                            if (garrofenCurrencyList.ContainsKey(currencyInstrument.Left(3)))
                            {
                                toInstrument = garrofenCurrencyList.FirstOrDefault(c => c.Key == currencyInstrument.Left(3)).Value.ToString();
                            }

                            if (toInstrument != "")
                            {
                                runInstruments.Add(toInstrument);
                                symbolInsRefList.Add(currencyInstrument.Left(3), Parse.ParseInt(toInstrument));
                            }
                        }
                    }
                }

                // Get current quotes for all the tazInstruments found
                WriteLine("Get data for Symbols : " + string.Join(",", runInstruments));

                // Get updates from Millistream
                curInstruments2 = GetMillistreamInstruments(runInstruments, null, null);

                try
                {
                    int InstrumentCount = 0;

                    WriteLine("Storing data for returned Symbols.");

                    foreach (MillistreamInstrument? instrument in curInstruments2.MillistreamInstruments)
                    {
                        string Symbol = "";
                        string sInsRef = "";

                        try
                        {
                            if (InstrumentCount == 0)
                            {
                                e.ProgressMax = curInstruments2.MillistreamInstruments.Length;
                            }
                            InstrumentCount++;

                            e.ProgressValue = InstrumentCount;

                            WriteLine("-----------------------");


                            // Reverse lookup by insref: the first entry whose value matches gives
                            // the local symbol. An insref that is not in the map yields the
                            // default pair, so Symbol is null and the next test skips the quote; a
                            // quote for the base currency itself is skipped too.
                            Symbol = symbolInsRefList.FirstOrDefault(k => k.Value == instrument.insref).Key;
                            int _ins = symbolInsRefList.FirstOrDefault(k => k.Value == instrument.insref).Value;
                            sInsRef = _ins.ToString();

                            if (Symbol != null && Symbol != baseCurrency)
                            {
                                decimal CalculationFactor = Decimal.One;

                                // A spot currency quote (symbol ending in the base code and name
                                // ending in the base code plus " Spot") takes its factor from
                                // Currency2.Divide, while other quotes use the instrument's
                                // CalculationFactor. A missing value reads as 1.
                                if (instrument.symbol.EndsWith(baseCurrency) && instrument.name.EndsWith(baseCurrency + " Spot"))
                                {
                                    CalculationFactor = Parse.ParseDecimal(DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("Currency2", "Code='" + Symbol.Replace("'", "''") + "'", "Divide")?.ToString() ?? "1");
                                }
                                else
                                {
                                    CalculationFactor =
                                            Parse.ParseDecimal(DatabaseHandler.Databases.TotalBase.FinnFeltVerdi("Instruments", "Symbol='" + Symbol.Replace("'", "''") + "'", "CalculationFactor")?.ToString() ?? "1");
                                }

                                String infoLine = String.Format("{0} ({1})", instrument.symbol, Symbol);
                                WriteLine(infoLine);
                                WriteLine("-----------------------");

                                // First update latest price
                                // update Instrument End of Day Price (correct calc.factor if SEK or if GBp to GBP)
                                if (StartParameters.UpdateInstruments)
                                {
                                    // The summary comes from Yahoo, so the instrument's ticker is passed as the provider symbol.
                                    BusinessBaseCore.Models.Instruments? newInstrument = AddProviderInstrument(instrument.symbol, Symbol);
                                    // AddProviderInstrument returns null when the summary is
                                    // missing or incomplete. The property reads here then throw,
                                    // and the per-quote catch also skips this quote's prices.
                                    infoLine = String.Format("Update Instrument {0} : Symbol Name={1}, Sector={2}, Industry={3}, Country={4}, ESGScore={5},Environment Score={6},Social Score={7}, Governance Score={8}, Controversy Level={9}, Website={10}",
                                        newInstrument.Symbol,
                                        newInstrument.SymbolName,
                                        newInstrument.Sector,
                                        newInstrument.Industry,
                                        newInstrument.Country,
                                        newInstrument.ESGScore,
                                        newInstrument.EnvironmentScore,
                                        newInstrument.SocialScore,
                                        newInstrument.GovernanceScore,
                                        newInstrument.ControversyLevel,
                                        newInstrument.WebSite);
                                    WriteLine(infoLine);

                                    WriteLine("-----------------------");
                                }

                                // update historical prices
                                BusinessBaseCore.Models.History newHistPrice = new BusinessBaseCore.Models.History();
                                // adjustRate marks a pence-quoted instrument and later decides
                                // whether historic closes are scaled.
                                bool adjustRate = false;

                                // hoursToAdd is reset to 0 for every quote and not changed again
                                // in this loop, so the AddHours calls below leave the date
                                // unchanged.
                                hoursToAdd = 0;
                                newHistPrice.Symbol = Symbol;

                                // For pence quotes, a neutral factor of 1 or an unset 0 becomes
                                // 0.01, so a lastprice of 1234 is stored as 12.34. Any other
                                // explicit factor is kept.
                                if (instrument.symbol == "GBp" || instrument.issuecurrency == "GBp")
                                {
                                    adjustRate = true;
                                    if (CalculationFactor == 1 || CalculationFactor == 0)
                                        CalculationFactor = 0.01M;
                                }

                                // A factor that is still zero would give a zero rate, which is
                                // never saved, so it is forced to 1.
                                if (CalculationFactor == 0)
                                    CalculationFactor = 1;

                                newHistPrice.RateDate = DateTime.Now.Date;
                                // The latest rate is today's lastprice times the factor, and
                                // quantity becomes the volume for this row only.
                                newHistPrice.Rate = instrument.lastprice * CalculationFactor;
                                newHistPrice.Volume = instrument.quantity;

                                // A missing Instruments row or an empty Module counts as FOREX,
                                // and the module is stored upper-cased.
                                string symbModule = DatabaseHandler.Databases.TotalBase.FinnFeltVerdi("Instruments", "Symbol='" + Symbol.Replace("'", "''") + "'", "Module")?.ToString() ?? "FOREX";
                                if (symbModule == "")
                                    symbModule = "FOREX";
                                if (symbModule != "")
                                    newHistPrice.Module = symbModule.ToUpper();
                                // The latest rate was already computed above, so this Divide
                                // factor for FOREX symbols affects only the historic closes.
                                if (newHistPrice.Module == "FOREX")
                                    CalculationFactor = Parse.ParseDecimal(DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("Currency2", "Code='" + Symbol.Replace("'", "''") + "'", "Divide")?.ToString() ?? "1");

                                if (newHistPrice.Module != "" && newHistPrice.Module != null)
                                    newHistPrice.Source = "Millistream";
                                newHistPrice.Calculated = false;

                                // Source is set whenever Module is non-empty, and the FOREX
                                // default keeps Module non-empty, so this branch runs for each
                                // quote that gets this far.
                                if (newHistPrice.Source == "Millistream")
                                {
                                    if (newHistPrice.RateDate.Year > 1975)
                                    {
                                        // The latest stored RateDate for the symbol; it is null or
                                        // empty when the symbol has no history.
                                        object? obj = DatabaseHandler.Databases.HistoryBase.FinnFeltVerdi("History", "Symbol='" + Symbol.Replace("'", "''") + "'", "Max(RateDate) MaxDate", "MaxDate");
                                        WriteLine("Last historic date for Symbol " + Symbol + " is " + obj);

                                        // Start date rules, in order: the default is minFromDate;
                                        // with PricesFromLast it is the day after the last stored
                                        // date; it is never earlier than minFromDate; a StartDate
                                        // before today and not before minFromDate wins, unless
                                        // PricesFromLast is set and StartDate falls before the
                                        // last stored date; finally it is capped at maxToDate. For
                                        // example, a last stored day D with PricesFromLast and no
                                        // StartDate override gives D+1.
                                        DateTime fromDate = minFromDate;
                                        if (StartParameters.PricesFromLast == true)
                                            if (obj != null && obj.ToString() != "")
                                            {
                                                fromDate = Parse.ParseDate(obj.ToString(), "mm.DD.yyyy");
                                                fromDate = fromDate.AddDays(1);
                                            }

                                        if (fromDate < minFromDate)
                                            fromDate = minFromDate;

                                        if (StartParameters.StartDate < DateTime.Today && StartParameters.StartDate >= minFromDate)
                                        {
                                            if (StartParameters.PricesFromLast == false || StartParameters.StartDate >= Parse.ParseDate(obj.ToString(), "mm.DD.yyyy"))
                                                fromDate = StartParameters.StartDate;
                                        }

                                        // newRateDate keeps the unshifted value for the log line,
                                        // while RateDate is truncated to a date.
                                        DateTime newRateDate = newHistPrice.RateDate.AddHours(hoursToAdd);
                                        newHistPrice.RateDate = newHistPrice.RateDate.AddHours(hoursToAdd).Date;

                                        if (fromDate > maxToDate)
                                            fromDate = maxToDate;

                                        // update last Rate and Volume
                                        string ret = "";

                                        // Rates below 1 keep 6 decimals and others keep 4, using
                                        // Math.Round's default round-half-to-even rule. For
                                        // example, 0.0123456789 becomes 0.012346 and 12.345678
                                        // becomes 12.3457.
                                        if (newHistPrice.Rate < 1)
                                            newHistPrice.Rate = Math.Round(newHistPrice.Rate, 6);
                                        else
                                            newHistPrice.Rate = Math.Round(newHistPrice.Rate, 4);


                                        // A zero rate is never saved. The latest price is saved
                                        // only when EndDate is today, so a run that ends in the
                                        // past stores only historic closes.
                                        if (newHistPrice.Rate != Decimal.Zero)
                                        {
                                            infoLine = "";

                                            if (StartParameters.EndDate == DateTime.Now.Date)
                                            {
                                                // SaveHistory returns an empty string on success and
                                                // "Historic price exists!" when it keeps an existing
                                                // row; any other text is the error logged below.
                                                // AddXMLInfo runs, and the counter grows, only on
                                                // success.
                                                ret = histRep.SaveHistory(newHistPrice, null, StartParameters.DoNotOverwriteHistoricPrices);

                                                if (ret == "")
                                                {
                                                    Program.commonMarketDataRep.AddXMLInfo(newHistPrice);

                                                    infoLine = String.Format("Stored last rate for Symbol {0}, Rate={1}, Local Rate Date/Time={2}", Symbol, newHistPrice.Rate, newRateDate);
                                                    WriteLine(infoLine);
                                                    NoPricesUpdated++;
                                                }
                                                else if (ret == "Historic price exists!")
                                                {
                                                    infoLine = String.Format("{0}, Garrofen Rate={1} : Historic price exists and will not be overwritten!", newHistPrice.RateDate, newHistPrice.Rate);
                                                    WriteLine(infoLine);
                                                }
                                                else
                                                {
                                                    infoLine = String.Format("{0}, Garrofen Rate={1} : Can't store the historic price + " + ret, newHistPrice.RateDate, newHistPrice.Rate);
                                                    WriteLine(infoLine);
                                                }
                                            }
                                        }

                                        // The count returned by UpdateLinkType feeds the UPDATED
                                        // LINK TYPE summary line.
                                        if (StartParameters.SetMillistreamCode == true)
                                            NoNoLongerQuoted += Program.commonMarketDataRep.UpdateLinkType(Symbol, newHistPrice.Module, "Millistream");

                                        // The insref is recorded before the history fetch, so it
                                        // counts as found even if its historic request fails.
                                        foundInsRefList.Add(instrument.insref);

                                        // History is requested only when the start date lies in
                                        // the past.
                                        if (fromDate < DateTime.Now)
                                        {
                                            MillistreamMarketDataRepository.MillistreamInstrumentCollection histPrices;
                                            // This call has no catch of its own and sits before
                                            // the try below, so a failed request is reported by
                                            // the per-quote catch.
                                            histPrices = GetMillistreamHistoricalPrices(instrument.insref, fromDate, maxToDate);

                                            // A GBp instrument with zero volume stores the raw close
                                            // unscaled. Today's volume is not carried into the historic rows.
                                            decimal historicFactor = newHistPrice.Volume == 0 && adjustRate ? Decimal.One : CalculationFactor;
                                            newHistPrice.Volume = null;
                                            // Only errors while walking the returned rows are
                                            // caught here. For a pence instrument with factor
                                            // 0.01, a close of 1234 is stored as 12.34 when
                                            // today's volume was non-zero, and as 1234 when it was
                                            // zero.
                                            try
                                            {
                                                if (histPrices.MillistreamInstruments != null)
                                                {
                                                    foreach (MillistreamInstrument? _instrument in histPrices.MillistreamInstruments)
                                                    {
                                                        foreach (MillistreamHistory? e in _instrument.MillistreamHistories)
                                                        {
                                                            // Rows outside fromDate..maxToDate, or with a zero
                                                            // close, are ignored even when the service returns
                                                            // them.
                                                            if (e.date >= fromDate && e.date <= maxToDate && e.closeprice != 0)
                                                            {
                                                                newHistPrice.RateDate = e.date;
                                                                // The same object is reused for each day with only
                                                                // the date and rate changed.
                                                                newHistPrice.Rate = e.closeprice * historicFactor;

                                                                if (newHistPrice.Rate < 1)
                                                                    newHistPrice.Rate = Math.Round(newHistPrice.Rate, 6);
                                                                else
                                                                    newHistPrice.Rate = Math.Round(newHistPrice.Rate, 4);

                                                                infoLine = "";

                                                                infoLine = string.Format("{0}, Garrofen Rate={1}, Volume={2}, Millistream Rate={3}", e.date, newHistPrice.Rate, newHistPrice.Volume, e.closeprice);
                                                                WriteLine(infoLine);

                                                                // Unlike the latest-price path, AddXMLInfo runs
                                                                // whatever SaveHistory returns, including when the
                                                                // row already exists. Only successful saves are
                                                                // counted.
                                                                ret = histRep.SaveHistory(newHistPrice, null, StartParameters.DoNotOverwriteHistoricPrices);
                                                                Program.commonMarketDataRep.AddXMLInfo(newHistPrice);

                                                                if (ret == "")
                                                                {
                                                                    NoHistPricesUpdated++;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                WriteLine("Error receiving historical prices from Millistream: " + ex.Message + ", inner exception: " + ex.InnerException);
                                            }
                                        }
                                    }
                                }
                                else
                                    WriteLine("Instrument " + Symbol + " (MillistreamCode " + sInsRef + ") is not a legal security instrument, or the historic date is invalid!");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Per-quote failures, such as a null from AddProviderInstrument or a
                            // failed history request, are logged, and the loop moves on to the
                            // next quote.
                            WriteLine("Error getting Millistream data for symbol " + Symbol + " (MillistreamCode " + sInsRef + ") " + ex.Message);
                        }
                    }
                    WriteLine("-----------------------");

                    // Every mapped symbol or currency whose insref never reached the history step
                    // is reported and counted. This includes quotes skipped because their symbol
                    // is the base currency, and quotes where an error came first.
                    foreach (KeyValuePair<string, int> entry in symbolInsRefList)
                    {
                        if (!foundInsRefList.Contains(entry.Value))
                        {
                            NoNotUpdated++;
                            WriteLine(string.Format("{0} ({1}) not found in Millistream!", entry.Key, entry.Value));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached mainly when the quote response has no instrument array.
                    WriteLine("Error getting Millistream data for symbols: " + ex.Message);
                }
            }

            // Summary counts; the link-type line appears only in SetMillistreamCode mode.
            // SaveLog(true) runs even when nothing was queued.
            WriteLine("");
            WriteLine("INSTRUMENTS UPDATED LAST PRICE:" + NoPricesUpdated.ToString());
            WriteLine("INSTRUMENTS NOT UPDATED:" + NoNotUpdated.ToString());
            WriteLine("HISTORIC PRICES UPDATED:" + NoHistPricesUpdated.ToString());
            if (StartParameters.SetMillistreamCode == true)
                WriteLine("UPDATED LINK TYPE TO Millistream:" + NoNoLongerQuoted.ToString());
            WriteLine("");
            SaveLog(true);
        }

        /// <summary>
        /// Fetches a Yahoo quote summary for providerSymbol and merges it into the Instruments row
        /// for garrofenSymbol. It returns the merged object, or null when the summary is absent or
        /// incomplete or an exception occurs.
        /// </summary>
        public BusinessBaseCore.Models.Instruments AddProviderInstrument(string providerSymbol, string garrofenSymbol = "")
        {
            try
            {
                YahooQuoteSummary institute = Program.commonMarketDataRep.GetYahooQuoteSummary(providerSymbol);

                if (institute != null
                    && institute.quoteSummary != null
                    && institute.quoteSummary.result != null
                    && institute.quoteSummary.result.Count > 0)
                {

                    YahooQuoteResult item = institute.quoteSummary.result[0];

                    // Check if minimum fields are populated, otherwise the Yahoo symbol is wrong
                    if (item == null)
                        return null;
                    // Only the first result is used. A result missing its quoteType or price
                    // section throws on these checks, and the catch below turns that into null.
                    if ((item.quoteType.symbol ?? "") == "")
                        return null;
                    if ((item.quoteType.longName ?? "") == "")
                        return null;
                    if ((item.price.currency ?? "") == "")
                        return null;

                    BusinessBaseCore.Models.Instruments ro = new BusinessBaseCore.Models.Instruments();
                    // Looks up the row by garrofenSymbol first, then by RICCode with LinkType
                    // Yahoo.
                    if ((garrofenSymbol ?? "") != "")
                    {
                        string sql = "SELECT * FROM Instruments WHERE Symbol='" + garrofenSymbol.Replace("'", "''") + "'";
                        ro = DatabaseHandler.Databases.TotalBase.CreateObjectFromDatabaseTable<BusinessBaseCore.Models.Instruments>(sql);
                        if (ro == null)
                        {
                            sql = "SELECT * FROM Instruments WHERE (RICCode='" + providerSymbol?.Replace("'", "''") + "' AND LinkType='Yahoo')";   // tillater også oppdajteringa av instruments med valid RICCode og LinkType= Yahoo og ikke fel symbol
                            ro = DatabaseHandler.Databases.TotalBase.CreateObjectFromDatabaseTable<BusinessBaseCore.Models.Instruments>(sql);
                        }
                        // When the RICCode match is used, its Symbol replaces garrofenSymbol, so
                        // the matched row is the one written.
                        if (ro != null && ro.Symbol != null)
                            garrofenSymbol = ro.Symbol;
                    }
                    // With no local symbol, the provider symbol becomes the key and a fresh object
                    // is used, so a call with only a ticker writes the row keyed by that ticker.
                    if (garrofenSymbol == "")
                    {
                        garrofenSymbol = providerSymbol;
                        ro = new BusinessBaseCore.Models.Instruments();
                    }

                    // Both lookups may return null; a new object then carries the symbol that was
                    // passed in.
                    if (ro == null)
                        ro = new BusinessBaseCore.Models.Instruments();

                    // Symbol is our symbol (the provider symbol when we have none), and it is the
                    // key written.
                    ro.Symbol = garrofenSymbol;

                    // Descriptive fields are overwritten only when Yahoo supplies a non-empty
                    // value, so existing text survives gaps in the summary.
                    if (!string.IsNullOrEmpty(item.quoteType?.longName))
                    {
                        ro.SymbolName = item.quoteType?.longName;
                    }
                    if (!string.IsNullOrEmpty(item.assetProfile?.sector))
                    {
                        ro.Sector = item.assetProfile?.sector;
                    }
                    if (!string.IsNullOrEmpty(item.assetProfile?.industry))
                    {
                        ro.Industry = item.assetProfile?.industry;
                    }
                    if (!string.IsNullOrEmpty(item.assetProfile?.country))
                    {
                        ro.Country = item.assetProfile?.country;
                    }
                    if (!string.IsNullOrEmpty(item.assetProfile?.website))
                    {
                        ro.WebSite = item.assetProfile?.website;
                    }
                    // ESG values are copied when they are not equal to 0. If esgScores is absent,
                    // the null-conditional result is null, which also differs from 0, so the score
                    // is set to null.
                    if (item.esgScores?.totalEsg.raw != 0)
                    {
                        ro.ESGScore = item.esgScores?.totalEsg.raw;
                    }
                    if (item.esgScores?.environmentScore?.raw != 0)
                    {
                        ro.EnvironmentScore = item.esgScores?.environmentScore?.raw;
                    }
                    if (item.esgScores?.socialScore?.raw != 0)
                    {
                        ro.SocialScore = item.esgScores?.socialScore?.raw;
                    }
                    if (item.esgScores?.governanceScore?.raw != 0)
                    {
                        ro.GovernanceScore = item.esgScores?.governanceScore?.raw;
                    }
                    if (item.esgScores?.highestControversy != 0)
                    {
                        ro.ControversyLevel = item.esgScores?.highestControversy;
                    }
                    // Module, currency, RICCode and exchange are filled only while they are still
                    // empty, so values already stored on the row win over Yahoo's. Module is
                    // derived from Yahoo's quote type through GetModuleByType.
                    if (string.IsNullOrEmpty(ro.Module))
                    {
                        ro.Module = Program.commonMarketDataRep.GetModuleByType(item.quoteType.quoteType);
                    }
                    if (string.IsNullOrEmpty(ro.CurrencyCode)) {
                        ro.CurrencyCode = item.price.currency;
                    }
                    if (string.IsNullOrEmpty(ro.RICCode))
                    {
                        ro.RICCode = item.quoteType.symbol;
                    }
                    if (string.IsNullOrEmpty(ro.ExchangeCode))
                    {
                        ro.ExchangeCode = item.quoteType.exchange;
                    }

                    // Symbol is the only key column for the write, and a result above 0 counts as
                    // success.
                    List<string> keycol = new List<string>();
                    keycol.Add("Symbol");

                    if (DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<BusinessBaseCore.Models.Instruments>(ro, keycol, "Instruments", true) > 0)
                    {
                        WriteLine("Instrument " + ro.Symbol + ", " + ro.SymbolName + " updated to database!");
                    }
                    else {
                        WriteLine("Instrument " + ro.Symbol + ", " + ro.SymbolName + " NOT updated to database! " + DatabaseHandler.Databases.TotalBase.ErrorMessage);
                    }
                    // The object is returned even when the write failed, so the result alone does
                    // not show whether the database was updated.
                    return ro;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failure in the summary call, yields null after it is
                // logged.
                WriteLine("Error in GetYahooSearchResult:" + ex.Message + ", " + ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// The request mode is chosen by the first non-null list: ISIN, then insref, then symbol,
        /// with each list joined by commas. The ISIN and symbol modes ask only for identity fields.
        /// The insref mode also asks for prices, volumes and issue currency, with nulls included
        /// and rows ordered by symbol. Any exception, including a failed download or bad XML,
        /// returns an empty collection whose array is null.
        /// </summary>
        private static MillistreamMarketDataRepository.MillistreamInstrumentCollection GetMillistreamInstruments(List<string> insrefList, List<string> isinList, List<string> symbolList, string restCriteria = "")
        {
            try
            {
                string httpString = "";
                string userInfo = "&usr=sandbox&pwd=sandbox";
                string userDomain = "sandbox";
                string userPort = "";

                // Credentials, domain, port and a full base URL all come from StartParameters. A
                // non-empty MillistreamUrl replaces the built host, and an empty domain falls back
                // to mws.
                if (StartParameters.MillistreamUser != "")
                    userInfo = "&usr=" + StartParameters.MillistreamUser + "&pwd=" + StartParameters.MillistreamPassword;
                if (StartParameters.MillistreamDomain != "")
                    userDomain = StartParameters.MillistreamDomain;
                else
                    userDomain = "mws";
                if (StartParameters.MillistreamPort != "")
                    userPort = ":" + StartParameters.MillistreamPort;
                else
                    userPort = "";
                string host = StartParameters.MillistreamUrl != "" ? StartParameters.MillistreamUrl : "https://" + userDomain + ".millistream.com" + userPort;


                if (isinList != null)
                {
                    // A non-empty restCriteria is appended as an extra query segment; in this
                    // branch null counts as empty.
                    String s = string.Join(",", isinList);
                    httpString = String.Format("{3}/mws.fcgi?cmd=quote&isin={0}{1}{2}&fields=insref,symbol,isin,name,tradecurrency"
                        , s
                        , ((restCriteria ?? "") != "" ? "&" + restCriteria : "")
                        , userInfo, host);
                }
                else if (insrefList != null)
                {
                    String s = string.Join(",", insrefList);
                    httpString = String.Format("{3}/mws.fcgi?cmd=quote&includenull=1&insref={0}{1}{2}&fields=insref,symbol,name,isin,lastprice,bidprice,bidquantity,askprice,askquantity,dayhighprice,daylowprice,quantity,turnover,time,company,instrumenttype,instrumentsubtype,issuecurrency,issuer,issuername,list,marketplace,numberofshares,sector,sectorsymbol&orderby=symbol&order=asc&timezone=Europe/Oslo"
                        , s
                        , ((restCriteria ?? "") != "" ? "&" + restCriteria : "")
                        , userInfo, host);
                }
                else if (symbolList != null)
                {
                    String s = string.Join(",", symbolList);
                    httpString = String.Format("{3}/mws.fcgi?cmd=quote&symbol={0}{1}{2}&fields=insref,symbol,isin,name,tradecurrency"
                        , s
                        , (restCriteria != "" ? "&" + restCriteria : "")
                        , userInfo, host);
                }

                // The reply is decoded with Encoding.Default, re-encoded as UTF-8, and
                // deserialized from the milliresult root.
                XmlSerializer serializer1 = new XmlSerializer(typeof(MillistreamMarketDataRepository.MillistreamInstrumentCollection));
                WebClient wc = new WebClient();
                string al = System.Text.Encoding.Default.GetString(wc.DownloadData(httpString));
                Stream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(al));

                return (MillistreamMarketDataRepository.MillistreamInstrumentCollection)serializer1.Deserialize(stream);
            }
            catch (Exception)
            {
                return new MillistreamMarketDataRepository.MillistreamInstrumentCollection();
            }
        }

        /// <summary>
        /// Requests daily history for one insref between the two dates, which are formatted by
        /// ParseToDatabaseDate with quotes stripped. It uses the same host and credential rules as
        /// GetMillistreamInstruments. There is no catch here, so network and XML errors reach the
        /// caller.
        /// </summary>
        private static MillistreamMarketDataRepository.MillistreamInstrumentCollection GetMillistreamHistoricalPrices(int insRef, DateTime fromDate, DateTime toDate)
        {
            string httpString;
            string userInfo = "&usr=sandbox&pwd=sandbox";
            string userDomain = "sandbox";
            string userPort = "";

            if (StartParameters.MillistreamUser != "")
                userInfo = "&usr=" + StartParameters.MillistreamUser + "&pwd=" + StartParameters.MillistreamPassword;
            if (StartParameters.MillistreamDomain != "")
                userDomain = StartParameters.MillistreamDomain;
            else
                userDomain = "mws";
            if (StartParameters.MillistreamPort != "")
                userPort = ":" + StartParameters.MillistreamPort;
            else
                userPort = "";
            string host = StartParameters.MillistreamUrl != "" ? StartParameters.MillistreamUrl : "https://" + userDomain + ".millistream.com" + userPort;

            httpString = String.Format("{4}/mws.fcgi?cmd=history&insref={0}&fields=insref,name,closeprice&startdate={1}&enddate={2}{3}",
                insRef, Parse.ParseToDatabaseDate(fromDate).Replace("'", ""), Parse.ParseToDatabaseDate(toDate).Replace("'", ""), userInfo, host);

            XmlSerializer serializer1 = new XmlSerializer(typeof(MillistreamMarketDataRepository.MillistreamInstrumentCollection));
            WebClient wc = new WebClient();
            string al = System.Text.Encoding.Default.GetString(wc.DownloadData(httpString));
            Stream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(al));

            return (MillistreamMarketDataRepository.MillistreamInstrumentCollection)serializer1.Deserialize(stream);
        }

        /// <summary>
        /// Adds the seconds to the UTC epoch and converts the result to the machine's local zone.
        /// For example, 86400 gives midnight UTC one day after the epoch, expressed in local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        /// <summary>
        /// The XML shape of each Millistream reply read here: a milliresult root with repeated
        /// instrument elements. With no instrument elements the array may stay null, which the
        /// callers check.
        /// </summary>
        [System.Xml.Serialization.XmlRoot("milliresult")]
        public class MillistreamInstrumentCollection
        {
            [System.Xml.Serialization.XmlElement("instrument")]
            public MillistreamInstrument[] MillistreamInstruments { get; set; }
        }
    }
}
