/*
 * Runs the model portfolio, rebalancing and order jobs through LibraryHarness on the example
 * investors. It checks their printed output and the rows they store in the Total database. The
 * last test runs the order job once to prepare the data, then drives OrderRepository by hand.
 * CalculateOrder fills an order from its base amount, GetPositionsForAllocation reads the
 * positions, and AllocatePositions marks which investors take part.
 */
using BusinessBaseCore.Models;
using Xunit;

namespace BackEnd.Tests;

/// <summary>Model portfolios, rebalancing and orders (MP1, RB1, O1) on the example's two investors.</summary>
public class OrderJobTests
{
    [Fact]
    public void MP1_ModelPortfolios_SavedListedAndRead()
    {
        using var run = new LibraryHarness();
        string output = run.Run("MP1", "Balanced", "Growth");

        Assert.Contains("ModelPortfolioId=1, ModelPortfolioName=Balanced, RiskFactor=3, Details=AAPL 70% Apple USD; EQNR 40% Equinor NOK\n  ModelPortfolioId=2", output);
        // Filtering on risk 4 at most leaves only Balanced, with risk 3; Growth drops out.
        Assert.Contains("GetModelPortfolioList of risk 4 at most:\n  ModelPortfolioId=1, ModelPortfolioName=Balanced, RiskFactor=3, Details=AAPL 70% Apple USD; EQNR 40% Equinor NOK\n  (1 items)", output);
        Assert.Contains("GetModelPortfolioNameList:\n  Balanced\n  Growth", output);
        // A missing name returns null, while a model with no details still saves.
        Assert.Contains("GetModelPortfolio without a name:\n  (null)\nSaveModelPortfolio of a model without details:\n  True", output);
        // No detail row for NOK-1 is stored.
        Assert.Empty(run.Rows("Total", "SELECT * FROM ModelPortfolioDetails WHERE Symbol = 'NOK-1'"));
    }

    [Fact]
    public void RB1_Rebalancing_OrdersToTheModelInTheInstrumentsCurrencies()
    {
        using var run = new LibraryHarness();
        string output = run.Run("RB1", "INV1", "INV2");

        // INV1 is worth 252 504.82 NOK; the model wants 30 % AAPL, which holds 17 174.82: 5 160.93 USD more, 20 at 252.2.
        Assert.Contains("Symbol=EQNR, CurrencyCode=NOK, Asset=100, MarketRate=270.500000, MarketCurrencyRate=1, MarketValueBase=27050.000000", output);
        // 30 % of 252 504.82 is 75 751.446 NOK, and less the 17 174.82 held that gives the 58
        // 576.626 in AmountBase. That is 5160.93 USD at 11.35, and 5160.93 / 252.2 ≈ 20.46 is cut
        // to 20 shares.
        Assert.Matches(@"Investor=INV1, Portfolio=P1, Symbol=AAPL, Side=Buy, Quantity=20, .* AmountInstrument=5160\.93\d*, AmountBase=58576\.626", output);
        Assert.Contains("Investor=INV2, Portfolio=P2, Symbol=EQNR, Side=Sale, Quantity=-300", output);
        Assert.Contains("Investor=INV2, Portfolio=P2, Symbol=NOR27, Side=Sale, Quantity=-50000, LastPrice=1.015000", output);
        Assert.Contains("Position list for rebalancing is empty!", output);
        Assert.Contains("No Model Portfolio provided, or no Model Portfolio connected", output);
    }

    [Fact]
    public void O1_Order_CalculatedAllocatedSavedAndListed()
    {
        using var run = new LibraryHarness();
        string output = run.Run("O1", "EQNR", "50000", "2024-12-31");

        // 183 × 270.50 = 49 501.50, and with the 99 expenses AmountInstrument is 49 600.50, inside
        // the 50 000 base amount.
        Assert.Contains("Symbol=EQNR, Side=Buy, Quantity=183, LastPrice=270.500000, Expenses=99.000000, CurrencyCode=NOK, CurrencyRate=1, AmountInstrument=49600.50, AmountBase=50000", output);
        Assert.Contains("Investor=INV1, InvestorName=Ola Investor, MarketValueInvestor=252504.82, MarketValueCash=106780, CurrentAsset=100, InvestmentAccount=NOK-1", output);
        Assert.Contains("Investor=INV2, InvestorName=Kari Investor, MarketValueInvestor=166950", output);
        // The order is allocated to the fund and both investors.
        Assert.Equal(new object[] { "FUND1", "INV1", "INV2" }, run.Rows("Total", "SELECT Investor FROM OrderAllocation WHERE OrderNumber = 1 ORDER BY Investor").Select(r => r["Investor"]));
        Assert.Equal(1.0, Convert.ToDouble(run.Rows("Total", "SELECT Quantity FROM Orders").Single()["Quantity"]));
        // FUND1's quantity is cut to what its cash buys, and its amounts follow: 185.12 x 270.50 + 107.99 expenses.
        Assert.Contains("Investor=FUND1, Include=True, OrderAsset=185.12014787430683918669131238, NewPercent=0, AmountInstrument=50182.98", output);
        Assert.Contains("in equal shares:\n  Investor=FUND1, OrderAsset=28\n  Investor=INV1, OrderAsset=28\n", output);   // 90 over three orders, less expenses
    }

    [Fact]
    public void O1_OneOrderPerGroup_GoesToTheInvestorWithTheMostCashInEachGroup()
    {
        // INV2 and FUND1 are moved into group G2, so INV1 stands alone in its group.
        using var run = new LibraryHarness("USE [Invest Service]\nGO\nUPDATE Address SET InvestorGroup = 'G2', DefaultPortfolio = 'A1' WHERE ShortCode = 'INV2';\n" +
            "UPDATE Address SET InvestorGroup = 'G2' WHERE ShortCode = 'FUND1';");
        run.Run("O1", "EQNR", "50000", "2024-12-31");
        var orders = new OrderRepository();
        var instrument = new InstrumentsRepository().GetInstrument("EQNR");
        // The second argument names AmountBase as the field the rest of the order is calculated
        // from.
        var order = orders.CalculateOrder(new Order
        {
            Symbol = "EQNR", Side = TransTypes.Buy, OrderType = OrderTypes.MarketOrder, Module = instrument.Module, Broker = "BRK", CurrencyCode = "NOK", CurrencyRate = 1,
            LastPrice = 270.5m, AmountBase = 50000, AllocationMethod = AllocationMethods.InvestorMarketValue, OneOrderPer = OneOrderPer.InvestorGroup
        }, "AmountBase");

        var allocated = orders.AllocatePositions(orders.GetPositionsForAllocation("EQNR", order.Side, "", new DateTime(2024, 12, 31)), order, instrument);
        Assert.Equal(new[] { "INV1", "FUND1" }, allocated.Where(p => p.Include).Select(p => p.Investor));   // G1: INV1; G2: FUND1's 50 075 over INV2's 0
    }
}
