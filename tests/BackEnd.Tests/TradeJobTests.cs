/*
 * Runs the instrument, trade, cash and position jobs through LibraryHarness against the seeded
 * holdings described on the class. It checks the printed output and the rows left in the Total
 * database. Several tests then call TransactionsRepository or PositionsRepository directly while
 * the harness is still open, to check values the output does not print, such as AverageExpenses,
 * SoldAgio or a default grouping. Tests that need more data pass a SQL script to the harness
 * constructor, as PO1 does with SekBuy. The worked numbers below use 11.35 NOK per USD and, for
 * SEK, 98 or 103.2 NOK per 100.
 */
using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// Instruments, trades, cash and positions (I1, T1-T4, C1-C3, PO1-PO3) through the library example on its rows: INV1 holds
/// 100 EQNR (bought at 250) and 6 AAPL (10 bought at 220 USD, 4 sold at 240), an EQNR dividend, and the accounts
/// NOK-1 (75 000) and USD-1 (2 800).
/// </summary>
public class TradeJobTests
{
    [Fact]
    public void I1_InstrumentMasterData_CreatedUpdatedRoundedAndDeletedOnlyWithoutTrades()
    {
        using var run = new LibraryHarness();
        string output = run.Run("I1", "DNB", "DNB Bank", "NOK", "Finance", "2024-12-31");

        // Saving an instrument without a name is refused with this message, and the named save
        // succeeds afterwards.
        Assert.Contains("Missing Symbol Name", output);
        Assert.Contains("[DNB, DNB (DNB Bank)]", output);
        Assert.Contains("UpdateInstrument Sector:\n  Updated 1 record!\nGetInstrument:\n  Symbol=DNB, CurrencyCode=NOK, SymbolName=DNB Bank", output);
        Assert.Contains("Sector=Finance", output);
        Assert.Contains("RoundLot 1234.5:\n  1230", output);
        Assert.Contains("AccountBalance NOK-1:\n  75000", output);
        Assert.Contains("AccountBalance USD-1:\n  31780", output); // 2 800 USD at 11.35
        // The seeded NOK stock has four transactions, so its delete is refused, and the row check
        // below still finds exactly one instrument.
        Assert.Contains("DeleteInstrument EQNR:\n  There exists 4 transactions with Symbol EQNR.", output);
        // The new instrument has no trades, so it is deleted, and reading it back gives null.
        Assert.Contains("DeleteInstrument DNB:\n  1records deleted!\nGetInstrument:\n  (null)", output);
        Assert.Single(run.Rows("Total", "SELECT * FROM Instruments WHERE Symbol = 'EQNR'"));
    }

    [Fact]
    public void T1_ListAndReadTrades()
    {
        using var run = new LibraryHarness();
        string output = run.Run("T1", "INV1", "2");

        Assert.Contains("  (14 items)", output);
        Assert.Contains("GetByIdAsync 2:\n  Transnumber=2, Symbol=AAPL, Investor=INV1", output);
        // With the job's criteria the method appends Transactions.Number>0.
        Assert.Contains("GetTransactionCriteria:\n  Transactions.Investor='INV1' AND Transactions.Number>0", output);
        // An unknown transaction number gives null rather than an exception.
        Assert.Contains("GetTransaction 999999:\n  (null)", output);

        var trades = new BusinessBaseCore.Models.TransactionsRepository();
        Assert.Equal(14, trades.GetTransactionsList(null, null).Result.Count);            // no criteria: all 14, as GetAllAsync lists them
        // With an empty second argument no Number condition is appended. Compare the criteria the
        // job prints.
        Assert.Equal("Transactions.Investor='INV1'", trades.GetTransactionCriteria(new() { Investor = "INV1" }, ""));
    }

    [Fact]
    public void T2_SaveBuyAndSale_NumbersMatchesLotsPaysCashAndSettlesPastHolidays()
    {
        using var run = new LibraryHarness();
        string output = run.Run("T2", "NHY", "INV1", "2024-12-16", "100", "260", "60", "280");

        // The buy takes the next free number, 42, and the sale saved after it is stored as 44.
        Assert.Contains("GetNextTransnumber:\n  42", output);
        var trades = run.Rows("Total", "SELECT Transnumber, Number, Rest, SettlementDate, Expenses, RateBuy FROM ProTransactions WHERE Symbol = 'NHY' AND Investor = 'INV1' ORDER BY Transnumber");
        Assert.Equal(new object[] { 42L, 44L }, trades.Select(t => t["Transnumber"]));
        Assert.Equal(40.0, Convert.ToDouble(trades[0]["Rest"]));                                        // 100 bought, 60 sold
        // The buy settles two days after its trade date.
        Assert.Equal("2024-12-18 00:00:00", trades[0]["SettlementDate"]);
        Assert.Equal("2024-12-27 00:00:00", trades[1]["SettlementDate"]);             // Monday 23rd + 2 days past Christmas
        Assert.Equal(99.0, Convert.ToDouble(trades[0]["Expenses"]));                                    // the broker's minimum
        Assert.Equal(260.0, Convert.ToDouble(trades[1]["RateBuy"]));
        // A single link row ties the sale to the buy it consumed, carrying the 60 units taken from
        // it.
        var link = run.Rows("Total", "SELECT TransnumberBuy, Number FROM ProTransLink WHERE Transnumber = 44").Single();
        Assert.Equal(42L, link["TransnumberBuy"]);
        Assert.Equal(60.0, Convert.ToDouble(link["Number"]));
        var cash = run.Rows("Total", "SELECT Symbol, Number FROM ProTransactions WHERE SourceTransnumber IN (42, 44) ORDER BY SourceTransnumber");
        Assert.Equal(new[] { -26099.0, 16701.0 }, cash.Select(c => Convert.ToDouble(c["Number"])));  // -(100 x 260 + 99), 60 x 280 - 99
        // Both money legs go to the investor's NOK account.
        Assert.All(cash, c => Assert.Equal("NOK-1", c["Symbol"]));
        // RestOnDateTransaction reports the 40 units still open on the buy.
        Assert.Contains("RestOnDateTransaction buy:\n  40", output);
        Assert.Contains("GetCostTransactions open lots (matched by UpdateSoldOnTransactions):\n  Transnumber=42", output);
        Assert.Contains("Transaction with Transnumber 999999 not found!", output);

        var repository = new BusinessBaseCore.Models.TransactionsRepository();
        var sale = repository.GetTransaction(44);
        // Waiting on the task fills the cost fields of the same sale object, which is then read
        // directly.
        repository.GetCostTransactions(sale, "Stocks", false, true).Wait();
        Assert.Equal(0.99m, sale.AverageExpenses);                                                     // 99 over the 100 bought
    }

    [Fact]
    public void T2_SaleOfALotWithAnEarlierSale_TakesWhatIsLeftOfItAndNotTheEarlierSale()
    {
        using var run = new LibraryHarness();
        // The job buys 5 USD-stock units at 240 and then sells 8 at 250. Lot 2 was 10 units at 220
        // and had already lost 4 to an earlier sale.
        run.Run("T2", "AAPL", "INV1", "2024-12-02", "5", "240", "8", "250");

        var trades = run.Rows("Total", "SELECT Transnumber, Rest, OpenedNumber, ClosedNumber, RateBuy FROM ProTransactions WHERE Transnumber IN (2, 42, 44) ORDER BY Transnumber");
        Assert.Equal(new[] { 0.0, 3.0 }, trades.Take(2).Select(t => Convert.ToDouble(t["Rest"])));   // 6 of lot 2 left after sale 7, then 2 of 5
        // The sale closes all 8 units and opens none.
        Assert.Equal(-8.0, Convert.ToDouble(trades[2]["ClosedNumber"]));
        Assert.Equal(0.0, Convert.ToDouble(trades[2]["OpenedNumber"]));
        Assert.Equal(225.0, Convert.ToDouble(trades[2]["RateBuy"]));                                   // (6 x 220 + 2 x 240) / 8
        // There is one link row per lot taken, listed in lot order.
        Assert.Equal(new object[] { 2L, 42L }, run.Rows("Total", "SELECT TransnumberBuy FROM ProTransLink WHERE Transnumber = 44 ORDER BY TransnumberBuy").Select(l => l["TransnumberBuy"]));

        var repository = new BusinessBaseCore.Models.TransactionsRepository();
        var sale = repository.GetTransaction(44);
        // Only the last flag differs from the first T2 test, and here SoldAgio is read.
        repository.GetCostTransactions(sale, "Stocks", false, false).Wait();
        Assert.Equal(-12540m, sale.SoldAgio);                                                       // 6 of lot 2 x 220 x (1 - 10.5); lot 42 bought at the sale's rate
    }

    [Fact]
    public void T3_DeleteTrade_WithItsMoneyLeg()
    {
        using var run = new LibraryHarness();
        string output = run.Run("T3", "1");

        // Deleting trade 1 must also remove the row whose SourceTransnumber is 1, which is its
        // money leg.
        Assert.Contains("DeleteTransaction:\n  True", output);
        Assert.Empty(run.Rows("Total", "SELECT * FROM ProTransactions WHERE Transnumber = 1 OR SourceTransnumber = 1"));
        // The NOK-1 volume now reads 100 000, which is 25 000 above the 75 000 shown in I1.
        Assert.Contains("Symbol=NOK-1, Volume=100000", output);
        // A second delete of the same number finds nothing and returns False.
        Assert.Contains("DeleteTransaction again:\n  False", output);
    }

    [Fact]
    public void T4_Brokerage_FromTheBrokersFactorsWithItsMinimum()
    {
        using var run = new LibraryHarness();
        string output = run.Run("T4", "INV1", "EQNR", "BRK", "1000", "260");

        // The factor is a percentage, so 260 000 x 0.05 % = 130 before the fixed part is added.
        Assert.Contains("percent=0.05", output);
        Assert.Contains("CalculateExpenses 1000 x 260:\n  159", output);   // 260 000 x 0.05 % + 29
        // When the computed brokerage falls under the minimum, 99 is charged instead.
        Assert.Contains("(the minimum):\n  99", output);
    }

    [Fact]
    public void C1_InvestmentAccounts_CreatedUpdatedAndDeleted()
    {
        using var run = new LibraryHarness();
        string output = run.Run("C1", "INV1", "SEK-1", "SEK");

        // Asked for a USD default account, the job returns the NOK account NOK-1.
        Assert.Contains("GetDefaultInvestmentAccount INV1 USD:\n  Symbol=NOK-1", output);
        // An account without a symbol is refused, and the call returns False.
        Assert.Contains("CreateInvestmentAccount without a symbol:\n  False", output);
        Assert.Contains("GetInvestmentAccount SEK-1:\n  Symbol=SEK-1, SymbolName=Renamed account, CurrencyCode=SEK", output);
        // Reading SEK-1 after its deletion gives this message, and the table check below confirms
        // the row is gone.
        Assert.Contains("Symbol (Investment Account) not found!", output);
        Assert.Empty(run.Rows("Total", "SELECT * FROM Instruments WHERE Symbol = 'SEK-1'"));
    }

    [Fact]
    public void C2_MoneyLegs_WrittenChangedAndDeleted()
    {
        using var run = new LibraryHarness();
        string output = run.Run("C2", "NOK-1", "INV1", "1500", "2024-12-20");

        // A money leg in SEK cannot be written to the NOK account, and this message says so.
        Assert.Contains("there can't be transactions in currency SEK there!", output);
        Assert.Contains("Number=3000.000000", output);
        // Updating a leg that has no matching row returns this message.
        Assert.Contains("UpdateToMoneyExisting of a leg that isn't there:\n  No Money record with that criteria!", output);
        // The printed balance is 78 000, which is 3 000 above the 75 000 the table holds once the
        // leg for source transaction 100 has been deleted.
        Assert.Contains("UpdateAccountBalance NOK-1:\n  Symbol=NOK-1, SymbolName=INV1 NOK account, CurrencyCode=NOK, Owner=INV1, Issuer=Bank, DefaultPortfolio=CASH, Volume=78000", output);
        Assert.Empty(run.Rows("Total", "SELECT * FROM ProTransactions WHERE SourceTransnumber = 100"));
        Assert.Equal(75000.0, Convert.ToDouble(run.Rows("Total", "SELECT Volume FROM Instruments WHERE Symbol = 'NOK-1'").Single()["Volume"]));
    }

    [Fact]
    public void C3_CashBalancesAndAccruedInterest_PerAccount()
    {
        using var run = new LibraryHarness();
        string output = run.Run("C3", "INV1", "2024-10-01", "2024-12-31");

        // For USD-1, 2 800 x 11.35 = 31 780 in base currency, while the instrument value stays 2
        // 800.
        Assert.Contains("Symbol=USD-1, CurrencyCode=USD, Asset=2800, MarketCurrencyRate=11.35, MarketValueInstrument=2800, MarketValueBase=31780", output);
        // 100 000 x 3.65 % x 3/366 + 75 000 x 3.65 % x 88/366, and 5 000 x 1 % x 3/360 + 2 800 x 1 % x 88/360 on its own.
        Assert.Contains("Symbol=NOK-1, CurrencyCode=NOK, Asset=100000, MarketCurrencyRate=1, MarketValueInstrument=100000, MarketValueBase=100000, InterestAccruedEndInstrument=688.114", output);
        // The USD account uses a 360-day year at 1 %, which gives 0.417 + 6.844 = 7.261.
        Assert.Contains("InterestAccruedEndInstrument=7.261", output);
        // With neither an investor nor an account given, the result is empty.
        Assert.Contains("AccruedInterest without investor or account:\n  (0 items)", output);
    }

    [Fact]
    public void C3_AccruedInterestOfAnF30Account_ReadsTheYearPartOfItsDayCount()
    {
        // The script switches USD-1 to F30/360. The expected interest stays 7.261, so only the 360
        // in the year part feeds the calculation.
        using var run = new LibraryHarness("USE [Invest Total]\nGO\nUPDATE Instruments SET InterestCalculate = 'F30/360' WHERE Symbol = 'USD-1';");

        Assert.Contains("InterestAccruedEndInstrument=7.261", run.Run("C3", "INV1", "2024-10-01", "2024-12-31"));
    }

    /// <summary>A buy of 100 VOLV at 250 SEK (98 NOK per 100 SEK), stored as SaveTransaction stores a buy: RateBuy 0.</summary>
    internal const string SekBuy = "USE [Invest Total]\nGO\n" +
        "INSERT INTO Instruments (Symbol, SymbolName, CurrencyCode, Module, CalculationFactor) VALUES ('VOLV', 'Volvo', 'SEK', 'Stocks', 1);" +
        "INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, Number, Rest, Rate, RateBuy, Expenses, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)" +
        " VALUES (90, 'VOLV', 'INV1', 'P1', '20241202', 100, 100, 250, 0, 0, 'SEK', 98, 98, 'Buy', 'Buy', 0);";

    [Fact]
    public void PO1_Positions_ValuedAtHistoryAndCurrencyRates()
    {
        using var run = new LibraryHarness(SekBuy);
        string output = run.Run("PO1", "INV1", "2024-12-31");

        // 6 x 252.2 = 1 513.2 and 1 513.2 x 11.35 = 17 174.82. The cost 6 x 220 = 1 320 at a buy
        // rate of 10.5 gives 13 860.
        Assert.Contains("Symbol=AAPL, CurrencyCode=USD, Asset=6, MarketRate=252.2, MarketCurrencyRate=11.35, MarketValueInstrument=1513.2, MarketValueBase=17174.82, CostValueInstrument=1320, CostValueBase=13860", output);
        Assert.Contains("Symbol=EQNR, CurrencyCode=NOK, Asset=100, MarketRate=270.5, MarketCurrencyRate=1, MarketValueInstrument=27050", output);
        Assert.Contains("CurrencyCode=USD, Asset=2806", output);
        // SEK rates are quoted per 100: 25 000 x 103.2 / 100 = 25 800 at market, and 25 000 x 98 /
        // 100 = 24 500 at cost.
        Assert.Contains("Symbol=VOLV, CurrencyCode=SEK, Asset=100, MarketRate=250, MarketCurrencyRate=103.2, MarketValueInstrument=25000, MarketValueBase=25800, CostValueInstrument=25000, CostValueBase=24500", output);

        // Empty strings are passed for both grouping arguments to check the default grouping.
        var byDefault = new BusinessBaseCore.Models.PositionsRepository().GetPositionsListAsync(new() { Investor = "INV1", ReportEndDate = new DateTime(2024, 12, 31) }, "", "").Result;
        Assert.Contains(byDefault, p => p.Symbol == "VOLV" && p.Asset == 100);           // an empty grouping groups by symbol
    }

    [Fact]
    public void PO2_RealisedResultAndIncome_GroupedAsAsked()
    {
        using var run = new LibraryHarness();
        string output = run.Run("PO2", "INV1", "2024-01-01", "2024-12-31");

        // In this grouping the USD stock shows zero holding and zero value fields, and only the
        // realised result is filled.
        Assert.Contains("Symbol=AAPL, CurrencyCode=USD, Asset=0, MarketRate=0, MarketCurrencyRate=0, MarketValueInstrument=0, MarketValueBase=0, CostValueInstrument=0, CostValueBase=0, UnrealizedInstrument=0, UnrealizedBase=0, RealizedInstrument=-80", output);
        Assert.Contains("DividendAndInterestInstrument=350", output);
        Assert.Matches(@"GetIncomeTransactionsAsync by symbol:\n  Investor=INV1, Portfolio=P1, Symbol=AAPL", output);
        // With no criteria the income call gives null, not an empty list.
        Assert.Contains("GetIncomeTransactions without criteria:\n  (null)", output);
    }

    [Fact]
    public void PO3_PortfolioDataset_SymbolInvestorSectorAndTradeTables()
    {
        using var run = new LibraryHarness();
        string output = run.Run("PO3", "INV1");

        Assert.Contains("Table PositionsInvestor:\n  Investor=INV1, Market Value=207863.2", output);   // market values in the instruments' currencies
        Assert.Contains("Table PositionsSector:\n", output);
        // The sector table puts the NOK stock's 100 x 270.5 = 27 050 under Energy.
        Assert.Contains("Sector=Energy, Market Value=27050", output);
        Assert.Contains("  (9 rows)", output);
    }
}
