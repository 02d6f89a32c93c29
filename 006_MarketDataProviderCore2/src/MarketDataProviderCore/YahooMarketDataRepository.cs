/*
 * Fetches current quotes and daily closing prices from a Yahoo-style finance REST API and writes
 * them into the history database, optionally creating or enriching instrument records along the
 * way. UpdateHistoricPrice drives the run: it reads the symbol map from the shared market data
 * repository and fetches quotes in batches of ten through GetYahooDataForSymbols. It stores each
 * quote as today's rate, then asks GetYahooChartPrices for daily closes from a computed start date
 * and saves each one through the HistoryRepository held in histRep. When instrument updates are
 * switched on, AddProviderInstrument uses a quote summary to fill and save an Instruments row
 * keyed by Symbol. Scaling factors from the Currency2 and Instruments tables convert provider
 * prices before rounding, and counters and log lines summarise the run through SaveLog.
 */
using YahooResult = MarketDataProviderCore.Quote;
using BusinessBaseCore.Models;
using CommonUtilsCore;
using DatabaseDefinitionCore;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using System.Xml.Serialization;
using static MarketDataProviderCore.StartParameters;

namespace MarketDataProviderCore
{
    /// <summary>
    /// Implements IMarketDataRepository for the Yahoo provider and inherits WriteLine, ClearLog and
    /// SaveLog from LoggerUtils, so every message in the run goes into the same log that is saved
    /// at the end.
    /// </summary>
    public class YahooMarketDataRepository : LoggerUtils, IMarketDataRepository  
    {
        /// <summary>
        /// Created anew at the start of each UpdateHistoricPrice call, so it must not be used
        /// before that method has run; both the last-rate save and the historic-close saves go
        /// through it.
        /// </summary>
        HistoryRepository histRep;

        /// <summary>
        /// Update system database with Yahoo prices.
        /// </summary>
        /// <param name="clearLog"></param>
        public void UpdateHistoricPrice(bool clearLog)
        {
            // A fresh repository per run means nothing from an earlier run's history writer is
            // carried over.
            histRep = new HistoryRepository();

            List<string> symbolList = new List<string>();
            List<string> currencyList = new List<string>();
            // Filled by GetSymbolsToUpdateFromYahoo with our symbol as key and the provider symbol
            // as value; later lookups search by value, and the final not-found check walks every
            // entry.
            Dictionary<string, string> newSymbolDict = new Dictionary<string, string>();
            // Collects provider symbols that got through quote processing, for the not-found count
            // after all batches.
            List<string> symbolsReceivedList = new List<string>();
            List<YahooResult> yahooResultList;

            int nRecordsUpdated = 0; //Counter for Instruments that gets last price stored
            int nHistoricPricesUpdated = 0; //Counter for Instruments that gets historic prices stored
            int nNotFoundInYahoo = 0; //Counter for Instruments that not found in Yahoo
            int nLinkTypeUpdated = 0;   //Counter for instruments that has been updated with Yahoo symbol

            double hoursAdded = 0;
            // Default earliest history date: 31 December of the year two years before the current
            // one. Computed start dates are never allowed to fall below it.
            DateTime dtFromDefault =  new DateTime(DateTime.Now.Year - 2, 12, 31);
            // Upper bound for every stored date; the last quote is stored as today's rate only
            // when this equals today.
            DateTime dtEndDate = EndDate;   //Usually today

            // Reads the first non-null BaseCurrency from Options; a null result or missing field
            // falls back to "NOK", and the next check covers an empty string stored in the table.
            string baseCurrency = DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.GetFieldValue("SELECT TOP 1 BaseCurrency FROM Options WHERE NOT BaseCurrency IS NULL", "BaseCurrency")?.ToString() ?? "NOK";
            if (baseCurrency == "")
            {
                baseCurrency = "NOK";
            }
            // Clearing happens before any work, so the log saved at the end holds only this run.
            if (clearLog)
            {
                ClearLog();
            }

            //Reset all LinkType before adding the Yahoo RICs!
            if (ResetRICCodes)
            {
                WriteLine("Reset LinkType for LinkType='Yahoo'");
                // The wildcard arguments reset the link type for all instruments currently linked
                // as Yahoo; the returned count is only logged.
                int reset = Program.commonMarketDataRep.UpdateLinkType("*", "*", "Yahoo");
                WriteLine("LinkType reset for "+reset + " tazInstruments");
            }

            // Fills symbolList, currencyList and newSymbolDict through out parameters; if
            // symbolList comes back empty nothing is fetched and only the zero counters are
            // logged.
            Program.commonMarketDataRep.GetSymbolsToUpdateFromYahoo("Yahoo", out symbolList,out currencyList, out newSymbolDict, baseCurrency);

            // Counts processed quotes across all batches and drives the progress value.
            int currentRow = 0;
            if (symbolList.Count > 0)
            {
                //Add or update currency conversion for base currency
                if (IncludeCurrency)
                {
                    // Each currency becomes a pair symbol against the base currency, for example
                    // "USD" with base "NOK" gives "USDNOK=X"; these quotes take the Currency2
                    // factor branch further down.
                    if (currencyList.Count>0)
                    {
                        foreach (string currencyCode in currencyList)
                        {
                            symbolList.Add(currencyCode + baseCurrency + "=X");
                        }
                    }
                }

                try
                {
                    WriteLine("Get data for Symbols : " + String.Join(",", symbolList));

                    // Quote requests are split into slices of at most this many symbols. With 23
                    // symbols, i runs 0, 10, 20 and the slices have 10, 10 and 3 entries, since at
                    // i=20 the 20+10>23 test cuts the length to 23-20.
                    int maxYahooSymbols = 10;
                    int i = 0;
                    List<List<YahooResult>> returnData = new List<List<YahooResult>>();
                    while (i < symbolList.Count)
                    {
                        int length = maxYahooSymbols;
                        if (i + maxYahooSymbols > symbolList.Count)
                        {
                            length = symbolList.Count - i;
                        }
                        //Split Yahoo request to max 10 symbols
                        List<string> symbolListSplit = symbolList.GetRange(i, length);
                        // Each slice's result is kept even when it is null, which happens when the
                        // response has no quoteResponse; null slices are skipped when storing.
                        yahooResultList = GetYahooDataForSymbols(symbolListSplit);
                        returnData.Add(yahooResultList);

                        // Stepping by the full slice size ends the loop after the shortened last
                        // slice, because i then reaches or passes the count.
                        i += maxYahooSymbols;
                    }
                    WriteLine("Storing data for returned Symbols.");

                    // All fetching finishes before any storing starts, so a slow or failed request
                    // never leaves half a batch stored.
                    foreach (List<YahooResult> response in returnData)
                    {
                        if(response != null)
                        {
                            yahooResultList = response;
                            foreach (YahooResult instrument in yahooResultList)
                            {
                                string garrofenSymbol = "";
                                string yahooSymbol = "";
                                // This try covers one quote: any exception is logged with both
                                // symbols and the loop moves on to the next quote in the same
                                // batch.
                                try
                                {
                                    // ProgressMax is set once, from the count of the first
                                    // non-null slice, while currentRow keeps rising across all
                                    // slices.
                                    if (currentRow == 0)
                                    {
                                        e.ProgressMax = yahooResultList.Count;     //Updates process bar in User Interface

                                    }
                                    currentRow++;
                                    e.ProgressValue = currentRow;

                                    WriteLine("-----------------------");

                                    //Check if Yahoo symbol is in the tazInstruments table
                                    KeyValuePair<string, string> getSymbol = newSymbolDict.FirstOrDefault(z => z.Value == instrument.symbol);
                                    garrofenSymbol = getSymbol.Key;

                                    //Check if we also have symbol in provider symbol table
                                    yahooSymbol = getSymbol.Value.ToString(); //symbol in provider table
                                    // Quotes that resolve to the base currency itself are skipped,
                                    // since a rate of the base against itself is not stored.
                                    if (garrofenSymbol != null && garrofenSymbol != baseCurrency)
                                    {
                                        decimal rateFactor = 1;

                                        // Currency pair quotes such as "USDNOK=X" take their
                                        // factor from the Currency2 Divide field for our symbol;
                                        // other instruments use the CalculationFactor from
                                        // Instruments. A missing value falls back to "1" before
                                        // parsing.
                                        if (instrument.symbol.EndsWith(baseCurrency+"=X"))
                                        {
                                            //Currency on instrument is NOK we need to devide by rate
                                            rateFactor = rateFactor = Parse.ParseDecimal(DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("Currency2", "Code='" + SqlText(garrofenSymbol) + "'", "Divide")?.ToString() ?? "1");
                                        }
                                        else
                                        {

                                            rateFactor = Parse.ParseDecimal(DatabaseHandler.Databases.TotalBase.FinnFeltVerdi("Instruments", "Symbol='" + SqlText(garrofenSymbol) + "'", "CalculationFactor")?.ToString() ?? "1");
                                        }
                                        string yahooDateTime = $"{instrument.symbol} ({garrofenSymbol})";
                                        WriteLine(yahooDateTime);

                                        WriteLine("-----------------------");

                                        if (UpdateInstruments)       //Only update if UpdateInstruments is true
                                        {
                                            // Fetches the quote summary and writes the instrument
                                            // row; a null return means the summary lacked symbol,
                                            // name or currency, or the call failed.
                                            Instruments? provInstr = AddProviderInstrument(yahooSymbol, garrofenSymbol);
                                            if (provInstr == null)
                                            {
                                                WriteLine("Yahoo Symbol " + yahooSymbol + " not added as a new Symbol " + garrofenSymbol);
                                            }
                                            else
                                            {
                                                yahooDateTime = $"Update Instrument {provInstr.Symbol ?? ""} : Symbol Name={provInstr.SymbolName ?? ""}, Sector={provInstr.Sector ?? ""}, Industry={provInstr.Industry ?? "" }, Country={provInstr.Country ?? "" }, ESGScore={provInstr.ESGScore??0},Environment Score={provInstr.EnvironmentScore??0},Social Score={provInstr.SocialScore??0}, Governance Score={provInstr.GovernanceScore??0}, Controversy Level={provInstr.ControversyLevel??0}, Website={provInstr.WebSite ?? ""}";
                                                WriteLine(yahooDateTime);

                                            }
                                            WriteLine("-----------------------");

                                        }
                                        // One History object is reused: first for today's quoted
                                        // rate, then overwritten for each historic close, so
                                        // Symbol, Module and Source set here carry through every
                                        // save.
                                        History hist = new History();
                                        hoursAdded = 0;

                                        hist.Symbol = garrofenSymbol;
                                        // Prices quoted in "GBp" are scaled by 0.01 unless a
                                        // factor other than 0 or 1 is already stored. Example: a
                                        // price of 250 becomes 2.5.
                                        if (instrument.symbol == "GBp" || instrument.currency == "GBp")
                                        {
                                            if (rateFactor == 1 || rateFactor == 0)
                                            {
                                                rateFactor = 0.01M;
                                            }
                                        }
                                        // A stored factor of 0 would zero every price, so it is
                                        // treated as 1.
                                        if (rateFactor == 0)
                                        {
                                            rateFactor = 1;
                                        }

                                        hist.RateDate = DateTime.Now.Date;

                                        // The stored last rate is the quoted market price times
                                        // the factor, for example 12.5 with factor 10 gives 125.
                                        hist.Rate = (decimal)instrument.regularMarketPrice * rateFactor;
                                        hist.Volume= (decimal)instrument.regularMarketVolume;

                                        // Module comes from Instruments for our symbol; when the
                                        // row or field is missing the fallback is "FOREX", and an
                                        // empty value is also set to "FOREX", otherwise the value
                                        // is uppercased.
                                        string? module = DatabaseHandler.Databases.TotalBase.FinnFeltVerdi("Instruments", "Symbol='" + SqlText(garrofenSymbol) + "'", "Module")?.ToString() ?? "FOREX";
                                        if (module == "")
                                        {
                                            hist.Module = "FOREX";
                                        }

                                        if (module != "")
                                        {
                                            hist.Module = module.ToUpper();
                                        }
                                        // For FOREX the factor is read again from Currency2. This
                                        // happens after hist.Rate has been computed, so the new
                                        // value applies only to the chart closes stored below.
                                        if (hist.Module == "FOREX")
                                        {
                                            rateFactor = Parse.ParseDecimal(DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("Currency2", "Code='" + SqlText(garrofenSymbol) + "'", "Divide")?.ToString() ?? "1");

                                        }
                                        if (hist.Module != "" && hist.Module != null)
                                        {
                                            hist.Source = "Yahoo";
                                        }

                                        hist.Calculated = false;    //This data is real
                                        if (hist.Source == "Yahoo" && hist.RateDate.Year > 1975)
                                        {

                                            //Get fromdata            
                                            dynamic? dtFrom = DatabaseHandler.Databases.HistoryBase.FinnFeltVerdi("History", "Symbol='" + SqlText(garrofenSymbol) + "'", "Max(RateDate) MaxDate", "MaxDate");
                                            if (dtFrom != null)
                                            {
                                                WriteLine("Last historic date for Symbol " + garrofenSymbol + " is " + (dtFrom ?? ""));
                                            }
                                            else
                                            {
                                                WriteLine("Last historic date for Symbol " + garrofenSymbol + " was not found (no historical prices entered).");
                                                dtFrom = dtFromDefault;
                                            }


                                            //Update historic prices from specified time span
                                            DateTime dtFromCalc = dtFromDefault;

                                            // With PricesFromLast set, history resumes the day
                                            // after the last stored date; otherwise the default
                                            // start date stands.
                                            if (PricesFromLast && dtFrom != null && dtFrom.ToString() != "")
                                            {
                                                dtFromCalc = Parse.ParseDate(dtFrom.ToString(), "mm.DD.yyyy");
                                                dtFromCalc = dtFromCalc.AddDays(1);
                                            }
                                            // Clamps the start up to the default, so a very old
                                            // last date never asks for more history than the
                                            // default window.
                                            if (dtFromCalc < dtFromDefault)
                                            {
                                                dtFromCalc = dtFromDefault; //Yahoo may provide less history
                                            }


                                            // A configured StartDate overrides the computed start
                                            // only if it lies before today and not before the
                                            // default date, and, when PricesFromLast is set, only
                                            // if it is not earlier than the last stored date.
                                            if (StartParameters.StartDate < DateTime.Today && StartParameters.StartDate >= dtFromDefault)
                                            {
                                                if (!PricesFromLast || StartParameters.StartDate >= Parse.ParseDate((dtFrom??"").ToString(), "mm.DD.yyyy"))
                                                {
                                                    dtFromCalc = StartParameters.StartDate;
                                                }
                                            }
                                            // hoursAdded is reset to 0 for each quote above, so
                                            // the logged local time and the stored date both equal
                                            // today's date here.
                                            DateTime localDateTime = hist.RateDate.AddHours((double)hoursAdded);
                                            hist.RateDate = hist.RateDate.AddHours((double)hoursAdded).Date;
                                            // A start after the end date is pulled back to it, so
                                            // the date filter on chart closes never has an empty
                                            // range by inversion.
                                            if (dtFromCalc > dtEndDate)
                                            {
                                                dtFromCalc = dtEndDate;
                                            }

                                            // Small rates keep six decimals and others four:
                                            // 0.1234567 becomes 0.123457, while 12.345678 becomes
                                            // 12.3457.
                                            if (hist.Rate < 1)
                                            {
                                                hist.Rate = Math.Round(hist.Rate, 6);
                                            }
                                            else
                                            {
                                                hist.Rate = Math.Round(hist.Rate, 4);
                                            }

                                            // A zero rate is never stored as the last price, and
                                            // the last price is stored only when the run ends
                                            // today.
                                            if (hist.Rate != 0)
                                            {
                                                //Update all instruments with last price if EndDate is today
                                                if (dtEndDate == DateTime.Now.Date)
                                                {
                                                    // SaveHistory returns an empty string on success;
                                                    // DoNotOverwriteHistoricPrices decides whether an
                                                    // existing row for the date may be replaced.
                                                    string strResult = histRep.SaveHistory(hist, null, DoNotOverwriteHistoricPrices);
                                                    if (strResult == "")
                                                    {
                                                        // XML info is added only after a successful save of
                                                        // the last rate, unlike the historic loop, which
                                                        // adds it for every attempt.
                                                        Program.commonMarketDataRep.AddXMLInfo(hist);
                                                        WriteLine($"Stored last rate for Symbol {garrofenSymbol}, Rate={hist.Rate}, Local Rate Date/Time={localDateTime}");
                                                        nRecordsUpdated++;

                                                    }
                                                }
                                            }

                                            if (SetYahooCode)
                                            {
                                                // Adds the number of instruments whose link type was
                                                // set to Yahoo for this symbol and module.
                                                nLinkTypeUpdated = nLinkTypeUpdated+ Program.commonMarketDataRep.UpdateLinkType(garrofenSymbol, hist.Module, "Yahoo");
                                            }

                                            // Marking the symbol as received here means quotes
                                            // that threw earlier, or were skipped for the base
                                            // currency, count as not found at the end.
                                            symbolsReceivedList.Add(instrument.symbol);

                                            // History is requested only when the start lies before
                                            // the current moment, after the clamps above.
                                            if (dtFromCalc < DateTime.Now)
                                            {
                                                YahooHistory.InstrumentRoot priceResponse = GetYahooChartPrices(instrument.symbol, dtFromCalc);
                                                // The chart gives closes only, so the last quote's volume
                                                // is not carried into the historic rows.
                                                hist.Volume = null;

                                                try
                                                {
                                                    // Each level of the chart response is checked for
                                                    // null, so an empty root from a failed request
                                                    // stores nothing.
                                                    if (priceResponse.yahooInstrument != null)
                                                    {
                                                        if (priceResponse.yahooInstrument.close != null)
                                                        {
                                                            if (priceResponse.yahooInstrument.timestamp.Count > 0)
                                                            {
                                                                // timestamp and close are parallel lists: index j
                                                                // pairs a Unix timestamp with its closing price.
                                                                for (int j = 0; j < priceResponse.yahooInstrument.timestamp.Count; j++)
                                                                {
                                                                    // Only the date part is kept, so every close is
                                                                    // stored as a whole-day rate.
                                                                    hist.RateDate = Program.commonMarketDataRep.UnixTimeStampToDateTime(double.Parse(priceResponse.yahooInstrument.timestamp[j].ToString())).Date;
                                                                    // Closes outside the start-to-end window are
                                                                    // dropped; the chart range is wider than this window
                                                                    // in most cases.
                                                                    if (hist.RateDate >= dtFromCalc && hist.RateDate <= dtEndDate)
                                                                    {
                                                                        // Zero and null closes are skipped, so gaps in the
                                                                        // provider's series leave no rows.
                                                                        if (priceResponse.yahooInstrument.close[j] != 0)
                                                                        {
                                                                            if (priceResponse.yahooInstrument.close[j] != null)
                                                                            {
                                                                                // The same factor and rounding rules as the last
                                                                                // rate apply to each close.
                                                                                hist.Rate = (decimal)(priceResponse.yahooInstrument.close[j] ?? 0) * rateFactor;
                                                                                if (hist.Rate < 1)
                                                                                {
                                                                                    hist.Rate = Math.Round(hist.Rate, 6);
                                                                                }
                                                                                else
                                                                                {
                                                                                    hist.Rate = Math.Round(hist.Rate, 4);
                                                                                }
                                                                                //save record to target database
                                                                                string strResult = histRep.SaveHistory(hist, null, DoNotOverwriteHistoricPrices);
                                                                                if (strResult == "")
                                                                                {
                                                                                    string ratePrint = $"{hist.RateDate}, Garrofen Rate={hist.Rate}, Volume={hist.Volume}, Yahoo Rate={(priceResponse.yahooInstrument.close[j]??0)}";
                                                                                    if (rateFactor != 1)
                                                                                    {
                                                                                        ratePrint = ratePrint + ", ratefactor=" + rateFactor;
                                                                                    }
                                                                                    WriteLine(ratePrint);
                                                                                }
                                                                                else if (strResult == "Historic price exists!")
                                                                                {
                                                                                    string hprice = $"{hist.RateDate}, Garrofen Rate={hist.Rate} : Historic price exists and will not be overwritten!";
                                                                                    WriteLine(hprice);
                                                                                }
                                                                                else
                                                                                {
                                                                                    string hprice = $"{hist.RateDate}, Garrofen Rate={hist.Rate} : Can't store the historic price ";
                                                                                    hprice += strResult;
                                                                                    WriteLine(hprice);
                                                                                }

                                                                                // Called after every save attempt, whatever its
                                                                                // result.
                                                                                Program.commonMarketDataRep.AddXMLInfo(hist);

                                                                                if (strResult == "")
                                                                                {
                                                                                    nHistoricPricesUpdated++;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    WriteLine("Error receiving historical prices from Yahoo: " + ex.Message + ", inner exception: " + ex.InnerException);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            WriteLine("Instrument " + garrofenSymbol + " (YahooCode " + yahooSymbol + ") is not a legal security instrument, or the historic date is invalid!");
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    WriteLine("Error getting Yahoo data for symbol " + garrofenSymbol + " (YahooCode " + yahooSymbol + ") " + ex.Message);
                                    continue;
                                }


                            }
                        }

                    }
                    WriteLine("-----------------------");
                    //Check for instruments that has not been updated from Yahoo
                    foreach (var item in newSymbolDict)
                    {
                        if (!symbolsReceivedList.Contains(item.Value))
                        {
                            nNotFoundInYahoo++;
                            WriteLine($"{item.Key} ({item.Value}) not found in Yahoo!");
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine("Error getting Yahoo data for symbols: " + ex.Message);
                }
            }

            WriteLine("");
            WriteLine("INSTRUMENTS UPDATED LAST PRICE:" + nRecordsUpdated);
            WriteLine("INSTRUMENTS NOT UPDATED:" + nNotFoundInYahoo);
            WriteLine("HISTORIC PRICES UPDATED:" + nHistoricPricesUpdated);

            if (SetYahooCode)
            {
                WriteLine("UPDATED LINK TYPE TO Yahoo:" + nLinkTypeUpdated);
            }
            WriteLine("");

            // Always reached, so the summary and log are saved even when no symbols were found or
            // fetching failed.
            SaveLog(true);       //Tell user the result and stores the log
        }

        /// <summary>
        /// Builds or updates an Instruments row from the provider's quote summary. It returns null
        /// when the summary is missing, has no first result, or lacks a symbol, long name or price
        /// currency, and also when any exception occurs; otherwise it returns the instrument
        /// written, even if the database update reported no rows.
        /// </summary>
        public Instruments? AddProviderInstrument(string providerSymbol, string garrofenSymbol ="")
        {
            try
            {
                YahooQuoteSummary yahooSearchResult = Program.commonMarketDataRep.GetYahooQuoteSummary(providerSymbol);
                if (yahooSearchResult != null)
                {
                    if (yahooSearchResult.quoteSummary != null)
                    {
                        if (yahooSearchResult.quoteSummary.result != null)
                        {
                            if (yahooSearchResult.quoteSummary.result.Count > 0)
                            {
                                // Only the first result of the summary is used.
                                YahooQuoteResult? q = yahooSearchResult.quoteSummary.result[0];
                                if (q == null)
                                {
                                    return null;
                                }
                                if ((q.quoteType.symbol ?? "") == "")
                                {
                                    return null;
                                }
                                if ((q.quoteType.longName ?? "") == "")
                                {
                                    return null;
                                }
                                if ((q.price.currency ?? "") == "")
                                {
                                    return null;
                                }

                                Instruments instrument = new Instruments();

                                // An existing row is looked up first by our symbol, then by
                                // provider symbol with link type Yahoo; a match on the second
                                // lookup replaces garrofenSymbol with the stored symbol.
                                if ((garrofenSymbol ?? "") != "")
                                {
                                    string strSql = "SELECT * FROM Instruments WHERE Symbol='" + SqlText(garrofenSymbol) + "'";
                                    instrument = DatabaseHandler.Databases.TotalBase.CreateObjectFromDatabaseTable<Instruments>(strSql);
                                    if (instrument == null)
                                    {
                                        strSql = "SELECT * FROM Instruments WHERE (RICCode='" + SqlText(providerSymbol) + "' AND LinkType='Yahoo')";
                                        instrument = DatabaseHandler.Databases.TotalBase.CreateObjectFromDatabaseTable<Instruments>(strSql);
                                    }
                                    if (instrument != null && instrument.Symbol != null)
                                    {
                                        garrofenSymbol = instrument.Symbol;
                                    }
                                }

                                // With no symbol of our own, the provider symbol becomes the key
                                // and a blank instrument is filled, so a new row is written under
                                // that symbol.
                                if (garrofenSymbol == "")
                                {
                                    garrofenSymbol = providerSymbol;
                                    instrument = new Instruments();
                                }

                                if (instrument == null)
                                {
                                    instrument = new Instruments();
                                }
                                // Symbol is our symbol (the provider symbol when we have none), and
                                // that value is the update key.
                                instrument.Symbol = garrofenSymbol;
                                // Descriptive fields are overwritten only with non-empty values
                                // from the summary, so stored values survive a summary that omits
                                // them.
                                if (!String.IsNullOrEmpty(q.quoteType?.longName))
                                {
                                    instrument.SymbolName = q.quoteType?.longName;
                                }
                                if (!String.IsNullOrEmpty(q.assetProfile?.sector))
                                {
                                    instrument.Sector = q.assetProfile?.sector;
                                }
                                if (!String.IsNullOrEmpty(q.assetProfile?.industry))
                                {
                                    instrument.Industry = q.assetProfile?.industry;
                                }
                                if (!String.IsNullOrEmpty(q.assetProfile?.country))
                                {
                                    instrument.Country = q.assetProfile?.country;
                                }
                                if (!String.IsNullOrEmpty(q.assetProfile?.website))
                                {
                                    instrument.WebSite = q.assetProfile?.website;
                                }

                                // A missing score compares unequal to 0 under lifted nullable
                                // comparison, so a null score is written as null, while an
                                // explicit 0 leaves the stored value unchanged.
                                if (q.esgScores?.totalEsg.raw != 0)
                                {
                                    instrument.ESGScore = q.esgScores?.totalEsg.raw;
                                }
                                if (q.esgScores?.environmentScore?.raw != 0)
                                {
                                    instrument.EnvironmentScore = q.esgScores?.environmentScore?.raw;
                                }
                                if (q.esgScores?.socialScore?.raw != 0)
                                {
                                    instrument.SocialScore = q.esgScores?.socialScore?.raw;
                                }
                                if (q.esgScores?.governanceScore?.raw != 0)
                                {
                                    instrument.GovernanceScore = q.esgScores?.governanceScore?.raw;
                                }
                                if (q.esgScores?.highestControversy != 0)
                                {
                                    instrument.ControversyLevel = q.esgScores?.highestControversy;
                                }

                                // Module, currency, provider code and exchange are filled only
                                // when empty, so values already in the row are kept.
                                if (String.IsNullOrEmpty(instrument.Module))
                                {
                                    instrument.Module = Program.commonMarketDataRep.GetModuleByType(q.quoteType.quoteType);
                                }

                                if (String.IsNullOrEmpty(instrument.CurrencyCode))
                                {
                                    instrument.CurrencyCode = q.price.currency;
                                }
                                if (String.IsNullOrEmpty(instrument.RICCode))
                                {
                                    instrument.RICCode = q.quoteType.symbol;
                                }
                                if (String.IsNullOrEmpty(instrument.ExchangeCode))
                                {
                                    instrument.ExchangeCode = q.quoteType.exchange;
                                }

                                // Symbol is the only key column, so an existing row with that
                                // symbol is updated in place.
                                string key = "Symbol";

                                List<string> keyList = new List<string>();
                                keyList.Add(key);

                                // A positive row count is logged as success; otherwise the
                                // database error message is logged, and the instrument is still
                                // returned.
                                if (DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase(instrument, keyList, "Instruments", true) > 0)
                                {
                                    WriteLine("Instrument " + instrument.Symbol + ", " + instrument.SymbolName + " updated to database!");
                                }
                                else
                                {
                                    WriteLine("Instrument " + instrument.Symbol + ", " + instrument.SymbolName + " NOT updated to database! " + DatabaseHandler.Databases.TotalBase.ErrorMessage);
                                }

                                return instrument;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, including from the summary fetch or database calls, is logged and
                // turned into a null result.
                WriteLine("Error in GetYahooSearchResult:" + ex.Message + ", " + ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Call Yahoo - Get current price from yfapi.net ( max 10 symbols)
        /// </summary>
        /// <param name="symbolList"></param>
        /// <returns></returns>
        private List<YahooResult> GetYahooDataForSymbols(List<string> symbolList)
        {
            try
            {
                string symbolsString = string.Join(",", symbolList); //comma seprate stirng from list 
                string strUrl = StartParameters.YahooUrl + "/v6/finance/quote";
                var client = new RestClient(strUrl);
                var request = new RestRequest(strUrl, RestSharp.Method.Get);

                // The request is sent with region "NO" and language "no" plus the joined symbols
                // as query parameters.
                request.AddParameter("region", "NO");
                request.AddParameter("lang", "no");
                request.AddParameter("symbols", symbolsString);

                request.AddHeader("accept", "application/json");
                request.AddHeader("x-api-key", StartParameters.YahooKey); //key for yfapi.net

                var response = client.Execute(request);
              
                // The body is deserialized before the status is checked, so a rate-limited reply
                // still goes through deserialization and its result, if any, is returned.
                YahooResponseRoot? yahooResponse = JsonConvert.DeserializeObject<YahooResponseRoot>(response.Content);

                if (response.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    WriteLine("To many requests! Limit Exceeded. Upgrade for bigger plan at https://financeapi.net/pricing");
                }
                return yahooResponse.quoteResponse?.result; 

            }
            catch (Exception ex)
            {
                WriteLine("Error in GetYahooDataForSymbols:" + ex.Message + ", " + ex.InnerException);
                return new List<YahooResult>();
            }
        }

        /// <summary>
        /// Chooses a spark range from the number of days since fromDate and returns the
        /// deserialized RapidAPIHistoryResponse, or an empty one when an exception is thrown.
        /// Example: 40 days ago falls past 31 and within 90, giving "3mo".
        /// </summary>
        private YahooHistory.RapidAPIHistoryResponse GetYahooHistoricalPrices(string symbol, DateTime fromDate)
        {
            try
            {
                DateTime dtNow = DateTime.Now.Date;
                double timerange = dtNow.Subtract(fromDate).TotalDays;
                // Every branch below replaces this initial value, so it is never sent.
                string range = timerange.ToString() + "m";

                if (timerange < 2)
                {
                    range = "1d";
                }
                else if (timerange <= 7)
                {
                    range = "1wk";
                }
                else if (timerange <= 31)
                {
                    range = "1mo";
                }
                else if (timerange <= 90)
                {
                    range = "3mo";
                }
                else if (timerange <= 150)
                {
                    range = "5m";
                }
                else if (timerange <= 450)
                {
                    range = "15m";
                }
                else
                {
                    range = "30m";
                }

                string strURL = StartParameters.YahooUrl + "/v8/finance/spark?interval=1d&range=" + range + "&symbols=" + symbol;
                var client = new RestClient(strURL);
                var request = new RestRequest(strURL, RestSharp.Method.Get);
                request.AddHeader("x-api-key", StartParameters.YahooKey);  //key for yfapi.net

                var response = client.Execute(request);

               YahooHistory.RapidAPIHistoryResponse? yahooResponse =
                    JsonConvert.DeserializeObject<YahooHistory.RapidAPIHistoryResponse>(response.Content);

                return yahooResponse;
            }
            catch (Exception ex)
            {
                WriteLine("Error in GetYahooDataForSymbols:" + ex.Message + ", " + ex.InnerException);
                YahooHistory.RapidAPIHistoryResponse? r = new YahooHistory.RapidAPIHistoryResponse();
                return r;
            }
        }

        /// <summary>
        /// Requests daily closes for one symbol with the smallest range covering fromDate up to
        /// today. Examples: 1 day gives "1d", 100 days gives "6mo", 400 days gives "5y", over 1825
        /// days gives "max". Returns an empty InstrumentRoot when any exception is thrown.
        /// </summary>
        private YahooHistory.InstrumentRoot GetYahooChartPrices(string symbol, DateTime fromDate)
        {

            try
            {
                DateTime dtNow = DateTime.Now.Date;
                double timerange = dtNow.Subtract(fromDate).TotalDays;
                string range = timerange.ToString() + "m";

                if (timerange < 2)
                {
                    range = "1d";
                }
                else if (timerange <= 5)
                {
                    range = "5d";
                }
                else if (timerange <= 92)
                {
                    range = "3mo";
                }
                else if (timerange <= 183)
                {
                    range = "6mo";
                }
                else if (timerange <= 365)
                {
                    range = "1y";
                }
                else if (timerange <= 1825)
                {
                    range = "5y";
                }
                else
                {
                    range = "max";
                }

                // The interval is fixed at one day, so each returned timestamp stands for one
                // daily close.
                string strURL = StartParameters.YahooUrl + "/v8/finance/spark?interval=1d&range=" + range + "&symbols=" + symbol;
                var client = new RestClient(strURL);
                RestRequest request = new RestRequest(strURL, RestSharp.Method.Get);

                request.AddHeader("x-api-key", StartParameters.YahooKey);  //key for yfapi.net

                var response = client.Execute(request);

                // Every occurrence of the symbol text, including the key named after it, becomes
                // "YahooSymbol" before deserializing into InstrumentRoot; the caller then reads
                // the series through yahooInstrument.
                YahooHistory.InstrumentRoot? yahooResponse =
                    JsonConvert.DeserializeObject<YahooHistory.InstrumentRoot>(response.Content.Replace(symbol, "YahooSymbol"));

                return yahooResponse;
            }
            catch (Exception ex)
            {
                WriteLine("Error in GetYahooHistoricalPrices:" + ex.Message + ", " + ex.InnerException);
                YahooHistory.InstrumentRoot? r = new YahooHistory.InstrumentRoot();
                return r;
            }
        }

        /// <summary>
        /// Doubles single quotes for embedding in SQL literals, and turns null into an empty
        /// string; for example "AB'C" becomes "AB''C".
        /// </summary>
        private static string SqlText(string? value)
        {
            return (value ?? "").Replace("'", "''");
        }

    }

        /// <summary>
        /// XML-serializable quote response whose root element is "milliresult" and whose "body"
        /// elements map to the quote array.
        /// </summary>
        [Serializable(), XmlRoot("milliresult")]
        public class QuoteResponseExtended
        {

            [XmlElement("body")]
            public Quote[] quote { get; set; }

            [XmlElement("headers")]
            public Headers headers { get; set; }

            public string statusCode { get; set; }
            public object error { get; set; }
        }

        /// <summary>
        /// Inner part of the quote response: the list of quote records read by UpdateHistoricPrice
        /// plus an untyped error value.
        /// </summary>
        public class YahooQuoteResponse
        {
            public List<YahooResult> result { get; set; }
            public object error { get; set; }
        }

        /// <summary>
        /// Top-level JSON shape for GetYahooDataForSymbols; its quoteResponse property is null when
        /// the reply lacks that object.
        /// </summary>
        public class YahooResponseRoot
        {
            public YahooQuoteResponse quoteResponse { get; set; }
        }
    /// <summary>
    /// Plain container holding a list of Quote records.
    /// </summary>
    public class QuoteResponse
    {
        public List<Quote> quote { get; set; }
    }
}
