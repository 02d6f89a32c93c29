/*
 * Reads, validates, creates, updates and deletes rows of the Instruments table, and derives
 * figures from them: a dated account balance, lot-rounded quantities and a bond's interest-rate
 * risk. Some lookups pass values as Dapper parameters, while others inline them after SqlText
 * doubles their single quotes. Search filters are built as a chain of " AND ..." clauses; the
 * leading " AND " is then cut off and replaced by " WHERE ". Create and update run
 * ValidateInstrument first, which reports missing fields and also fills in a default asset class
 * and yield-duration method, so the stored row can differ from what the caller sent.
 * InterestRiskRepository loads an instrument, fills a CashFlowRepository with its cash flow and
 * then reads later figures off that same object, so the order of its calls matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DBConnectionCore;
using BusinessBaseCore.Models;
using Dapper;
using DataAccessLibrary;
using CommonUtilsCore;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Instrument data access; the ErrorMessage property and the CreateConnection,
    /// UpdateChangedToDatabase and DeleteData helpers come from BaseRepository.
    /// </summary>
    public class InstrumentsRepository : BaseRepository, IInstrumentsRepository
    {
        /// <summary>
        /// Turns null into an empty string and doubles each single quote, so that O'Brien becomes
        /// O''Brien before it is placed between quotes in SQL text.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns null when there is neither search text nor criteria, so a module alone is not
        /// enough. A database error also gives null, with the message stored in ErrorMessage.
        /// </summary>
        public IEnumerable<Instruments> GetInstrumentList(string instrumentText = "", string module = "", string criteria = "")
        {
            // A null instrumentText counts as empty here but not at the next test. With null text
            // and some criteria, the text clause is still added, with "" for the exact match and
            // "%%" as the LIKE pattern.
            if (string.IsNullOrEmpty(instrumentText) && criteria == "")
                return null;

            IEnumerable<Instruments> instrumentList = new List<Instruments>();

            string filter = "";
            DynamicParameters param = new DynamicParameters();
            if (instrumentText != "")
            {
                // The same two parameters serve all three columns: an exact match or a contains
                // match on Symbol, SymbolName or ISIN.
                filter += " AND (Symbol=@InstrumentText OR Symbol Like @InstrumentLike" +
                    " OR SymbolName=@InstrumentText OR SymbolName Like @InstrumentLike" +
                    " OR ISIN=@InstrumentText OR ISIN Like @InstrumentLike)";
                param.Add("InstrumentText", instrumentText ?? "");
                // Wraps the text for a contains search; "EQ" becomes "%EQ%".
                param.Add("InstrumentLike", "%" + instrumentText + "%");
            }
            // "All" means no module filter, the same as an empty module.
            if (module != "" && module != "All")
            {
                filter += " AND UPPER(Module)=@Module";
                param.Add("Module", module);
            }
            // Criteria is raw SQL appended as given, with no parameters.
            if (criteria != "")
                filter += " AND " + criteria;

            // Each clause starts with " AND " (five characters), which is dropped here. For
            // example, " AND UPPER(Module)=@Module" becomes " WHERE UPPER(Module)=@Module". The
            // guard above ensures at least one clause exists.
            filter = " WHERE " + filter.Substring(5);

            using ( IDbConnection conn = CreateConnection())
            {
                try
                {
                    instrumentList =conn.Query<Instruments>("SELECT * FROM Instruments" + filter, param);
                }
                catch (Exception x)
                {
                    ErrorMessage = x.Message;
                    return null;
                }
            }

            return instrumentList;
            
        }

        /// <summary>
        /// Unlike GetInstrumentList, a module alone is enough here, and "All" is not treated
        /// specially. Values are inlined through SqlText instead of parameters. The result maps
        /// Symbol to SymbolName.
        /// </summary>
        public Dictionary<string, string> GetInstrumentDictionary(string instrumentText = "", string module = "", string criteria = "")
        {
            if ((instrumentText ?? "") == "" && criteria=="" && module=="")
                return null;

            string filter = "";
            if (instrumentText != "")
                filter += " AND (Symbol='" + SqlText(instrumentText) + "' OR Symbol Like '%" + SqlText(instrumentText) + "%'" +
                    " OR SymbolName='" + SqlText(instrumentText) + "' OR SymbolName Like '%" + SqlText(instrumentText) + "%'" +
                    " OR ISIN='" + SqlText(instrumentText) + "' OR ISIN Like '%" + SqlText(instrumentText) + "%')";
            if (module != "")
                filter += " AND UPPER(Module)='" + SqlText(module) + "'";
            if (criteria != "")
                filter += " AND " + criteria;

            // Same trick as in GetInstrumentList: the leading " AND " is cut and replaced by "
            // WHERE ".
            filter = " WHERE " + filter.Substring(5);

            return DatabaseRepository.GetFieldValueDictionary(Modules.Total, "SELECT Symbol,SymbolName FROM Instruments " + filter, "Symbol", "SymbolName",true);
        }

        /// <summary>
        /// Looks up one row by exact Symbol. The result is null when symbol is null or when no row
        /// matches, because QueryFirstOrDefault then yields the default.
        /// </summary>
        public Instruments? GetInstrument(string symbol)
        {
            if (symbol == null)
                return null;

            Instruments instrument= new Instruments();
            
            string filter = "Symbol=@Symbol";

            using (IDbConnection conn = CreateConnection())
            {
                instrument = conn.QueryFirstOrDefault<Instruments>("SELECT * FROM Instruments WHERE " + filter, new { Symbol = symbol });
            }

            return instrument;
        }

        /// <summary>
        /// Validation runs first and may fill AssetClass and YieldDurationCalc on the passed
        /// object, so the inserted row carries those defaults. A non-empty validation text is
        /// returned instead of inserting.
        /// </summary>
        public string CreateInstrument(Models.Instruments instrument)
        {
            //check msg
            string errorMsg = ValidateInstrument(instrument);
            if (errorMsg != "")
                return errorMsg;

            using (IDbConnection conn = CreateConnection(Modules.Total))
            {
                // Dapper.Contrib's Insert returns the new identity value, which is echoed in the
                // reply.
                long id = conn.Insert<Instruments>(instrument);

                return $"Added 1 Instrument with AutoID {id}!";
            }

        }

        /// <summary>
        /// Only the columns named in changedColumns are applied. The stored row is loaded, the
        /// incoming values are merged onto it through Parse.CloneObject, and the merged result is
        /// validated, so required fields the caller left out are checked against stored values.
        /// </summary>
        public string UpdateInstrument(Models.Instruments instrument, IList<string> changedColumns)
        {
            //Check msgs
            if ((instrument.Symbol ?? "") == "")
                return "Missing Symbol for updating!";

            Instruments? instr = GetInstrument(instrument.Symbol);
            if (instr == null)
                return "Symbol not found!";

            // Validation below runs on this merged object, not on the caller's instrument.
            instr = (Instruments)Parse.CloneObject(instrument, instr, changedColumns);

            //check msg
            string errorMsg = ValidateInstrument((Instruments)instr);
            if (errorMsg != "")
                return errorMsg;

            using (IDbConnection conn = CreateConnection(Modules.Total))
            {
                // Writes only changedColumns for the merged instrument to the Instruments table.
                int noOfRows = UpdateChangedToDatabase<Instruments>(instr, Modules.Total,
                    changedColumns, "Instruments", true, true);

                return $"Updated {noOfRows} record!";
            }
        }

        /// <summary>
        /// Refuses deletion while any transaction still uses the symbol. Otherwise it deletes by
        /// parameter and reports how many rows went.
        /// </summary>
        public string DeleteInstrument(string symbol)
        {
            if (symbol == null)
                return "No Symbol provided!";

            //Check existens of use of symbol

            Int64 noOfTrans = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.GetRecordCount("Transactions", $"Symbol='{SqlText(symbol)}'", "");


            // For example, 3 matching transactions give a two-line message asking the caller to
            // delete those first.
            if (noOfTrans > 0)
                return $"There exists {noOfTrans} transactions with Symbol {symbol}." + Environment.NewLine +
                    $"Delete all transactions with Symbol {symbol} first!";

            using (IDbConnection conn = CreateConnection(Modules.Total))
            {
                string sql = "DELETE FROM Instruments WHERE Symbol=@Symbol";
                DynamicParameters param = new DynamicParameters();
                param.Add("Symbol", symbol);
                // A count of zero means no Instruments row had that symbol.
                int nr = DeleteData(Modules.Total, sql, param);
                if (nr > 0)
                    return $"{nr.ToString()}records deleted!";
                else
                    return $"Symbol with code {symbol} not found!";
            }

            

        }

        /// <summary>
        /// Returns "" when the instrument is valid; otherwise it returns a header followed by one
        /// line per problem, all gathered in one pass. It changes the instrument: an empty
        /// AssetClass gets a module default, and a bond without YieldDurationCalc gets
        /// ToNextInterestChangePutCall.
        /// </summary>
        public string ValidateInstrument(Instruments instrument)
        {
            // This local shadows the inherited ErrorMessage property, so validation never sets the
            // repository's ErrorMessage.
            string ErrorMessage="";
            //check for missings
            List<string> AssetClassList = AssetClassRepository.GetAssetClassList(instrument.Module);

            // Defaults are set before the membership check below, so for these five modules an
            // empty asset class passes only if the module's list holds the default.
            if ((instrument.AssetClass ?? "") == "")
            {
                if (instrument.Module == Modules.Stocks)
                    instrument.AssetClass = AssetClassRepository.Equities;
                else if (instrument.Module == Modules.Index)
                    instrument.AssetClass = AssetClassRepository.Index;
                else if (instrument.Module == Modules.Bonds)
                    instrument.AssetClass = AssetClassRepository.FixedIncome;
                else if (instrument.Module == Modules.Derivat)
                    instrument.AssetClass = AssetClassRepository.Derivatives;
                else if (instrument.Module == Modules.Money)
                    instrument.AssetClass = AssetClassRepository.Cash;
            }

            if (!AssetClassList.Contains(instrument.AssetClass))
                ErrorMessage += "Illegal Asset Class!" + Environment.NewLine;

            // Money instruments are bank accounts: the symbol is the investment account, and owner
            // and issuer are required instead of a symbol name.
            if (instrument.Module == Modules.Money)
            {
                //Bankaccounts - from manual enter
                if ((instrument.Symbol ?? "") == "")
                    ErrorMessage += "Missing Investment Account as Symbol" + Environment.NewLine;

                if ((instrument.CurrencyCode ?? "") == "") ErrorMessage += "Missing Currency Code" + Environment.NewLine;
                if ((instrument.Owner ?? "") == "") ErrorMessage += "Missing Owner" + Environment.NewLine;
                if ((instrument.Issuer ?? "") == "") ErrorMessage += "Missing Issuer" + Environment.NewLine;
            }
            else
            {
                if ((instrument.Symbol ?? "") == "") ErrorMessage += "Missing Symbol" + Environment.NewLine;
                if ((instrument.SymbolName ?? "") == "") ErrorMessage += "Missing Symbol Name" + Environment.NewLine;
                if ((instrument.CurrencyCode ?? "") == "") ErrorMessage += "Missing Currency Code" + Environment.NewLine;
            }

            // Loan-like modules (bonds, money and derivatives) all need expiry, first-interest and
            // first-instalment dates.
            if (instrument.Module == Modules.Bonds || instrument.Module == Modules.Money || instrument.Module == Modules.Derivat)
            {
                if (instrument.ExpiryDate == null) ErrorMessage += "Missing Expiry Date" + Environment.NewLine;
                if (instrument.FirstInterest == null) ErrorMessage += "Missing First Interest Date" + Environment.NewLine;
                if (instrument.FirstInstalment == null) ErrorMessage += "Missing First Instalment Date" + Environment.NewLine;
            }

            // Fields needed to build interest and instalment schedules for bonds and money
            // accounts.
            if (instrument.Module == Modules.Bonds || instrument.Module == Modules.Money)
            {
                if (instrument.NominalAmount == null) 
                    ErrorMessage += "Missing Nominal Amount" + Environment.NewLine;
                if (instrument.OpenDate == null) 
                    ErrorMessage += "Missing Open Date" + Environment.NewLine;
                if ((instrument.TypeAccount ?? "") == "")
                    ErrorMessage += "Missing Type Account" + Environment.NewLine;
                if (instrument.TermOfBalance == null) 
                    ErrorMessage += "Missing Term of Balance" + Environment.NewLine;
                if (instrument.TermOfInterest == null) 
                    ErrorMessage += "Missing Term of Interest" + Environment.NewLine;
                if (instrument.OriginalInterest == null) 
                    ErrorMessage += "Missing Original Interest" + Environment.NewLine;
                if ((instrument.InterestCalculate ?? "") == "")
                    ErrorMessage += "Missing Interest Calculate" + Environment.NewLine;
                if (instrument.Module==Modules.Bonds)
                {
                    if ((instrument.BuyInterestCalculate ?? "") == "")
                        ErrorMessage += "Missing Buy Interest Calculate" + Environment.NewLine;
                }
                string testvalue = instrument.TermOfBalance.HasValue ? instrument.TermOfBalance.Value.ToString() : "";
                if (testvalue == "")
                    testvalue = "";
                // TermOfBalance is compared through its text form. A value of 0, which prints as
                // "0", is rejected only for an annuity loan.
                if (testvalue=="0" && instrument.TypeAccount ==TypeAccounts.AnnuityLoan)
                    ErrorMessage += "Terms of Balance cannot be 0 in generating Cash Flow table for instrument" + Environment.NewLine;
            }
            // Bonds and derivatives need a close price; derivatives also need the option terms
            // below.
            if (instrument.Module == Modules.Bonds || instrument.Module ==Modules.Derivat)
            {
                if (instrument.ClosePrice == null) 
                    ErrorMessage += "Missing Close Price" + Environment.NewLine;
            }

            if (instrument.Module ==Modules.Derivat)
            {
                if (string.IsNullOrEmpty(instrument.UnderlyingInstrument)) 
                    ErrorMessage += "Missing Underlying Instrument" + Environment.NewLine;
                if (instrument.Strike == null) 
                    ErrorMessage += "Missing Strike" + Environment.NewLine;
                if (string.IsNullOrEmpty(instrument.CallPut)) 
                    ErrorMessage += "Missing Call/Put" + Environment.NewLine;
                if (string.IsNullOrEmpty(instrument.AmEur)) 
                    ErrorMessage += "Missing Am/Eur" + Environment.NewLine;
                if (instrument.NumberInContract == null) 
                    ErrorMessage += "Missing Number In Contract" + Environment.NewLine;
            }
            
            if (instrument.Module == Modules.Bonds)
            {
                if (string.IsNullOrEmpty(instrument.YieldDurationCalc))
                    instrument.YieldDurationCalc = YieldDurationCalculations.ToNextInterestChangePutCall;
            }

            // The header is added only when at least one problem was found, so the empty result
            // stays the sign of success.
            if (ErrorMessage != "")
                ErrorMessage = "Missing/invalid values, please correct and save again:" + Environment.NewLine + Environment.NewLine + ErrorMessage;

            return ErrorMessage;
        }

        /// <summary>
        /// Update with static fields (Balance) and return item
        /// </summary>
        public Instruments? UpdateStaticFieldsAndGetInstrument(string symbol,DateTime updateDate)
        {
            // Returns the instrument, and for the "Money" module its Volume is replaced by the
            // balance as of updateDate. It returns null for an empty symbol or an unknown
            // instrument.
            if (string.IsNullOrEmpty(symbol))
                return null;

            Instruments? instr = GetInstrument(symbol);
            if (instr == null)
                return null;

            // This compares against the literal "Money", not the Modules constant used elsewhere.
            if (instr.Module == "Money")
                instr.Volume = AccountBalance(symbol,updateDate);

            return instr;
        }

        /// <summary>
        /// Sums each transaction's market value times its market currency rate divided by the
        /// currency's Divide, over transactions paid on or before updateDate. With rate 10, Divide
        /// 1 and values 100 and -30, the balance is 700.
        /// </summary>
        public double AccountBalance(string symbol, DateTime updateDate)
        {
            var sqlStringConv = $"SELECT Sum(tMarketCurrencyRate/Currency2.Divide*tMarketValue) BalanceOnDate FROM Transactions INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code INNER JOIN Instruments ON Transactions.Symbol=Instruments.Symbol WHERE Transactions.Symbol='{SqlText(symbol)}' AND Transactions.PayDate<={Parse.ParseToDatabaseDate(updateDate)}";
            // The query runs through SQLConv together with report settings whose end date is
            // updateDate.
            DBConnectionCore.IReportSettings reportSettings = new DatabaseDefinitionCore.ReportSettings();
            reportSettings.ReportEndDate = updateDate;
            DataTable instrList = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.SQLParse.SQLConv(DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase, reportSettings, sqlStringConv);
            if (instrList != null && instrList.Rows.Count > 0)
            {
                // A SUM over no rows yields an empty cell, which is read as 0, as is a missing
                // table.
                if (instrList.Rows[0]["BalanceOnDate"].ToString() != "")
                    return double.Parse(instrList.Rows[0]["BalanceOnDate"].ToString());
                else
                    return 0;
            }
            else
                return 0;

        }

        /// <summary>
        /// Find a list of possible Instruments types for creating table
        /// </summary>
        public IEnumerable<InstrumentType> GetInstrumentTypes()
        {
            // Builds a new fixed list on each call. OptionDeals appears four times, once for each
            // Open/Close and Buy/Sale pair, and Forex appears twice.
            List<InstrumentType> typeList = new List<InstrumentType>();

            typeList.Add(new InstrumentType { InstrumentName = "StockBuy", Module = "Stocks", TransType = "Buy", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "StockSale", Module = "Stocks", TransType = "Sale", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "Dividend", Module = "Stocks", TransType = "Dividend", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "BondBuy", Module = "Bonds", TransType = "Buy", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "BondSale", Module = "Bonds", TransType = "Sale", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "Interest", Module = "Bonds", TransType = "Intetest", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "OptionDeals", Module = "Derivat", TransType = "Open", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "OptionDeals", Module = "Derivat", TransType = "Cloase", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "OptionDeals", Module = "Derivat", TransType = "Open", Type = "Sale" });
            typeList.Add(new InstrumentType { InstrumentName = "OptionDeals", Module = "Derivat", TransType = "Cloase", Type = "Sale" });
            typeList.Add(new InstrumentType { InstrumentName = "Manual", Module = "Money", TransType = "Buy", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "Forex", Module = "Money", TransType = "Buy", Type = "Buy" });
            typeList.Add(new InstrumentType { InstrumentName = "Forex", Module = "Money", TransType = "Sale", Type = "Sale" });

            typeList.Add(new InstrumentType { InstrumentName = "ShareholderTrans", Module = "Fund", TransType = "BUY", Type = "BUY" });
            typeList.Add(new InstrumentType { InstrumentName = "FundTrans", Module = "Fund", TransType = "SELL", Type = "SELL" });

            return typeList;
        }

        /// <summary>
        /// A null symbol gives one decimal. A found instrument with a lot size rounds down to whole
        /// lots. Otherwise fund sectors keep six decimals and everything else rounds to whole
        /// units.
        /// </summary>
        public decimal RoundLot(string symbol, decimal quantity)
        {
            if (symbol == null)
                return Math.Round(quantity, 1);

            IList<Instruments?> instrumentList = new List<Instruments?>();
            string filter = "Symbol='" + SqlText(symbol) + "'";
            // The row is read by inlined, quote-escaped symbol through the TotalBase table reader.
            instrumentList = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Instruments>("Instruments", "*", filter, "", "Symbol", "Instruments");

            decimal lot ;
            lot = 0;
            // Lot stays 0 when the symbol is not found. A found row with no LotSize uses 1, which
            // rounds to whole units by truncation.
            if (instrumentList != null && instrumentList.Count>0)
            {
                double? tmp = instrumentList[0].LotSize;
                lot = (decimal)(tmp.HasValue ? tmp.Value : 1);
            }
            if (lot != decimal.Zero)
            {
                // The cast to Int64 truncates toward zero. With lot 50, 157 becomes 150 and -157
                // becomes -150; with lot 0.5, 1.3 becomes 1.0.
                return (Int64)(quantity / lot) * lot;
            }
            else
            {
                // Reached when the symbol is unknown or its stored LotSize is 0. Only the found
                // case looks at the sector.
                if (instrumentList != null && instrumentList.Count > 0)
                {
                    // The sector is upper-cased, so "Fond", "FUND" and "Mutual fund" all match.
                    if (instrumentList[0].Sector.ToUpper().Contains("FOND") || instrumentList[0].Sector.ToUpper().Contains("FUND"))
                    {
                        return Math.Round(quantity, 6);
                    }
                }
                // Math.Round on decimal uses banker's rounding by default, so 2.5 becomes 2 and
                // 3.5 becomes 4.
                return Math.Round(quantity, 0);
            }
        }

        /// <summary>
        /// Returns a new list of 14 fixed interest codes in this order on each call. Both "STIBOR
        /// 3M" and "STIBOR3M" are included.
        /// </summary>
        public IEnumerable<string> GetInterestCodes()
        {
            List<string> interCodes = new List<string>();
            interCodes.Add("FIXED");
            interCodes.Add("CIBOR 3M");
            interCodes.Add("CPI");
            interCodes.Add("EURIBOR 3M");
            interCodes.Add("EURIBOR 6M");
            interCodes.Add("LIBOR 3M"); 
            interCodes.Add("LIBOR 6M");
            interCodes.Add("NIBOR 1M");
            interCodes.Add("NIBOR 1Y");
            interCodes.Add("NIBOR 3M");
            interCodes.Add("NIBOR 6M");
            interCodes.Add("STIBOR 3M");
            interCodes.Add("STIBOR3M");
            interCodes.Add("Zero coupon");
            return interCodes;
        }
    }

    /// <summary>
    /// Computes yield, duration, convexity and related risk numbers for one interest-bearing
    /// instrument from its stored data and cash flow.
    /// </summary>
    public class InterestRiskRepository
    {
        private IInstrumentsRepository instRep = new InstrumentsRepository();
        /// <summary>
        /// This one instance is stateful: GetCashFlow fills its CashFlow, and PV is later called
        /// without a symbol, so later steps rely on the cash flow loaded first.
        /// </summary>
        private ICashFlowRepository cashFlowRep = new CashFlowRepository();
        private IHistoryRepository histRep = new HistoryRepository();

        /// <summary>
        /// A zero nominalAmount means 100. An unknown symbol or an empty cash flow returns a risk
        /// object that is filled only as far as the method got. Any failure is rethrown with the
        /// step name in failedWhere.
        /// </summary>
        public InterestRisk GetInterestRisk(string symbol, DateTime startDate, DateTime endDate, decimal nominalAmount=decimal.Zero,
                                         bool calculateBasedOnYield=false)
        {
            // Each stage writes its name here before running, so the catch block can say where the
            // failure happened.
            string failedWhere = "";
            InterestRisk risk = new InterestRisk();
            try
            {
                failedWhere = "GetInstrument";
                Instruments? instr = instRep.GetInstrument(symbol);

                //if err messge then return
                if (instr == null)
                    return risk;

                if (nominalAmount == decimal.Zero)
                    nominalAmount = 100;

                // equal dates turn endDate into 100 years from today.
                if (endDate == startDate)
                    endDate = DateTime.Now.Date.AddYears(100);

                failedWhere = "GetNextIPCDate";
                //Risk & test
                DateTime? nextIPCPayDate = instr.ExpiryDate;
                // The horizon is the expiry date when the method is ToMaturity or unset; otherwise
                // it is the next date returned by GetNextIPCDate for the start date.
                if ((instr.YieldDurationCalc ?? YieldDurationCalculations.ToMaturity) == YieldDurationCalculations.ToMaturity)
                    nextIPCPayDate = instr.ExpiryDate; 
                else
                    nextIPCPayDate = cashFlowRep.GetNextIPCDate(symbol, startDate);

                //Load risk values
                risk.Symbol = symbol;
                risk.Module = instr.Module;
                risk.Asset = nominalAmount;
                risk.InterestCalculate = instr.InterestCalculate;
                risk.Maturity = instr.ExpiryDate;
                risk.Rating = instr.ExternalRating;
                if (instr.ExpiryDate<startDate)
                    risk.Exception += "Bond has expired! ";

                //Cashflow
                failedWhere = "GetCashFlow";
                // A missing horizon falls back to 31 December of the current year. This call also
                // loads cashFlowRep.CashFlow for the loop further down.
                risk.CashFlowList = cashFlowRep.GetCashFlow(startDate,
                    nextIPCPayDate == null ? new DateTime(DateTime.Now.Year, 12, 31) : (DateTime)nextIPCPayDate,
                    symbol, nominalAmount).ToList();
                if (risk.CashFlowList.Count == 0)
                    return risk;

                // Value throws when DaysInterestPay is null. The wrapped message then still names
                // GetCashFlow, because failedWhere has not moved on yet.
                var freqDays = instr!.DaysInterestPay.Value;
                failedWhere = "NextTerm";
                bool isEndOfYear = cashFlowRep.NextTerm(startDate, true) == instr.ExpiryDate;

                //get last available historic value as price
                risk.Maturity = nextIPCPayDate;
                failedWhere = "GetHistoricRate";
                // A missing historic rate is treated as 0 and replaced by par, 100, below. The
                // note is added only for an expired instrument.
                risk.Price = histRep.GetHistoricRate(symbol, startDate, false) ?? decimal.Zero;
                //Security not found in history. 
                if (risk.Price == decimal.Zero)
                {
                    if (instr.ExpiryDate<startDate)
                        risk.Exception += "Market price missing! ";
                    risk.Price = 100.00M;
                }
                failedWhere = "GetAccruedInterestPerShare";
                decimal InterestMoney = 0;
                InterestMoney = cashFlowRep.GetAccruedInterestPerShare(symbol, startDate, true) * nominalAmount;
                // Price is a percentage of nominal, plus accrued interest in money. For example,
                // nominal 1000 at 98.5 with 0.012 accrued per share gives 985 + 12 = 997.
                risk.TotalPrice = nominalAmount * risk.Price / 100 + InterestMoney;

                // By default the yield is solved from the total price. Otherwise the stored
                // constant yield is used to derive the price.
                if (!calculateBasedOnYield)
                {
                    decimal PV = 0;
                    failedWhere = "GetYield";
                    risk.Yield = cashFlowRep.GetYield(symbol, startDate, risk.TotalPrice, out PV);
                    risk.PresentValue = PV;

                    // GetYield signals failure with -1, which is then kept as the yield.
                    if (risk.Yield == decimal.MinusOne)
                        risk.Exception += "Can't calculate yield! Probably there is not set Interest Pay to Yes on the payments. ";
                }
                else
                {
                    risk.Yield = (decimal)instr.ConstantYield;
                    failedWhere = "NV for !calculateBasedOnYield";
                    // Total price becomes the present value at the constant yield. The clean price
                    // is backed out from it: with PV 1010, accrued 12 and nominal 1000, the price
                    // is 99.8.
                    risk.TotalPrice = cashFlowRep.PV(startDate, risk.Yield);
                    risk.Price = (risk.TotalPrice - InterestMoney) / nominalAmount * 100;
                }
                //Calculate duration & convexity
                decimal convexity = 0;

                failedWhere = "GetDurationAndConvexity";
                decimal duration = cashFlowRep.GetDurationAndConvexity(symbol, startDate, risk.Yield, out convexity);
                risk.Duration = duration;

                //Calculate modified duration
                var termsOfFreq = decimal.One + risk.Yield / 100 / (decimal)(instr.TermOfInterest ?? 1);
                // TermOfInterest acts as payments per year and defaults to 1. With duration 4.5, a
                // 4% yield and 2 terms, 4.5 / 1.02 gives about 4.412.
                if (termsOfFreq != decimal.Zero)
                    risk.ModifiedDuration = (duration) / (termsOfFreq);


                risk.Convexity = convexity;

                //Average terms to maturity
                DateTime strtAmort = startDate;
                // The cast throws when DaysAmortization is null. Instalments on or before
                // startDate plus this many days are left out of the average.
                int numDays = (int)instr.DaysAmortization!;
                DateTime amortDate = startDate.AddDays(numDays);
                decimal totAmortAmount = 0;
                decimal totAverageTermsToMaturity = 0;

                //if using times fredom 30 days, we need to correct because amortisation then can occur in middle of the month. 
                if (instr.InterestCalculateMonthDays==DaysMonth.DaysF30)
                {
                    // For the F30 convention, time is counted in actual days over 365 up to the
                    // next term, then in 30/360 days after it.
                    failedWhere = "NextTerm";
                    strtAmort = cashFlowRep.NextTerm(startDate, true);
                }
                bool isLastTerm = cashFlowRep.NextTerm(startDate, true) == instr.ExpiryDate;
                // This is an instalment-weighted average time to payment. Instalments of 500 at 1
                // year and 500 at 2 years give (500 + 1000) / 1000 = 1.5 years.
                foreach (var item in cashFlowRep.CashFlow)
                {
                    if (item.EventDate > amortDate)
                    {
                        totAmortAmount = totAmortAmount + item.Instalment;
                        failedWhere = "totAverageTermsToMaturity";
                        if (instr.InterestCalculateMonthDays == DaysMonth.DaysF30)
                        {
                            totAverageTermsToMaturity = totAverageTermsToMaturity + item.Instalment *
                            ((decimal)cashFlowRep.FindNumberOfDays(startDate, strtAmort, DaysMonth.Days365)/365 +
                            (decimal)cashFlowRep.FindNumberOfDays(strtAmort, item.EventDate, DaysMonth.Days360) / 360);
                        }
                        else
                        {
                            totAverageTermsToMaturity = totAverageTermsToMaturity + item.Instalment *
                                (decimal)cashFlowRep.FindNumberOfDays(startDate, item.EventDate, instr.InterestCalculateMonthDays) / instr.InterestCalculateYearDays;
                        }
                    }
                }
                // With no instalments after the cut-off, the average is 0 instead of a division by
                // zero.
                if (totAmortAmount != decimal.Zero)
                {
                    risk.AverageTermsToMaturity = totAverageTermsToMaturity / (decimal)totAmortAmount;
                }
                else
                {
                    risk.AverageTermsToMaturity = decimal.Zero;
                }

                // Time in years to the horizon, using the same split day count as the average
                // above.
                if (instr.InterestCalculateMonthDays == DaysMonth.DaysF30)
                {
                    failedWhere = "FindNumberOfDays1";
                    risk.TermsToMaturity = (decimal)cashFlowRep.FindNumberOfDays(startDate, strtAmort, DaysMonth.Days365) / 365 +
                        (decimal)cashFlowRep.FindNumberOfDays(strtAmort, nextIPCPayDate ?? new DateTime(DateTime.Now.Year, 12, 31), DaysMonth.Days360) / 360;
                }
                else
                {
                    failedWhere = "FindNumberOfDays2";
                    risk.TermsToMaturity = (decimal)cashFlowRep.FindNumberOfDays(startDate, nextIPCPayDate ?? new DateTime(DateTime.Now.Year, 12, 31), instr.InterestCalculateMonthDays) 
                        / instr.InterestCalculateYearDays;
                }

                //Periodic intereste rate
                failedWhere = "risk.PeriodicInterestRate";
                // Spreads compounded growth evenly over the years. A 4% yield over 2 years gives
                // (1.0816 - 1) / 2 * 100 = 4.08.
                if (risk.TermsToMaturity != decimal.Zero)
                    risk.PeriodicInterestRate =
                        ((decimal)Math.Pow((double)(1 + risk.Yield / 100), (double)risk.TermsToMaturity) - 1) /
                        risk.TermsToMaturity * 100;
                else
                    risk.PeriodicInterestRate = decimal.Zero;

                //Current intereste rate
                failedWhere = "risk.CurrentYield";
                // Current interest as a percentage of the clean price. It is skipped when the
                // price is 0, though the par fallback above normally prevents that.
                if (risk.Price != decimal.Zero)
                    risk.CurrentYield = cashFlowRep.GetCurrentInterest(symbol, startDate, true) / risk.Price * 100;

                failedWhere = "risk.PriceRisk";
                // This is the present-value change for a 0.001 point yield rise, times 100.
                // nominalAmount / nominalAmount equals one.
                if (nominalAmount != decimal.Zero)
                    risk.PriceRisk =
                        (cashFlowRep.PV(startDate, risk.Yield + 0.001M) -
                        cashFlowRep.PV(startDate, risk.Yield)) *
                        nominalAmount / nominalAmount * 100;

                failedWhere = "risk.YieldRisk";
                if (risk.PriceRisk != decimal.Zero)
                    risk.YieldRisk = decimal.One / risk.PriceRisk;
                else
                    risk.YieldRisk = decimal.Zero;

                failedWhere = "risk.Duration";
                // The negated duration discounted once by annual yield. Duration 4.5 at 4% gives
                // about -4.327.
                risk.Volatility = -risk.Duration / (decimal.One + risk.Yield / 100);

                failedWhere = "risk.Convexity";
                // This overwrites the raw convexity stored earlier with half of it per unit of
                // total price.
                if (risk.TotalPrice != decimal.Zero)
                    risk.Convexity = convexity / 2 / risk.TotalPrice;
                else
                    risk.Convexity = decimal.Zero;

            }
            catch (Exception x)
            {
                // The original exception is kept as the inner exception, and the message gets the
                // failing step name appended.
                throw new Exception(x.Message + Environment.NewLine + "Failed part : " + failedWhere, x);
            }
            return risk;
        }
    }
}
