/*
 * Computes a fund's net asset value for one date, then stores, exports or mails the result.
 * CalculateNAVAsync drives the work. It loads the fund and values the securities once, then runs
 * one or five passes over cash, fund transactions, accrued fees and tax, units and rate, and
 * interest per unit. Each step writes its totals into the shared NAV object and into detail lists
 * on this instance, and later passes first reprice the same day's shareholder transactions at the
 * unit value found by the previous pass. SaveNAV, ExportNAV, MailNAV and the NAVComponents rows
 * all read NAV and FundInfo as the last calculation or GetPreviousNAV left them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using CommonUtilsCore;
using BusinessBaseCore;
using System.Xml.Serialization;
using System.Net.Mail;
using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Holds the whole state of one NAV calculation: the totals in NAV, the fund record, progress
    /// text, and the rows behind each total. Every calculate method reads and overwrites these
    /// members, so two calculations running on one instance would mix their results. Status and
    /// error text are kept as members rather than returned, because the steps report progress while
    /// they run.
    /// </summary>
    public class NAVRepository : BaseRepository, INAVRepository
    {
        /// <summary>
        /// The result being built. Each calculation step fills in its own fields, and
        /// GetPreviousNAV replaces the whole object with a stored row.
        /// </summary>
        public NAVClass NAV = new NAVClass();
        /// <summary>
        /// Fund master data reloaded at the start of every calculation. It supplies the fee
        /// percents, decimal places, tax settings, and the export and mail settings used later.
        /// </summary>
        public Fund FundInfo = new Fund();
        /// <summary>
        /// The name of the step now running. Calculation steps also assign it directly, and the
        /// catch blocks append it to ErrorMsg so a failure names its step.
        /// </summary>
        public string Status {get; set;}
        public int ProgressPercent {get; set;}
        /// <summary>
        /// Each failed calculation appends one line here. Nothing in this class clears it, so the
        /// text grows over repeated calculations on the same instance.
        /// </summary>
        public string ErrorMsg {get; set;} = "";
        /// <summary>
        /// Display rows rebuilt from NAV by InitializeNAVComponents. Their amounts are copies, so
        /// they show stale figures until that method runs again.
        /// </summary>
        public List<NAVComponent> NAVComponents = new List<NAVComponent>();
        /// <summary>
        /// The four unpaid lists hold only rows with a non-zero unpaid amount. They are cleared and
        /// refilled by the step that computes the matching receivable or liability.
        /// </summary>
        public List<ShareholderTransaction> UnpaidShareholderTransactions = new List<ShareholderTransaction>();
        public List<FundTransaction> UnpaidFundTransactions = new List<FundTransaction>();
        public List<Position> UnpaidSecurityTransactions = new List<Position>();
        public List<Position> UnpaidCashTransactions = new List<Position>();
        /// <summary>
        /// This year's shareholder transactions, loaded by CalculateFund section 5.
        /// </summary>
        public List<ShareholderTransaction> ShareholderTransactions = new List<ShareholderTransaction>();
        /// <summary>
        /// One row per fund, investor and portfolio. It is overwritten by every GetTotalHoldings
        /// call, so it reflects the last holding date queried.
        /// </summary>
        public List<Position> ShareholderPositions = new List<Position>();
        public List<FundTransaction> FundTransactions = new List<FundTransaction>();
        /// <summary>
        /// The three daily lists are accruals built during this calculation, and SaveNAV writes
        /// them to the DailyFee table.
        /// </summary>
        public List<DailyFee> DailyAdministrationFee = new List<DailyFee>();
        public List<DailyFee> DailyCustodyFee = new List<DailyFee>();
        public List<DailyFee> DailyDeferredTax = new List<DailyFee>();
        /// <summary>
        /// Rows already in the DailyFee table, loaded by GetStoredDailyValue for the matching fee
        /// code.
        /// </summary>
        public List<DailyFee> StoredAdministrationFee = new List<DailyFee>();
        public List<DailyFee> StoredCustodyFee = new List<DailyFee>();
        public List<DailyFee> StoredDeferredTax = new List<DailyFee>();
        /// <summary>
        /// These three lists stay null until CalculatePortfolio or CalculateCash has run.
        /// </summary>
        public List<Position> SecurityPositions;
        public List<Position> CashPositions;
        public List<Position> IncomeTransactions;
        /// <summary>
        /// Stored daily interest rows with their base-currency conversion, loaded by
        /// GetStoredDailyValue for the interest type.
        /// </summary>
        public List<DailyInterest> StoredInterest = new List<DailyInterest>();
        /// <summary>
        /// The static repositories are shared by every instance, and each constructor call replaces
        /// them with new ones.
        /// </summary>
        private static IFundsRepository fundRep = new FundsRepository();
        private static IPositionsRepository positionRep = new PositionsRepository();
        private static IShareholderTransactionsRepository shareHolderTransRep = new ShareholderTransactionsRepository();
        private static IFundTransactionsRepository fundTransRep = new FundTransactionsRepository();
        public ICashRepository cashRep = new CashRepository();
        private IHistoryRepository histRep = new HistoryRepository();
        /// <summary>
        /// Assigned only in the constructor, so MailNAV depends on at least one instance having
        /// been constructed.
        /// </summary>
        private static IMailRepository mailRep;
        
        public NAVRepository()
        {
            fundRep = new FundsRepository();
            positionRep =  new PositionsRepository();
            cashRep = new CashRepository();
            shareHolderTransRep = new ShareholderTransactionsRepository();
            mailRep = new MailRepository();
            // Builds the rows at once, so the component list already holds all rows with zero
            // amounts before any calculation.
            InitializeNAVComponents();
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal. A null value
        /// gives back null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds the fixed list of 25 display rows from NAV's current totals. The IDs run 10–14
        /// for the portfolio, 20–22 for cash, 23–26 for receivables and liabilities, 27–33 for
        /// charges, fees and tax, and 34–39 for totals.
        /// </summary>
        public void InitializeNAVComponents()
        {
            // Clearing first keeps repeated calls from adding a second copy of every row.
            NAVComponents.Clear();
            // GetPreviousNAV sets NAV to null when no earlier calculation exists. Replacing it
            // here means NAV is never null after this method runs.
            if (NAV == null)
                NAV = new NAVClass();

            var comp = new NAVComponent();
            comp.NAVPartID = 10;
            comp.Description = NAVDecription.CostPrice;
            comp.Section = NAVSection.PortfolioValue;
            // The amount is copied when this method runs, so later changes to NAV do not show here
            // until the next rebuild.
            comp.Amount = NAV.CostPrice;
            comp.ToolTipText = "Total cost price all securities.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 11;
            comp.Description = NAVDecription.PaidInterest;
            comp.Section = NAVSection.PortfolioValue;
            comp.Amount = NAV.PaidSecurityInterest;
            comp.ToolTipText = "Part of Paid Interest on fixed income transactions from Bond Buys (InterestPay*Rest/NominalValue).";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 12;
            comp.Description = NAVDecription.Unrealized;
            comp.Section = NAVSection.PortfolioValue;
            comp.Amount = NAV.UnrealizedResult;
            comp.ToolTipText = "Unrealized result for all securities (Market value - Cost price), except accrued interest.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 13;
            comp.Description = NAVDecription.AccruedInterest;
            comp.Section = NAVSection.PortfolioValue;
            comp.Amount = NAV.AccruedBondsEnd;
            comp.ToolTipText = "Accrued interest on fixed income position from Bonds.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 14;
            comp.Description = NAVDecription.PortfolioValue;
            comp.Section = NAVSection.PortfolioValue;
            comp.Amount = NAV.PortfolioValue;
            comp.ToolTipText = "Total portfolio value all securities included accrued interest on fixed income.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 20;
            comp.Description = NAVDecription.Cash;
            comp.Section = NAVSection.Cash;
            comp.Amount = NAV.Cash;
            comp.ToolTipText = "Bank balance in base currency on all related bank accounts for the fund taken from Paid Amount in Money, based on Pay Date, too NAV date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 21;
            comp.Description = NAVDecription.AccruedBankInterestToLastNAV;
            comp.Section = NAVSection.Cash;
            comp.Amount = NAV.AccruedMoneyToLastNAV;
            comp.ToolTipText = "Accrued bank interest in base currency on all related bank accounts for the fund until previous calculation date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 22;
            comp.Description = NAVDecription.AccruedBankInterestFromLastNAV;
            comp.Section = NAVSection.Cash;
            comp.Amount = NAV.AccruedMoneyFromLastNAV;
            comp.ToolTipText = "Accrued bank interest on all related bank accounts for the fund from previous calculation date to NAV date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 23;
            comp.Description = NAVDecription.ReceivableSecurities;
            comp.Section = NAVSection.ReceivableAndLiabilities;
            comp.Amount = NAV.ReceivableSecurities;
            comp.ToolTipText = "Total of receivable amounts for securities (buys and openings), where Paid=0, or Pay Date > NAV date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 24;
            comp.Description = NAVDecription.OtherReceivable;
            comp.Section = NAVSection.ReceivableAndLiabilities;
            // Combines shareholder and fund-transaction receivables into one row; the securities
            // part has its own row.
            comp.Amount = NAV.ReceivableFund + NAV.ReceivableShareholder;
            comp.ToolTipText = "Total of receivable amounts for fund transactions (subscriptions and positive Fund Transactions), where Paid=0, or Settlement Date > NAV date and Deal Date<= NAV date. Also positive cash transactions with Pay Date > NAV date and Trans Date<= NAV date is included.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 25;
            comp.Description = NAVDecription.LiabilitiesSecurities;
            comp.Section = NAVSection.ReceivableAndLiabilities;
            comp.Amount = NAV.LiabilitiesSecurities;
            comp.ToolTipText = "Total of liabilities amounts for securities (sales and closings), where Paid=0, or Pay Date > NAV date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 26;
            comp.Description = NAVDecription.OtherLiabilities;
            comp.Section = NAVSection.ReceivableAndLiabilities;
            // Combines shareholder and fund-transaction liabilities into one row, mirroring the
            // other-receivables row.
            comp.Amount = NAV.LiabilitiesFund + NAV.LiabilitiesShareholder;
            comp.ToolTipText = "Total of liabilities amounts for fund transactions (redemptions and negative Fund Transactions), where Paid=0, or Settlement Date > NAV date and Deal Date<= NAV date. Also negative cash transactions with Pay Date > NAV date and Trans Date<= NAV dateis included.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 27;
            comp.Description = NAVDecription.SubscriptionCharge;
            comp.Section = NAVSection.ChargesFeeAndTax;
            comp.Amount = NAV.SubscriptionChargeThisYear;
            comp.ToolTipText = "Total dealer charge and management charge from transactions this year, plus Fund Transactions of type 'S' and 'M' this year.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 28;
            comp.Description = NAVDecription.AccumulatedAdminFeeToLastNAV;
            comp.Section = NAVSection.ChargesFeeAndTax;
            comp.Amount = NAV.AdministrationFeeToLastNAV;
            comp.ToolTipText = "Accumulated administration fee up to last calculation date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 29;
            comp.Description = NAVDecription.AccumulatedAdminFeeFromLastNAV;
            comp.Section = NAVSection.ChargesFeeAndTax;
            comp.Amount = NAV.AdministrationFeeFromLastNAV;
            comp.ToolTipText = "Accrued administration fee from last calculation date to NAV date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 30;
            comp.Description = NAVDecription.AccumulatedCustodyFeeToLastNAV;
            comp.Section = NAVSection.ChargesFeeAndTax;
            comp.Amount = NAV.CustodyFeeToLastNAV;
            comp.ToolTipText = "Accumulated custody fee up to last calculation date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 31;
            comp.Description = NAVDecription.AccumulatedCustodyFeeFromLastNAV;
            comp.Section = NAVSection.ChargesFeeAndTax;
            comp.Amount = NAV.CustodyFeeFromLastNAV;
            comp.ToolTipText = "Accrued custody fee from last calculation date to NAV date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 32;
            comp.Description = NAVDecription.DeferredTaxToLastNAV;
            comp.Section = NAVSection.ChargesFeeAndTax;
            comp.Amount = NAV.DeferredTaxToLastNAV;
            comp.ToolTipText = "Deferred tax up to last calculation date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 33;
            comp.Description = NAVDecription.DeferredTaxFromLastNAV;
            comp.Section = NAVSection.ChargesFeeAndTax;
            comp.Amount = NAV.DeferredTaxFromLastNAV;
            comp.ToolTipText = "Deferred tax from last calculation date to NAV date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 34;
            comp.Description = NAVDecription.TotalValueFund;
            comp.Section = NAVSection.TotalFundValue;
            comp.Amount = NAV.TotalFundValue;
            comp.ToolTipText = "Total value fund (NAV, Net Asset Value) at NAV date, including all NAV components.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 35;
            comp.Description = NAVDecription.NumberOfUnits;
            comp.Section = NAVSection.TotalFundValue;
            comp.Amount = NAV.NumberOfUnits;
            comp.ToolTipText = "Total units based on all transactions up to NAV date.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 36;
            comp.Description = NAVDecription.ValuePerUnits;
            comp.Section = NAVSection.TotalFundValue;
            comp.Amount = NAV.ValuePerUnit;
            comp.ToolTipText = "Value per unit (calculated new rate for the fund), based on Total value fund divided with Number of units.";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 37;
            comp.Description = NAVDecription.SubscriptionRate;
            comp.Section = NAVSection.TotalFundValue;
            comp.Amount = NAV.SubscriptionRate;
            comp.ToolTipText = "New subscription rate (included subscription charges).";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 38;
            comp.Description = NAVDecription.RedemptionRate;
            comp.Section = NAVSection.TotalFundValue;
            comp.Amount = NAV.RedemptionRate;
            comp.ToolTipText = "New sale/redemption rate (included redemption charges).";
            NAVComponents.Add(comp);

            comp = new NAVComponent();
            comp.NAVPartID = 39;
            comp.Description = NAVDecription.InterestDividendPerUnit;
            comp.Section = NAVSection.TotalFundValue;
            comp.Amount = NAV.InterestDividendPerUnit;
            comp.ToolTipText = "Calculated interest or dividend per unit, based on underlying interest and dividends.";
            NAVComponents.Add(comp);
        }

        /// <summary>
        /// Runs the whole calculation synchronously and returns a completed task. Results land in
        /// NAV and the detail lists, and failures land in ErrorMsg.
        /// </summary>
        public Task CalculateNAVAsync(string fundCode, DateTime navDate)
        {
            try
            {
                // An empty code returns at once and changes no state. A null code is not equal to
                // "", so it goes on into the calculation.
                if (fundCode == "")
                    return Task.FromResult<object>(null);

                // Repricing the day's transactions at the new rate shifts units and amounts, which
                // in turn shifts the rate. Five passes let the figures settle; without the setting
                // a single pass is made.
                var nrOfCalculationLoops = 1;
                if (SettingsRepository.FundSetup.SetTransactionRateAfterNAV)
                    nrOfCalculationLoops = 5;

                SetStatus("InitializeFundInfo", 0);
                InitializeFundInfo(fundCode);

                NAV.FundCode = fundCode;
                SetStatus("CalculatePortfolio", 10);
                // The securities portfolio is valued only once, and every pass reuses its totals.
                CalculatePortfolio(fundCode, navDate);

                var startValue = 10;
                var maxRange = 6; //Count all counting procedures
                // Integer division spreads percent 10–90 over the steps. With 1 pass, 80/1/6 = 13
                // per step, so the last step shows 10+13*4 = 62. With 5 passes, 80/5/6 = 2 per
                // step.
                var onePercentMore = 80 / nrOfCalculationLoops / maxRange;
                var currProgress = 0;

                for (int i = 0; i < nrOfCalculationLoops; i++)
                {
                    if (SettingsRepository.FundSetup.SetTransactionRateAfterNAV && i > 0)
                    {
                        SetStatus("UpdateTransactionsToday", startValue + onePercentMore * currProgress++);
                        // On pass i this uses ValuePerUnit and InterestDividendPerUnit from pass
                        // i-1, so CalculateUnitsAndRate and CalculateFundInterest must stay at the
                        // end of the loop body.
                        UpdateTransactionsToday(fundCode, navDate, NAV.ValuePerUnit, NAV.InterestDividendPerUnit);
                    }
                    // Cash and fund-transaction totals are recomputed in every pass, because
                    // UpdateTransactionsToday may have changed the amounts.
                    SetStatus("CalculateCash", startValue + onePercentMore * currProgress++);
                    CalculateCash(fundCode, navDate);
                    SetStatus("CalculateFund", startValue + onePercentMore * currProgress++);
                    CalculateFund(fundCode, navDate);
                    // Gross value before fees and tax. CalculateDailyValues then subtracts the
                    // stored and newly accrued fees and tax from this figure, so it must run after
                    // this line and before CalculateUnitsAndRate.
                    NAV.TotalFundValue = NAV.PortfolioValue + NAV.Cash + NAV.AccruedMoneyFromLastNAV + NAV.AccruedMoneyToLastNAV
                        + NAV.ReceivableSecurities + NAV.ReceivableShareholder + NAV.ReceivableFund
                        - NAV.LiabilitiesSecurities - NAV.LiabilitiesShareholder - NAV.LiabilitiesFund
                        - NAV.SubscriptionChargeThisYear;
                    SetStatus("CalculateDailyValues", startValue + onePercentMore * currProgress++);
                    // The first pass accrues from the last NAV date. Later passes pass yesterday
                    // as the start, so GetCalculatedDailyValue redoes only today's fee row and
                    // keeps the earlier rows from pass 0.
                    if (i == 0)
                        CalculateDailyValues(fundCode, null, navDate);
                    else
                        CalculateDailyValues(fundCode, navDate.AddDays(-1), navDate); //Today is calculated at beginning, so only from yesterday is calculated
                    SetStatus("CalculateUnitsAndRate", startValue + onePercentMore * currProgress++);
                    // Sets ValuePerUnit from the fee-adjusted TotalFundValue. The next pass's
                    // UpdateTransactionsToday reprices at this rate.
                    CalculateUnitsAndRate(fundCode, navDate);
                    SetStatus("CalculateFundInterest", startValue + onePercentMore * currProgress++);
                    // The returned task is not awaited. The method has no await, so it has already
                    // finished and set InterestDividendPerUnit when the call returns.
                    CalculateFundInterest(fundCode, navDate);
                }

                // The date is set only after all passes. Steps inside the loop get navDate as a
                // parameter and do not read NAV.NAVDate.
                NAV.NAVDate = navDate;
                SetStatus("InitializeNAVComponents", 100);
                // Copies the final totals into the display rows, which still hold their values
                // from the previous rebuild until now.
                InitializeNAVComponents(); //Extra update from NAV class to NAV components
                SetStatus("", 100);

                return Task.FromResult<object>(null);
            }
            catch (TaskCanceledException tce)
            {
                // A cancellation records its message with the step name and resets progress to 0.
                ErrorMsg += tce.Message + " in " + Status + Environment.NewLine;
                SetStatus("Operation cancelled!", 0);
                return Task.FromResult<object>(null);
            }
            catch (Exception ex)
            {
                // No exception leaves this method. NAV keeps whatever the failed step had set so
                // far, so callers must check ErrorMsg before using the result.
                ErrorMsg += ex.Message + " in " + Status + Environment.NewLine;
                return Task.FromResult<object>(null);
            }
        }

        /// <summary>
        /// Sets the step name and the percent together. Many steps assign Status alone and leave
        /// the percent as it was.
        /// </summary>
        public void SetStatus(string status, int percent)
        {
            Status = status;
            ProgressPercent = percent;
        }

        /// <summary>
        /// Writes the results in a fixed order: the rate to History, the interest part, the daily
        /// fee rows, and then the NAVCalculation row. Returns "" on success, or the first failure
        /// message. An early return leaves the later writes undone.
        /// </summary>
        public string SaveNAV()
        {
            var primaryKeyList = new List<string>();
            var historyObj = new History();
            historyObj.Symbol = NAV.FundCode;
            historyObj.RateDate = NAV.NAVDate;
            historyObj.Rate = NAV.ValuePerUnit;
            historyObj.Volume = NAV.TotalFundValue;
            historyObj.Source = "NAV Calculation";
            historyObj.Module = "FUND";
            historyObj.Calculated = true;
            // Symbol and RateDate are the key columns, so a second save for the same fund and date
            // targets the same History row.
            primaryKeyList.Add("Symbol");
            primaryKeyList.Add("RateDate");
            var ret = DatabaseHandler.Databases.HistoryBase.UpdateClassObjectToDatabase<History>(historyObj, primaryKeyList, "History", false);
            // A result of 0 is treated as a failed write, and the message carries the database
            // error text.
            if (ret == 0)
                return "NAV rate was not stored to database :" + DatabaseHandler.Databases.HistoryBase.ErrorMessage;

            // The interest and dividend part per unit is stored as a separate History symbol, the
            // fund code plus "-I". It is written only when the part is non-zero.
            if (NAV.InterestDividendPerUnit != 0)
            {
                historyObj.Symbol = NAV.FundCode + "-I"; //Interest and dividend for records in price
                historyObj.Rate = NAV.InterestDividendPerUnit;
                ret = DatabaseHandler.Databases.HistoryBase.UpdateClassObjectToDatabase<History>(historyObj, primaryKeyList, "History", false);
                if (ret == 0)
                    return "NAV interest rate part was not stored to database :" + DatabaseHandler.Databases.HistoryBase.ErrorMessage;
            }

            // Fee records are only written when a fee or deferred tax accrued. The error is
            // returned only if none of the three lists stored anything.
            if (NAV.AdministrationFeeFromLastNAV != 0 || NAV.CustodyFeeFromLastNAV != 0 || NAV.DeferredTaxFromLastNAV != 0)
            {
                historyObj.Symbol = NAV.FundCode + "-I"; //Interest and dividend for records in price
                historyObj.Rate = NAV.InterestDividendPerUnit;
                primaryKeyList = new List<string>();
                primaryKeyList.Add("FundCode");
                primaryKeyList.Add("FeeDate");
                primaryKeyList.Add("FeeCode");
                // All three lists go to one table keyed on fund, date and fee code, so each daily
                // row targets the existing row for that day and fee.
                var ret2 = DatabaseHandler.Databases.FundBase.UpdateListToDatabase<DailyFee>(DailyAdministrationFee, primaryKeyList, "DailyFee");
                var ret3 = DatabaseHandler.Databases.FundBase.UpdateListToDatabase<DailyFee>(DailyCustodyFee, primaryKeyList, "DailyFee");
                var ret4 = DatabaseHandler.Databases.FundBase.UpdateListToDatabase<DailyFee>(DailyDeferredTax, primaryKeyList, "DailyFee");
                // Failure is reported only when the sum of all three results is 0.
                if (ret2 + ret3 + ret4 == 0)
                    return "Fee records was not stored to database :" + DatabaseHandler.Databases.FundBase.ErrorMessage;
            }

            primaryKeyList = new List<string>();
            primaryKeyList.Add("FundCode");
            primaryKeyList.Add("NAVDate");
            // The NAVCalculation row records the current user as adviser.
            NAV.Adviser = SettingsRepository.CurrentUser;
            var ret1 = DatabaseHandler.Databases.FundBase.UpdateClassObjectToDatabase<NAVClass>(NAV,primaryKeyList,"NAVCalculation",false);
            // The error text is read right after the write, so it belongs to this write and not to
            // an earlier one.
            var errorMessage = DatabaseHandler.Databases.FundBase.ErrorMessage;

            if (ret1 > 0)
                return "";
            return errorMessage;
        }

        /// <summary>
        /// Loads the newest stored calculation strictly before navDate into NAV and rebuilds the
        /// display rows. When none exists, NAV becomes a fresh empty NAVClass, so the returned
        /// value is never null.
        /// </summary>
        public NAVClass GetPreviousNAV(string fundCode, DateTime navDate)
        {
            // A stored calculation on navDate itself is excluded, and the newest earlier one comes
            // first.
            var selectSql = "SELECT * FROM NAVCalculation WHERE FundCode = '" + EscapeSql(fundCode) + "' AND NAVDate<" + Parse.ParseToDatabaseDate(navDate) + " ORDER BY NAVDate DESC";
            NAV = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<NAVClass>(selectSql).FirstOrDefault();
            InitializeNAVComponents();

            return NAV;
        }


        /// <summary>
        /// Runs the configured exports for the fund's custodian over the NAV day and returns one
        /// result per export. Callers read ExportOK and ExportMessage on each result.
        /// </summary>
        public List<GeneralExportResult> ExportNAV()
        {
            List<GeneralExportResult> exportResults = new List<GeneralExportResult>();
            string error = "";

            string export1 = FundInfo.ExportToCustodian;
            string exportGroup = "";
            // Only three custodian values map to an export group, named as the value plus "
            // DEPOT". Any other value leaves the group empty, so no exports run and the list comes
            // back empty.
            if (export1 == "DANSKE BANK")
                exportGroup = export1 + " DEPOT";
            else if (export1 == "DNB")
                exportGroup = export1 + " DEPOT";
            else if (export1 == "SEB")
                exportGroup = export1 + " DEPOT";

            if (exportGroup != "")
            {
                GeneralExportRepository genExportRep = new GeneralExportRepository();
                var selecSql = "SELECT * FROM GeneralExportHeader WHERE ExportGroup='" + exportGroup + "'";
                var genExportHeader = DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<GeneralExportHeader>(selecSql);
                foreach (var header in genExportHeader)
                {
                    // The window covers the whole NAV day, from midnight up to one second before
                    // the next midnight.
                    GeneralExportResult ret = genExportRep.RunExport(header.ExportName, NAV.NAVDate, NAV.NAVDate.AddDays(1).AddSeconds(-1), "");
                    exportResults.Add(ret);
                    if (!ret.ExportOK)
                        error += ret.ExportMessage;
                }
            }

            return exportResults;
        }

        /// <summary>
        /// Mails the calculated rates when the fund is set to send them. Returns a success text, an
        /// instruction text when the address or subject is missing, or the mail error. Returns ""
        /// when mailing is switched off for the fund.
        /// </summary>
        public string MailNAV()
        {
            var ret = "";

            if (FundInfo.SendMailToExchange)
            {
                var shortCode = "FUNDUPDATE";
                // A NAV dated before yesterday goes to the address for historical updates. Today's
                // or yesterday's NAV uses the normal update address.
                if (NAV.NAVDate < DateTime.Now.Date.AddDays(-1))
                    shortCode = "FUNDHISTUPDATE";

                // Takes the e-mail of the first Address row with that short code.
                var mailTo = DatabaseHandler.Databases.ServiceBase.GetFieldValue("SELECT TOP 1 EMail FROM Address WHERE ShortCode='" + shortCode + "'", "EMail");
                var subject = FundInfo.MailSubject;
                // With no receiver address or no subject nothing is sent, and the caller gets
                // setup instructions instead.
                if (mailTo == "" || subject == "")
                {
                    ret = "There must be a address in Garrofen-Service with Short Code " + shortCode + ", and the EMail must be set to the receiver of the NAV calculation (fundupdate@oslobors.no for Oslo Stock Exchange for the FUNDUPDATE Short Code, or fundhistupdate@oslobors.no for the FUNDHISTUPDATE Short Code). This mail will be used when sending calculated NAV rates. The Mail Subject in Maintain Fund must be set to the unique ID from the fund mail receiver. This Mail Subject will be set as Subject in the mail. Also CID must be set in Maintain Fund.";
                }
                else
                {
                    // The plain variant is built, with line breaks and angle brackets encoded for
                    // the mail body.
                    var body = OsloBorsMailHTML(false);
                    ret = mailRep.SendMail(mailTo, subject, body);
                    // An empty reply from the mail repository means the mail was sent.
                    if (ret == "")
                        ret = "Calculated NAV mailed to Exchange!";
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds the exchange message from a template by replacing placeholders with NAV and
        /// FundInfo values. The field line layout depends on MappingID, and useHTML chooses between
        /// an HTML body and an encoded plain body.
        /// </summary>
        private string OsloBorsMailHTML(bool useHTML)
        {
            var htmlTxt = "";

            var fieldValues = "";
            // Two mapping IDs add the subscription and redemption rates and a number of null
            // fields. Every other ID sends the NAV rate alone.
            if (FundInfo.MappingID == "SRNEDWE")
            {
                //Extra part for warrant subscription and sale rates
                fieldValues = "<NAVDate>;<FundISIN>;<SubscriptionRate>;<RedemptionRate>;<NAVRate>;&lt;null&gt;;&lt;null&gt;;&lt;null&gt;;&lt;null&gt;;/END;<br>";
            }
            else if (FundInfo.MappingID == "SRNED")
            {
                //Extra part for subscription and sale rates
                fieldValues = "<NAVDate>;<FundISIN>;<SubscriptionRate>;<RedemptionRate>;<NAVRate>;&lt;null&gt;;&lt;null&gt;;/END;<br>";
            }
            else
            {
                //Standard normal (NAV) rate only
                fieldValues = "<NAVDate>;<FundISIN>;<NAVRate>;&lt;null&gt;;&lt;null&gt;;/END;<br>";
            }
            // The HTML variant keeps the tags, and its field line is inserted further down,
            // together with the other placeholders.
            if (useHTML)
            {
                htmlTxt = "<div class='BodyFragment'>\r\n<font size='2'><span style='font-size:11pt'>\r\n" +
                    "<div class='PlainText'>FORMAT-ID=FMT1;<br>\r\n" +
                    "CID=<CID>;<br>\r\n" +
                    "ACTION=UPDATE;<br>\r\n" +
                    "MAPPING-ID=<MappingID>;<br><br>" +
                    "<FieldValues>\r\n" +
                    "<br>\r\n" +
                    "/END-MSG;<br>\r\n" +
                    "</div>\r\n</span>\r\n</font>\r\n</div>";
            }
            else
            {
                htmlTxt = "FORMAT-ID=FMT1;<br>\r\n" +
                    "CID=<CID>;<br>\r\n" +
                    "ACTION=UPDATE;<br>\r\n" +
                    "MAPPING-ID=<MappingID>;<br><br>" +
                    "<FieldValues>\r\n" +
                    "<br>\r\n" +
                    "/END-MSG;<br>";
                // The field line must be inserted before the <br> replacement, so its trailing
                // <br> is encoded as well. Its own placeholders are filled in below.
                htmlTxt = htmlTxt.Replace("<FieldValues>", fieldValues);
                // %0D%0A is the URL-encoded carriage return and line feed.
                htmlTxt = htmlTxt.Replace("<br>", "%0D%0A");
                htmlTxt = htmlTxt.Replace("&lt;", "#60");
                htmlTxt = htmlTxt.Replace("&gt;", "#62");
            }
            // In the plain branch the placeholder is already gone, so this only affects the HTML
            // variant.
            htmlTxt = htmlTxt.Replace("<FieldValues>", fieldValues);
            // Runs after the field line is inserted, so the date and rate placeholders inside it
            // are replaced too.
            htmlTxt = htmlTxt.Replace("<NAVDate>", NAV.NAVDate.ToString("yyyyMMdd"));
            htmlTxt = htmlTxt.Replace("<MappingID>", FundInfo.MappingID);
            htmlTxt = htmlTxt.Replace("<CID>", FundInfo.CID);
            htmlTxt = htmlTxt.Replace("<MailSubject>", FundInfo.MailSubject);
            htmlTxt = htmlTxt.Replace("<FundISIN>", FundInfo.InstituteNumber);
            // The rates are formatted for the database through Parse, not with the
            // culture-dependent ToString alone.
            htmlTxt = htmlTxt.Replace("<NAVRate>", Parse.ParseToDatabaseDecimal(NAV.ValuePerUnit.ToString()));
            htmlTxt = htmlTxt.Replace("<SubscriptionRate>", Parse.ParseToDatabaseDecimal(NAV.SubscriptionRate.ToString()));
            htmlTxt = htmlTxt.Replace("<RedemptionRate>", Parse.ParseToDatabaseDecimal(NAV.RedemptionRate.ToString()));

            return htmlTxt;
        }


        /// <summary>
        /// Replaces FundInfo with the fund record for this code.
        /// </summary>
        private void InitializeFundInfo(string fundCode)
        {
            FundInfo = fundRep.GetFund(fundCode);
        }

        /// <summary>
        /// Values all non-money positions up to navDate and sets the NAV portfolio totals, the
        /// realized result, the accrued bond interest and the net receivable or liability for
        /// unpaid securities. Returns the positions it loaded.
        /// </summary>
        public List<Position> CalculatePortfolio(string fundCode, DateTime navDate)
        {
            decimal marketValue = 0, unrealized = 0, cost = 0, interestAccruedStart = 0, interestAccruedEnd = 0,
                paidInterest = 0, unpaidSecurities = 0, realizedResult;

            var param = new Position();
            param.Investor = fundCode;
            // The income period starts on 1 January of the NAV year.
            var reportStart = new DateTime(navDate.Year, 1, 1);
            if (reportStart > navDate)
                reportStart = new DateTime(navDate.Year, 1, 1);
            param.ReportStartDate = reportStart;
            param.ReportEndDate = navDate;

            Status = "Get positions";
            // Money instruments are left out here, because CalculateCash handles them.
            SecurityPositions = positionRep.GetPositionsList(param, "Instruments.Module<>'Money'", "Transactions.Symbol", false, true,true,false,true,false,true,false);

            UnpaidSecurityTransactions.Clear();
            foreach (var pos in SecurityPositions)
            {
                // Cost includes paid interest, and PortfolioValue subtracts PaidSecurityInterest
                // again, so the interest is not counted twice.
                cost += pos.CostValueBase + pos.InterestPaidBase;
                paidInterest += pos.InterestPaidBase;
                interestAccruedEnd += pos.InterestAccruedEndBase;
                interestAccruedStart += pos.InterestAccruedStartBase;
                marketValue += pos.MarketValueBase;
                unrealized += pos.UnrealizedBase;
                // Only positions with an unpaid amount join the list and the net unpaid total. The
                // total is signed, so buys and sales can offset each other.
                if (pos.UnpaidBase != 0)
                {
                    UnpaidSecurityTransactions.Add(pos);
                    unpaidSecurities += pos.UnpaidBase;
                }
            }

            Status = "Get income transactions";

            decimal realizedInstrument;
            realizedResult = 0;
            realizedInstrument = 0;

            param = new Position();
            param.Investor = fundCode;
            param.ReportStartDate = reportStart;
            param.ReportEndDate = navDate;
            // Realized results come from this year's income transactions, not from the open
            // positions.
            IncomeTransactions = positionRep.GetIncomeTransactions(param, "Instruments.Module<>'Money'", "Transactions.Transnumber");
            foreach (var pos in IncomeTransactions)
            {
                realizedResult += pos.RealizedBase;
                realizedInstrument += pos.InterestPaidBase;
            }
            
            // Each total is rounded once to the fund's amount precision, after summing, so
            // per-position rounding does not add up.
            NAV.CostPrice = decimal.Round(cost, SettingsRepository.FundSetup.AmountPrecision);
            NAV.PaidSecurityInterest = decimal.Round(paidInterest, SettingsRepository.FundSetup.AmountPrecision);
            NAV.UnrealizedResult = decimal.Round(unrealized, SettingsRepository.FundSetup.AmountPrecision);
            NAV.RealizedResult = decimal.Round(realizedResult, SettingsRepository.FundSetup.AmountPrecision);
            NAV.AccruedBondsEnd = decimal.Round(interestAccruedEnd, SettingsRepository.FundSetup.AmountPrecision);
            NAV.AccruedBondsStart = decimal.Round(interestAccruedStart, SettingsRepository.FundSetup.AmountPrecision);
            // Example: cost 1,050 including 50 paid interest, unrealized 200 and accrued 30 give
            // 1,050 − 50 + 200 + 30 = 1,230.
            NAV.PortfolioValue = decimal.Round(NAV.CostPrice - NAV.PaidSecurityInterest + NAV.UnrealizedResult + NAV.AccruedBondsEnd, SettingsRepository.FundSetup.AmountPrecision);

            // Only one of the two fields gets the amount. The other is set to 0.
            NAV.LiabilitiesSecurities = NAV.ReceivableSecurities = 0;
            // The net unpaid sign picks the field. For example, −5,000 gives LiabilitiesSecurities
            // 5,000 and ReceivableSecurities 0.
            if (unpaidSecurities < 0)
                NAV.LiabilitiesSecurities = decimal.Round(-unpaidSecurities, SettingsRepository.FundSetup.AmountPrecision);
            else
                NAV.ReceivableSecurities = decimal.Round(unpaidSecurities, SettingsRepository.FundSetup.AmountPrecision);

            return SecurityPositions;
        }

        /// <summary>
        /// Sets cash, the accrued bank interest split at the last NAV date, and the net unpaid cash
        /// amount. It reads the balances at navDate and adds new accrual for each account from the
        /// last NAV date.
        /// </summary>
        public void CalculateCash(string fundCode, DateTime navDate)
        {
            decimal marketValue = 0, totalInterest = 0, totalAccruedInterest = 0, unpaidCash = 0, instrumentAccruedInterest = 0;

            var param = new Position();
            param.Investor = fundCode;
            param.ReportEndDate = navDate;

            Status = "Get balance list";
            CashPositions = cashRep.GetBalanceList(fundCode, "", navDate, true, false);
            // Stored interest covers the period up to the last NAV date, and fresh accrual covers
            // the period after it.
            var lastNAVDate = GetLastNAVDate(fundCode, navDate);
            var startOfYear = new DateTime(navDate.Year, 1, 1);
            // When the last NAV falls in an earlier year, the stored sum starts on 1 January of
            // that year instead.
            if (startOfYear > lastNAVDate)
                startOfYear = new DateTime(lastNAVDate.Year, 1, 1);

            Status = "Get stored daily interest values";
            // Also refills StoredInterest as a side effect.
            totalAccruedInterest = GetStoredDailyValue(fundCode, startOfYear, lastNAVDate, DailyValueType.Interest, FeeCode.Interest, navDate);

            // A null balance list leaves cash and new accrual at 0, but the stored interest total
            // still counts.
            if (CashPositions != null)
            {
                // Total cash in base currency. It also weights how the stored interest is shared
                // across accounts.
                marketValue = CashPositions.Sum(b => b.MarketValueBase);
                UnpaidCashTransactions.Clear();
                foreach (var pos in CashPositions)
                {
                    // Rows without a symbol are counted in the cash total but get no interest and
                    // no unpaid handling.
                    if (pos.Symbol != null)
                    {
                        Status = "Get accrued interest for " + pos.Symbol;
                        // Expects at least one row back; element 0 carries the accrual in the
                        // account's currency.
                        var accrPos = cashRep.AccruedInterest("", pos.Symbol, lastNAVDate, navDate);
                        instrumentAccruedInterest = accrPos[0].InterestAccruedEndInstrument; //currency amount
                        // Each account's share of stored interest follows its share of market
                        // value. For example, 1,000 stored and 250,000 of 1,000,000 gives 250,
                        // plus the account's new accrual.
                        pos.InterestAccruedEndInstrument = (marketValue == 0 ? 0 : totalAccruedInterest * pos.MarketValueBase / marketValue) + accrPos[0].InterestAccruedEndInstrument; //Extra added lines older transactions
                        // A missing rate becomes 0, so that account adds no base-currency accrual.
                        var navDateRate = histRep.GetHistoricRate(pos.CurrencyCode, navDate, true).GetValueOrDefault();
                        pos.InterestAccruedEndBase = pos.InterestAccruedEndInstrument * navDateRate; //At NAV date is used
                        // Only the new accrual since the last NAV date goes into the from-last-NAV
                        // total, converted at the navDate rate.
                        totalInterest += instrumentAccruedInterest * navDateRate;
                        if (pos.UnpaidBase != 0)
                        {
                            UnpaidCashTransactions.Add(pos);
                            unpaidCash += pos.UnpaidBase;
                        }
                    }
                }
            }
            // Cash, both accrual totals and the net unpaid cash are rounded here. The same
            // zero-then-sign rule as for securities splits the unpaid amount.
            NAV.Cash = decimal.Round(marketValue, SettingsRepository.FundSetup.AmountPrecision);
            NAV.AccruedMoneyToLastNAV = decimal.Round(totalAccruedInterest, SettingsRepository.FundSetup.AmountPrecision);
            NAV.AccruedMoneyFromLastNAV = decimal.Round(totalInterest, SettingsRepository.FundSetup.AmountPrecision);
            NAV.LiabilitiesCash = NAV.ReceivableCash = 0;
            if (unpaidCash < 0)
                NAV.LiabilitiesCash = decimal.Round(-unpaidCash, SettingsRepository.FundSetup.AmountPrecision);
            else
                NAV.ReceivableCash = decimal.Round(unpaidCash, SettingsRepository.FundSetup.AmountPrecision);
        }

        /// <summary>
        /// Derives four groups of values from shareholder and fund transactions: unpaid amounts on
        /// each side, this year's charges and interest, and this year's capitalized amounts by
        /// payment type. Each group resets and fills its NAV fields only when its query returns a
        /// list.
        /// </summary>
        public void CalculateFund(string fundCode, DateTime navDate)
        {
            decimal paidSubscriptionCharge, unpaidFund,
                capitalizedAdminFee, capitalizedCost, capitalizedFund, capitalizedInterest, paidInterest, capitalizedTax, capitalizedDividend;
            unpaidFund = 0;
            paidInterest = 0;
            string sql;

            // 3. Unpaid shareholder transactions + 7. Settled shareholder subscriptions
            sql = "FundCode = '" + EscapeSql(fundCode) + "' AND DealDate<= " + Parse.ParseToDatabaseDate(navDate) + " AND SettlementDate> " + Parse.ParseToDatabaseDate(navDate);
            Status = "Get unpaid shareholder transactions";
            var list = shareHolderTransRep.GetTransactions(sql);
            // When the query returns null, the receivable and liability fields keep their earlier
            // values, which may come from a previous pass.
            if (list != null)
            {
                UnpaidShareholderTransactions.Clear();
                foreach (var item in list)
                {
                    if (item.TotalAmount != 0)
                    {
                        var sign = 1;
                        // Sales count as amounts owed by the fund, and every other type counts as
                        // owed to it.
                        if (item.TransType == TransTypes.SELL)
                            sign = -1;
                        UnpaidShareholderTransactions.Add(item);
                        unpaidFund += item.TotalAmount.GetValueOrDefault() * sign;
                    }
                }
                // Both fields are zeroed first, so only the side matching the net sign holds an
                // amount.
                NAV.LiabilitiesShareholder = NAV.ReceivableShareholder = 0;
                if (unpaidFund < 0)
                    NAV.LiabilitiesShareholder = decimal.Round(-unpaidFund, SettingsRepository.FundSetup.AmountPrecision);
                else
                    NAV.ReceivableShareholder = decimal.Round(unpaidFund, SettingsRepository.FundSetup.AmountPrecision);
            }

            // 4. Unpaid fund transactions + 8. Settled fund transactions that is transactions for shareholder to the fund like settlement to the fund
            unpaidFund = 0;
            // Same deal-before, settle-after window as section 3, applied to fund transactions,
            // whose amounts already carry their sign.
            sql = "FundCode = '" + EscapeSql(fundCode) + "' AND DealDate<= " + Parse.ParseToDatabaseDate(navDate) + " AND SettlementDate> " + Parse.ParseToDatabaseDate(navDate);
            Status = "Get Receivable/liabilities from fund transactions";
            var listFundTrans = fundTransRep.GetTransactions(sql);
            if (listFundTrans != null)
            {
                UnpaidFundTransactions.Clear();
                foreach (var item in listFundTrans)
                {
                    if (item.Amount != 0)
                    {
                        UnpaidFundTransactions.Add(item);
                        unpaidFund += item.Amount;
                    }
                }
                NAV.LiabilitiesFund = NAV.ReceivableFund = 0;
                if (unpaidFund < 0)
                    NAV.LiabilitiesFund = decimal.Round(-unpaidFund, SettingsRepository.FundSetup.AmountPrecision);
                else
                    NAV.ReceivableFund = decimal.Round(unpaidFund, SettingsRepository.FundSetup.AmountPrecision);
            }

            // 5. Paid fund charge etc from shareholder transactions
            paidSubscriptionCharge = 0;
            paidInterest = 0;
            // Merged transactions are dated by OriginalBuyDate and all others by DealDate. Both
            // must fall between 1 January and navDate of the NAV year.
            sql = "FundCode = '" + EscapeSql(fundCode) + "' AND ((HeritageType = 'Merging' AND OriginalBuyDate<= " + Parse.ParseToDatabaseDate(navDate) + " AND OriginalBuyDate>= "+Parse.ParseToDatabaseDate(new DateTime(navDate.Year, 1, 1)) + ") OR (COALESCE(HeritageType,'')<>'Merging' AND DealDate<= " + Parse.ParseToDatabaseDate(navDate) + " AND DealDate>= " + Parse.ParseToDatabaseDate(new DateTime(navDate.Year, 1, 1))+"))";
            Status = "Get paid charge and interest paid from shareholder transactions";
            var listShareholderTrans = shareHolderTransRep.GetTransactions(sql);
            if (listShareholderTrans != null)
            {
                ShareholderTransactions.Clear();
                foreach (var item in listShareholderTrans)
                {
                    ShareholderTransactions.Add(item);
                    // A null Cost also passes this test, because null is not equal to 0. The
                    // charges then count through GetValueOrDefault.
                    if (item.Cost != 0)
                    {
                        if (SettingsRepository.FundSetup.IncludeManagementFee)
                            paidSubscriptionCharge += item.ManagementCharge.GetValueOrDefault();
                        if (SettingsRepository.FundSetup.IncludeDealerFee)
                            paidSubscriptionCharge += item.DealerCharge.GetValueOrDefault();
                        if (SettingsRepository.FundSetup.IncludeFundFee)
                            paidSubscriptionCharge += item.FundCharge.GetValueOrDefault();
                    }
                    // Interest included in buys adds to the total, and for any other type it is
                    // subtracted.
                    if (item.IncInterest != 0)
                    {
                        if (item.TransType == "BUY")
                            paidInterest += item.IncInterest.GetValueOrDefault();
                        else
                            paidInterest -= item.IncInterest.GetValueOrDefault();
                    }
                }
                NAV.SubscriptionChargeThisYear = decimal.Round(paidSubscriptionCharge, SettingsRepository.FundSetup.AmountPrecision);
                NAV.PaidShareholderInterest = decimal.Round(paidInterest, SettingsRepository.FundSetup.AmountPrecision);
            }

            // 6. Paid capitalized charge etc from fund transactions
            capitalizedDividend = 0;
            paidSubscriptionCharge = 0;
            capitalizedInterest = 0;
            capitalizedAdminFee = 0;
            capitalizedCost = 0;
            capitalizedFund = 0;
            capitalizedTax = 0;
            sql = "FundCode = '" + EscapeSql(fundCode) + "' AND DealDate<= " + Parse.ParseToDatabaseDate(navDate) + " AND DealDate>= " + Parse.ParseToDatabaseDate(new DateTime(navDate.Year, 1, 1));
            Status = "Get capitalized charge, interest and dividend from fund transactions";
            var listFundTransCharge = fundTransRep.GetTransactions(sql);
            if (listFundTransCharge != null)
            {
                FundTransactions.Clear();
                foreach (var item in listFundTransCharge)
                {
                    FundTransactions.Add(item);
                    // Each non-zero amount is also checked against the other payment-type tests
                    // below, so it can land in one category total and in the overall total.
                    if (item.Amount != 0 && (item.PaymentType == PaymenType.ManagementFee || item.PaymentType == PaymenType.DealerFee))
                        paidSubscriptionCharge += item.Amount;
                    if (item.Amount != 0 && item.PaymentType == PaymenType.AdministrationFee)
                        capitalizedAdminFee += item.Amount;
                    if (item.Amount != 0 && item.PaymentType == PaymenType.InterestPayment)
                        capitalizedInterest += item.Amount;
                    if (item.Amount != 0 && item.PaymentType == PaymenType.BankInterest)
                        capitalizedFund += item.Amount;
                    // Various payments count as capitalized cost, except those with that
                    // particular description.
                    if (item.Amount != 0 && item.PaymentType == PaymenType.VariousPayment && item.Decription != "Skatteposisjon")
                        capitalizedCost += item.Amount;
                    if (item.Amount != 0 && item.PaymentType == PaymenType.TaxPayment)
                        capitalizedTax += item.Amount;
                    // Sums every non-zero amount of any payment type into the yearly total stored
                    // in TotalFundTransAmountBaseThisYear.
                    if (item.Amount != 0)
                        capitalizedDividend += item.Amount;
                }
                NAV.CapitalizedFundFee = decimal.Round(paidSubscriptionCharge, SettingsRepository.FundSetup.AmountPrecision);
                NAV.CapitalizedFundInterest = decimal.Round(capitalizedInterest, SettingsRepository.FundSetup.AmountPrecision);
                NAV.CapitalizedBankInterest = decimal.Round(capitalizedFund, SettingsRepository.FundSetup.AmountPrecision);
                NAV.CapitalizedCost = decimal.Round(capitalizedCost, SettingsRepository.FundSetup.AmountPrecision);
                NAV.CapitalizedAdminFee = decimal.Round(capitalizedAdminFee, SettingsRepository.FundSetup.AmountPrecision);
                NAV.CapitalizedTax = decimal.Round(capitalizedTax, SettingsRepository.FundSetup.AmountPrecision);
                NAV.TotalFundTransAmountBaseThisYear = decimal.Round(capitalizedDividend, SettingsRepository.FundSetup.AmountPrecision);
            }
        }

        /// <summary>
        /// Subtracts the fees and tax stored since 1 January from TotalFundValue, accrues new
        /// administration and custody fees from the start date to navDate, and computes deferred
        /// tax. It then subtracts the new accruals too.
        /// </summary>
        public void CalculateDailyValues(string fundCode, DateTime? fromDate, DateTime navDate)
        {
            decimal value;
            value = 0;
            decimal totalOfAllDays = 0;

            // A null fromDate means the last NAV date. Later passes give yesterday instead.
            var lastNAVDate = fromDate ?? GetLastNAVDate(fundCode, navDate);
            var startOfYear = new DateTime(lastNAVDate.Year, 1, 1);
            if (startOfYear > lastNAVDate)
                startOfYear = new DateTime(lastNAVDate.Year, 1, 1);

            //Administration fee
            Status = "Get previous calculated administration fee this year";
            // The stored sum runs from 1 January up to and including the start date. Every stored
            // amount lowers the fund value before the new fees are computed on it.
            value = GetStoredDailyValue(fundCode, startOfYear, lastNAVDate, DailyValueType.Fee, FeeCode.AdministrationFee, navDate);
            NAV.TotalFundValue = NAV.TotalFundValue - value;
            NAV.AdministrationFeeToLastNAV = decimal.Round(value, SettingsRepository.FundSetup.AmountPrecision);

            //Custody fee
            Status = "Get previous calculated custody fee this year";
            value = GetStoredDailyValue(fundCode, startOfYear, lastNAVDate, DailyValueType.Fee, FeeCode.CustodyFee, navDate);
            NAV.TotalFundValue = NAV.TotalFundValue - value;
            NAV.CustodyFeeToLastNAV = decimal.Round(value, SettingsRepository.FundSetup.AmountPrecision);

            //Tax
            Status = "Get previous calculated deferred tax this year";
            value = GetStoredDailyValue(fundCode, startOfYear, lastNAVDate, DailyValueType.Fee, FeeCode.DeferredTax, navDate);
            NAV.TotalFundValue = NAV.TotalFundValue - value;
            NAV.DeferredTaxToLastNAV = decimal.Round(value, SettingsRepository.FundSetup.AmountPrecision);

            // AdministrationFeeFromLastNAV is the sum of the daily list, not the return value. In
            // the one-day case the list still holds the earlier days, so the sum covers the whole
            // period.
            if (SettingsRepository.FundSetup.CalculateManagementFee)
            {
                var managementFee = FundInfo.BrokerageYear.GetValueOrDefault();
                totalOfAllDays = 0;
                Status = "Get accrued administration fee from last NAV";
                // With a zero yearly percent the list is emptied, so the accrued fee becomes 0.
                if (managementFee != 0)
                    totalOfAllDays = GetCalculatedDailyValue(fundCode, lastNAVDate, navDate, FeeCode.AdministrationFee, managementFee, NAV.TotalFundValue);
                else
                    DailyAdministrationFee.Clear();
                NAV.AdministrationFeeFromLastNAV = decimal.Round(DailyAdministrationFee.Sum(a=>a.Amount), SettingsRepository.FundSetup.AmountPrecision);
            }

            if (SettingsRepository.FundSetup.CalculateCustodyFee)
            {
                var custodyFee = FundInfo.CustodyFeeYear.GetValueOrDefault();
                totalOfAllDays = 0;
                Status = "Get accrued custody fee from last NAV";
                if (custodyFee != 0)
                    totalOfAllDays = GetCalculatedDailyValue(fundCode, lastNAVDate, navDate, FeeCode.CustodyFee, custodyFee, NAV.TotalFundValue);
                else
                    DailyCustodyFee.Clear();
                NAV.CustodyFeeFromLastNAV = decimal.Round(DailyCustodyFee.Sum(a => a.Amount), SettingsRepository.FundSetup.AmountPrecision);
            }

            // Runs after both fee accruals, because the tax base uses
            // AdministrationFeeFromLastNAV.
            if (FundInfo.DeferredTax)
            {
                Status = "Get accrued deferred tax from last NAV";
                // Returns the accumulated total, meaning stored tax plus this period.
                // DeferredTaxFromLastNAV gets only the change.
                totalOfAllDays = CalculateDeferredTax(fundCode, navDate);

                var dailyTax = new DailyFee();
                DailyDeferredTax.Clear();
                dailyTax.FundCode = fundCode;
                dailyTax.FeeDate = navDate;
                dailyTax.FeeCode = FeeCode.DeferredTax;
                // A single row for navDate holds the accumulated total, not a daily increment.
                dailyTax.Amount = totalOfAllDays;

                dailyTax.NumberOfUnits = GetTotalHoldings(fundCode, "", "", navDate);
                DailyDeferredTax.Add(dailyTax);
            }

            Status = "Update total fund value";
            // Only the accruals since the last NAV are subtracted here, because the stored amounts
            // were already subtracted above.
            NAV.TotalFundValue = NAV.TotalFundValue - NAV.AdministrationFeeFromLastNAV
                - NAV.CustodyFeeFromLastNAV - NAV.DeferredTaxFromLastNAV;
        }

        /// <summary>
        /// Computes the tax due on the year's result, less the tax already stored, and records the
        /// change in DeferredTaxFromLastNAV. Example: result 100,000, carryforward −20,000, 22
        /// percent: 80,000 × 0.22 = 17,600, less 15,000 stored gives 2,600, and 17,600 is returned.
        /// </summary>
        public decimal CalculateDeferredTax(string fundCode, DateTime navDate)
        {
            Status = "Calculate deferred tax value";
            decimal taxValue;
            // The taxable result of the year: realized and unrealized results, paid interest and
            // capitalized costs, less administration fees and the accrued bond interest at year
            // start.
            var preResult = -NAV.AccruedBondsStart
                + NAV.RealizedResult + NAV.PaidSecurityInterest
                + NAV.CapitalizedCost + NAV.CapitalizedAdminFee
                - NAV.AdministrationFeeToLastNAV - NAV.AdministrationFeeFromLastNAV
                + NAV.UnrealizedResult;

            //Calculate tax deduction based on result above
            taxValue = (preResult + FundInfo.LossCarryforward.GetValueOrDefault())
                * FundInfo.TaxOnProfitPercent.GetValueOrDefault() / 100
               - NAV.DeferredTaxToLastNAV;

            // The accumulated deferred tax is kept at zero or above. If the stored amount plus
            // this period would go negative, taxValue is turned into the amount that brings the
            // total exactly to zero.
            if (NAV.DeferredTaxToLastNAV + taxValue < 0)
            {
                // For example, 3,000 stored with −5,000 computed becomes −3,000, which leaves 0 in
                // total.
                taxValue = -NAV.DeferredTaxToLastNAV;
            }

            NAV.DeferredTaxFromLastNAV = decimal.Round(taxValue, SettingsRepository.FundSetup.AmountPrecision);

            // The return is the accumulated total, not the change stored just above.
            return NAV.DeferredTaxToLastNAV + decimal.Round(taxValue, SettingsRepository.FundSetup.AmountPrecision);
        }

        /// <summary>
        /// Sums the interest and dividend earned this year and divides it by the units to get the
        /// part per unit. UpdateTransactionsToday puts that figure on each transaction in the next
        /// pass, and SaveNAV stores it. It has no await, so it runs to completion before returning.
        /// </summary>
        public async Task<decimal> CalculateFundInterest(string fundCode, DateTime navDate)
        {
            Status = "Calculate fund interest";
            DateTime lastNAVDate = GetLastNAVDate(fundCode, navDate);
            var startOfYear = new DateTime(navDate.Year, 1, 1);
            decimal totRealizedBase, totRealizedInstrument, valueChangeInterest, interest;
            totRealizedBase = 0;
            totRealizedInstrument = 0;
            var param = new Position();
            // The change in accrued bond interest over the year is the starting point.
            valueChangeInterest = NAV.AccruedBondsEnd - NAV.AccruedBondsStart;
            interest = 0;
            param.Investor = fundCode;
            param.ReportStartDate = startOfYear;
            // Income transactions are read only up to the last NAV date, unlike
            // CalculatePortfolio, which reads up to navDate.
            param.ReportEndDate = lastNAVDate;

            Status = "Get income transactions for fund interest";
            IncomeTransactions = positionRep.GetIncomeTransactions(param, "Instruments.Module<>'Money'", "Transactions.Transnumber");
            
            foreach (var pos in IncomeTransactions)
            {
                totRealizedBase += pos.RealizedBase;
                totRealizedInstrument += pos.RealizedInstrument;
                // Together with the branch below, a Sale adds InterestPaidBase twice and any other
                // type nets it to zero.
                valueChangeInterest += pos.DividendAndInterestBase + pos.InterestPaidBase;
                if (pos.Type == TransTypes.Sale)
                    valueChangeInterest += pos.InterestPaidBase;
                else
                    valueChangeInterest -= pos.InterestPaidBase;
            }
            
            // Adds bank accrual on both sides of the last NAV, shareholder-paid interest and all
            // fund transactions this year. Takes out capitalized interest and administration fees,
            // and adds realized results.
            interest = valueChangeInterest + NAV.AccruedMoneyToLastNAV + NAV.AccruedMoneyFromLastNAV
                + NAV.PaidShareholderInterest + NAV.TotalFundTransAmountBaseThisYear
                - NAV.CapitalizedFundInterest - NAV.AdministrationFeeToLastNAV - NAV.AdministrationFeeFromLastNAV
                + totRealizedBase;
            NAV.IncludedNAVInterest = decimal.Round(interest, SettingsRepository.FundSetup.AmountPrecision);

            // Units are loaded here only if CalculateUnitsAndRate has not set them yet.
            if (NAV.NumberOfUnits == 0)
                NAV.NumberOfUnits = decimal.Round(GetTotalHoldings(fundCode, "", "", navDate), (int)(FundInfo.DecimalPart ?? 6));
            // Zero units give zero per unit, so there is no division by zero.
            if (NAV.NumberOfUnits != 0)
                NAV.InterestDividendPerUnit = decimal.Round(NAV.IncludedNAVInterest / NAV.NumberOfUnits, SettingsRepository.FundSetup.AmountPrecision);
            else
                NAV.InterestDividendPerUnit = 0;
            return NAV.IncludedNAVInterest;
        }

        /// <summary>
        /// Finds the previous NAV date through a chain of sources. Each fallback runs only if the
        /// date so far is from 1990 or earlier, or is not before navDate. The chain tries the
        /// fund's rate date, the newest NAVCalculation row, the newest History rate and then the
        /// fund's open date. The last source is not checked.
        /// </summary>
        public DateTime GetLastNAVDate(string fundCode, DateTime navDate)
        {
            Status = "Get last NAV date";
            DateTime lastDate;

            lastDate = Parse.ParseDate(DatabaseHandler.Databases.FundBase.GetFieldValue("SELECT RateDate AS PrevDate FROM Funds WHERE ShortCode = '" + EscapeSql(fundCode) + "'", "PrevDate"), "mm.DD.yyyy");
            if (lastDate.Year <= 1990 || lastDate >= navDate)
                lastDate = Parse.ParseDate(DatabaseHandler.Databases.FundBase.GetFieldValue("SELECT Max(NAVDate) AS PrevDate FROM NAVCalculation WHERE FundCode = '" + EscapeSql(fundCode) + "' AND NAVDate<" + Parse.ParseToDatabaseDate(navDate), "PrevDate"), "mm.DD.yyyy");
            if (lastDate.Year <= 1990 || lastDate >= navDate)
                lastDate = Parse.ParseDate(DatabaseHandler.Databases.FundBase.GetFieldValue("SELECT Max(RateDate) AS PrevDate FROM History WHERE Symbol = '" + EscapeSql(fundCode) + "' AND RateDate<" + Parse.ParseToDatabaseDate(navDate), "PrevDate"), "mm.DD.yyyy");
            if (lastDate.Year <= 1990 || lastDate >= navDate)
                lastDate = Parse.ParseDate(DatabaseHandler.Databases.FundBase.GetFieldValue("SELECT OpenDate AS PrevDate FROM Funds WHERE ShortCode = '" + EscapeSql(fundCode) + "'", "PrevDate"), "mm.DD.yyyy");
            return lastDate;
        }

        /// <summary>
        /// Returns the sum of stored daily interest or fee amounts from fromDate to toDate, both
        /// inclusive, and loads the matching rows into the stored list. Any other valueType returns
        /// 0 and loads nothing.
        /// </summary>
        public decimal GetStoredDailyValue(string fundCode, DateTime fromDate, DateTime toDate, string valueType, string feeCode,DateTime navDate)
        {
            Status = "Get stored daily value for " + valueType;

            decimal value;
            value = 0;

            if (valueType == DailyValueType.Interest)
            {
                // Interest is converted to base currency in SQL, at the rate for navDate and
                // divided by the currency's divisor, so every stored day uses one rate.
                var instrumentCurrency = "Sum(InterestAmount*dbo.fn_HistoricRate (CurrencyCode," + Parse.ParseToDatabaseDate(navDate) + ",'')/dbo.fn_CurrencyDivide (CurrencyCode)) As InterestAmountBase,Min(dbo.fn_HistoricRate (CurrencyCode," + Parse.ParseToDatabaseDate(navDate) + ",'')) As MarketCurrencyRate";
                var totalInterest = "SELECT " + instrumentCurrency + " FROM DailyInterest WHERE FundCode = '" +
                                EscapeSql(fundCode) + "' AND InterestDate>=" + Parse.ParseToDatabaseDate(fromDate) +
                                " AND InterestDate<=" + Parse.ParseToDatabaseDate(toDate);
                // The first query gives the single summed value.
                value = Parse.ToDecimal(DatabaseHandler.Databases.FundBase.GetFieldValue(totalInterest, "InterestAmountBase"));

                // Reuses the same query for the detail rows: the aggregate columns become "*" plus
                // the same expressions without Sum and Min, ordered by date.
                totalInterest = totalInterest.Replace(instrumentCurrency, "*," + instrumentCurrency.Replace("Sum", "").Replace("Min", "")) + " ORDER BY InterestDate";
                StoredInterest = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<DailyInterest>(totalInterest);
            }
            else if (valueType == DailyValueType.Fee)
            {
                // Fee rows are filtered by fund, fee code and an inclusive date range.
                var totalFee = "SELECT Sum(Amount) TotAmount FROM DailyFee WHERE FundCode = '" + EscapeSql(fundCode) + "' AND FeeCode = '" + EscapeSql(feeCode) + "' AND FeeDate>=" + Parse.ParseToDatabaseDate(fromDate) + " AND FeeDate<=" + Parse.ParseToDatabaseDate(toDate);
                value = Parse.ToDecimal(DatabaseHandler.Databases.FundBase.GetFieldValue(totalFee, "TotAmount"));
                // The same filter without the sum returns the rows, ordered by FeeDate.
                totalFee = totalFee.Replace("Sum(Amount) TotAmount", "*") + " ORDER BY FeeDate";

                // Only the list for the requested fee code is replaced, and the other two keep
                // their earlier rows.
                if (feeCode == FeeCode.AdministrationFee)
                    StoredAdministrationFee = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<DailyFee>(totalFee);
                else if (feeCode == FeeCode.CustodyFee)
                    StoredCustodyFee = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<DailyFee>(totalFee);
                else if (feeCode == FeeCode.DeferredTax)
                    StoredDeferredTax = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<DailyFee>(totalFee);
            }
            return value;
        }

        /// <summary>
        /// Accrues a daily fee for each day after fromDate up to toDate, compounding by taking each
        /// day's fee off the base for the next day. Returns the total; the rows go into the list
        /// for the fee type. A deferred-tax code changes no list.
        /// </summary>
        public decimal GetCalculatedDailyValue(string fundCode, DateTime fromDate, DateTime toDate, string feeType, decimal feePercent, decimal totalFundValue)
        {
            decimal valueBase;
            valueBase = 0;

            decimal feeValue;
            feeValue = 0;

            // Set 31 Desember last year for deffered tax to avold backtest to begining of year and miss any changes to fund total value and deferred tax
            var dynamicDeadline = new DateTime(toDate.Year - 1, 12, 31);
            // The start never lies before 31 December of the year before toDate, so accrual begins
            // no earlier than 1 January of toDate's year.
            if (dynamicDeadline > fromDate)
                fromDate = dynamicDeadline;

            DateTime nextDate;
            var days = toDate.Subtract(fromDate);
            // A start after toDate returns 0 and leaves the lists as they were.
            if (days.Days < 0)
                return 0;

            nextDate = fromDate.AddDays(1);

            // For a one-day span only toDate's row is replaced and earlier days stay. Any longer
            // span starts a new list.
            if (feeType == FeeCode.AdministrationFee)
            {
                if (fromDate == toDate.AddDays(-1)) //One day only
                    DailyAdministrationFee.RemoveAll(d => d.FeeDate == toDate); //Delete for that day
                else
                    DailyAdministrationFee.Clear();
            }
            else if (feeType == FeeCode.CustodyFee)
            {
                if (fromDate == toDate.AddDays(-1)) //One day only
                    DailyCustodyFee.RemoveAll(d => d.FeeDate == toDate); //Delete for that day
                else
                    DailyCustodyFee.Clear();
            }
            // No TaxCalculation daily deletion now. Only before unique calculationse

            while (nextDate <= toDate)
            {
                // Leap years use 366 days, so the daily rate follows the calendar year of each
                // day.
                var daysInYear = GetDaysInYear(nextDate);
                // Example: 1,000,000 at 1 percent over 365 days gives 27.397, rounded to 27.40 at
                // two decimals. The next day's base is 999,972.60.
                feeValue = decimal.Round(totalFundValue * feePercent / 100 / daysInYear * 1, SettingsRepository.FundSetup.AmountPrecision);
                var daily = new DailyFee();
                daily.FundCode = fundCode;
                daily.FeeDate = nextDate;
                daily.FeeCode = feeType;
                daily.Amount = feeValue;
                // Units are taken at toDate for every day's row, not at that day's own date.
                daily.NumberOfUnits = GetTotalHoldings(fundCode, "", "", toDate);
                if (daily.NumberOfUnits != 0)
                    daily.AmountPerUnit = daily.Amount / daily.NumberOfUnits;
                if (feeType == FeeCode.AdministrationFee)
                    DailyAdministrationFee.Add(daily);
                else if (feeType == FeeCode.CustodyFee)
                    DailyCustodyFee.Add(daily);
                // Lowering the base makes each day's fee apply to the value left after earlier
                // days' fees.
                totalFundValue = totalFundValue - feeValue;
                valueBase += feeValue;
                nextDate = nextDate.AddDays(1);
            }

            return valueBase;
        }

        /// <summary>
        /// Sets the unit count at navDate, the value per unit and the subscription and redemption
        /// rates. A null DecimalPart falls back to 6 places, and a null DecimalRate to 4.
        /// </summary>
        private void CalculateUnitsAndRate(string fundCode, DateTime navDate)
        {
            var multi = 1;
            var divider = 100;
            Status = "Calculate units and rate";
            // Units are rounded to the fund's unit precision before the division, so the rate uses
            // the same count as the reports.
            NAV.NumberOfUnits = decimal.Round(GetTotalHoldings(fundCode, "", "", navDate), (int)(FundInfo.DecimalPart ?? 6));
            // Example: 1,000,000 over 10,000 units gives 100.0000. Zero units set the rate to 0
            // and avoid a division by zero.
            if (NAV.NumberOfUnits != 0)
                NAV.ValuePerUnit = decimal.Round(NAV.TotalFundValue / NAV.NumberOfUnits, (int)(FundInfo.DecimalRate ?? 4));
            else
                NAV.ValuePerUnit = 0;
            // Subscription adds the entry charge percent and redemption subtracts the exit
            // percent. Example: 100.0000 * (1 + 2/100) = 102.0000. A null BrokerageNew or
            // BrokerageOut counts as 0, so the rate is the plain unit value.
            NAV.SubscriptionRate = decimal.Round(NAV.ValuePerUnit * (multi + FundInfo.BrokerageNew.GetValueOrDefault() / divider), (int)(FundInfo.DecimalRate ?? 4));
            // Example: 100.0000 × (1 − 0.5/100) gives 99.5000.
            NAV.RedemptionRate = decimal.Round(NAV.ValuePerUnit * (multi - FundInfo.BrokerageOut.GetValueOrDefault() / divider), (int)(FundInfo.DecimalRate ?? 4));
        }

        /// <summary>
        /// Checks the day before 1 March of the given year. When that day is the 29th, the year is
        /// a leap year with 366 days.
        /// </summary>
        private int GetDaysInYear(DateTime calcDate)
        {
            Status = "Get days in year";
            DateTime testDate;
            testDate = new DateTime(calcDate.Year, 3, 1);
            testDate = testDate.Subtract(new TimeSpan(1,0,0,0)); //Substract one day
            testDate = testDate.Date;
            if (testDate.Day == 29)
                return 366; //Leap year
            return 365; // normal
        }

        /// <summary>
        /// Returns the net units of a fund up to holdingDate. BUY rows add their units and every
        /// other type subtracts them, with optional investor and portfolio filters. It also refills
        /// ShareholderPositions.
        /// </summary>
        private decimal GetTotalHoldings(string fundCode, string investorCode, string portfolioCode, DateTime holdingDate)
        {
            Status = "Get total holdings";

            string sql = "FundCode='" + EscapeSql(fundCode) + "'";
            if (!string.IsNullOrEmpty(investorCode))
                sql += " AND Investor='" + EscapeSql(investorCode) + "'";
            if (!string.IsNullOrEmpty(portfolioCode))
                sql += " AND Portfolio='" + EscapeSql(portfolioCode) + "'";
            sql += " AND DealDate<=" + Parse.ParseToDatabaseDate(holdingDate);

            // A fund with no matching rows gives a null sum, which comes back as 0.
            string totasset = "SELECT Sum(CASE WHEN TransType = 'BUY' THEN UnitNumber ELSE -UnitNumber END) Asset FROM Transactions WHERE " + sql;

            decimal? totalValue = Parse.ToDecimal(DatabaseHandler.Databases.FundBase.GetFieldValue(totasset, "Asset"));
            // Same filter, grouped per investor and portfolio, with the investor's name from the
            // first matching Address row.
            totasset = totasset.Replace("SELECT ", "SELECT FundCode,Investor,(SELECT TOP 1 Name FROM Address WHERE ShortCode=Transactions.Investor) InvestorName,Portfolio,") + " GROUP BY FundCode,Investor,Portfolio";
            ShareholderPositions = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<Position>(totasset);
            return totalValue ?? 0;
        }

        //Update transactions with current rate
        public bool UpdateTransactionsToday(string fundCode, DateTime navDate, decimal newNAVRate, decimal newNAVInterest)
        {
            decimal cost;
            cost = 0;
            decimal value;
            value = 0;
            
            // Reprices each shareholder transaction dealt on navDate at the new rate, saves it by
            // Transnumber and updates its linked money entry. Always returns true.
            Status = "Update transactions today, get transactions";
            string sql = "FundCode = '" + EscapeSql(fundCode) + "' AND DealDate= " + Parse.ParseToDatabaseDate(navDate);
            var list = shareHolderTransRep.GetTransactions(sql);
            int signCost;
            if (list != null)
            {
                foreach (var item in list)
                {
                    Status = "Update transactions today, update transaction with transnumber " + item.Transnumber;

                    // The amounts from before repricing are kept, because the proportional scaling
                    // below needs them.
                    cost = item.Cost ?? 0;
                    value = item.Value ?? 0;

                    // BUY gives +1 and every other type −1. This sign is used only in the
                    // Correction formula.
                    if (item.TransType == TransTypes.BUY)
                        signCost = 1;
                    else
                        signCost = -1;

                    //Update shareholder transactions
                    item.Rate = newNAVRate;
                    // Without fixed units, the value is kept and the units are recomputed. The
                    // cost and total amount stay as they were.
                    if (!item.FixedUnits)
                    {
                        // A null rate divides by 0.000001 instead. A zero value gives zero units.
                        if (item.Value.GetValueOrDefault() != 0)
                            item.UnitNumber = decimal.Round(item.Value.GetValueOrDefault() / (item.Rate ?? 0.000001m), (int)(FundInfo.DecimalPart ?? 6));
                        else
                            item.UnitNumber = 0;
                    }
                    else
                    {
                        // With fixed units, the value follows the rate. Example: 10 units at 100
                        // give 1,000.
                        item.Value = decimal.Round((item.UnitNumber ?? 0) * (item.Rate ?? 0), 2);
                        // Charges scale with the value. Example: old value 980 and cost 19.60
                        // become 1,000/980 × 19.60 = 20.00. An old value of zero skips the
                        // scaling.
                        if (!item.FixedCost && value != 0)
                        {
                            item.Cost = decimal.Round((item.Value ?? 0) / value * (item.Cost ?? 0), 2);
                            item.ManagementCharge = decimal.Round((item.Value ?? 0) / value * (item.ManagementCharge ?? 0), 2);
                            item.FundCharge = decimal.Round((item.Value ?? 0) / value * (item.FundCharge ?? 0), 2);
                        }

                        // The total follows the value. A BUY of 1,000 with cost 20 and bank cost 0
                        // totals 1,020, and a SELL would total 980.
                        if (!item.FixedAmount)
                        {
                            item.TotalAmount = item.Value;
                            if (item.TransType == TransTypes.SELL)
                                item.TotalAmount = decimal.Round((item.TotalAmount ?? 0) - (item.Cost ?? 0) - (item.BankCost ?? 0), 2);
                            else
                                item.TotalAmount = decimal.Round((item.TotalAmount ?? 0) + (item.Cost ?? 0) + (item.BankCost ?? 0), 2);
                        }
                        else
                        {
                            // With a fixed cash total, the cost absorbs the difference, and the
                            // charges are rescaled by the new cost against the old cost.
                            if (item.TransType == TransTypes.SELL)
                                item.Cost = decimal.Round((item.Value ?? 0) - (item.TotalAmount ?? 0) - (item.BankCost ?? 0), 2);
                            else
                                item.Cost = decimal.Round((item.TotalAmount ?? 0) - (item.BankCost ?? 0) - (item.Value ?? 0), 2);

                            // A zero original cost leaves the charges unscaled.
                            if (cost != 0)
                                item.ManagementCharge = decimal.Round((item.Cost ?? 0) / cost * (item.ManagementCharge ?? 0), 2);
                            if (cost != 0)
                                item.FundCharge = decimal.Round((item.Cost ?? 0) / cost * (item.FundCharge ?? 0), 2);
                        }
                    }

                    // Correction holds whatever the amounts do not explain. Cost and bank cost are
                    // signed: plus for buys, minus for others.
                    item.Correction = decimal.Round(((item.TotalAmount ?? 0) -
                        ((item.Cost ?? 0)*signCost) -
                        ((item.BankCost ?? 0)*signCost) - (item.Value ?? 0)), 2);
                    // The interest included in the rate, per unit from the previous pass, for the
                    // transaction's units.
                    item.IncInterest = decimal.Round(newNAVInterest * (item.UnitNumber ?? 0), 2);

                    //Update to database
                    var primaryKeyList = new List<string>();
                    // The transaction is written back with Transnumber as the key column.
                    primaryKeyList.Add("Transnumber");

                    Status = "Update transactions today, update to database with transnumber " + item.Transnumber;
                    // The database write comes first, then the money entry is updated with the new
                    // total amount.
                    DatabaseHandler.Databases.FundBase.UpdateClassObjectToDatabase<ShareholderTransaction>(item, primaryKeyList, "Transactions", false);

                    //Update to money
                    Status = "Update transactions today, update to money with transnumber " + item.Transnumber;
                    var message = String.Format("{0} {1} {2} to {3}+{4}", item.TransType, item.UnitNumber, item.FundCode, item.Rate, item.Cost);
                    // The money entry text shows the type, units, fund, rate and cost as a short
                    // description.
                    cashRep.UpdateToMoneyExisting(null, item.Transnumber, message, item.TotalAmount.GetValueOrDefault());
                }
            }
            // Failures of single writes do not change the result, which is always true.
            return true;
        }
    }
}
