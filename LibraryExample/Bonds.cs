// The library example's bond jobs (CF1-CF3 of ../shared/JOBS.md): the caller's part only, each call's answer printed.
using BusinessBaseCore.Models;

namespace LibraryExample
{
    public static partial class Program
    {
        /// <summary>
        /// Projects a cash-flow item onto the fields worth printing, so Show lists only those. A
        /// null item stays null, and Show prints it as "(null)".
        /// </summary>
        private static object Event(CashFlowItem c) => c == null ? null : new
        {
            c.Symbol, c.EventDate, c.InterestRate, c.InterestPay, c.NewInterest, c.DaysFromLast, c.Interest, c.Instalment, c.ActPayment, c.Balance
        };

        private static void CashFlowSchedule(string symbol, DateTime date)
        {
            // One repository instance serves every call below, in this order, so each later call
            // sees whatever state the earlier ones leave on it.
            var cashFlow = new CashFlowRepository();
            // The symbol has to name an instrument, because bond is dereferenced further down
            // without a check.
            var bond = new InstrumentsRepository().GetInstrument(symbol);
            Show("GenerateCashFlowTableFromInstrument", cashFlow.GenerateCashFlowTableFromInstrument(bond));
            Show("CashFlow", cashFlow.CashFlow.Select(Event));
            Show("SaveCashFlow", cashFlow.SaveCashFlow());
            Show("GetCashFlow " + symbol, cashFlow.GetCashFlow(symbol).Select(Event));
            // With no expiry date the window collapses to the single day date; 100000 is the
            // nominal amount passed in.
            Show($"GetCashFlow {date:yyyy-MM-dd} to expiry, 100 000 nominal", cashFlow.GetCashFlow(date, bond.ExpiryDate ?? date, symbol, 100000).Select(Event));
            Show("NextTerm", cashFlow.NextTerm(date));
            // The window is the calendar year of date, with an empty symbol; for example,
            // 2024-06-15 gives 2024-01-01 to 2024-12-31.
            Show("GetCashFlow of every bond in the year", cashFlow.GetCashFlow(new DateTime(date.Year, 1, 1), new DateTime(date.Year, 12, 31), "").Select(Event));
            Show("GetCashFlowItem (the last interest payment)", Event(cashFlow.GetCashFlowItem(symbol, date)));
            Show("GetCurrentInterest", cashFlow.GetCurrentInterest(symbol, date));
            Show("GetNextIPCDate", cashFlow.GetNextIPCDate(symbol, date));
            // A two-row plan: nothing repaid at the open date and the whole nominal amount (0 when
            // unknown) at expiry, both with interest. A missing date falls back to date, and the
            // plan replaces PaymentPlan before the argument-less SavePaymentPlan on the same
            // instance.
            cashFlow.PaymentPlan = new List<PaymentPlanItem>
            {
                new() { Symbol = symbol, PaymentDate = bond.OpenDate ?? date, Instalment = 0, InterestPay = true },
                new() { Symbol = symbol, PaymentDate = bond.ExpiryDate ?? date, Instalment = (decimal)(bond.NominalAmount ?? 0), InterestPay = true }
            };
            Show("SavePaymentPlan", cashFlow.SavePaymentPlan());
            Show("GetPaymentPlan", cashFlow.GetPaymentPlan(symbol));
        }

        private static void BondAnalytics(string symbol, DateTime date, decimal price)
        {
            var cashFlow = new CashFlowRepository();
            Show("GetAccruedInterestPerShare", cashFlow.GetAccruedInterestPerShare(symbol, date, false));
            Show("GetAccruedInterestPerShare for a trade", cashFlow.GetAccruedInterestPerShare(symbol, date, true));
            // The returned list is dropped; the call runs on this instance, over 100 years from
            // date, ahead of the yield and PV calls.
            cashFlow.GetCashFlow(date, date.AddYears(100), symbol);
            // Dirty price on a 1000 nominal: price in percent scaled to 1000, plus accrued
            // interest per share times 1000. For example, 98.5 % with 0.0123 accrued gives 985 +
            // 12.3 = 997.3.
            decimal dirty = price / 100 * 1000 + cashFlow.GetAccruedInterestPerShare(symbol, date, true) * 1000;
            Show($"GetYield at {price} % (on 1000 with accrued interest {dirty:0.####})", cashFlow.GetYield(symbol, date, dirty, out decimal presentValue));
            Show("present value", presentValue);
            // Same arguments as the call above, repeated to keep the yield as a local for PV and
            // duration.
            decimal yield = cashFlow.GetYield(symbol, date, dirty, out _);
            Show("PV at that yield", cashFlow.PV(date, yield));
            Show("PV at 0 %", cashFlow.PV(date, 0));
            Show("GetDurationAndConvexity", cashFlow.GetDurationAndConvexity(symbol, date, yield, out decimal convexity));
            Show("convexity", convexity);
            // Both day-count calls span 1 February to 1 March 2024, 29 calendar days in a leap
            // year, so only the convention argument differs.
            Show("FindNumberOfDays 360", cashFlow.FindNumberOfDays(new DateTime(2024, 2, 1), new DateTime(2024, 3, 1), "360"));
            Show("FindNumberOfDays 365", cashFlow.FindNumberOfDays(new DateTime(2024, 2, 1), new DateTime(2024, 3, 1), "365"));
            Show("GetYield of an unknown bond", cashFlow.GetYield("NONE", date, 1000, out _));
        }

        private static void InterestRisk(DateTime date)
        {
            var risks = new InterestRiskRepository();
            // Only positions of the bond module on the report date are read. Each is priced twice,
            // and the second call adds the flag that the label ties to the constant yield.
            foreach (var position in new PositionsRepository().GetPositionsList(new Position { Module = Modules.Bonds, ReportEndDate = date }, ""))
            {
                var risk = risks.GetInterestRisk(position.Symbol, date, date, position.Asset);
                Show($"GetInterestRisk {position.Investor} {position.Symbol} {position.Asset}", new
                {
                    risk.Symbol, risk.Asset, risk.Price, risk.TotalPrice, risk.Yield, risk.PresentValue, risk.Duration, risk.ModifiedDuration, risk.Convexity,
                    risk.TermsToMaturity, risk.AverageTermsToMaturity, risk.PeriodicInterestRate, risk.Maturity, risk.Exception
                });
                risk = risks.GetInterestRisk(position.Symbol, date, date, position.Asset, true);
                Show("GetInterestRisk from the constant yield", new { risk.Yield, risk.TotalPrice, risk.Price, risk.Duration });
            }
        }
    }
}
