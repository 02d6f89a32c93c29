/*
 * Checks the corporate-action jobs CA1 to CA3: registering and reading actions, previewing and
 * executing them, and undoing them. Most tests go through LibraryHarness, and one calls
 * CorporateActionRepository directly. Assertions cover the printed output, rows in the Total
 * database (ProTransactions, ProTransLink) and rows in the History database (CorporateActions).
 */
using BusinessBaseCore.Models;
using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// Corporate actions (CA1-CA3): a 1:2 split of NHY, held by INV2 (500 at 65), and a 4.50 dividend on EQNR, held by
/// INV1 (100, with the account NOK-1) and INV2 (300, no account).
/// </summary>
public class CorporateActionJobTests
{
    [Fact]
    public void CA1_CorporateActions_RegisteredReadAndTyped()
    {
        using var run = new LibraryHarness();
        string output = run.Run("CA1", "NHY", "EQNR", "2024-12-02");

        Assert.Contains("Dividend 1->1 Stocks", output);
        Assert.Contains("  (13 items)", output);
        Assert.Contains("GetCorporateActionListBySymbol NHY:\n  CAID=1, CAOrdinal=1, CAType=Adjusting, CADate=2024-12-02, FromSymbol=NHY", output);
        Assert.Contains("GetCorporateActionListByCAID 2:\n  CAID=2, CAOrdinal=1, CAType=Dividend", output);
        Assert.Contains("GetCorporateAction 0 1:\n  (null)", output);
        // Two actions are registered, CAID 1 and 2, so the next free ID is 3.
        Assert.Contains("GetNextCAID:\n  3", output);
    }

    [Fact]
    public void CA2_PreviewAndExecute_SplitAndCashDividendOnTwoHolders()
    {
        using var run = new LibraryHarness();
        string output = run.Run("CA2", "NHY", "EQNR", "2024-12-02");

        // The 1:2 split doubles the holding and halves the rate: 500 at 65 becomes 1000 at 32.5.
        Assert.Contains("Investor=INV2, FromSymbol=NHY, OldAsset=500, OldRate=65.000000, ToSymbol=NHY, NewAsset=1000, NewRate=32.500000", output);
        // INV1's 100 EQNR at 4.5 pay 450, booked to the account NOK-1.
        Assert.Contains("Investor=INV1, FromSymbol=EQNR, OldAsset=100, OldRate=4.5, ToSymbol=EQNR, NewAsset=100, NewRate=4.5, CashPayment=450.0, InvestmentAccount=NOK-1", output);
        Assert.Contains("Investor=INV2, FromSymbol=EQNR, OldAsset=300", output);
        var split = run.Rows("Total", "SELECT Number, Rate FROM ProTransactions WHERE CAID = 1 ORDER BY Number");
        // The split is stored as two transactions, 500 out and 1000 in, with the incoming one at
        // 32.5.
        Assert.Equal(new[] { -500.0, 1000.0 }, split.Select(r => Convert.ToDouble(r["Number"])));
        Assert.Equal(32.5, Convert.ToDouble(split[1]["Rate"]));
        // The lot bought as transaction 21 is linked for all 500 units.
        Assert.Equal(500.0, Convert.ToDouble(run.Rows("Total", "SELECT Number FROM ProTransLink WHERE TransnumberBuy = 21").Single()["Number"]));
        Assert.Equal(4, run.Rows("Total", "SELECT * FROM ProTransactions WHERE CAID = 2 AND TransnumberBuy = -999").Count);
        // Only INV1 has an account, so exactly one Dividend row of 450 lands on NOK-1.
        Assert.Equal(450.0, Convert.ToDouble(run.Rows("Total", "SELECT Number FROM ProTransactions WHERE Symbol = 'NOK-1' AND TransType = 'Dividend'").Single()["Number"]));
        // Every stored corporate action must be marked as executed.
        Assert.All(run.Rows("History", "SELECT Executed FROM CorporateActions"), r => Assert.NotEqual(0L, r["Executed"]));
        Assert.Matches(@"Holdings after:\n  Investor=FUND1, Symbol=EQNR, Asset=400.*\n  Investor=INV1, Symbol=EQNR, Asset=100.*\n  Investor=INV2, Symbol=NHY, Asset=500.*\n  Investor=INV2, Symbol=EQNR, Asset=300.*\n  Investor=INV2, Symbol=NHY, Asset=500", output);
    }

    /// <summary>INV2 sold 50 NHY after the split's date, matched against the lot of 500.</summary>
    private const string LaterSale =
        "USE [Invest Total]\nGO\nUPDATE ProTransactions SET Rest = 450 WHERE Transnumber = 21;" +
        "INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, RateBuy, Expenses, ExpensesBuy, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, ClosedNumber, OpenedNumber)" +
        " VALUES (90, 'NHY', 'INV2', 'P2', 'BRK', '20241220', -50, -50, 72, 65, 0, 0, 'NOK', 1, 1, 'Sale', 'Sale', -1000, -50, 0);" +
        "INSERT INTO ProTransLink (Transnumber, TransnumberBuy, TradeDate, Number, TransLinkType) VALUES (90, 21, '20241001', 50, 'FIFO-INV-INT');";

    [Fact]
    public void CA2_ExecuteBeforeALaterSale_MatchesTheSaleAgainAndPaysOnTheHoldingLeftAfterEarlierSales()
    {
        // LaterSale leaves 450 of lot 21 open and adds a 50-unit sale, dated after the split, that
        // is linked to that lot.
        using var run = new LibraryHarness(LaterSale);
        string output = run.Run("CA2", "NHY", "AAPL", "2024-12-10");

        Assert.Contains("Investor=INV1, FromSymbol=AAPL, OldAsset=6, OldRate=4.5, ToSymbol=AAPL, NewAsset=6, NewRate=4.5, CashPayment=27.0", output); // 10 bought, 4 sold
        // The run must not stop on the missing-ID message.
        Assert.DoesNotContain("No CA ID specified!", output);
        Assert.All(run.Rows("History", "SELECT Executed FROM CorporateActions"), r => Assert.NotEqual(0L, r["Executed"]));
        // After the split the sale is matched again: still for 50 units, but against a lot other
        // than 21.
        var link = run.Rows("Total", "SELECT TransnumberBuy, Number FROM ProTransLink WHERE Transnumber = 90").Single();
        Assert.Equal(50.0, Convert.ToDouble(link["Number"]));
        Assert.NotEqual(21L, link["TransnumberBuy"]);
    }

    [Fact]
    public void CA2_ADemergerGivesEachNewSymbolItsPart_ADividendPaysLessItsTax_AndAnActionThePreviewFailsOnIsNotExecuted()
    {
        using var run = new LibraryHarness();
        run.Run("CA1", "NHY", "EQNR", "2024-12-02");
        var actions = new CorporateActionRepository();
        // Builds a 1:1 Stocks action on NHY with Actual rounding; calls differ only in ID,
        // ordinal, type and target symbol.
        CorporateAction Action(int id, int ordinal, string type, string toSymbol) => new()
        {
            CAID = id, CAOrdinal = ordinal, CAType = type, Module = Modules.Stocks, CADate = new DateTime(2024, 12, 2), FromSymbol = "NHY", ToSymbol = toSymbol,
            UserFactor1 = 1, UserFactor2 = 1, RoundingRule = CorporateActionRoundingRules.Actual
        };

        // Two ordinals under one demerger ID give one preview row per target symbol, in ordinal
        // order.
        var demerger = actions.GetCorporateActionPreview(false, Action(9, 1, CorporateActionType.Demerging, "NHY"), Action(9, 2, CorporateActionType.Demerging, "AAPL")).Result;
        Assert.Equal(new[] { "NHY", "AAPL" }, demerger.caPreviewList.Select(p => p.ToSymbol));

        // A 4.50 dividend with 1.00 of withholding tax, paid in NOK at a currency rate of 1.
        var taxed = Action(11, 1, CorporateActionType.Dividend, "NHY");
        (taxed.NewRate, taxed.WithholdingTax, taxed.ToCurrency, taxed.NewCurrencyRate) = (4.5m, 1m, "NOK", 1m);
        Assert.Equal(1750m, actions.GetCorporateActionPreview(false, taxed, null).Result.caPreviewList.Single().CashPayment);   // 500 x (4.50 - 1.00)

        // An action of an unknown type is executed directly; it must report failure and leave no
        // row for CAID 10 in History.
        var unknownType = actions.ExecuteCorporateAction(Action(10, 1, "Spin-off", "NHY"), null).Result.caResult;
        Assert.False(unknownType.ExecutedOK);
        Assert.Empty(run.Rows("History", "SELECT * FROM CorporateActions WHERE CAID = 10"));
    }

    [Fact]
    public void CA3_UndoCorporateActions_RestoresTheHoldings()
    {
        using var run = new LibraryHarness();
        string output = run.Run("CA3", "NHY", "EQNR", "2024-12-02");

        // Undoing the split deletes its two executed transactions and its one record.
        Assert.Contains("DeleteCorporateAction split:\n  ExecutedOK=True, DeletedExecutedTransactions=2, AutoSoldTransactions=1, DeletedCARecords=1", output);
        Assert.Contains("Executed=False, Deactivated=True", output);
        Assert.Contains("DeleteCorporateAction 0:\n  No CA ID specified!", output);
        // After the undo, INV2 again holds 500 NHY at a cost of 32500, which is 500 x 65.
        Assert.Contains("Holdings after the undo:\n  Investor=FUND1, Symbol=EQNR, Asset=400, CostValueInstrument=100000\n  Investor=INV1, Symbol=EQNR, Asset=100, CostValueInstrument=25000\n  Investor=INV2, Symbol=EQNR, Asset=300, CostValueInstrument=73500\n  Investor=INV2, Symbol=NHY, Asset=500, CostValueInstrument=32500\n  (4 items)", output);
        // No transaction tied to any corporate action remains.
        Assert.Empty(run.Rows("Total", "SELECT * FROM ProTransactions WHERE CAID IS NOT NULL"));
        // A single lot link remains.
        Assert.Single(run.Rows("Total", "SELECT * FROM ProTransLink"));
    }
}
