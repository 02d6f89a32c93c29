/*
 * Checks the fund back end on one example fund. It runs numbered jobs through LibraryHarness,
 * searches the text each job prints, and reads rows back from the Fund, Total and History
 * databases. Some tests pass SQL to the harness so the example data is changed before the job
 * runs. Others call NAVRepository directly and flip flags on SettingsRepository.FundSetup, which
 * is static. Those tests run a job first so the setup is loaded, and they restore the flag in a
 * finally block so later tests see the default.
 */
using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// The example fund FUND1 (F1-F4, N1-N3): 400 EQNR and 50 075 in cash, shareholders INV1 (1000 units, 200 redeemed,
/// settling after the NAV date) and INV2 (500 units), a custody fee settling on 2024-12-31.
/// </summary>
public class FundJobTests
{
    [Fact]
    public void F1_FundData_FundsShareClassesDealsAndDealerCharges()
    {
        using var run = new LibraryHarness();
        // Arguments after the job code are passed as strings: here the fund code and the NAV date
        // as yyyy-MM-dd.
        string output = run.Run("F1", "FUND1", "2024-12-31");

        // Each listing prints the call, then one indented line per record, so the assertions
        // search for the call name and its first record together.
        Assert.Contains("GetFundList:\n  ShortCode=FUND1, FundName=Example Equity Fund, CurrencyCode=NOK", output);
        Assert.Contains("GetFundList Equity:\n  FUND1", output);   // found by its name in Address
        Assert.Contains("AccountBalance FUND-NOK:\n  50075", output);
        Assert.Contains("  (2 items)", output);
        // This is the unpaid custody fee of 250. It is the same 250 that lowers the 30 December
        // NAV in N2_SaveNavAndReadThePreviousOne.
        Assert.Contains("Transnumber=800001, FundCode=FUND1, Paid=False, Amount=-250.000000", output);
        Assert.Contains("GetDealerCharges DLR:\n  ShortCode=DLR, IncNewCharge=0.500000", output);
        // Unknown codes print (null) rather than failing the job.
        Assert.Contains("GetDealerCharges NONE:\n  (null)", output);
        Assert.Contains("GetFund NONE:\n  (null)", output);
    }

    [Fact]
    public void F2_ShareholderDeals_RedemptionMatchedAgainstItsLot()
    {
        using var run = new LibraryHarness();
        string output = run.Run("F2", "FUND1", "INV1", "2024-12-31");

        // The lot's Rest is what the matched redemption leaves: 1000 - 200 = 800.
        Assert.Contains("Transnumber=700001, TransType=BUY, DealDate=2024-12-01, UnitNumber=1000.000000, Rate=100.000000, Cost=50.000000, Rest=800.000000", output);
        Assert.Contains("RestOnDateTransaction 700001:\n  800", output);
        // Deleting the link returns True and leaves no cost transactions tied to the lot; the next
        // assertion finds the Sales table empty afterwards.
        Assert.Contains("DeleteTransLinkAndUpdateRestInBase:\n  True\nGetCostTransactions connected after the delete:\n  0", output);
        Assert.Empty(run.Rows("Fund", "SELECT * FROM Sales"));
    }

    [Fact]
    public void F3_FeeModels_SavedListedAndRead()
    {
        using var run = new LibraryHarness();
        string output = run.Run("F3", "Management");

        // Saving with no model returns False instead of throwing.
        Assert.Contains("SaveFeeModel without a model:\n  False", output);
        Assert.Contains("GetFeeModelNameList:\n  Management\n  Performance\n  (2 items)", output);
        Assert.Contains("FeeModelName=Management, FeeType=Management", output);
        Assert.Contains("FeePercent=0.800000", output);
    }

    [Fact]
    public void F4_FeeRun_ManagementSuccessAndFixedFees_ThenTheMoneyLeg()
    {
        using var run = new LibraryHarness();
        string output = run.Run("F4", "2024-12-31");

        // 1 % of 252 504.82 is 2525.0482, and the 100 fixed fee makes 2625.0482. It prints to
        // three decimals here and is checked to four in the booked leg below.
        Assert.Contains("Investor=INV1, FeeDate=2024-12-31, MarketValue=252504.82, PreviousMarketValue=0, Contribution=0, Profit=0, FeeAmount=2625.048", output);   // 1 % + 100
        // 166 950 - 155 750 = 11 200 of profit, and 20 % of that is 2240.
        Assert.Contains("Investor=INV2, FeeDate=2024-12-31, MarketValue=166950, PreviousMarketValue=0, Contribution=155750, Profit=11200, FeeAmount=2240", output);  // 20 % of the profit
        // 252 504.82 - 241 440 = 11 064.82.
        Assert.Contains("Investor=INV1, FeeDate=2024-12-31, MarketValue=252504.82, PreviousMarketValue=0, Contribution=241440, Profit=11064.82", output);  // USD trades at their rates
        // An investor with no profit still pays the 100 fixed fee.
        Assert.Contains("Profit=0, FeeAmount=100.000000", output);
        // The management fee's money leg is booked on NOK-1 as a negative Number equal to the fee,
        // compared to four decimals.
        Assert.Equal(-2625.0482, Convert.ToDouble(run.Rows("Total", "SELECT Number FROM ProTransactions WHERE Symbol = 'NOK-1' AND TransType = 'Management'").Single()["Number"]), 4);
    }

    [Fact]
    public void F4_FeePreview_SkipsAnInvestorWithoutPositions()
    {
        // Deleting INV2's ProTransactions leaves INV2 with no positions before the fee job runs.
        using var run = new LibraryHarness("USE [Invest Total]\nGO\nDELETE FROM ProTransactions WHERE Investor = 'INV2';");
        string output = run.Run("F4", "2024-12-31");

        Assert.Contains("GetFeePreview Management:\n  Investor=INV1, FeeDate=2024-12-31, MarketValue=252504.82, PreviousMarketValue=0, Contribution=0, Profit=0, FeeAmount=2625.048", output);
        // Only INV1 is left in the management preview before the performance preview begins.
        Assert.Contains("  (1 items)\nGetFeePreview Performance:", output);
    }

    [Fact]
    public void N1_Nav_PortfolioCashAndLiabilitiesOverTheUnits()
    {
        using var run = new LibraryHarness();
        string output = run.Run("N1", "FUND1", "2024-12-31");

        // 400 x 270.50 + 50 075 - 20 800 redemption to pay = 137 475 over 1300 units.
        Assert.Contains("PortfolioValue=108200, Cash=50075, AccruedMoneyFromLastNAV=0, ReceivableShareholder=0, LiabilitiesShareholder=20800.00", output);
        Assert.Contains("TotalFundValue=137475.00, NumberOfUnits=1300, ValuePerUnit=105.75, SubscriptionRate=106.8075, RedemptionRate=105.2212", output);
        Assert.Contains("GetLastNAVDate:\n  2024-12-01", output);
        // A calculation for no fund yields 0.
        Assert.Contains("CalculateNAVAsync of no fund:\n  0", output);
        // A NAVRepository keeps only its latest calculation in NAV, so after the second call NAV
        // holds the figures for 1 December.
        var nav = new BusinessBaseCore.Models.NAVRepository();
        nav.CalculateNAVAsync("FUND1", new DateTime(2024, 12, 31)).Wait();
        nav.CalculateNAVAsync("FUND1", new DateTime(2024, 12, 1)).Wait();
        Assert.Equal((0m, 150075m), (nav.NAV.LiabilitiesShareholder, nav.NAV.ReceivableShareholder));   // the subscriptions unpaid on the 1st, no redemption yet

        // With both brokerage columns null, the subscription and redemption rates fall back to the
        // unit value. With them set, the rates asserted earlier differ from it; 106.8075 is
        // exactly 105.75 × 1.01.
        using var noCharges = new LibraryHarness("USE [Invest Fund]\nGO\nUPDATE Funds SET BrokerageNew = NULL, BrokerageOut = NULL;");
        Assert.Contains("ValuePerUnit=105.75, SubscriptionRate=105.75, RedemptionRate=105.75", noCharges.Run("N1", "FUND1", "2024-12-31"));

        // This adds a 1000 USD deposit to a new money account with 3.6 % interest on a 360-day
        // basis, booked at 11 NOK per USD.
        using var usdAccount = new LibraryHarness("USE [Invest Total]\nGO\nINSERT INTO Instruments (Symbol, CurrencyCode, Module, Owner, CalculationFactor, OriginalInterest, InterestCalculate)" +
            " VALUES ('FUND-USD', 'USD', 'Money', 'FUND1', 1, 3.6, '360');\nINSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, PayDate, Number, PaidAmount, Rate," +
            " CurrencyTrade, CurrencyRate, TransType, Type, TransnumberBuy, Paid) VALUES (45, 'FUND-USD', 'FUND1', 'F1', '20241101', '20241101', 1000, 1000, 1, 'USD', 11, 'Manual', 'Deposits', 0, 1);");
        // Cash rises by 11 350, which is 1000 USD at 11.35 rather than at the deposit's 11. The
        // interest is 1000 × 3.6 % × 30 / 360 = 3 USD for the 30 days since the last NAV on 1
        // December.
        Assert.Contains("Cash=61425, AccruedMoneyFromLastNAV=34.05,", usdAccount.Run("N1", "FUND1", "2024-12-31"));   // 3 USD of interest in December, at 11.35
    }

    [Fact]
    public void N1_SameDayDealsRepricedAtTheNewRate_WhenTheRateIsSetAfterTheNav()
    {
        // Three deals fall on the NAV date. The first is a buy with fixed units, the second a sell
        // with fixed units and a fixed cash amount, and the third a buy with no flag set.
        using var run = new LibraryHarness("USE [Invest Fund]\nGO\nINSERT INTO Transactions (Transnumber, FundCode, TransType, Investor, Dealer, DealDate, SettlementDate, UnitNumber, Rate, Value," +
            " Cost, BankCost, TotalAmount, CurrencyRate, CurrencyTrade, Rest, Portfolio, FixedUnits, FixedCost, FixedAmount) VALUES" +
            " (700010, 'FUND1', 'BUY', 'INV2', 'DLR', '20241231', '20250103', 100, 100, 10000, 50, 0, 10050, 1, 'NOK', 100, 'A', 1, 0, 0)," +
            " (700011, 'FUND1', 'SELL', 'INV1', 'DLR', '20241231', '20250103', 50, 100, 5000, 20, 5, 4980, 1, 'NOK', 50, 'A', 1, 0, 1)," +
            " (700012, 'FUND1', 'BUY', 'INV1', 'DLR', '20241231', '20250103', 20, 100, 2000, 10, 0, 2010, 1, 'NOK', 20, 'A', 0, 0, 0);");
        run.Run("N1", "FUND1", "2024-12-31");                                        // loads the fund setup, which is kept once read
        // The flag is a shared static setting; the finally block sets it back so other tests still
        // see false.
        BusinessBaseCore.Models.SettingsRepository.FundSetup.SetTransactionRateAfterNAV = true;
        try { run.Run("N1", "FUND1", "2024-12-31"); }
        finally { BusinessBaseCore.Models.SettingsRepository.FundSetup.SetTransactionRateAfterNAV = false; }

        // Each row becomes a space-separated string of invariant-culture numbers, so the result
        // does not depend on the machine's decimal separator.
        var deals = run.Rows("Fund", "SELECT UnitNumber, Value, Cost, IncInterest, Correction FROM Transactions WHERE Transnumber >= 700010 ORDER BY Transnumber")
            .Select(r => string.Join(" ", r.Values.Select(v => Convert.ToDouble(v).ToString(System.Globalization.CultureInfo.InvariantCulture)))).ToList();
        // 100 × 106.0461 = 10 604.61, and 53.02 is 0.5 % of it, the same share the original 50 was
        // of 10 000. The interest is -0.19 × 100 = -19.
        Assert.Equal("100 10604.61 53.02 -19 0", deals[0]);       // units fixed: the value follows the rate 106.0461; interest -0.19 a unit
        // 5302.3 - 4980 cash - 5 bank cost = 317.3, and -0.19 × 50 = -9.5.
        Assert.Equal("50 5302.3 317.3 -9.5 0", deals[1]);         // a sell with a fixed cash amount: the cost is the value less the cash and the bank cost
        // 2000 / 106.0461 ≈ 18.8597 units and -0.19 × 18.86 ≈ -3.58; the cost of 10 stays as it
        // was.
        Assert.Equal("18.859722 2000 10 -3.58 0", deals[2]);      // the value fixed: the units follow the rate
    }

    [Fact]
    public void N2_ACustodyFeeAloneIsStored_ALaterCalculationWithoutItCountsNone_AndDeferredTaxFollowsTheResult()
    {
        // Gives the fund a yearly custody fee rate of 0.5 so the calculation has a fee to count.
        using var run = new LibraryHarness("USE [Invest Fund]\nGO\nUPDATE Funds SET CustodyFeeYear = 0.5;");
        run.Run("N1", "FUND1", "2024-12-31");                                        // loads the fund setup, which is kept once read
        var nav = new BusinessBaseCore.Models.NAVRepository();
        BusinessBaseCore.Models.SettingsRepository.FundSetup.CalculateCustodyFee = true;
        try
        {
            nav.CalculateNAVAsync("FUND1", new DateTime(2024, 12, 31)).Wait();
            Assert.NotEqual(0m, nav.NAV.CustodyFeeFromLastNAV);
            // SaveNAV signals success with an empty string.
            Assert.Equal("", nav.SaveNAV());
            Assert.Equal(30, run.Rows("Fund", "SELECT * FROM DailyFee WHERE FeeCode IS NOT NULL").Count);   // one a day from the 2nd to the 31st
            // The rate is set to 0 straight in the database after the daily rows were stored. The
            // recalculation then reports no custody fee even though those rows remain.
            DatabaseDefinitionCore.DatabaseHandler.Databases.FundBase.Execute("UPDATE Funds SET CustodyFeeYear = 0");
            nav.CalculateNAVAsync("FUND1", new DateTime(2024, 12, 31)).Wait();
            Assert.Equal(0m, nav.NAV.CustodyFeeFromLastNAV);
        }
        finally { BusinessBaseCore.Models.SettingsRepository.FundSetup.CalculateCustodyFee = false; }

        // The inputs are set by hand, so CalculateDeferredTax works only from them: 22 % of an
        // unrealized 1000 is 220.
        nav.FundInfo.TaxOnProfitPercent = 22;
        (nav.NAV.UnrealizedResult, nav.NAV.DeferredTaxToLastNAV, nav.NAV.RealizedResult) = (1000m, 0m, 0m);
        Assert.Equal(220m, nav.CalculateDeferredTax("FUND1", new DateTime(2024, 12, 31)));   // no loss carried forward
        (nav.NAV.UnrealizedResult, nav.NAV.DeferredTaxToLastNAV) = (-1000m, 500m);
        Assert.Equal(0m, nav.CalculateDeferredTax("FUND1", new DateTime(2024, 12, 31)));     // a loss takes the stored tax to 0
    }

    [Fact]
    public void N2_SaveNavAndReadThePreviousOne()
    {
        using var run = new LibraryHarness();
        string output = run.Run("N2", "FUND1", "2024-12-31");

        // The previous NAV of the 31st is the one saved for the 30th.
        Assert.Contains("GetPreviousNAV 2024-12-31:\n  FundCode=FUND1, NAVDate=2024-12-30", output);
        // 137 475 - 250 = 137 225.
        Assert.Contains("TotalFundValue=137225.000000", output);   // the custody fee still to pay on the 30th
        Assert.Contains("GetPreviousNAV 2025-01-01:\n  FundCode=FUND1, NAVDate=2024-12-31", output);
        // One row is for the 30th and one for the 31st.
        Assert.Equal(2, run.Rows("Fund", "SELECT * FROM NAVCalculation").Count);
        // Saving also writes the unit value 105.75 to History under the fund's own symbol.
        Assert.Equal(105.75, Convert.ToDouble(run.Rows("History", "SELECT Rate FROM History WHERE Symbol = 'FUND1' AND RateDate = '2024-12-31 00:00:00'").Single()["Rate"]));
    }

    [Fact]
    public void N3_PublishNav_ExportFileAndMail()
    {
        using var run = new LibraryHarness();
        string output = run.Run("N3", "FUND1", "2024-12-31");

        // The two exported lines are the header and the fund's row.
        Assert.Contains("ExportName=NAV rates, ExportOK=True, ExportedLines=2", output);
        Assert.Contains("SYMBOL;DATE;NAV\n  FUND1;20241231;105.7500", output);
        Assert.Contains("MailNAV:\n  Calculated NAV mailed to Exchange!", output);
        Assert.Contains("To=fundhistupdate@example.com, Subject=FUND1-NAV", output);
        // Validation accepts a domain with digits and a hyphen but rejects a comma-separated list.
        Assert.True(BusinessBaseCore.Models.MailProvider.ValidateEmailAddress("fund.nav@oslo-bors2.example.no"));
        Assert.False(BusinessBaseCore.Models.MailProvider.ValidateEmailAddress("nav@example.com, other"));
        // The exported row carries the subscription rate, the redemption rate and the unit value,
        // in that order.
        Assert.Contains("20241231;NO0000000001;106.8075;105.2212;105.75;", output);
    }
}
