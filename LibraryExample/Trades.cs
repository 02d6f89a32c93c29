// The library example's jobs on instruments, trades, cash and positions (I1, T1-T4, C1-C3, PO1-PO3 of
// ../shared/JOBS.md): the caller's part only, each call's answer printed.
using BusinessBaseCore.Models;

namespace LibraryExample
{
    public static partial class Program
    {
        /// <summary>
        /// Runs an instrument from validation through create, read, update and delete. The symbol
        /// is created with LotSize 10 before RoundLot is asked about 1234.5.
        /// </summary>
        private static void InstrumentMasterData(string symbol, string name, string currency, string sector, DateTime date)
        {
            var instruments = new InstrumentsRepository();
            // Validation runs on an instrument with symbol, currency and module but no SymbolName,
            // before anything is created.
            Show("ValidateInstrument without a name", instruments.ValidateInstrument(new Instruments { Symbol = symbol, CurrencyCode = currency, Module = Modules.Stocks }));
            Show("CreateInstrument", instruments.CreateInstrument(new Instruments { Symbol = symbol, SymbolName = name, CurrencyCode = currency, Module = Modules.Stocks, LotSize = 10, RateDate = date }));
            Show("GetInstrument", instruments.GetInstrument(symbol));
            Show("GetInstrumentList " + name, instruments.GetInstrumentList(name));
            Show("GetInstrumentDictionary", instruments.GetInstrumentDictionary("", Modules.Stocks));
            // The list names Sector as the field to update. The object carries nothing else but
            // the symbol that identifies the row.
            Show("UpdateInstrument Sector", instruments.UpdateInstrument(new Instruments { Symbol = symbol, Sector = sector }, new List<string> { "Sector" }));
            Show("GetInstrument", instruments.GetInstrument(symbol));
            Show("RoundLot 1234.5", instruments.RoundLot(symbol, 1234.5m));
            Show("GetInstrumentTypes", instruments.GetInstrumentTypes());
            Show("GetInterestCodes", instruments.GetInterestCodes());
            // The criteria 1=1 matches every Money instrument. For each account it shows the
            // balance on the date and the Volume of the refreshed instrument, with ?. giving null
            // when no instrument comes back.
            foreach (var account in instruments.GetInstrumentList("", Modules.Money, "1=1"))
            {
                Show("AccountBalance " + account.Symbol, instruments.AccountBalance(account.Symbol, date));
                Show("UpdateStaticFieldsAndGetInstrument " + account.Symbol, instruments.UpdateStaticFieldsAndGetInstrument(account.Symbol, date)?.Volume);
            }
            // EQNR is deleted before the created symbol, and the last read shows whether the
            // created one is gone.
            Show("DeleteInstrument EQNR", instruments.DeleteInstrument("EQNR"));
            Show("DeleteInstrument " + symbol, instruments.DeleteInstrument(symbol));
            Show("GetInstrument", instruments.GetInstrument(symbol));
        }

        /// <summary>A trade as a trade ticket enters it: the amount to pay (buy) or receive (sale) with the expenses.</summary>
        private static Transactions Trade(string symbol, string investor, DateTime date, decimal number, decimal rate, decimal expenses, string type) => new Transactions
        {
            Symbol = symbol, Investor = investor, Portfolio = "P1", Broker = "BRK", TradeDate = date, Number = number, Rate = rate,
            Expenses = expenses, Type = type, TransType = type, InvestmentAccount = "", AmountTrans = -number * rate - expenses
        };

        /// <summary>The fields of a trade that the jobs show.</summary>
        private static object Brief(Transactions t) => t == null ? null : new
        {
            t.Transnumber, t.Symbol, t.Investor, t.TradeDate, t.SettlementDate, t.PayDate, t.Number, t.Rate, t.Expenses, t.CurrencyTrade, t.CurrencyRate,
            t.Rest, t.OpenedNumber, t.ClosedNumber, t.RateBuy, t.ExpensesBuy, t.TransnumberBuy, t.Type, t.TransType, t.InvestmentAccount, t.SourceTransnumber,
            t.SoldNumber, t.AvailableNumber, t.SoldCostPriceTrans, t.SoldResultTrans
        };

        /// <summary>
        /// Buys, sells a week later, then takes the link between sale and buy lots apart and
        /// rebuilds it. Each step reads back what the previous one stored.
        /// </summary>
        private static async Task Trades(string symbol, string investor, DateTime date, decimal number, decimal rate, decimal saleNumber, decimal saleRate)
        {
            var trades = new TransactionsRepository();
            // The module comes from the instrument master. A missing symbol leaves it null, and it
            // is passed that way to the expense, settlement and cost calls.
            string module = new InstrumentsRepository().GetInstrument(symbol)?.Module;
            Show("GetNextTransnumber", CommonRepository.GetNextTransnumber(CommonRepository.TransnumberType.ProTransactions));
            // The expense is computed before the ticket is built, since Trade folds it into
            // AmountTrans. For example, 100 at 50 with 29 in expenses gives -100 x 50 - 29 =
            // -5029.
            var buy = Trade(symbol, investor, date, number, rate, trades.CalculateExpenses(investor, symbol, "BRK", module, TransTypes.Buy, number, rate), TransTypes.Buy);
            Show("SaveTransaction buy", await trades.SaveTransaction(buy, null, true));
            DateTime saleDate = date.AddDays(7);
            // The sale number is negated for the ticket but passed positive to CalculateExpenses.
            // Selling 100 at 60 with 29 in expenses gives AmountTrans 100 x 60 - 29 = 5971.
            var sale = Trade(symbol, investor, saleDate, -saleNumber, saleRate, trades.CalculateExpenses(investor, symbol, "BRK", module, TransTypes.Sale, saleNumber, saleRate), TransTypes.Sale);
            Show("CreateAndUpdateAsync sale", await trades.CreateAndUpdateAsync(sale, null));
            Show("GetSettlementDate of the sale", new CountryRepository().GetSettlementDate(module, saleDate, symbol));
            // Transnumber is read from buy and sale after saving; ?? 0 asks for number 0 when it
            // is still null.
            Show("GetTransaction buy", Brief(trades.GetTransaction(buy.Transnumber ?? 0)));
            var savedSale = trades.GetTransaction(sale.Transnumber ?? 0);
            Show("GetTransaction sale", Brief(savedSale));
            // Everything below works on the sale's links, so a sale that was not stored ends the
            // job here.
            if (savedSale == null) return;
            Show("GetCostTransactions connected to the sale", (await trades.GetCostTransactions(sale, module, true, false)).Select(Brief));
            // Shows what is left of the bought number on the sale date, first for the buy's own
            // lot and then for the investor's whole holding in the symbol.
            Show("RestOnDateTransaction buy", trades.RestOnDateTransaction(number, buy.Transnumber, saleDate, null));
            Show("RestOnDateSymbol", trades.RestOnDateSymbol(investor, symbol, saleDate, ""));
            // Money legs are found by SourceTransnumber, the trade number they point back to, for
            // buy and sale at once.
            Show("Money legs", (await trades.GetTransactionsList(null, $"Transactions.SourceTransnumber IN ({buy.Transnumber},{sale.Transnumber})")).Select(Brief));
            // Removing the sale's link changes what the connected query returns. Open lots are
            // then fetched with the connected flag false and handed back to rebuild the link.
            Show("DeleteTransLinkAndUpdateRestInBase sale", trades.DeleteTransLinkAndUpdateRestInBase(sale));
            Show("GetCostTransactions connected after the delete", (await trades.GetCostTransactions(sale, module, true, false)).Select(Brief));
            var open = await trades.GetCostTransactions(sale, module, false, false);
            Show("GetCostTransactions open lots (matched by UpdateSoldOnTransactions)", open.Select(Brief));
            Show("UpdateTransLinkAndCostFieldsToBase", await trades.UpdateTransLinkAndCostFieldsToBase(open, sale));
            Show("GetCostTransactions connected again", (await trades.GetCostTransactions(sale, module, true, false)).Select(Brief));
            // Saving a number absent from the table shows the answer for an update with no row to
            // match.
            Show("SaveTransaction of a Transnumber that isn't there", await trades.SaveTransaction(new Transactions { Transnumber = 999999, Symbol = symbol }, null));
        }
        private static async Task ListTrades(string investor, long transnumber)
        {
            var trades = new TransactionsRepository();
            Show("GetAllAsync", (await trades.GetAllAsync()).Select(Brief));
            // GetByIdAsync takes an int, so the long number is cast; GetTransaction takes the long
            // as it is.
            Show("GetByIdAsync " + transnumber, Brief(await trades.GetByIdAsync((int)transnumber)));
            Show("GetTransaction " + transnumber, Brief(trades.GetTransaction(transnumber)));
            var criteria = new Transactions { Investor = investor, Type = TransTypes.Buy };
            // The criteria object sets investor and type, and the extra text restricts the rows to
            // positive numbers. The list call also orders by TradeDate.
            Show("GetTransactionCriteria", trades.GetTransactionCriteria(criteria, "Transactions.Number>0"));
            Show("GetTransactionsList", (await trades.GetTransactionsList(criteria, "Transactions.Number>0", "TradeDate")).Select(Brief));
            Show("GetTransaction 999999", Brief(trades.GetTransaction(999999)));
        }

        private static async Task DeleteTrade(long transnumber)
        {
            var trades = new TransactionsRepository();
            var cash = new CashRepository();
            // The trade is read before it is deleted, so its Investor is still at hand for the
            // account balances below.
            var trade = trades.GetTransaction(transnumber);
            Show("GetTransaction " + transnumber, Brief(trade));
            Show("Money leg", (await trades.GetTransactionsList(null, "Transactions.SourceTransnumber=" + transnumber)).Select(Brief));
            // The trade and its money leg are deleted in separate calls. The reads after them show
            // both gone, and a second delete shows the answer when nothing is left.
            Show("DeleteTransaction", await trades.DeleteTransaction(transnumber));
            Show("DeleteFromMoney", cash.DeleteFromMoney(transnumber));
            Show("GetTransaction after the delete", Brief(trades.GetTransaction(transnumber)));
            Show("Money leg after the delete", (await trades.GetTransactionsList(null, "Transactions.SourceTransnumber=" + transnumber)).Select(Brief));
            if (trade != null)
                Show("GetInvestmentAccounts (balance in Volume)", cash.GetInvestmentAccounts(trade.Investor, "").Select(a => new { a.Symbol, a.Volume }));
            Show("DeleteTransaction again", await trades.DeleteTransaction(transnumber));
        }

        /// <summary>
        /// Reads the percent, fixed and minimum fee factors through out parameters. It then prices
        /// a full trade, a hundredth of it, and the same trade under the Money module.
        /// </summary>
        private static void Brokerage(string investor, string symbol, string broker, decimal number, decimal rate)
        {
            var trades = new TransactionsRepository();
            string module = new InstrumentsRepository().GetInstrument(symbol)?.Module;
            trades.ExpensesFactors(investor, symbol, broker, module, TransTypes.Buy, out decimal percent, out decimal fix, out decimal minimum);
            Show("ExpensesFactors " + broker, new { percent, fix, minimum });
            Show($"CalculateExpenses {number} x {rate}", trades.CalculateExpenses(investor, symbol, broker, module, TransTypes.Buy, number, rate));
            // A trade of number / 100 (1000 becomes 10) is the case the label marks as landing on
            // the minimum fee.
            Show($"CalculateExpenses {number / 100} x {rate} (the minimum)", trades.CalculateExpenses(investor, symbol, broker, module, TransTypes.Buy, number / 100, rate));
            Show("CalculateExpenses in Money (the module's own factors)", trades.CalculateExpenses(investor, symbol, broker, Modules.Money, TransTypes.Buy, number, rate));
        }

        /// <summary>
        /// Reads existing accounts, then creates, renames, reads and deletes one. The blank-symbol
        /// create and the unknown NONE update show the answers for bad input.
        /// </summary>
        private static void InvestmentAccounts(string investor, string account, string currency)
        {
            var cash = new CashRepository();
            Show("GetInvestmentAccount NOK-1", Account(cash.GetInvestmentAccount("NOK-1")));
            Show("GetInvestmentAccounts " + investor, cash.GetInvestmentAccounts(investor, "").Select(Account));
            Show("GetDefaultInvestmentAccount " + investor + " USD", Account(cash.GetDefaultInvestmentAccount(investor, "USD")));
            Show("CreateInvestmentAccount " + account, cash.CreateInvestmentAccount(new Instruments
            {
                Symbol = account, SymbolName = investor + " " + currency + " account", CurrencyCode = currency, Module = Modules.Money, Owner = investor,
                Issuer = "Bank", DefaultPortfolio = "P1", AssetClass = "Cash", RateDate = DateTime.Today
            }));
            Show("CreateInvestmentAccount without a symbol", cash.CreateInvestmentAccount(new Instruments { Module = Modules.Money }));
            Show("UpdateInvestmentAccount SymbolName", cash.UpdateInvestmentAccount(new Instruments { Symbol = account, SymbolName = "Renamed account" }, new List<string> { "SymbolName" }));
            Show("GetInvestmentAccount " + account, Account(cash.GetInvestmentAccount(account)));
            Show("UpdateInvestmentAccount of an unknown account", cash.UpdateInvestmentAccount(new Instruments { Symbol = "NONE" }, new List<string> { "SymbolName" }));
            Show("DeleteInvestmentAccount " + account, cash.DeleteInvestmentAccount(account));
            Show("GetInvestmentAccount " + account + " after the delete", Account(cash.GetInvestmentAccount(account)));
        }

        /// <summary>
        /// Projects the account fields the jobs show; a null account stays null.
        /// </summary>
        private static object Account(Instruments a) => a == null ? null : new { a.Symbol, a.SymbolName, a.CurrencyCode, a.Owner, a.Issuer, a.DefaultPortfolio, a.Volume };

        private static async Task MoneyLegs(string account, string investor, decimal amount, DateTime date)
        {
            var cash = new CashRepository();
            var trades = new TransactionsRepository();
            // The 100 passed here is looked up afterwards as SourceTransnumber=100, which is how
            // this dividend's money leg is found again.
            Show($"UpdateToMoney {amount} into {account}", cash.UpdateToMoney(account, investor, "BRK", amount, "NOK", 1, date, date, date, Modules.Stocks, TransTypes.Dividend, "Dividend", 100, "Dividend EQNR", "", true));
            // Puts a SEK amount into the USD-1 account with a currency rate of 1, next to the NOK
            // one above.
            Show("UpdateToMoney in SEK into USD-1", cash.UpdateToMoney("USD-1", investor, "BRK", amount, "SEK", 1, date, date, date, Modules.Stocks, TransTypes.Dividend, "Dividend", 2, "Dividend AAPL", "", true));
            Show("Money leg of dividend 100", (await trades.GetTransactionsList(null, "Transactions.SourceTransnumber=100")).Select(Brief));
            // Rewrites the leg of source 100 with a new text and twice the amount. The next read
            // shows the change, and 999999 shows the answer for a leg that is not there.
            Show($"UpdateToMoneyExisting {amount * 2}", cash.UpdateToMoneyExisting(null, 100, "Dividend EQNR corrected", amount * 2));
            Show("Money leg of dividend 100", (await trades.GetTransactionsList(null, "Transactions.SourceTransnumber=100")).Select(Brief));
            Show("UpdateToMoneyExisting of a leg that isn't there", cash.UpdateToMoneyExisting(999999, 100, "", 1));
            // UpdateAccountBalance returns nothing to show, so the account is read back and its
            // Volume field carries the balance. It is read again after DeleteFromMoney.
            cash.UpdateAccountBalance(account);
            Show("UpdateAccountBalance " + account, Account(cash.GetInvestmentAccount(account)));
            Show("DeleteFromMoney 100", cash.DeleteFromMoney(100));
            Show("Money leg of dividend 100 after the delete", (await trades.GetTransactionsList(null, "Transactions.SourceTransnumber=100")).Select(Brief));
            Show("GetInvestmentAccount " + account, Account(cash.GetInvestmentAccount(account)));
        }

        private static void CashBalances(string investor, DateTime fromDate, DateTime toDate)
        {
            var cash = new CashRepository();
            // The ?. passes null through when no list comes back; otherwise each position is cut
            // to the fields Balance picks.
            Show($"GetBalanceList {investor} {toDate:yyyy-MM-dd}", cash.GetBalanceList(investor, "", toDate, true, false)?.Select(Balance));
            Show("AccruedInterest", cash.AccruedInterest(investor, "", fromDate, toDate)?.Select(Balance));
            // Read on the same instance right after AccruedInterest, so it shows what that call
            // left in the property.
            Show("AccruedInterestDetails", cash.AccruedInterestDetails);
            // With investor and account both blank, the result is shown as returned rather than
            // projected.
            Show("AccruedInterest without investor or account", cash.AccruedInterest("", "", fromDate, toDate));
        }

        private static object Balance(Position p) => new { p.Investor, p.Symbol, p.CurrencyCode, p.Asset, p.MarketCurrencyRate, p.MarketValueInstrument, p.MarketValueBase, p.InterestAccruedEndInstrument };

        /// <summary>
        /// Null-safe, so a GetPosition that finds nothing still prints as null.
        /// </summary>
        private static object Holding(Position p) => p == null ? null : new
        {
            p.Investor, p.Portfolio, p.Symbol, p.CurrencyCode, p.Asset, p.MarketRate, p.MarketCurrencyRate, p.MarketValueInstrument, p.MarketValueBase,
            p.CostValueInstrument, p.CostValueBase, p.UnrealizedInstrument, p.UnrealizedBase, p.RealizedInstrument, p.DividendAndInterestInstrument,
            p.TransAmountInstrument, p.IncomeAndExpenditureInstrument
        };

        private static async Task Positions(string investor, DateTime date)
        {
            var positions = new PositionsRepository();
            var criteria = new Position { Investor = investor, ReportEndDate = date };
            // Both calls use the same report end date, grouped by symbol here and by currency in
            // the async call. The booleans differ between the calls and are passed as they stand.
            Show("GetPositionsList", positions.GetPositionsList(criteria, "", "Transactions.Symbol", true, true, true, false, true)?.Select(Holding));
            Show("GetPositionsListAsync by currency", (await positions.GetPositionsListAsync(new Position { Investor = investor, ReportEndDate = date }, "", "Instruments.CurrencyCode", true, false, true))?.Select(Holding));
            // A single symbol, EQNR, is asked for with the symbol grouping.
            Show("GetPosition EQNR", Holding(await positions.GetPosition(new Position { Investor = investor, Symbol = "EQNR", ReportEndDate = date }, "", "Transactions.Symbol", true, true, true)));
        }

        private static async Task Income(string investor, DateTime fromDate, DateTime toDate)
        {
            var positions = new PositionsRepository();
            // Income over the report period, first per trade and then per symbol. Null criteria on
            // the last call shows the answer without them.
            Show("GetIncomeTransactions by trade", positions.GetIncomeTransactions(new Position { Investor = investor, ReportStartDate = fromDate, ReportEndDate = toDate }, "")?.Select(Holding));
            Show("GetIncomeTransactionsAsync by symbol", (await positions.GetIncomeTransactionsAsync(new Position { Investor = investor, ReportStartDate = fromDate, ReportEndDate = toDate }, "", "Transactions.Symbol"))?.Select(Holding));
            Show("GetIncomeTransactions without criteria", positions.GetIncomeTransactions(null, ""));
        }

        private static void PortfolioDataset(string investor)
        {
            var data = new PositionsRepository().GetPortfolioDataset(investor);
            Show("GetPortfolioDataset tables", data?.Tables.Count);
            // A null dataset is replaced by an empty table collection, so the loop then runs zero
            // times.
            foreach (System.Data.DataTable table in data?.Tables ?? new System.Data.DataSet().Tables)
                Show("Table " + table.TableName, table);
        }
    }
}
