/*
 * Refreshes stored prices and instrument details from the RapidAPI web services.
 * UpdateHistoricPrice gets the symbols to update from Program.commonMarketDataRep and asks for
 * quotes in batches of 50. It maps each returned quote back to its own symbol through the
 * garrofenSymbols dictionary, then saves today's price and chart prices from a computed start date
 * through the HistoryRepository held in histRep. When StartParameters.UpdateInstruments is set,
 * AddProviderInstrument reads the provider's summary for the symbol and upserts the Instruments
 * row keyed by Symbol. The private Get* methods each wrap one RestSharp call and deserialize the
 * JSON with Newtonsoft; on an exception they log it and return an empty object instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using System.Data;
using Microsoft.IdentityModel.Tokens;
using BusinessBaseCore.Models;
using CommonUtilsCore;
using DatabaseDefinitionCore;
using System.Net;
using Newtonsoft.Json;
using RestSharp;
using MarketDataProviderCore2;
using static MarketDataProviderCore.YahooHistory;

namespace MarketDataProviderCore
{
    public class RapidAPIMarketDataRepository : LoggerUtils, IMarketDataRepository
    {
        /// <summary>
        /// Replaced with a new HistoryRepository at the start of every UpdateHistoricPrice call and
        /// used for every SaveHistory in that run.
        /// </summary>
        BusinessBaseCore.Models.HistoryRepository histRep = null;
        /// <summary>
        /// Runs one full update: it fetches quotes, saves the current rate and chart history for
        /// each matched symbol, reports the symbols that got no quote, then prints the counters and
        /// saves the log. When clearLog is true the log is emptied before anything is written.
        /// </summary>
        public void UpdateHistoricPrice(bool clearLog)
        {
            histRep = new BusinessBaseCore.Models.HistoryRepository();
            List<string> rapidAPISymbols = new List<string>();
            List<string> currencyList = new List<string>();
            // Filled by GetSymbolsToUpdateFromYahoo. The key is the local symbol and the value is
            // the provider symbol, which is matched against each quote's symbol below.
            Dictionary<string,string> garrofenSymbols = new Dictionary<string, string>();
            // Holds provider symbols, not local ones, so the final check can compare it with the
            // dictionary's values.
            List<string> processedGarrofenSymbols = new List<string>();
            QuoteResponse rapidAPISummary;
            // nrCnt counts saved current rates, nrHistoricCnt counts saved chart rows, and
            // linkCount adds up UpdateLinkType results; all three are printed at the end.
            int nrCnt = 0;
            int nrHistoricCnt = 0;
            int linkCount = 0;
            // Stays 0 in this method, so the AddHours calls below leave the rate date unchanged.
            double adjustTimeHours = 0;
            // Earliest date that history is fetched from: the last day of the year two years back,
            // for example 31 Dec 2022 for a run in 2024.
            DateTime minDate = new DateTime(DateTime.Now.Year - 2, 12, 31);
            // Chart rows dated after this are skipped, and the start date is capped to it.
            DateTime maxDate = StartParameters.EndDate;

            // Base currency from Options; a null result or an empty value falls back to NOK.
            string currencyIn = DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.GetFieldValue("SELECT TOP 1 BaseCurrency FROM Options WHERE NOT BaseCurrency IS NULL", "BaseCurrency")?.ToString() ?? "NOK";
            if (currencyIn == "")
            {
                currencyIn = "NOK";
            }
            if (clearLog)
            {
                ClearLog();
            }
            if (StartParameters.ResetRICCodes)
            {
                WriteLine("Reset LinkType for LinkType='RapidAPI'");
                // The "*" arguments and the returned record count are passed on and logged as is;
                // what they match is decided inside UpdateLinkType.
                int recordsUpdated = Program.commonMarketDataRep.UpdateLinkType("*", "*", "RapidAPI");
                WriteLine("LinkType reset for " + recordsUpdated.ToString() + " tazInstruments");
               
            }

            // Fills the provider symbol list, the currency codes and the local-to-provider symbol
            // map for the base currency.
            Program.commonMarketDataRep.GetSymbolsToUpdateFromYahoo("RapidAPI", out rapidAPISymbols, out currencyList, out garrofenSymbols, currencyIn);

            int missedGarrofenSymbols = 0;
        
            if (rapidAPISymbols.Count > 0)
            {
                int count = 0;
                // Each currency code becomes a pair quoted against the base currency. For example,
                // USD with base NOK gives "USDNOK=X", which the EndsWith check further down
                // recognises as a currency.
                if (StartParameters.IncludeCurrency && currencyList.Count > 0)
                {
                    foreach (string currencyCode in currencyList)
                    {
                        rapidAPISymbols.Add(currencyCode + currencyIn + "=X");
                    }
                }
                try
                {
                    WriteLine("Get data for Symbols : " + String.Join(",", rapidAPISymbols));
                    
                    // Splits the symbols into requests of at most 50. For example, 120 symbols
                    // give batches starting at 0, 50 and 100, sized 50, 50 and 20.
                    int batchSize = 50;
                    int numberOfRecords = rapidAPISymbols.Count;

                    List<QuoteResponse> quoteResponseList = new List<QuoteResponse>();

                    for (int i = 0; i < numberOfRecords; i += batchSize)
                    {
                        var elementsCount = batchSize;
                
                        if (i + batchSize > numberOfRecords)
                        {
                            elementsCount = numberOfRecords - i;
                        }
                        List<string> symbolList = rapidAPISymbols.GetRange(i,elementsCount);
                        
                        rapidAPISummary = GetRapidAPIDataForSymbols(symbolList);
                        // A rate-limited batch (null) or one with no quote list is dropped. Its
                        // symbols never reach the processed list, so they are reported as not
                        // found at the end.
                        if (rapidAPISummary != null && rapidAPISummary.quote != null)
                        {
                            quoteResponseList.Add(rapidAPISummary);
                        }
                        
                        
                    } 
                    WriteLine("Storing data for returned Symbols.");
                    foreach (QuoteResponse quoteResponse in quoteResponseList)
                    {
                        rapidAPISummary = quoteResponse;
                        foreach (Quote instrument in rapidAPISummary.quote)
                        {
                            string garrofenSymbol = "";
                            string rapidAPISymbol = "";
                            try
                            {
                                // count runs across all batches and drives the progress value;
                                // ProgressMax is set only when the first quote is handled.
                                if (count == 0)
                                {
                                    e.ProgressMax = rapidAPISummary.quote.Count;
                                }
                                count++;
                                e.ProgressValue= count;
                                
                                WriteLine("-----------------------");
                              
                                // Searches the dictionary by value to turn the returned provider
                                // symbol back into the local symbol (the key).
                                garrofenSymbol = garrofenSymbols.FirstOrDefault(k => k.Value == instrument.symbol).Key;
                             
                                rapidAPISymbol = garrofenSymbols.FirstOrDefault(k => k.Value == instrument.symbol).Value.ToString();
                               
                                // Skips quotes with no local symbol and the entry that is the base
                                // currency itself.
                                if (garrofenSymbol != null && garrofenSymbol != currencyIn )
                                {
                                    decimal calculationFactor = decimal.One;
                                    // Check if symbol is currency
                                    if (instrument.symbol.EndsWith(currencyIn + "=X"))    
                                    {
                                        // For a currency pair, the factor is the Divide field of
                                        // the matching Currency2 row. A missing row gives "1".
                                        calculationFactor = Parse.ParseDecimal(DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("Currency2", "Code='" + garrofenSymbol.Replace("'", "''") + "'", "Divide")?.ToString() ?? "1");
                                    }
                                    else
                                    {
                                        // For any other instrument, the factor is the row's
                                        // CalculationFactor. A missing row gives "1".
                                        calculationFactor = Parse.ParseDecimal(DatabaseHandler.Databases.TotalBase.FinnFeltVerdi("Instruments", "Symbol='" + garrofenSymbol.Replace("'", "''") + "'", "CalculationFactor")?.ToString() ?? "1");
                                    }
                                    // A stored zero would wipe out every price, so it is treated
                                    // as 1.
                                    if (calculationFactor == decimal.Zero)
                                    {
                                        calculationFactor = decimal.One;
                                    }
                                  
                                    string txt = string.Format("{0} ({1})", instrument.symbol, garrofenSymbol);
                                    WriteLine(txt);
                                    WriteLine("-----------------------");
                                    if (StartParameters.UpdateInstruments)
                                    {
                                        // Refreshes the instrument's descriptive fields from the
                                        // provider summary before its prices are stored. A null
                                        // result only changes the log text.
                                        Instruments garrofenInstrument = this.AddProviderInstrument(rapidAPISymbol,garrofenSymbol);
                                        if (garrofenInstrument != null)
                                        {
                                            txt = string.Format("Update Instrument {0} : Symbol Name={1}, Sector={2}, Industry={3}, Country={4}, ESGScore={5},Environment Score={6},Social Score={7}, Governance Score={8}, Controversy Level={9}, Website={10}",
                                                garrofenInstrument?.Symbol, garrofenInstrument?.SymbolName, garrofenInstrument?.Sector, garrofenInstrument?.Industry, garrofenInstrument?.Country,
                                                garrofenInstrument?.ESGScore, garrofenInstrument?.EnvironmentScore, garrofenInstrument?.SocialScore, garrofenInstrument?.GovernanceScore, garrofenInstrument?.ControversyLevel, garrofenInstrument?.WebSite);
                                        }
                                        else
                                        {
                                            txt = string.Format("Garrofen Symbol {0} with Yahoo code {1} not found in Yahoo!", garrofenSymbol, rapidAPISymbol);
                                        }
                                        WriteLine(txt);
                                        WriteLine("-----------------------");
                                    }
                                    
                                  
                                  
                                        
                                    History newHistory = new History();
                                    adjustTimeHours = 0;
                                  
                                    newHistory.Symbol = garrofenSymbol;
                                    // Prices quoted in pence are scaled to pounds when no other
                                    // factor is set. For example, 250 GBp × 0.01 = 2.50.
                                    if (instrument.symbol == "GBp" || instrument.currency == "GBp")
                                    {
                                        if (calculationFactor == decimal.One || calculationFactor == decimal.Zero)
                                        {
                                            calculationFactor = (decimal)0.01;
                                        }
                                            
                                    }
                                    newHistory.RateDate = DateTime.Now.Date;
                                    // A missing price becomes 0, which stops the current rate from
                                    // being saved at the Rate != 0 check.
                                    newHistory.Rate = (decimal)(instrument.regularMarketPrice.GetValueOrDefault()) * calculationFactor;
                                    newHistory.Volume = (decimal)(instrument.regularMarketVolume.GetValueOrDefault());
                                    // A missing Instruments row (FinnFeltVerdi gives "") defaults to "FOREX", which
                                    // makes the historic prices below use the Currency2 divide factor.
                                    string module = DatabaseHandler.Databases.TotalBase.FinnFeltVerdi("Instruments", "Symbol='" + garrofenSymbol.Replace("'", "''") + "'", "Module")?.ToString() ?? "FOREX";
                                    if (module == "")
                                        module = "FOREX";
                                    if (module != "")
                                    {
                                        newHistory.Module = module.ToUpper();
                                    }
                                    // For FOREX, the Currency2 Divide factor replaces the earlier
                                    // one. Rate has already been computed at this point, so the
                                    // new factor affects only the chart prices below.
                                    if(newHistory.Module == "FOREX")
                                    {
                                        calculationFactor = Parse.ParseDecimal(DatabaseHandler.Databases.ServiceBase.FinnFeltVerdi("Currency2", "Code='" + garrofenSymbol.Replace("'", "''") + "'", "Divide")?.ToString() ?? "1");
                                    }
                                    if (newHistory.Module != "" && newHistory.Module != null)
                                    {
                                        newHistory.Source = "RapidAPI";
                                    }
                                    
                                    newHistory.Calculated = false;
                                    if(newHistory.Source == "RapidAPI")
                                    {
                                        if (newHistory.RateDate.Year > 1975)
                                        {
                                            // Get last updated date in Garrofen

                                            object lastUpdated = DatabaseHandler.Databases.HistoryBase.FinnFeltVerdi("History", "Symbol='" + garrofenSymbol.Replace("'", "''") + "'", "Max(RateDate) MaxDate", "MaxDate");
                                            WriteLine("Last historic date for Symbol " + garrofenSymbol + " is " + lastUpdated);
                                            DateTime fromDate = minDate;
                                            // With PricesFromLast set, history resumes the day
                                            // after the last stored date, but never before
                                            // minDate. For example, a last stored date of 10 Mar
                                            // gives a start of 11 Mar.
                                            if (StartParameters.PricesFromLast && lastUpdated != null && lastUpdated.ToString() != "")
                                            {
                                                fromDate = Parse.ParseDate(lastUpdated.ToString(), "mm.DD.yyyy").AddDays(1);
                                            }
                                            if (fromDate < minDate)
                                            {
                                                fromDate = minDate;
                                            }
                                            // An explicit StartDate before today and not before
                                            // minDate overrides the computed start. When
                                            // PricesFromLast is set, it does so only if it is not
                                            // earlier than the last stored date.
                                            if (StartParameters.StartDate < DateTime.Today && StartParameters.StartDate >= minDate)
                                            {
                                                if (!StartParameters.PricesFromLast || StartParameters.StartDate >= Parse.ParseDate(lastUpdated.ToString(), "mm.DD.yyyy"))
                                                {
                                                    fromDate = StartParameters.StartDate;
                                                }
                                            }
                                            DateTime localRateDateTime = newHistory.RateDate.AddHours(adjustTimeHours);
                                            newHistory.RateDate = newHistory.RateDate.AddHours(adjustTimeHours).Date;
                                            if (fromDate > maxDate) 
                                            {
                                                fromDate = maxDate;
                                            }

                                            // Rates below 1 keep 6 decimals and others keep 4. For
                                            // example, 0.12345678 becomes 0.123457 and 123.456789
                                            // becomes 123.4568.
                                            if (newHistory.Rate < 1)
                                            {
                                                newHistory.Rate = Math.Round(newHistory.Rate, 6);
                                            }
                                            else
                                            {
                                                newHistory.Rate = Math.Round(newHistory.Rate, 4);
                                            }
                                            if (newHistory.Rate != decimal.Zero)
                                            {
                                                // The current rate is saved only when the run ends
                                                // today. A run with a past EndDate writes only chart
                                                // rows.
                                                if (StartParameters.EndDate == DateTime.Now.Date)
                                                {
                                                    // An empty error string means the save succeeded.
                                                    // Only then is the row added to the XML info and
                                                    // counted.
                                                    string errorMessage = histRep.SaveHistory(newHistory, null, StartParameters.DoNotOverwriteHistoricPrices);
                                                    if (errorMessage == "")
                                                    {
                                                        Program.commonMarketDataRep.AddXMLInfo(newHistory);
                                                        WriteLine(String.Format("Stored last rate for Symbol {0}, Rate={1}, Local Rate Date/Time={2}", garrofenSymbol, newHistory.Rate, localRateDateTime));
                                                        nrCnt++;
                                                    }
                                                }


                                            }
                                            if (StartParameters.SetRapidAPICode)
                                            {
                                                linkCount = linkCount + Program.commonMarketDataRep.UpdateLinkType(garrofenSymbol, newHistory.Module, "RapidAPI");
                                            }
                                            // The symbol counts as found here, before the chart
                                            // call, so a failed chart download does not put it in
                                            // the "not found" report.
                                            processedGarrofenSymbols.Add(instrument.symbol);
                                           
                                            if (fromDate < DateTime.Now)
                                            {
                                            
                                                // The chart request sends only the symbol and
                                                // region, so the date window is applied while
                                                // looping over the rows.
                                                List<RapidAPIPrice> rapidAPIPrices = GetRapidAPIChartPrices(instrument.symbol, fromDate);
                                                try
                                                {
                                                    if (rapidAPIPrices != null)
                                                    {
                                                        if (rapidAPIPrices.Count > 0)
                                                        {
                                                            // The chart gives no volumes, so the daily quote's
                                                            // volume is not carried into the historic rows.
                                                            newHistory.Volume = null;
                                                            foreach (RapidAPIPrice rapidAPIPrice in rapidAPIPrices)
                                                            {
                                                                // The chart returns Unix timestamps; only the date
                                                                // part is kept.
                                                                newHistory.RateDate = Program.commonMarketDataRep.UnixTimeStampToDateTime(Double.Parse(rapidAPIPrice.date.ToString())).Date;
                                                                // Keeps rows dated from fromDate through maxDate
                                                                // that have a non-zero close.
                                                                if (newHistory.RateDate >= fromDate && newHistory.RateDate <= maxDate && rapidAPIPrice.close != decimal.Zero)
                                                                {
                                                                    // Uses the same factor as the current rate, or the
                                                                    // Currency2 Divide factor when the module is FOREX.
                                                                    newHistory.Rate = rapidAPIPrice.close * calculationFactor;
                                                                    if (newHistory.Rate < 1)
                                                                    {
                                                                        newHistory.Rate = Math.Round(newHistory.Rate, 6);
                                                                    }
                                                                    else
                                                                    {
                                                                        newHistory.Rate = Math.Round(newHistory.Rate, 4);
                                                                    }
                                                                    string priceText = string.Format("{0}, Garrofen Rate={1}, Volume={2}, RapidAPI Rate={3}", newHistory.RateDate, newHistory.Rate, newHistory.Volume, rapidAPIPrice.close);
                                                                    WriteLine(priceText);
                                                                    
                                                                    // The same History object is reused for every row,
                                                                    // with only RateDate and Rate changed between saves.
                                                                    string errorMessage = histRep.SaveHistory(newHistory, null, StartParameters.DoNotOverwriteHistoricPrices);
                                                                    Program.commonMarketDataRep.AddXMLInfo(newHistory);
                                                                    if (errorMessage == "")
                                                                    {
                                                                        nrHistoricCnt++;
                                                                    }
                                                                }


                                                            }
                                                        }
                                                    }
                                                   
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A chart failure is logged and ends this symbol's
                                                    // processing; the loop continues with the next
                                                    // quote.
                                                    WriteLine("Error receiving historical prices from RapidAPI: " + ex.Message + ", inner exception: " + ex.InnerException);
                                                }
                                            }
                                            
                                            
                                        }
                                    }
                                    else
                                    {
                                        // Reached when the History got no Source.
                                        WriteLine("Instrument " + garrofenSymbol + " (RapidAPICode " + rapidAPISymbol + ") is not a legal security instrument, or the historic date is invalid!");
                                    }
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                // Catches errors for a single quote, so one bad quote does not
                                // stop the remaining ones.
                                WriteLine("Error getting RapidAPI data for symbol " + garrofenSymbol + " (RapidAPICode " + rapidAPISymbol + ") " + ex.Message);
                            }
                        }
                    }

                    //Check if any symbols are missing
                    WriteLine("-----------------------");
                    // A dictionary entry is missed when its provider symbol was never added to
                    // processedGarrofenSymbols, for example because its batch failed or no quote
                    // came back for it.
                    foreach (var garrofenSymbol in garrofenSymbols)
                    {
                        if (!processedGarrofenSymbols.Contains(garrofenSymbol.Value))
                        {
                            missedGarrofenSymbols++;
                            WriteLine(string.Format("{0} ({1}) not found in RapidAPI!", garrofenSymbol.Key, garrofenSymbol.Value));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the per-quote handling and skips the missing-symbol
                    // report; the counters below are still printed and the log is saved.
                    WriteLine("Error getting RapidAPI data for symbols: " + ex.Message);
                }
            }
            WriteLine("");
            WriteLine("INSTRUMENTS UPDATED LAST PRICE:" + nrCnt.ToString());
            WriteLine("INSTRUMENTS NOT UPDATED:" + missedGarrofenSymbols.ToString());
            WriteLine("HISTORIC PRICES UPDATED:" + nrHistoricCnt.ToString());
          
            if (StartParameters.SetRapidAPICode)
            {
                WriteLine("UPDATED LINK TYPE TO RapidAPI:" + linkCount.ToString());
            }
            WriteLine("");
            // The log is saved even when nothing was fetched.
            SaveLog(true);
        }
        
        /// <summary>
        /// Builds or refreshes an Instruments row from the provider summary and returns it. It
        /// returns null when the summary, its profile or its price is missing, when the symbol,
        /// long name or currency is empty, or on any exception.
        /// </summary>
        public Instruments AddProviderInstrument(string providerSymbol, string garrofenSymbol = "")
        {
            
            try
            {
                RapidAPISummary rapidAPISummary = GetRapidAPISummary(providerSymbol);
                if(rapidAPISummary != null)
                {
                    if (rapidAPISummary.summaryProfile != null && rapidAPISummary.price != null)
                    { 
                        if ((rapidAPISummary.price.symbol ?? "") == "")
                        {
                            return null;
                        }
                        if ((rapidAPISummary.price.longName ?? "") == "")
                        {
                            return null;
                        }

                        if ((rapidAPISummary.price.currency ?? "") == "")
                        {
                            return null;
                        }
                        Instruments instrument = new Instruments();
                       
                        // Looks up the existing row by local symbol first. If none is found, it
                        // looks for a row whose RICCode is the provider symbol and whose LinkType
                        // is RapidAPI.
                        if ((garrofenSymbol ?? "") != "")
                        {
                            string select = "SELECT * FROM Instruments WHERE Symbol='" + garrofenSymbol.Replace("'", "''") + "'";
                            instrument = DatabaseHandler.Databases.TotalBase.CreateObjectFromDatabaseTable<Instruments>(select);
                            if (instrument == null)
                            {
                                select = "SELECT * FROM Instruments WHERE (RICCode='" + providerSymbol?.Replace("'", "''") + "' AND LinkType='RapidAPI')";
                                instrument = DatabaseHandler.Databases.TotalBase.CreateObjectFromDatabaseTable<Instruments>(select);
                            }
                            if (instrument != null)
                            {
                                if (instrument.Symbol != null)
                                {
                                    garrofenSymbol = instrument.Symbol;
                                }
                            }
                        }
                        // With no local symbol, the provider symbol becomes the key and a new row
                        // is built.
                        if (garrofenSymbol == "")
                        {
                            garrofenSymbol = providerSymbol;
                            instrument = new Instruments();
                        }
                        if (instrument == null)
                        {
                            instrument = new Instruments();
                        }

                        // Symbol is our symbol (the provider symbol when we have none), and it is
                        // the upsert key below.
                        instrument.Symbol = garrofenSymbol;
                        // Name and profile fields are overwritten only with non-empty provider
                        // values, so stored text is never blanked.
                        if (!String.IsNullOrEmpty(rapidAPISummary.price?.longName))
                        {
                            instrument.SymbolName = rapidAPISummary.price?.longName;
                        }
                        
                        if (!String.IsNullOrEmpty(rapidAPISummary.summaryProfile?.sector))
                        {
                            instrument.Sector = rapidAPISummary.summaryProfile?.sector;
                        }
                        if (!String.IsNullOrEmpty(rapidAPISummary.summaryProfile?.industry))
                        {
                            instrument.Industry = rapidAPISummary.summaryProfile?.industry;
                        }
                        if (!String.IsNullOrEmpty(rapidAPISummary.summaryProfile?.country))
                        {
                            instrument.Country = rapidAPISummary.summaryProfile?.country;
                        }
                        if (!String.IsNullOrEmpty(rapidAPISummary.summaryProfile?.website))
                        {
                            instrument.WebSite = rapidAPISummary.summaryProfile?.website;
                        }
                        // A zero score leaves the stored value alone. If esgScores is missing, the
                        // comparison null != 0 is true, so the field is set to null.
                        if(rapidAPISummary.esgScores?.totalEsg?.raw != 0)
                        {
                            instrument.ESGScore = rapidAPISummary.esgScores?.totalEsg?.raw;
                        }
                        if(rapidAPISummary.esgScores?.environmentScore?.raw != 0)
                        {
                            instrument.EnvironmentScore = rapidAPISummary.esgScores?.environmentScore?.raw;
                        }
                        if(rapidAPISummary.esgScores?.socialScore?.raw != 0)
                        {
                            instrument.SocialScore = rapidAPISummary.esgScores?.socialScore?.raw;
                        }
                        if(rapidAPISummary.esgScores?.governanceScore?.raw != 0)
                        {
                            instrument.GovernanceScore = rapidAPISummary.esgScores?.governanceScore?.raw;
                        }
                        if (rapidAPISummary.esgScores?.highestControversy != 0)
                        {
                            instrument.ControversyLevel = rapidAPISummary.esgScores?.highestControversy;
                        }
                        // Module, currency, RIC code and exchange are filled only when empty, so
                        // values already in the database win over the provider's.
                        if(String.IsNullOrEmpty(instrument.Module))
                        {
                            instrument.Module = Program.commonMarketDataRep.GetModuleByType(rapidAPISummary.quoteType.quoteType);
                        }
                        
                        if(String.IsNullOrEmpty(instrument.CurrencyCode))
                        {
                            instrument.CurrencyCode = rapidAPISummary.price.currency;
                        }
                        if(String.IsNullOrEmpty(instrument.RICCode))
                        {
                            instrument.RICCode = rapidAPISummary.quoteType.symbol;
                        }
                        if(String.IsNullOrEmpty(instrument.ExchangeCode))
                        {
                            instrument.ExchangeCode = rapidAPISummary.quoteType.exchange;
                        }
                        List<string> primaryKeyFields = new List<string>();
                        primaryKeyFields.Add("Symbol");
                        // Upserts on Symbol. A result above 0 is logged as success; otherwise the
                        // database error message is logged.
                        if (DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<Instruments>(instrument, primaryKeyFields, "Instruments", true) > 0)
                        {
                            WriteLine("Instrument " + instrument.Symbol + ", " + instrument.SymbolName + " updated to database!");
                        }
                        else
                        {
                            WriteLine("Instrument " + instrument.Symbol + ", " + instrument.SymbolName + " NOT updated to database! " + DatabaseHandler.Databases.TotalBase.ErrorMessage);
                        }
                        return instrument;
                    }
                    else
                    {
                        return null;
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                WriteLine("Error in GetYahooSearchResult:" + e.Message + ", " + e.InnerException);
                return null;
            }
        }
        
        /// <summary>
        /// Calls the get-summary endpoint with the symbol and region US, sending the RapidAPI host
        /// and key headers. The response body is deserialized as is.
        /// </summary>
        private RapidAPISummary GetRapidAPISummary(string rapidAPISymbol)
        {
            try
            {
                string url = StartParameters.RapidAPIStockUrl + "/stock/v2/get-summary";
                var client = new RestClient(url);
                var request = new RestRequest(url, Method.Get);
                request.AddParameter("symbol", rapidAPISymbol);
                request.AddParameter("region", "US");
                request.AddHeader("x-rapidapi-host", "apidojo-yahoo-finance-v1.p.rapidapi.com");
                request.AddHeader("x-rapidapi-key", StartParameters.RapidAPIKey);
                var json = client.Execute(request).Content;
                return JsonConvert.DeserializeObject<RapidAPISummary>(json);
            }
            catch(Exception e)
            {
                WriteLine("Error in GetRapidAPISummary:" + e.Message + ", " + e.InnerException);
                return new RapidAPISummary();
            }

        }
        
        /// <summary>
        /// Puts all symbols comma-joined into one URL path and reads the body as a list of Quote,
        /// wrapped in a QuoteResponse.
        /// </summary>
        private QuoteResponse GetRapidAPIDataForSymbols(List<string> symbolList)
        {
            try
            {
                string symbols = string.Join(",", symbolList);
                string url = StartParameters.RapidAPIQuoteUrl + "/api/yahoo/qu/quote/" + symbols;
                var client = new RestClient(url);
                var request = new RestRequest(url, Method.Get);
                
                request.AddHeader("x-rapidapi-host", "yahoo-finance15.p.rapidapi.com");
                request.AddHeader("x-rapidapi-key", StartParameters.RapidAPIKey);
                
                var response = client.Execute(request);
                // On HTTP 429 it returns null so that the caller skips the batch. Other status
                // codes fall through to deserialization.
                if (response.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    WriteLine("Error in GetRapidAPIDataForSymbols:" + response.StatusDescription);
                    return null;
                }
                var json = response.Content;
                List<Quote> qList= JsonConvert.DeserializeObject<List<Quote>>(json);
                QuoteResponse quoteResponse = new QuoteResponse();
                quoteResponse.quote = qList;
                return quoteResponse;
            }
            catch(Exception e)
            {
                WriteLine("Error in GetRapidAPIDataForSymbols:" + e.Message + ", " + e.InnerException);
                return new QuoteResponse();
            }

        }
        
        /// <summary>
        /// Picks the history period from the number of days since fromDate. For example, 20 days
        /// gives "1mo" and 100 days gives "5m". The value set before the if chain is overwritten in
        /// every branch.
        /// </summary>
        private RapidAPIHistoryResponse GetRapidAPIHistoricalPrices(string symbol, DateTime fromDate)
        {
            try
            {
                var differenceDate = DateTime.Now.Date.Subtract(fromDate).TotalDays;
                string period = differenceDate.ToString() + "m";
                if (differenceDate < 2)
                {
                    period = "1d";
                }
                else if (differenceDate <= 7)
                {
                    period = "1wk";
                }
                else if (differenceDate <= 31)
                {
                    period = "1mo";
                }
                else if (differenceDate <= 90)
                {
                    period = "3mo";
                }
                else if (differenceDate <= 150)
                {
                    period = "5m";
                }
                else if (differenceDate <= 450)
                {
                    period = "15m";
                } 
                else
                {
                    period = "30m";
                }
                // Symbol and period go into the URL path; the request has no query parameters.
                string url = StartParameters.RapidAPIQuoteUrl + "/api/yahoo/hi/history/" + symbol + "/" + period;
                var client = new RestClient(url);
                var request = new RestRequest(url, Method.Get);
                
                request.AddHeader("x-rapidapi-host", "yahoo-finance15.p.rapidapi.com");
                request.AddHeader("x-rapidapi-key", StartParameters.RapidAPIKey);
                
                var response = client.Execute(request).Content;
                RapidAPIHistoryResponse resp= JsonConvert.DeserializeObject<RapidAPIHistoryResponse>(response);
                return resp;
            }
            catch(Exception e)
            {
                WriteLine("Error in GetRapidAPIDataForSymbols:" + e.Message + ", " + e.InnerException);
                return new RapidAPIHistoryResponse();
            }

        }
        
        /// <summary>
        /// Asks for the symbol's historical data and returns the chart's price list. Any failure,
        /// including an empty body that deserializes to null, ends in the catch and returns an
        /// empty list.
        /// </summary>
        private List<RapidAPIPrice> GetRapidAPIChartPrices(string symbol, DateTime fromDate)
        {
            try
            {
                string url = StartParameters.RapidAPIStockUrl + "/stock/v3/get-historical-data";
               
                var client = new RestClient(url);
                var request = new RestRequest(url, Method.Get);
               
                request.AddParameter("symbol", symbol);
                request.AddParameter("region", "US");
               
                request.AddHeader("x-rapidapi-host", "apidojo-yahoo-finance-v1.p.rapidapi.com");
                request.AddHeader("x-rapidapi-key", StartParameters.RapidAPIKey);
               
                var json = client.Execute(request).Content;
              
                var chart = JsonConvert.DeserializeObject<RapidAPIChart>(json);
               
                return chart.prices;

            }
            catch(Exception e)
            {
                WriteLine("Error in GetRapidAPIHistoricalPrices:" + e.Message + ", " + e.InnerException);
                return new List<RapidAPIPrice>();
            }
        }
    }
}
