/*
 * Calculates and books fees for investors under named fee models. FeeRepository loads FeeModel
 * rows from the Total database. GetFeePreview selects investors by the model's criteria, finds
 * each investor's fee period and position, and works out one FeeItem per investor according to the
 * model's FeeType. ExecuteFees then posts each item that has an investment account as a negative
 * Money transaction through CashRepository. PeriodTypes and FeeMethods hold the codes compared
 * with the model's PeriodType and FeeType. The three Find methods return 0 for any input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonUtilsCore;
using DataAccessLibrary;
using DBConnectionCore;
using static CommonUtilsCore.GlobalLog;
using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// One-letter codes compared with FeeModel.PeriodType in NextFeeDate. Any other code leaves the
    /// fee date equal to the calculation date.
    /// </summary>
    public static class PeriodTypes
    {
        public static string Days = "D";
        public static string Weeks = "W";
        public static string Months = "M";
        public static string Years = "Y";
    }
    /// <summary>
    /// Compared with FeeModel.FeeType to choose the formula in GetFeePreview. FeeType is also
    /// placed into the activity filter and the remark text.
    /// </summary>
    public static class FeeMethods
    {
        public static string Management = "Management";
        public static string Success = "Success";
        public static string Fixed = "Fixed";
    }
    public class FeeRepository : IFeeRepository
    {
        /// <summary>
        /// Static, so every FeeRepository instance shares these three repositories.
        /// </summary>
        private static IPositionsRepository positionRep = new PositionsRepository();
        private static CashRepository cashRepository = new CashRepository();
        private static IHistoryRepository histRepository = new HistoryRepository();

        public decimal FindAdvancedFee(string fundCode, string transType, decimal value, decimal fundFee)
        {
            return 0;
        }

        public decimal FindPerformanceFee()
        {
            return 0;
        }

        public decimal FindManagementFee(string investor, DateTime dateTime)
        {
            return 0;
        }

        /// <summary>
        /// Quotes are doubled before the name goes into the filter. A null name returns null, and a
        /// name with no matching row also returns null through FirstOrDefault.
        /// </summary>
        public FeeModel GetFeeModel(string feeModelName)
        {
            if (feeModelName == null)
                return null;
            string sqlWhere = "FeeModelName='" + feeModelName.Replace("'", "''") + "'";
            var feeModels = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<FeeModel>("FeeModel", "*", sqlWhere, "", "FeeModelName", "FeeModel");
            return feeModels.FirstOrDefault();
        }

        /// <summary>
        /// Returns the name of every stored fee model, or an empty list when the loader gives null.
        /// </summary>
        public IList<string> GetFeeModelNameList()
        {
            var feeModels = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<FeeModel>("FeeModel", "*", "", "", "FeeModelName", "FeeModel");
            if (feeModels != null)
                return feeModels.Select(m => m.FeeModelName).ToList();
            else
                return new List<String>();
        }

        /// <summary>
        /// SelectionCriteria is placed into the WHERE clause as it stands. The period for each
        /// investor runs from PreviousFeeDate to NextFeeDate, and investors with no position are
        /// left out of the result.
        /// </summary>
        public async Task<List<FeeItem>> GetFeePreview(string feeModelName, DateTime feeCalcDate,
                                                                decimal? defaultFeePercent, decimal? defaultFixedFee, decimal? defaultMinimumFee)
        {
            List<FeeItem> feeList = new List<FeeItem>();
            FeeModel? feeModel = GetFeeModel(feeModelName);
            IList<Address> investorList = DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<Address>("SELECT ShortCode, FeePercent,TermOfAdminFee,MinimumFee,FixedFee,FeeDate FROM Address WHERE " + feeModel.SelectionCriteria + " ORDER BY ShortCode");
            foreach (Address investor in investorList)
            {
                Position posCrit = new Position();
                DateTime feeStartDate = PreviousFeeDate(feeCalcDate, investor.ShortCode);
                posCrit.ReportStartDate = feeStartDate;
                DateTime feeEndDate = NextFeeDate(feeStartDate, feeCalcDate, feeModel.PeriodType, feeModel.PeriodCount);
                posCrit.ReportEndDate = feeEndDate;
                if (feeStartDate == feeCalcDate) // First transaction, no history to compare to
                    feeStartDate = new DateTime(1990, 1, 1);
                posCrit.Investor = investor.ShortCode;
                List<Position> posList = await positionRep.GetPositionsListAsync(posCrit, "", "Transactions.Investor", false, true, true, false, false, false, false, true);
                if (posList != null && posList.Count > 0)
                {
                    Position currPos = posList.FirstOrDefault();
                    FeeItem feeItem = new FeeItem();
                    // Each setting is chosen in order: the investor's value, then the model's,
                    // then the argument, then 0, with zero treated as unset at every level. An
                    // investor at 0, a model at null and a default of 1.5 give 1.5.
                    decimal feePercent = investor.FeePercent == 0 ? ((feeModel.FeePercent ?? 0) == 0 ? defaultFeePercent ?? 0 : feeModel.FeePercent ?? 0) : investor.FeePercent;
                    decimal feeFixed = investor.FixedFee == 0 ? ((feeModel.FixedFee ?? 0) == 0 ? defaultFixedFee ?? 0 : feeModel.FixedFee ?? 0) : investor.FixedFee;
                    decimal feeMin = investor.MinimumFee == 0 ? ((feeModel.MinimumFee ?? 0) == 0 ? defaultMinimumFee ?? 0 : feeModel.MinimumFee ?? 0) : investor.MinimumFee;

                    feeItem.Investor = currPos.Investor;
                    feeItem.MarketValue = currPos.MarketValueBase;
                    // Sums earlier fee transactions in the period, start excluded and end
                    // included, matched by an activity code built from the fee type and the end
                    // date as yyyyMMdd.
                    string sql = String.Format("SELECT Sum(Number) PeriodFee FROM Transactions WHERE " +
                                                "Investor='{0}' AND Module='Money' AND Activity={1} AND TradeDate>{2} AND TradeDate<={3}",              // Select only fee transactions
                                                feeItem.Investor?.Replace("'", "''"), "'IJ-TOTAL-" + feeModel.FeeType?.Replace("'", "''") + "-" + feeEndDate.ToString("yyyyMMdd") + "'",
                                                feeStartDate.ParseToDatabaseDate(), feeEndDate.ParseToDatabaseDate());
                    feeItem.PeriodAmount = DatabaseHandler.Databases.TotalBase.GetFieldValue(sql, "PeriodFee").ParseDecimal();

                    // A market value of 1,000,000 at 1% gives 10,000, plus a fixed fee of 500
                    // gives 10,500. A minimum of 12,000 then raises the fee to 12,000.
                    if (feeModel.FeeType == FeeMethods.Management)
                    {
                        feeItem.FeeAmount = (currPos.MarketValueBase * feePercent) / 100;
                        feeItem.FeeAmount += feeFixed;
                        if (feeItem.FeeAmount < feeMin)
                            feeItem.FeeAmount = feeMin;
                    }
                    // A Fixed fee ignores the percent and the minimum.
                    if (feeModel.FeeType == FeeMethods.Fixed)
                        feeItem.FeeAmount = feeFixed;
                    decimal costValue = 0;
                    // Profit is the current value minus the value at the start of the period minus
                    // contributions, and the fee is a percent of it with no floor. A market value
                    // of 1,200,000, a start value of 1,000,000 and contributions of 50,000 give a
                    // profit of 150,000, and at 20% a fee of 30,000. A loss gives a negative fee.
                    if (feeModel.FeeType == FeeMethods.Success)
                    {
                        posCrit.ReportEndDate = feeStartDate;   // Market value on start of period
                        // A year after 1990 means a real earlier fee date was found, so the
                        // position at that date supplies the start value.
                        if (feeStartDate.Year > 1990)
                        {
                            Position costPos = await positionRep.GetPosition(posCrit, "", "Transactions.Investor", false, false, true, false, false, false, false, true);
                            if (costPos != null)
                                costValue = costPos.MarketValueBase;
                        }
                        else                    // No previous transaction within the year - use contribution as previous value
                            costValue = currPos.CostValueBase;
                        // Calculate profit based on last fee date - we may not have an ordinary market value on market to calculate ReportStartDate
                        feeItem.Contribution = currPos.ContributionBase;
                        feeItem.Profit = (feeItem.MarketValue - costValue - currPos.ContributionBase);
                        feeItem.FeeAmount = (feeItem.Profit * feePercent) / 100;
                    }
                    // costValue stays 0 for Management and Fixed fees.
                    feeItem.PreviousMarketValue = costValue;
                    feeItem.PreviousFeeDate = feeStartDate;
                    feeItem.Currency = SettingsRepository.GeneralSetup.BaseCurrency;
                    // The symbol is null when the investor has no default fee account, and
                    // ExecuteFees then skips the item.
                    feeItem.InvestmentAccount = cashRepository.GetDefaultInvestmentAccount(feeItem.Investor, feeItem.Currency, "FEE")?.Symbol;
                    feeItem.FeeDate = feeEndDate;
                    feeList.Add(feeItem);
                }
            }
            return feeList;
        }

        /// <summary>
        /// Takes the latest 'Fee' transaction on or before the calculation date, then falls back to
        /// the investor's Address.FeeDate. When neither exists it returns the 1990 date that
        /// NextFeeDate and GetFeePreview treat as "no earlier fee".
        /// </summary>
        private DateTime PreviousFeeDate(DateTime feeCalcDate, string investor)
        {
            string sql = "SELECT TOP 1 TradeDate FROM ProTransactions WHERE TransType='Fee' AND Investor='" + investor?.Replace("'", "''") + "' AND TradeDate<=" + feeCalcDate.ParseToDatabaseDate() + " ORDER BY TradeDate DESC";
            string feeDate = DatabaseHandler.Databases.TotalBase.GetFieldValue(sql, "TradeDate") ?? "";
            if (feeDate != "")
                return feeDate.ParseDate();
            sql = "SELECT TOP 1 FeeDate FROM Address WHERE ShortCode='" + investor?.Replace("'", "''") + "'";
            feeDate = DatabaseHandler.Databases.ServiceBase.GetFieldValue(sql, "FeeDate") ?? "";
            if (feeDate != "")
                return feeDate.ParseDate();
            return new DateTime(1990, 1, 1);
        }

        private DateTime NextFeeDate(DateTime previousFeeDate, DateTime feeCalcDate, string periodType, int periodCount)
        {
            DateTime feeDate = feeCalcDate;
            // Without an earlier fee date the period is counted forward from the calculation date.
            if (previousFeeDate.Year == 1990)
                previousFeeDate = feeCalcDate;
            // Weeks are counted as seven days each. With "M" and a count of 3, the end is the
            // earlier fee date plus three calendar months.
            if (periodType == PeriodTypes.Days)
                feeDate = previousFeeDate.AddDays(periodCount);
            else if (periodType == PeriodTypes.Weeks)
                feeDate = previousFeeDate.AddDays(periodCount * 7);
            else if (periodType == PeriodTypes.Months)
                feeDate = previousFeeDate.AddMonths(periodCount);
            else if (periodType == PeriodTypes.Years)
                feeDate = previousFeeDate.AddYears(periodCount);
            return feeDate;
        }

        /// <summary>
        /// FeeModelName is the only key field. The result is true when the update reports at least
        /// one affected row, and false for a null model.
        /// </summary>
        public bool SaveFeeModel(FeeModel feeModel)
        {
            List<string> primaryKeyFields = new List<string>();
            primaryKeyFields.Add("FeeModelName");
            if (feeModel == null)
                return false; // no reference data

            return DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<FeeModel>(feeModel, primaryKeyFields, "FeeModel") > 0;
        }

        public string ExecuteFees(FeeModel feeModel, IList<FeeItem> fees)
        {
            // Execute fees into Money module transactions
            string msg = "";
            foreach (FeeItem feeItem in fees)
            {
                if ((feeItem.InvestmentAccount ?? "") != "") // Do not withdraw if investment account is unspecified
                {
                    string remark = String.Format("{0} fee {1}", feeModel.FeeType, feeItem.FeeDate.ToString("yyyyMMdd"));
                    string narrative = String.Format(feeModel.FeeType + " Fee payment");
                    var rate = histRepository.GetHistoricRate(feeItem.Currency, feeItem.FeeDate);
                    // When no historic rate is found, 1 is used.
                    decimal priceRate = rate ?? 1;
                    // Cash account feeItem.InvestmentAccount, Investor feeItem.Investor, Activity 'FEE', 
                    string retMessage = cashRepository.UpdateToMoney(feeItem.InvestmentAccount, feeItem.Investor, "FEE", -feeItem.FeeAmount, feeItem.Currency, 
                                                                        priceRate, feeItem.FeeDate, feeItem.FeeDate, null, 
                                                                        Modules.Total, feeModel.FeeType, "Fee", feeItem.FeeDate.ToString("yyyyMMdd").ParseLong(),
                                                                        remark, narrative);
                    // Messages from all items are joined and returned, and each one that is not
                    // empty is also logged as an error.
                    msg += retMessage;
                    if (retMessage != "")
                        StaticLog.Log(retMessage, Logger.LogLevel.ERROR, "Executing Corporate Action");
                }
            }
            return msg;
        }
    }
}
