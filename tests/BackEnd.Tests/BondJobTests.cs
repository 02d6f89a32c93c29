/*
 * Checks the bond jobs CF1 to CF3 end to end. Each test opens a LibraryHarness, sometimes seeded
 * with an extra SQL script, runs a job with text arguments, and asserts on the printed output and
 * on rows read back from the Total database. Expected figures follow from the coupon and day-count
 * rules of the bond under test, worked out in the trailing comments. Seeded scripts such as My29
 * add instruments or event rows before the job runs.
 */
using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// Bond cash flow, analytics and interest-rate risk (CF1-CF3) on the example's NOR27: 5 % twice a year (ACT/365) from
/// 2024-01-15 to 2027-01-15, priced 101.5 on 2024-12-30, held by INV1 (100 000) and INV2 (50 000).
/// </summary>
public class BondJobTests
{
    [Fact]
    public void CF1_CashFlowSchedule_BuiltSavedReadAndPaymentPlan()
    {
        using var run = new LibraryHarness();
        string output = run.Run("CF1", "NOR27", "2024-12-31");

        Assert.Contains("EventDate=2024-07-15, InterestRate=5, InterestPay=True, NewInterest=False, DaysFromLast=0, Interest=24.93", output);   // 1000 x 5 % x 182/365
        Assert.Contains("SaveCashFlow:\n  True", output);
        Assert.Single(run.Rows("Total", "SELECT * FROM BondsEvent WHERE Symbol = 'NOR27' AND EventDate = '2024-01-15 00:00:00'"));    // the opening, not among the example's events
        Assert.Contains("EventDate=2025-01-15, InterestRate=5, InterestPay=True, NewInterest=False, DaysFromLast=184, Interest=2520.54", output);   // 100 000 x 5 % x 184/365
        // The final payment is the 100 000 instalment plus that period's 2520.54 of interest,
        // 102520.54.
        Assert.Contains("Instalment=100000.000000, ActPayment=102520.54", output);
        Assert.Contains("GetCashFlow of every bond in the year:\n  Symbol=NOR27, EventDate=2024-01-15", output);
        Assert.Contains("NextTerm:\n  2025-01-15", output);
        Assert.Contains("GetNextIPCDate:\n  2027-01-15", output);
        // The saved payment plan for NOR27 holds exactly two rows.
        Assert.Equal(2, run.Rows("Total", "SELECT * FROM PaymentPlan WHERE Symbol = 'NOR27'").Count);
    }

    [Fact]
    public void CF1_FromTheOpenDateOfABondWithItsOpeningRowStored_StartsAtTheOriginalInterest()
    {
        // The harness is seeded with My29, and the job is run on that bond's opening date.
        using var run = new LibraryHarness(My29);
        string output = run.Run("CF1", "MY29", "2024-06-01");

        Assert.Contains("GetCashFlow 2024-06-01 to expiry, 100 000 nominal:\n  Symbol=MY29, EventDate=2024-06-01, InterestRate=6, InterestPay=False", output);
        // 30/360 counts the full year as 360 days, so 100 000 x 6 % x 360/360 = 6000.
        Assert.Contains("EventDate=2025-06-01, InterestRate=6, InterestPay=True, NewInterest=False, DaysFromLast=360, Interest=6000", output);
        Assert.Contains("GetCurrentInterest:\n  6.0", output);      // the stored opening row's rate
    }

    [Fact]
    public void CF1_SavePaymentPlan_ReplacesTheStoredPlan()
    {
        // A plan row on a coupon date is stored before the run, and the test passes only if
        // running CF1 leaves no row on that date.
        using var run = new LibraryHarness("USE [Invest Total]\nGO\nINSERT INTO PaymentPlan (Symbol, PaymentDate, Instalment, InterestPay) VALUES ('NOR27', '20250115', 500, 1);");
        run.Run("CF1", "NOR27", "2024-12-31");

        Assert.Empty(run.Rows("Total", "SELECT * FROM PaymentPlan WHERE Symbol = 'NOR27' AND PaymentDate = '2025-01-15 00:00:00'"));
    }

    /// <summary>A 6 % bullet bond counting 30/360, open 2024-06-01, paying yearly from 2025-06-01 to 2029-06-01.</summary>
    private const string My29 = "USE [Invest Total]\nGO\nINSERT INTO Instruments (Symbol, SymbolName, CurrencyCode, Module, CalculationFactor, OpenDate, ExpiryDate, FirstInterest," +
        " NominalAmount, TypeAccount, TermOfBalance, TermOfInterest, OriginalInterest, InterestCalculate, BuyInterestCalculate, ClosePrice, DaysInterestPay)" +
        " VALUES ('MY29', 'A 30/360 bond', 'NOK', 'Bonds', 1, '20240601', '20290601', '20250601', 1000, 'Bullet loan', 1, 1, 6, '360/360', '360/360', 100, 0);";

    [Fact]
    public void CF2_BondAnalytics_AccruedYieldValueDuration()
    {
        using var run = new LibraryHarness();
        string output = run.Run("CF2", "NOR27", "2024-12-31", "101.5");

        Assert.Contains("GetAccruedInterestPerShare:\n  0.02308743", output);          // 5 % x 169/366
        // The yield that discounts 25.21, 24.79, 25.21, 24.79 and 1025.21 to the dirty price 1038.09.
        Assert.Matches(@"GetYield at 101.5 % \(on 1000 with accrued interest 1038.0874\):\n  4\.272", output);
        // At 0 % nothing is discounted, so this is the plain sum of the remaining flows: 25.21 +
        // 24.79 + 25.21 + 24.79 + 1025.21, about 1125.21.
        Assert.Contains("PV at 0 %:\n  1125.20547", output);
        Assert.Contains("GetDurationAndConvexity:\n  1.92295", output);
        Assert.Contains("FindNumberOfDays 360:\n  30\nFindNumberOfDays 365:\n  29", output);
        // A bond that is not known gives a yield of 0.
        Assert.Contains("GetYield of an unknown bond:\n  0", output);
    }

    [Fact]
    public void CF2_StoredRateChanges_ApplyFromTheNextPeriodAndAnUnknownRateKeepsTheRateInForce()
    {
        // MY29 gets stored events: a new 8 % rate, then a -1 rate a year later, then the 1000
        // redemption.
        using var run = new LibraryHarness(My29 + "\nINSERT INTO BondsEvent (Symbol, EventDate, Instalment, InterestRate, InterestPay, NewInterest) VALUES" +
            " ('MY29', '20250601', 0, 8, 1, 1), ('MY29', '20260601', 0, -1, 1, 1), ('MY29', '20270601', 1000, 0, 1, 0);");
        string output = run.Run("CF2", "MY29", "2024-06-01", "100");

        Assert.Contains("PV at 0 %:\n  1220.0", output);     // 60 at 6 %, 80 and 80 at the new 8 % (the -1 row keeps it), and 1000
    }

    [Fact]
    public void CF2_AccruedInterestOfA30360Bond_CountsThirtyDayMonths()
    {
        // MF29 is a copy of MY29 that differs only in its F30/360 day count and has its own event
        // rows, so the same date can be compared under both conventions.
        using var run = new LibraryHarness(My29 + "\n" + My29.Replace("MY29", "MF29").Replace("'360/360', '360/360'", "'F30/360', 'F30/360'") +
            "\nINSERT INTO BondsEvent (Symbol, EventDate, Instalment, InterestRate, InterestPay, NewInterest) VALUES ('MF29', '20250601', 0, 6, 1, 0), ('MF29', '20260601', 1000, 6, 1, 0);");
        string output = run.Run("CF2", "MY29", "2025-03-31", "100");

        Assert.Contains("GetAccruedInterestPerShare:\n  0.049833", output);                  // 6 % x 299/360
        // The trade variant must give the same accrued figure as the plain call.
        Assert.Contains("GetAccruedInterestPerShare for a trade:\n  0.049833", output);
        Assert.Contains("GetAccruedInterestPerShare:\n  0.0505", run.Run("CF2", "MF29", "2025-03-31", "100"));   // F30/360: 6 % x 303/360
    }

    [Fact]
    public void CF3_InterestRisk_OfEachBondPosition()
    {
        using var run = new LibraryHarness();
        string output = run.Run("CF3", "2024-12-31");

        Assert.Contains("GetInterestRisk INV1 NOR27 100000:\n  Symbol=NOR27, Asset=100000, Price=101.500000, TotalPrice=103808.74", output);
        Assert.Contains("ModifiedDuration=1.88273", output);                               // 1.92295 / (1 + 4.272 % / 2)
        Assert.Contains("GetInterestRisk INV2 NOR27 50000", output);
        // INV2's position is valued at a yield of 4.5, above NOR27's 4.272, and its price of
        // 101.0651 lies below 101.5 accordingly.
        Assert.Contains("Yield=4.5, TotalPrice=103373.89", output);
        Assert.Contains("Price=101.0651", output);
    }

    [Fact]
    public void CF3_InterestRiskToMaturity_RunsToExpiryPastACallDate()
    {
        // NOR27 is given a call price on one of its coupon events; the unchanged modified duration
        // shows the run still goes to expiry.
        using var run = new LibraryHarness("USE [Invest Total]\nGO\nUPDATE BondsEvent SET CallPrice = 100 WHERE Symbol = 'NOR27' AND EventDate = '20260115';");

        Assert.Contains("ModifiedDuration=1.88273", run.Run("CF3", "2024-12-31"));      // NOR27 is YTM: as without the call date
    }
}
