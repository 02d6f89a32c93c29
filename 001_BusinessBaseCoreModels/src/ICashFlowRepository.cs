/*
 * Contract of CashFlowRepository: a settable CashFlow list plus day counting and interest,
 * cash-flow, yield, duration and term-date queries by instrument symbol.
 */
namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of CashFlowRepository that its callers use through this interface.
    /// </summary>
    public interface ICashFlowRepository
    {
        IList<CashFlowItem> CashFlow { get; set; }

        int FindNumberOfDays(DateTime startDate, DateTime endDate, string daysMonth);

        decimal GetAccruedInterestPerShare(string symbol, DateTime toDate, bool calculateBuySaleInterest);

        IEnumerable<CashFlowItem> GetCashFlow(string symbol);

        IEnumerable<CashFlowItem> GetCashFlow(DateTime fromDate, DateTime endDate, string symbol, decimal nominalAmount = decimal.Zero);

        decimal GetCurrentInterest(string symbol, DateTime rateDate, bool useLastKnownInterest = false);

        /// <summary>
        /// Returns one figure and hands convexity back through the out parameter.
        /// </summary>
        decimal GetDurationAndConvexity(string symbol, DateTime fromDate, decimal yield, out decimal convexity);

        DateTime GetNextIPCDate(string symbol, DateTime inDate);

        /// <summary>
        /// Returns the yield and hands the present value back through the out parameter.
        /// </summary>
        decimal GetYield(string symbol, DateTime fromDate, decimal initialValue, out decimal presentValue);

        DateTime NextTerm(DateTime fromDate, bool includeFromDate = false);

        decimal PV(DateTime fromDate, decimal initialInterestRate);
    }
}
