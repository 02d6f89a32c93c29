/*
 * Loads, saves and deletes trading transactions, and works out how a sale closes earlier open
 * positions. SaveTransaction is the main path: it loads the stored row or adopts the incoming
 * object, fills defaults from the instrument, module settings and country data, then inserts or
 * updates the row. For a realization it calls GetCostTransactions, which runs one grouped query
 * over Transactions and ProTransLink and then runs UpdateAverageCostOnTransactions and
 * UpdateSoldOnTransactions in that order; UpdateTransLinkAndCostFieldsToBase then writes the
 * results. Last, the cash movement is posted or removed through the shared cash repository. Much
 * of the SQL is built by concatenation, with SqlText doubling single quotes inside string
 * literals.
 */
using CommonUtilsCore;
using static CommonUtilsCore.GlobalLog;
using DatabaseDefinitionCore;
using DBConnectionCore;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using BusinessBaseCore;
using System.Linq.Expressions;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static CommonUtilsCore.Logger;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Handle database communication with Transactions table.
    /// </summary>
    public class TransactionsRepository : BaseRepository, ITransactionsRepository
    {
        /// <summary>
        /// The address rep.
        /// </summary>
        IAddressRepository addressRep;
        /// <summary>
        /// The inst rep.
        /// </summary>
        IInstrumentsRepository instRep;
        /// <summary>
        /// The cash repository.
        /// </summary>
        static CashRepository cashRepository;
        /// <summary>
        /// The country repository.
        /// </summary>
        CountryRepository countryRep;
        /// <summary>
        /// The configuration.
        /// </summary>
        private IConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="BusinessBaseCore.Models.TransactionsRepository"/> class.
        /// </summary>
        public TransactionsRepository()
        {
            // Each instance builds its own address, country and instrument repositories.
            // cashRepository is a static field, so every new TransactionsRepository replaces the
            // cash repository that all instances share.
            addressRep = new AddressRepository();
            countryRep = new CountryRepository();
            instRep = new InstrumentsRepository();
            cashRepository = new CashRepository();
        }

        /// <summary>
        /// Gets all async.
        /// </summary>
        /// <returns>The all async.</returns>
        public async Task<List<Transactions>> GetAllAsync()
        {
            try
            {
                // Reads every row with no filter. ToList runs before the using block ends, so the
                // rows are fully read while the connection is still open.
                string sql = "SELECT * FROM Transactions";
                using (IDbConnection connection = CreateConnection())
                {
                    return (await connection.QueryAsync<Transactions>(sql)).ToList();
                }
            }
            catch (Exception ex)
            {
                // The rethrow keeps the message and puts the original exception in InnerException,
                // but callers only see the base Exception type. This holds for every wrapper of
                // this shape in the class.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the by identifier async.
        /// </summary>
        /// <returns>The by identifier async.</returns>
        /// <param name="transnumber">Unique transaction number.</param>
        public async Task<Transactions> GetByIdAsync(int transnumber)
        {
            try
            {
                string sql = "SELECT * FROM Transactions WHERE Transnumber = @Transnumber";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("Transnumber", transnumber, DbType.Int32);
                using (IDbConnection connection = CreateConnection())
                {
                    // Returns null when no row has this Transnumber. Callers must check for null
                    // rather than expect an exception.
                    return await connection.QueryFirstOrDefaultAsync<Transactions>(sql, parameters);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates and update async.
        /// </summary>
        /// <returns>The and update async.</returns>
        /// <param name="entity">Entity.</param>
        /// <param name="changedColumns">List of changed columns.</param>
        public async Task<string> CreateAndUpdateAsync(Transactions entity, IList<string> changedColumns)
        {
            try
            {
                // Calls SaveTransaction with updateInvestmentAccount true and calculateExpenses
                // false. A blank InvestmentAccount is filled from the investor's default account,
                // and any Expenses the caller sent are kept as they are. Error text comes back as
                // the returned string, not as an exception.
                return await SaveTransaction(entity, changedColumns, true, false);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Deletes the async.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="transnumber">Unique transaction number.</param>
        public async Task<bool> DeleteTransaction(long transnumber)
        {

            try
            {
                string sql = "DELETE FROM ProTransactions WHERE Transnumber = @Transnumber";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("Transnumber", transnumber, DbType.Int64);
                using (IDbConnection connection = CreateConnection())
                {
                    // ExecuteAsync returns the affected row count. A Transnumber with no matching
                    // row gives false, not an exception.
                    return (await connection.ExecuteAsync(sql, parameters)) > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }

        }

        /// <summary>
        /// Gets the transaction.
        /// </summary>
        /// <returns>A Transactions object.</returns>
        /// <param name="transnumber">Unique transaction number.</param>
        public Transactions GetTransaction(long transnumber)
        {
            try
            {
                string sql = "SELECT * FROM Transactions WHERE Transnumber = @Transnumber";
                // The text from GetUserCriteria comes straight after the Transnumber condition
                // with no connector added. It must therefore start with its own connector or be
                // empty, or the statement will not parse.
                sql += addressRep.GetUserCriteria("Investor");
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("Transnumber", transnumber, DbType.Int32);
                using (IDbConnection connection = CreateConnection())
                {
                    // Synchronous lookup. SaveTransaction uses it to tell an update of an existing
                    // row from a new record; a null result means no matching row.
                    return connection.QueryFirstOrDefault<Transactions>(sql, parameters);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the transactions list asynchronously.
        /// </summary>
        /// <returns>The transactions list.</returns>
        /// <param name="transactionCriteria">Transaction criteria class object.</param>
        /// <param name="advancedCriteria">SQL criteria.</param>
        public async Task<IList<Transactions>> GetTransactionsList(Transactions transactionCriteria, string advancedCriteria, string orderBy = "Transnumber")
        {
            // Turns the non-empty fields of transactionCriteria plus the raw advancedCriteria into
            // one WHERE body without the keyword. An empty result means no filter.
            string criteria = GetTransactionCriteria(transactionCriteria, advancedCriteria);

            // orderBy is concatenated into the SQL, so it may hold only word characters, dots,
            // whitespace and commas. "Symbol DESC, TradeDate" passes unchanged. Null, empty, or
            // text holding a quote or semicolon falls back to Transnumber.
            if (!Regex.IsMatch(orderBy ?? "", @"^[\w\.\s,]+$"))
            {
                orderBy = "Transnumber";
            }

            // The inner join on Currency2.Code drops any transaction whose CurrencyTrade has no
            // Currency2 row. The join's Divide column comes back in each object's CurrencyDivide.
            string sql = " SELECT Transactions.*,Currency2.Divide CurrencyDivide FROM Transactions INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code ";
            if (criteria != "")
                sql = sql + " WHERE " + criteria;
            sql = sql + " ORDER BY " + orderBy;

            try
            {
                using (IDbConnection connection = CreateConnection())
                {
                    return (await connection.QueryAsync<Transactions>(sql)).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Saves the transaction.
        /// </summary>
        /// <returns>Empty or Error message</returns>
        /// <param name="updateTransaction">Transactions object.</param>
        public async Task<string> SaveTransaction(Transactions updateTransaction, IList<string> changedColumns, bool updateInvestmentAccount = false, bool calculateExpenses = false)
        {
            // Failures come back as message strings, and an empty string means success. Callers
            // must test the result, because most validation problems do not throw.
            if (updateTransaction == null)
            {
                return "Transaction is empty!";
            }

            // A symbol is required only when there is no Transnumber, that is, for a new record.
            // An update may leave Symbol blank because the stored row already has one.
            if (updateTransaction.Transnumber == null && (updateTransaction.Symbol??"")=="")
            {
                return "Symbol is missing!";
            }
            // A null Transnumber is looked up as 0. When nothing is found, a nonzero Transnumber
            // is an error, and otherwise the incoming object itself becomes the record to insert.
            Transactions transaction = GetTransaction(updateTransaction.Transnumber ?? 0);
            if (transaction == null)
            {
                if ((updateTransaction.Transnumber ?? 0) != 0)
                {
                    return "Transaction with Transnumber " + updateTransaction.Transnumber.ToString() + " not found!";
                }
                transaction = updateTransaction;
            }
            // For an existing row, transaction still holds the stored values here, so the
            // instrument comes from the stored symbol. The incoming values are applied in the next
            // step.
            Instruments instrument = instRep.GetInstrument(transaction.Symbol);
            if (instrument == null)
            {
                return "Symbol " + transaction.Symbol + " not found in instruments. Please add the instrument with Symbol " + transaction.Symbol + " first.";
            }

            // The object returned by Parse.CloneObject, given the incoming object, the loaded
            // record and changedColumns, becomes the working record. Every later default and the
            // save below act on it.
            transaction = Parse.CloneObject(updateTransaction, transaction, changedColumns);

            // Module settings are found by the instrument's module index. UseOfPaid decides
            // whether payment fields are kept apart from the trade and settlement values.
            bool useOfPaid = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(instrument.Module)].UseOfPaid;

            // When payment is not tracked apart, the pay rate, paid flag and pay date copy the
            // currency rate and settlement date. The cash posting below then treats the movement
            // as paid.
            if (!useOfPaid)
            {
                transaction.PayCurrencyRate = transaction.CurrencyRate;
                transaction.Paid = true;
                transaction.PayDate = transaction.SettlementDate;
            }


            // Null amounts get neutral values so the arithmetic and the insert below always see
            // numbers. Number, Expenses, Clearing and the buy-side rate fields become 0,
            // CurrencyRate becomes 1 and Include becomes true. Rest starts equal to Number, so a
            // new buy of 100 has 100 still open.
            if (transaction.Number == null)
            {
                transaction.Number = 0;
            }

            if (transaction.Rest == null)
            {
                transaction.Rest = transaction.Number;
            }

            if (transaction.Expenses == null)
            {
                transaction.Expenses = 0;
            }

            if (transaction.Include == null)
            {
                transaction.Include = true;
            }

            if (transaction.Clearing == null)
            {
                transaction.Clearing = 0;
            }

            if (transaction.RateBuy == null)
            {
                transaction.RateBuy = 0;
            }

            if (transaction.CurrencyRate == null)
            {
                transaction.CurrencyRate = 1;
            }

            if (transaction.ExpensesBuy == null)
            {
                transaction.ExpensesBuy = 0;
            }

            if (transaction.InterestPayBuy == null)
            {
                transaction.InterestPayBuy = 0;
            }

            if (transaction.Clearing == null)
            {
                transaction.Clearing = 0;
            }

            // A missing buy-side value takes the matching current value. For example, CurrencyRate
            // 1.1 with a null CurrencyRateBuy stores 1.1 in both fields.
            if (transaction.Rate != null && transaction.RateBuy == null)
            {
                transaction.RateBuy = transaction.Rate;
            }

            if (transaction.CurrencyRate != null && transaction.CurrencyRateBuy == null)
            {
                transaction.CurrencyRateBuy = transaction.CurrencyRate;
            }

            if (transaction.Expenses != null && transaction.ExpensesBuy == null)
            {
                transaction.ExpensesBuy = transaction.Expenses;
            }

            if (transaction.InterestPay != null && transaction.InterestPayBuy == null)
            {
                transaction.InterestPayBuy = transaction.InterestPay;
            }

            if (transaction.Clearing != null && transaction.ClearingBuy == null)
            {
                transaction.ClearingBuy = transaction.Clearing;
            }

            // BuyDate falls back to the trade date of this record.
            if (transaction.BuyDate == null)
            {
                transaction.BuyDate = transaction.TradeDate;
            }

            // Module and CurrencyCode come from the instrument when blank. These steps run in this
            // order so that a blank CurrencyTrade, filled next from CurrencyCode, inherits the
            // instrument's currency.
            if ((transaction.Module ?? "") == "")
            {
                transaction.Module = instrument.Module;
            }

            if ((transaction.CurrencyCode  ?? "")== "")
            {
                transaction.CurrencyCode = instrument.CurrencyCode;
            }

            if ((transaction.CurrencyTrade ?? "")== "")
            {
                transaction.CurrencyTrade = transaction.CurrencyCode;
            }

            // A zero currency rate for a trade in the base currency from the general settings
            // becomes 1, so base-currency amounts are not multiplied to 0.
            if (transaction.CurrencyRate == 0 && transaction.CurrencyTrade == SettingsRepository.GeneralSetup.BaseCurrency)
            {
                transaction.CurrencyRate = 1;
            }

            if (transaction.SettlementDate == null)
            {
                // A missing settlement date is derived by the country repository from the module,
                // trade date and symbol.
                transaction.SettlementDate = countryRep.GetSettlementDate(transaction.Module, transaction.TradeDate, transaction.Symbol);
            }

            if (calculateExpenses)
            {
                // Runs only when asked for, and replaces any Expenses already on the record. A
                // null Number or Rate is passed as 0.
                transaction.Expenses = CalculateExpenses(transaction.Investor, transaction.Symbol, transaction.Broker, transaction.Module, transaction.Type, transaction.Number ?? 0, transaction.Rate ?? 0);
            }

            //Transaction table
            bool newTransaction = false;
            // A null or 0 Transnumber marks a new record. The next number is taken from
            // CommonRepository before the insert so the inserted row and all later links carry it.
            if (transaction.Transnumber == null || transaction.Transnumber == 0)
            {
                newTransaction = true;
                transaction.Transnumber = CommonRepository.GetNextTransnumber(CommonRepository.TransnumberType.ProTransactions);
            }

            List<string> keyList = new List<string>();
            keyList.Add("Transnumber");

            using (IDbConnection connection = CreateConnection())
            {
                try
                {
                    if (newTransaction)
                    {
                        // Dapper.Contrib inserts the whole object. An existing row instead goes
                        // through the base-class helper, which writes the changedColumns to
                        // ProTransactions.
                        await connection.InsertAsync(transaction);
                    }
                    else
                    {
                        UpdateChangedToDatabase(transaction, Modules.Total, changedColumns, "ProTransactions", true, true);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }

                // Sale linking runs only after the row is saved, because
                // UpdateTransLinkAndCostFieldsToBase throws for a sale without a Transnumber.
                if (transaction.HasRealization)
                {
                    IList<Transactions> saleTransLink = null;
                    try
                    {
                        // If GetCostTransactions throws, the method returns the text that
                        // StaticLog.GetLogFromBookmark gives back after this SetBookmark call,
                        // instead of rethrowing.
                        StaticLog.SetBookmark();
                        // AverageValues selects average-cost linking instead of FIFO, both for the
                        // query's link filter and for how the sale quantity is split.
                        bool showAvgCost = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(instrument.Module)].AverageValues;
                        saleTransLink = await GetCostTransactions(transaction, transaction.Module, false, showAvgCost);
                    }
                    catch
                    {
                        return StaticLog.GetLogFromBookmark();
                    }

                    // Null means GetBuyCriteria found no Symbol or Investor to match on. The
                    // transaction row is already saved at this point, so this return leaves it
                    // with no links.
                    if (saleTransLink == null)
                    {
                        return "No opening positions/buys for closing/sale!";
                    }

                    // An empty list means no open quantity matched, so no links or Rest values are
                    // written.
                    if (saleTransLink.Count > 0)
                    {
                        await UpdateTransLinkAndCostFieldsToBase(saleTransLink, transaction);
                    }
                }

                // For an existing row the stored InvestmentAccount is read before any cash update.
                // It lets the step below see when the account has been cleared, and it stays ""
                // for a new record.
                string InvestmentAccount = "";
                if (!newTransaction)
                {
                    string sql = "SELECT TOP 1 InvestmentAccount FROM ProTransactions WHERE Transnumber=@Transnumber";
                    // QueryFirst throws when no row matches. This call is outside the try below,
                    // so such an error reaches the caller as an exception.
                    InvestmentAccount = connection.QueryFirst<Transactions>(sql, new { Transnumber = transaction.Transnumber }).InvestmentAccount;
                }

                try
                {
                    if (updateInvestmentAccount)
                    {
                        if ((string.IsNullOrEmpty(transaction.InvestmentAccount)))
                        {
                            // When no account is given, the default account for this investor,
                            // trade currency and portfolio is used. A null result becomes "",
                            // which skips the cash posting.
                            transaction.InvestmentAccount = (cashRepository.GetDefaultInvestmentAccount(transaction.Investor
                                , transaction.CurrencyTrade, transaction.Portfolio))?.Symbol ?? "";

                        }
                    }

                    string cashError = "start";
                    if (transaction.InvestmentAccount != "")
                    {
                        // Builds the cash line text. For example, TransType Buy, Number 100,
                        // Symbol ABC, Rate 12.5 and Expenses 9 give "Buy 100 ABC to 12.5+9".
                        string Text = string.Format("{0} {1} {2} to {3}+{4}", transaction.TransType, transaction.Number, transaction.Symbol, transaction.Rate, transaction.Expenses);

                        // Settlement falls back to TradeDate. The pay date and paid flag come from
                        // the record only when UseOfPaid is set; otherwise the settlement date is
                        // used and the movement counts as paid.
                        cashError = cashRepository.UpdateToMoney(transaction.InvestmentAccount, transaction.Investor, transaction.Broker, transaction.AmountTrans,
                            transaction.CurrencyTrade, transaction.CurrencyRate ?? 1, transaction.TradeDate, transaction.SettlementDate ?? transaction.TradeDate,
                            useOfPaid ? transaction.PayDate : transaction.SettlementDate, transaction.Module, transaction.TransType, TransTypes.GetTableType(transaction.Module, transaction.Type, transaction.TransType),
                            transaction.Transnumber ?? 0, Text, transaction.Description, useOfPaid ? transaction.Paid : true);
                        // Any non-empty string from UpdateToMoney is returned as the error, with
                        // the transaction row already saved.
                        if (cashError != "")
                        {
                            return cashError;
                        }
                    }

                    // The account was removed on this save while the stored row had one, so the
                    // earlier cash movement for this Transnumber is deleted.
                    if (transaction.InvestmentAccount == "" && InvestmentAccount != "")
                    {
                        cashRepository.DeleteFromMoney(transaction.Transnumber ?? 0);
                    }

                }
                catch (Exception ex)
                {
                    // Cash-step errors come back as text made of the message and the stack traces,
                    // not as an exception.
                    return ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + (ex.InnerException == null ? "" : ex.InnerException.StackTrace);
                }
            }
            return "";
        }

        /// <summary>
        /// Get the list of transactions of opening positions availalble for a sale transaction.
        /// </summary>
        /// <returns>The cost transactions.</returns>
        /// <param name="saleTransaction">Sale transaction.</param>
        public async Task<IList<Transactions>> GetCostTransactions(Transactions saleTransaction, string module, bool showConnected, bool showAverage)
        {
            // Builds one grouped query in which each row is a candidate position BT with its
            // ProTransLink rows PTL summed. This gives, per position, the quantity already sold,
            // the quantity still available and the cost and result figures, in trade and in local
            // currency.
            string buyTransCriteria = "";
            string selectAfterFields = "";
            string restOnSaleTransCriteria = "";

            // A default TradeDate is replaced with the current time on the caller's object itself,
            // so SaveTransaction sees the change too.
            if (saleTransaction.TradeDate == DateTime.MinValue)
            {
                saleTransaction.TradeDate = DateTime.Now;
            }

            if (!showConnected)
            {
                if (saleTransaction.Transnumber != null)
                {
                    // Multiplies each link's Number by 0 when the link belongs to this sale, so
                    // saving a sale again does not count its own earlier links as sold. Example: a
                    // buy of 100 has links of 30 from sale 5 and 20 from sale 7. Reprocessing sale
                    // 7 sums 30 sold, leaving 70 available.
                    restOnSaleTransCriteria = "*(CASE WHEN PTL.Transnumber=" + saleTransaction.Transnumber.ToString() + " THEN 0 ELSE 1 END)";
                }
            }


            if (!showConnected)
            {
                //query open positions
                buyTransCriteria = GetBuyCriteria(saleTransaction, module, "BT.");
                // Empty criteria come from a blank Symbol or Investor. Null tells SaveTransaction
                // that there are no positions to close.
                if (buyTransCriteria == "")
                {
                    return null;
                }
                // Widens the type filter so earlier sales, other than dividend and interest rows,
                // join the running position. This only works while GetBuyCriteria emits exactly "
                // AND BT.Type='Buy'" with the BT. alias; otherwise the Replace changes nothing.
                buyTransCriteria = buyTransCriteria.Replace(" AND BT.Type='Buy'", " AND (BT.Type='Buy' OR BT.Type='Sale' AND BT.TransType<>'Dividend' AND BT.TransType<>'Interest')");
                buyTransCriteria = buyTransCriteria + " AND (BT.OpenedNumber<>0 OR BT.OpenedNumber IS NULL)"; //We are not interested in opening selling positions here!
                // HAVING keeps only positions whose remaining quantity, BT.Number minus the
                // counted links, is not zero.
                selectAfterFields = " HAVING BT.Number - Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + ")<>0";
            }
            else
            {
                //query connected positions
                buyTransCriteria = " WHERE PTL.TransnumberBuy=BT.Transnumber";
                if (saleTransaction.Transnumber != null)
                {
                    buyTransCriteria += " AND PTL.Transnumber=" + saleTransaction.Transnumber.ToString();
                }

                // Average mode reads only average-type links. FIFO mode also accepts links with no
                // type.
                if (showAverage)
                {
                    buyTransCriteria += " AND PTL.TransLinkType='AVG-INV-INT'";
                }
                else
                {
                    buyTransCriteria += " AND (PTL.TransLinkType='FIFO-INV-INT' OR PTL.TransLinkType IS NULL)";
                }
            }

            //it is not done with 100 multiplication for interests here !!!
            string RT = "";
            // For Bonds the rates are percentages of nominal, so each SQL rate is divided by 100.
            // The selected RateFactor of 100 or 1 lets the C# side apply the same scaling.
            if (module == "Bonds")
            {
                RT = "/100";
            }

            string A = "";
            string AA = "";
            string AB = "";
            string AC = "";
            // A is the cost of the sold quantity in trade currency: sold quantity times the buy
            // rate, plus the buy expenses in proportion to sold over bought. Example: bought 100
            // at 10 with expenses 20, sold 40, gives about 400 + 8 = 408. The 0.000001 in the
            // divisor keeps it from being 0 when BT.Number is 0.
            A = "(Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + ") * BT.Rate" + RT + " + BT.Expenses * Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + " + 0.000001) / (BT.Number + 0.000001))";
            // AA turns A into local currency with the position's currency rate divided by
            // fn_CurrencyDivide for its trade currency.
            AA = A + " * BT.CurrencyRate / dbo.fn_CurrencyDivide(BT.CurrencyTrade)";

            // AB is the sale proceeds for the same sold quantity: the sale rate times that
            // quantity, minus sale expenses in proportion to the sale's own Number. The sale's
            // values are written into the SQL as literals via ParseToDatabaseDecimal.
            AB = "(Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + ") * " + CommonUtilsCore.Parse.ParseToDatabaseDecimal(saleTransaction.Rate.ToString()) + RT + " - " + CommonUtilsCore.Parse.ParseToDatabaseDecimal(saleTransaction.Expenses.ToString()) + " * Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + " + 0.000001) / (" + CommonUtilsCore.Parse.ParseToDatabaseDecimal(saleTransaction.Number.ToString()) + "+ 0.000001))";
            // AC turns AB into local currency with the sale's currency rate and the divisor of the
            // sale's trade currency, quoted through SqlText.
            AC = AB + " * " + CommonUtilsCore.Parse.ParseToDatabaseDecimal(saleTransaction.CurrencyRate.ToString()) + " / dbo.fn_CurrencyDivide('" + SqlText(saleTransaction.CurrencyTrade.ToString()) + "')";

            IList<Transactions> costTransactions = new List<Transactions>();

            // Besides the raw position columns, it selects SoldNumber and AvailableNumber.
            // AvailableNumber is what UpdateSoldOnTransactions later splits the sale over.
            string SQL = "SELECT BT.Transnumber,BT.TradeDate,BT.Number,BT.Rate Rate," + (RT != "" ? "100" : "1") + " RateFactor,BT.CurrencyRate,dbo.fn_CurrencyDivide(BT.CurrencyTrade) CurrencyDivide,BT.CurrencyTrade,BT.Expenses,Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + ") SoldNumber,BT.Number - Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + ") AvailableNumber,";
            SQL = SQL + AA + " SoldCostPriceTrans," + AC + " SoldCostPriceLocal,";
            // The available cost columns repeat A's formula on the unsold remainder, BT.Number
            // minus the counted links, instead of on the sold quantity.
            SQL = SQL + "(BT.Number - Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + ")) * BT.Rate" + RT + " + BT.Expenses * (BT.Number - Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + " + 0.000001)) / (BT.Number + 0.000001) AvailableCostPriceTrans,(BT.Number - Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + ")) * BT.Rate" + RT + " + BT.Expenses * (BT.Number - Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + " + 0.000001)) / (BT.Number + 0.000001) * BT.CurrencyRate / dbo.fn_CurrencyDivide(BT.CurrencyTrade) AvailableCostPriceLocal,";
            // The result columns are proceeds minus cost, once in trade currency and once in local
            // currency.
            SQL = SQL + AB + "-" + A + " SoldResultTrans," + AC + "-" + AA + " SoldResultLocal,";
            SQL = SQL + "BT.Expenses* Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + " + 0.000001)/ (BT.Number + 0.000001) SoldCostExpensesTrans,BT.Expenses* Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + " + 0.000001)/ (BT.Number + 0.000001) * BT.CurrencyRate / dbo.fn_CurrencyDivide(BT.CurrencyTrade) SoldCostExpensesLocal,";
            SQL = SQL + "BT.Expenses * (BT.Number - Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + " + 0.000001)) / (BT.Number + 0.000001) AvailableCostExpensesTrans,BT.Expenses * (BT.Number - Sum(COALESCE(PTL.Number,0)" + restOnSaleTransCriteria + " + 0.000001)) / (BT.Number + 0.000001) * BT.CurrencyRate / dbo.fn_CurrencyDivide(BT.CurrencyTrade) AvailableCostExpensesLocal";

            // The left join keeps positions with no links at all. For them COALESCE makes the sold
            // sum 0 and the whole Number available.
            SQL += " FROM Transactions BT LEFT JOIN ProTransLink PTL ON BT.Transnumber = PTL.TransnumberBuy";
            SQL += buyTransCriteria;
            // Grouping on the position's own columns gives one row per position, with the link
            // sums as aggregates.
            SQL += " GROUP BY BT.Transnumber,BT.TradeDate,BT.TradeTime,BT.Number,BT.Rate,BT.CurrencyRate,BT.CurrencyTrade,BT.Expenses";
            SQL += selectAfterFields;
            // Oldest first by date, time and number. The FIFO split and the running averages both
            // depend on this order.
            SQL += " ORDER BY BT.TradeDate,BT.TradeTime,BT.Transnumber";

            using (IDbConnection connection = CreateConnection())
            {
                // The query runs synchronously inside this async method.
                costTransactions = connection.Query<Transactions>(SQL).ToList();

                if (costTransactions.Count > 0)
                {
                    saleTransaction.AvailableNumber = costTransactions.Sum(item => item.AvailableNumber); //Totally available on sale date.
                    // The running averages are computed first, so a missing sale Rate can take the
                    // average rate they leave in RateBuy. Then the sale quantity is split over the
                    // rows.
                    UpdateAverageCostOnTransactions(costTransactions, saleTransaction);

                    if (saleTransaction.Rate == null)
                    {
                        saleTransaction.Rate = saleTransaction.RateBuy;
                    }

                    // A Sale-type record whose TransType is not Sale and whose Number is missing
                    // or 0 closes everything available. With 70 available, Number becomes 70.
                    if (saleTransaction.Type == "Sale" && saleTransaction.TransType != "Sale" &&
                    (saleTransaction.Number == null || saleTransaction.Number == 0))
                    {
                        saleTransaction.Number = saleTransaction.AvailableNumber;
                    }
                    UpdateSoldOnTransactions(costTransactions, saleTransaction, showAverage);
                }
                return costTransactions;
            }

        }

        /// <summary>
        /// Walks the rows in trade order, keeping a signed running position AggrNumber with running
        /// cost and expenses in trade and local currency. Each row is split into ClosedNumber, the
        /// part that reduces an opposite-signed position, and OpenedNumber, the part that opens or
        /// extends one. Buy-side rate, currency rate and expenses come from this split. Rows are
        /// relabelled Buy or Sale, and saleTransaction receives the running values on every pass,
        /// so after the loop it holds those of the last row.
        /// </summary>
        private void UpdateAverageCostOnTransactions(IEnumerable<Transactions> costTransactions, Transactions saleTransaction)
        {
            decimal? ClosedNumber;
            decimal? OpenedNumber = 0;
            decimal? AverageRate = 0;
            decimal? AverageCurrencyRate = 0;

            decimal? AverageExpenses = 0;

            decimal? AggrNumber = 0;
            decimal? AggrCostTrans = 0;
            decimal? AggrCostLocal = 0;

            decimal? AggrExpensesTrans = 0;
            decimal? AggrExpensesLocal = 0;

            foreach (Transactions Trans in costTransactions)
            {
                // Examples with running position before the row and row Number: +100 and -30
                // closes -30 and opens 0; +20 and -50 closes -20 and opens -30; -50 and +80 closes
                // 50 and opens 30. A running position of 0, or one of the same sign as the row,
                // closes 0.
                ClosedNumber = 0;
                if (Trans.Number >= 0)
                {
                    if (AggrNumber >= 0)
                    {
                        ClosedNumber = 0;
                    }
                    else if (-AggrNumber >= Trans.Number)
                    {
                        ClosedNumber = Trans.Number;
                    }
                    else
                    {
                        ClosedNumber = -AggrNumber;
                    }
                }
                else
                {
                    if (AggrNumber >= -Trans.Number)
                    {
                        ClosedNumber = Trans.Number;
                    }
                    else
                    {
                        if (AggrNumber <= 0)
                        {
                            ClosedNumber = 0;
                        }
                        else
                        {
                            ClosedNumber = -AggrNumber;
                        }
                    }
                }

                Trans.ClosedNumber = ClosedNumber;
                OpenedNumber = Trans.Number - ClosedNumber;

                Trans.OpenedNumber = OpenedNumber;

                // Any row that closes something is labelled Sale, even when it also opens a new
                // position. The expense sums below use this label for their sign.
                if (ClosedNumber != 0)
                {
                    Trans.Type = "Sale";
                }
                else
                {
                    Trans.Type = "Buy";
                }

                decimal? AverageCostLocal = 0;
                decimal? AverageCostTrans = 0;
                decimal? ExpensesBuy = 0;

                // Zero buy-side fields are filled from the row's own values before the averages
                // below are applied.
                if (Trans.RateBuy == 0)
                {
                    Trans.RateBuy = Trans.Rate;
                }

                if (Trans.CurrencyRateBuy == 0)
                {
                    Trans.CurrencyRateBuy = Trans.CurrencyRate;
                }

                if (Trans.ExpensesBuy == 0)
                {
                    Trans.ExpensesBuy = Trans.Expenses;
                }

                if (Trans.InterestPayBuy == 0)
                {
                    Trans.InterestPayBuy = Trans.InterestPay;
                }

                if (Trans.ClearingBuy == 0)
                {
                    Trans.ExpensesBuy = Trans.Clearing;
                }

                if (Trans.Type == "Buy")
                {
                    // On a flat position, a buy resets the averages to its own values: the buy
                    // rate, a currency rate of 1 when none is given, and expenses per unit.
                    // Example: 100 bought at 10 with expenses 20 gives AverageRate 10 and
                    // AverageExpenses 0.2.
                    if (AggrNumber == 0)
                    {
                        AverageRate = Trans.RateBuy ?? 0;
                        AverageCurrencyRate = (Trans.CurrencyRate == null ? 1 : Trans.CurrencyRate.Value);
                        AverageExpenses = (Trans.Expenses / Trans.Number);
                    }
                }

                // Row cost uses the row's own rate for the opened part and the running average
                // rate for the closed part. Example: running +100 at an average of 10, and a row
                // of -30 at 12, gives a trade cost of -300.
                AverageCostLocal = (OpenedNumber * Trans.Rate) * Trans.CurrencyRate;
                AverageCostLocal = ((ClosedNumber * AverageRate) * AverageCurrencyRate) + AverageCostLocal;
                AverageCostTrans = OpenedNumber * Trans.Rate;
                AverageCostTrans = (ClosedNumber * AverageRate) + AverageCostTrans;

                // A purely opening row keeps its own rate and a purely closing row takes the
                // average. Example of a mixed row: running -50 at an average of 10, row +80 at 12,
                // cost 30*12 + 50*10 = 860, so RateBuy is 860/80 = 10.75.
                if (ClosedNumber == 0)
                {
                    Trans.RateBuy = Trans.Rate;
                }

                if (OpenedNumber == 0)
                {
                    Trans.RateBuy = AverageRate;
                }

                if ((ClosedNumber < 0 && OpenedNumber < 0) || (ClosedNumber > 0 && OpenedNumber > 0))
                {
                    //Long to short or -short to +long.
                    Trans.RateBuy = AverageCostTrans / Trans.Number;
                }

                if (ClosedNumber == 0)
                {
                    Trans.CurrencyRateBuy = Trans.CurrencyRate;
                }

                if (OpenedNumber == 0)
                {
                    Trans.CurrencyRateBuy = AverageCurrencyRate;
                }

                // For a row that both closes and opens, the buy currency rate is the ratio of its
                // local cost to its trade cost.
                if ((ClosedNumber < 0 && OpenedNumber < 0) || (ClosedNumber > 0 && OpenedNumber > 0))
                {
                    //Long to short or -short to +long.
                    Trans.CurrencyRateBuy = AverageCostLocal / AverageCostTrans;
                }

                if (ClosedNumber == 0)
                {
                    Trans.ExpensesBuy = Trans.Expenses;
                }

                if (OpenedNumber == 0)
                {
                    // A purely closing row carries average expenses per unit times the closed
                    // quantity, signed by the row's direction. Example: 0.2 per unit and a close
                    // of -30 on a row of -30 give 0.2 * -30 * -1 = 6.
                    Trans.ExpensesBuy = ((AverageExpenses * ClosedNumber) * Math.Sign(Trans.Number.GetValueOrDefault()));
                }


                if (ClosedNumber != 0 && OpenedNumber != 0)
                {
                    // For a mixed row, ExpensesBuy is the running expenses plus the opened share
                    // of the row's expenses. The running expenses then restart at that opened
                    // share alone. Example: row +80 with expenses 16 and 30 opened adds 6.
                    ExpensesBuy = AggrExpensesTrans + ((OpenedNumber / Trans.Number) * Trans.Expenses);
                    Trans.ExpensesBuy = ExpensesBuy;
                    AggrExpensesTrans = (OpenedNumber / Trans.Number) * Trans.Expenses;
                    AggrExpensesLocal = ((OpenedNumber / Trans.Number) * Trans.Expenses) * Trans.CurrencyRate;
                }

                AggrNumber = AggrNumber + Trans.Number;
                AggrCostLocal = AggrCostLocal + AverageCostLocal;
                AggrCostTrans = AggrCostTrans + AverageCostTrans;

                // Only rows that did not go through the mixed branch add their ExpensesBuy to the
                // running expenses. Sale rows subtract it.
                if (ExpensesBuy == 0)
                {
                    AggrExpensesLocal = AggrExpensesLocal + ((Trans.ExpensesBuy * Trans.CurrencyRateBuy) * (Trans.Type == "Sale" ? -1 : 1));
                    AggrExpensesTrans = AggrExpensesTrans + (Trans.ExpensesBuy * (Trans.Type == "Sale" ? -1 : 1));
                }

                // A flat position clears the running cost, expenses and average rate.
                // AverageCurrencyRate and AverageExpenses keep their values until the next buy on
                // a flat position resets them above.
                if (AggrNumber == 0)
                {
                    AggrCostLocal = 0;
                    AggrCostTrans = 0;
                    AggrExpensesTrans = 0;
                    AggrExpensesLocal = 0;
                    AverageRate = 0;
                }
                else if (AggrNumber != 0)
                {
                    // Example: a running cost of 1000 on 100 units gives AverageRate 10. The
                    // currency rate includes expenses and is 0 when the running trade cost is 0.
                    // Expenses per unit are taken as an absolute value.
                    AverageRate = AggrCostTrans / AggrNumber;
                    AverageCurrencyRate = (AggrCostTrans == 0 ? 0 : (AggrCostLocal + AggrExpensesLocal) / (AggrCostTrans + AggrExpensesTrans));
                    AverageExpenses = Math.Abs(((AggrExpensesTrans ?? 0) / AggrNumber) ?? 0);
                }

                Trans.AggrNumber = AggrNumber ?? 0;
                Trans.AggrCostLocal = AggrCostLocal ?? 0;
                Trans.AggrCostTrans = AggrCostTrans ?? 0;

                Trans.AverageCostLocal = AverageCostLocal ?? 0;
                Trans.AverageCostTrans = AverageCostTrans ?? 0;

                Trans.AggrExpensesTrans = AggrExpensesTrans ?? 0;
                Trans.AggrExpensesLocal = AggrExpensesLocal ?? 0;

                saleTransaction.AggrCostLocal = AggrCostLocal ?? 0;
                saleTransaction.AggrCostTrans = AggrCostTrans ?? 0;
                saleTransaction.AverageCostLocal = AverageCostLocal ?? 0;
                saleTransaction.AverageCostTrans = AverageCostTrans ?? 0;
                saleTransaction.AggrExpensesTrans = AggrExpensesTrans ?? 0;
                saleTransaction.AggrExpensesLocal = AggrExpensesLocal ?? 0;

                saleTransaction.AvailableCostPriceLocal = AverageCostLocal ?? 0;
                saleTransaction.AvailableCostPriceTrans = AverageCostTrans ?? 0;
                saleTransaction.AvailableCostExpensesLocal = AggrExpensesLocal ?? 0;
                saleTransaction.AvailableCostExpensesTrans = AggrExpensesTrans ?? 0;

                saleTransaction.AverageRate = AverageRate;
                saleTransaction.AverageCurrencyRate = AverageCurrencyRate;
                saleTransaction.AverageExpenses = AverageExpenses;
                // The sale's buy-side fields are set to the running averages. GetCostTransactions
                // uses RateBuy from here as the sale rate when the sale has none.
                saleTransaction.RateBuy = AverageRate;
                saleTransaction.CurrencyRateBuy = AverageCurrencyRate;
                saleTransaction.ExpensesBuy = AverageExpenses;
            }
        }

        /// <summary>
        /// Splits the absolute sale quantity over the rows that still have quantity, either in
        /// proportion to each row's AvailableNumber or oldest first. For each such row it builds a
        /// TransLink and computes sold cost, sale result and currency gain, then writes the totals
        /// onto saleTransaction. It expects AvailableNumber on the sale and the rows as set by
        /// GetCostTransactions.
        /// </summary>
        public void UpdateSoldOnTransactions(IEnumerable<Transactions> costTransactions, Transactions saleTransaction, bool sellAverage)
        {
            decimal SaleNumber = Math.Abs(saleTransaction.Number ?? 0);
            decimal Rate = saleTransaction.Rate ?? 0;
            decimal Expenses = saleTransaction.Expenses ?? 0;
            // The sale's currency rate is scaled by the divisor CurrencyRepository.CurrencyDivide
            // gives for the sale's trade currency. This is the rate used for local results below.
            decimal CurrencyRate = (saleTransaction.CurrencyRate ?? 0) / CurrencyRepository.CurrencyDivide(saleTransaction.CurrencyTrade);

            decimal AvailableNumber = saleTransaction.AvailableNumber;

            decimal SoldNumber = 0;
            decimal SoldCostTrans = 0;
            decimal SoldCostLocal = 0;
            decimal SoldExpensesTrans = 0;
            decimal SoldExpensesLocal = 0;

            decimal SoldResultTrans = 0;
            decimal SoldResultLocal = 0;
            decimal SoldAgio = 0;

            DateTime BuyDate = saleTransaction.TradeDate;

            // Returning here leaves SaleTransLink and all sale totals unchanged, not cleared.
            if (SaleNumber == 0)
            {
                //Nothing sold yet.
                return;
            }

            // No available quantity means nothing to link. Returning here also keeps the average
            // split from dividing by 0.
            if (AvailableNumber == 0)
            {
                return;
            }

            // Each call starts a new link list, so links from an earlier call on the same object
            // are dropped.
            saleTransaction.SaleTransLink = new List<TransLink>();
            foreach (Transactions item in costTransactions)
            {
                if (item.AvailableNumber != 0)
                {
                    //We have value on position
                    TransLink t = new TransLink();
                    if (sellAverage)
                    {
                        // Average split example: 60 and 40 available and a sale of 50 give 30 and
                        // 20. FIFO with a sale of 70 gives 60, then 10. After the sale quantity is
                        // used up, later FIFO rows get 0 and still receive a link with Number 0.
                        item.SoldNumber = (item.AvailableNumber / AvailableNumber) * (SaleNumber); //Average sell.
                    }
                    else if (SoldNumber + item.AvailableNumber <= SaleNumber)
                    {
                        item.SoldNumber = item.AvailableNumber; //FIFO sell.
                    }
                    else
                    {
                        item.SoldNumber = SaleNumber - SoldNumber; //FIFO sell.
                    }

                    // A link ties the sale's Transnumber to the position's Transnumber and carries
                    // the position's trade date. A sale without a Transnumber is stored as 0.
                    t.Transnumber = saleTransaction.Transnumber ?? 0;
                    t.TransnumberBuy = item.Transnumber ?? 0;
                    t.TradeDate = item.TradeDate;
                    t.Number = item.SoldNumber;
                    if (sellAverage)
                    {
                        t.TransLinkType = TransLinkTypes.AverageInvestorInternal;
                    }
                    else
                    {
                        t.TransLinkType = TransLinkTypes.FIFOInvestorInternal;
                    }
                    saleTransaction.SaleTransLink.Add(t);
                    // Sold expenses are the row's expenses in proportion to sold over bought.
                    // Example: expenses 20 on 100 bought, 30 sold, gives 6.
                    item.SoldCostExpensesTrans = (((item.Expenses ?? 0) * item.SoldNumber) / (item.Number ?? 0));
                    item.SoldCostExpensesLocal = (item.SoldCostExpensesTrans * (item.CurrencyRate ?? 0) / CurrencyRepository.CurrencyDivide(item.CurrencyTrade));
                    // Sold cost is the sold quantity times the buy rate, divided by RateFactor
                    // (100 for Bonds), plus the sold expenses.
                    item.SoldCostPriceTrans = ((item.SoldNumber * (item.Rate ?? 0)) / item.RateFactor) + item.SoldCostExpensesTrans;
                    item.SoldCostPriceLocal = ((item.SoldNumber * (item.Rate ?? 0)) / item.RateFactor + item.SoldCostExpensesLocal) * (item.CurrencyRate ?? 0) / CurrencyRepository.CurrencyDivide(item.CurrencyTrade);

                    // The result is the sale value minus the sale expenses in proportion to this
                    // row's share of the sale, minus the cost. Example: 30 sold at 12 out of a
                    // 50-unit sale with expenses 10, against a cost of 306, gives 360 - 6 - 306 =
                    // 48.
                    item.SoldResultTrans = (item.SoldNumber * Rate) / item.RateFactor - (item.Number == 0 ? 0 : ((Expenses * item.SoldNumber) / SaleNumber));
                    item.SoldResultTrans -= item.SoldCostPriceTrans;

                    item.SoldResultLocal = ((((item.SoldNumber * Rate) / item.RateFactor) - (item.Number == 0 ? 0 : ((Expenses * item.SoldNumber) / SaleNumber))) * CurrencyRate);
                    item.SoldResultLocal -= item.SoldCostPriceLocal;

                    // The currency gain is the sold quantity at the buy rate times the change from
                    // the buy currency rate to the sale currency rate. Example: 300 with rates
                    // 1.05 and 1.10 and a divisor of 1 gives 15.
                    item.SoldAgio = ((item.SoldNumber * (item.Rate ?? 0) / item.RateFactor) * ((saleTransaction.CurrencyRate ?? 0) - (item.CurrencyRateBuy ?? 0))) / CurrencyRepository.CurrencyDivide(saleTransaction.CurrencyTrade);
                    // Rest is what this position keeps open after this sale.
                    item.Rest = item.AvailableNumber - item.SoldNumber;

                    SoldNumber += item.SoldNumber;
                    SoldCostTrans += item.SoldCostPriceTrans;
                    SoldCostLocal += item.SoldCostPriceLocal;
                    SoldExpensesTrans += item.SoldCostExpensesTrans;
                    SoldExpensesLocal += item.SoldCostExpensesLocal;

                    SoldResultTrans += item.SoldResultTrans;
                    SoldResultLocal += item.SoldResultLocal;
                    SoldAgio += item.SoldAgio;
                }
            }

            // Closed quantity is negative on a sale. OpenedNumber turns negative when the sale
            // exceeds what was available, for example -10 when 70 were sold against a sale of 80.
            saleTransaction.ClosedNumber = -SoldNumber;
            saleTransaction.OpenedNumber = SoldNumber - SaleNumber;
            // RateBuy is the average buy price without expenses, and CurrencyRateBuy is the
            // local-to-trade ratio of the same cost.
            saleTransaction.RateBuy = (decimal?)((SoldCostTrans - SoldExpensesTrans) / SoldNumber);
            saleTransaction.CurrencyRateBuy = (decimal?)((SoldCostLocal - SoldExpensesLocal) / (SoldCostTrans - SoldExpensesTrans));
            saleTransaction.ExpensesBuy = (decimal?)SoldExpensesTrans;
            // BuyDate takes the sale's own trade date, captured before the loop.
            saleTransaction.BuyDate = BuyDate;
            saleTransaction.AvailableCostPriceLocal = SoldCostLocal;
            saleTransaction.AvailableCostPriceTrans = SoldCostTrans;
            saleTransaction.AvailableCostExpensesLocal = SoldExpensesLocal;
            saleTransaction.AvailableCostExpensesTrans = SoldExpensesTrans;
            saleTransaction.SoldResultTrans = SoldResultTrans;
            saleTransaction.SoldResultLocal = SoldResultLocal;
            saleTransaction.SoldAgio = SoldAgio;

        }

        /// <summary>
        /// Gets the buy criteria.
        /// </summary>
        /// <returns>The buy criteria.</returns>
        /// <param name="saleTransaction">Sale transactions.</param>
        /// <param name="module">Module in use.</param>
        /// <param name="buyTransactionTableAlias">The table join alias. Make sure to have something like "AliasName." before.</param>
        private string GetBuyCriteria(Transactions saleTransaction, string module, string buyTransactionTableAlias = "BT.")
        {
            // Returns "" when Symbol or Investor is "", which GetCostTransactions turns into null.
            // The result starts with " WHERE ", so it must be placed right after the FROM clause.
            string Criteria = "";

            if (saleTransaction.Symbol == "")
            {
                return "";
            }

            if (saleTransaction.Investor == "")
            {
                return "";
            }

            // {BT} placeholders are swapped for the alias at the end. The alias therefore needs
            // its trailing dot, for example "BT.".
            Criteria = Criteria + " WHERE {BT}Symbol='" + SqlText(saleTransaction.Symbol) + "'";
            Criteria = Criteria + " AND {BT}Investor='" + SqlText(saleTransaction.Investor) + "'";

            // Module settings narrow the match to the same portfolio or broker, and to approved
            // positions only.
            if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].SellPerPortfolio)
            {
                Criteria = Criteria + " AND {BT}Portfolio='" + SqlText(saleTransaction.Portfolio) + "'";
            }

            if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].SellPerBroker)
            {
                Criteria = Criteria + " AND {BT}Broker='" + SqlText(saleTransaction.Broker) + "'";
            }

            if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].UseOfApproved)
            {
                Criteria = Criteria + " AND {BT}Approved<>0 AND NOT {BT}Approved IS NULL";
            }

            // A borrowed sale matches only borrowed positions.
            if (saleTransaction.Borrow != 0 && saleTransaction.Borrow != null)
            {
                Criteria = Criteria + " AND {BT}Borrow<>0 AND NOT {BT}Borrow IS NULL";
            }


            string T = "";
            // Positions on the same day count only when their date plus time is not later than the
            // sale's. A missing sale time uses the current time. The ":" in the custom format is
            // the culture's time separator, so a "." separator is turned back into ":" for SQL.
            T = " OR Convert(datetime, Convert(varchar(10),{BT}TradeDate,121)+' '+Convert(varchar(8),Convert(datetime,IsNull({BT}TradeTime,0.0)),8))<=Convert(datetime,'" + string.Format("{0:yyyyMMdd}", saleTransaction.TradeDate) + " " + string.Format("{0:HH:mm:ss}", (saleTransaction.TradeTime ?? DateTime.Now)).Replace(".", ":") + "')";
            // A position qualifies when its date is earlier, or when the date is the same and it
            // has no time or a time not after the sale's.
            Criteria = Criteria + " AND ({BT}TradeDate<" + CommonUtilsCore.Parse.ParseToDatabaseDate(saleTransaction.TradeDate) + " OR {BT}TradeDate=" + CommonUtilsCore.Parse.ParseToDatabaseDate(saleTransaction.TradeDate) + " AND ({BT}TradeTime IS NULL " + T + "))";

            // This exact text is what GetCostTransactions replaces to admit earlier sales.
            Criteria = Criteria + " AND {BT}Type='Buy'";

            // Keeps a saved sale from matching itself.
            if (saleTransaction.Transnumber != null)
            {
                Criteria = Criteria + " AND {BT}Transnumber<>" + saleTransaction.Transnumber.ToString();
            }

            Criteria = Criteria.Replace("{BT}", buyTransactionTableAlias);

            return Criteria;

        }

        /// <summary>
        /// Restes the on date transaction, excludes the param excludeSaleTransnumber.
        /// </summary>
        /// <returns>The on date transaction.</returns>
        /// <param name="number">Number.</param>
        /// <param name="transnumber">Transnumber.</param>
        /// <param name="tradeDate">Trade date.</param>
        /// <param name="excludeSaleTransnumber">Exclude sale transnumber.</param>
        public decimal RestOnDateTransaction(decimal number, long? transnumber, DateTime tradeDate, long? excludeSaleTransnumber)
        {
            // Remaining quantity of one position on a date: its original number minus all links up
            // to that date, optionally ignoring one sale. Example: 100 with links of 30 and 20
            // gives 50.
            string Criteria = string.Format("TransnumberBuy={0} AND TradeDate<={1}", transnumber, CommonUtilsCore.Parse.ParseToDatabaseDate(tradeDate));
            if (excludeSaleTransnumber != null)
            {
                Criteria = Criteria + " AND Transnumber<>" + excludeSaleTransnumber.ToString();
            }

            using (IDbConnection connection = CreateConnection())
            {
                decimal TotSold = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Total, "ProTransLink", "Sum(Number) As TotSold", Criteria));
                return number - TotSold;
            }
        }

        /// <summary>
        /// Restes the on date of sale transaction.
        /// </summary>
        /// <returns>The on date sale.</returns>
        /// <param name="investor">Investor.</param>
        /// <param name="symbol">Symbol.</param>
        /// <param name="tradeDate">Trade date.</param>
        /// <param name="excludeSaleTransnumber">Exclude sale transnumber.</param>
        public decimal RestOnDateSymbol(string investor, string symbol, DateTime tradeDate, string excludeSaleTransnumber)
        {
            string Where = string.Format("Investor='{0}' AND Symbol='{1}' AND TradeDate<={2}", SqlText(investor), SqlText(symbol), CommonUtilsCore.Parse.ParseToDatabaseDate(tradeDate));
            // An empty string means no sale is excluded. Transnumber is compared as quoted text.
            if (excludeSaleTransnumber != "")
            {
                Where = Where + " AND Transnumber<>'" + SqlText(excludeSaleTransnumber) + "'";
            }
            Where = Where + " AND (TransnumberBuy<>-999 OR TransnumberBuy IS NULL)"; //Not including the sale themselves.

            // Sums Number over ProTransactions rows for this investor and symbol up to the date. A
            // value that GetFieldValue cannot parse is handled by ParseDecimal.
            return CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Total, "ProTransactions", "Sum(Number) As TotSold", Where));
        }

        /// <summary>
        /// Updates the trans link and cost fields to total base.
        /// </summary>
        /// <returns><c>true</c>, if trans link and cost fields to base was updated, <c>false</c> otherwise.</returns>
        /// <param name="buyTransactions">Buy transactions.</param>
        /// <param name="saleTransaction">Sale transaction.</param>
        public async Task<bool> UpdateTransLinkAndCostFieldsToBase(IList<Transactions> buyTransactions, Transactions saleTransaction)
        {
            // Links and Rest values need the sale's key, so the sale must have been saved first.
            if (saleTransaction.Transnumber == null || saleTransaction.Transnumber == 0)
            {
                throw new Exception("The sale missing Transnumber. Please Save the transactions before calling this method!", new Exception("Method UpdateTransLinkAndCostFieldsToBase called without legal sale transaction."));
            }

            Dictionary<string, string> SQL = new Dictionary<string, string>();

            foreach (Transactions De in buyTransactions)
            {
                // Only rows with open quantity get their Rest and OpenedNumber written, one UPDATE
                // through SaveDataAsync for each.
                if ((De.OpenedNumber ?? 0) != 0) //We have some opened values we need to close/sale.
                {
                    using (IDbConnection connection = CreateConnection())
                    {
                        DynamicParameters parameters = new DynamicParameters();
                        parameters.Add("Rest", De.Rest ?? 0);
                        parameters.Add("OpenedNumber", De.OpenedNumber ?? 0);
                        parameters.Add("Transnumber", De.Transnumber);

                        await SaveDataAsync(Modules.Total, "UPDATE Transactions SET Rest=@Rest,OpenedNumber=@OpenedNumber WHERE Transnumber=@Transnumber", parameters);
                    }
                }
            }

            Transactions trans = saleTransaction;
            // The sale row is rewritten only when it closed something. Otherwise the method
            // returns true with no sale update.
            if ((trans.ClosedNumber ?? 0) != 0)
            {
                List<string> keyList = new List<string>();
                keyList.Add("Transnumber");

                // TransnumberBuy is set to the fixed value -1000 and ChangeDate to now. RecordDate
                // is set only when it is missing.
                trans.TransnumberBuy = -1000;
                trans.ChangeDate = DateTime.Now;
                if (trans.RecordDate == null)
                {
                    trans.RecordDate = DateTime.Now;
                }

                // Voucher numbers get a single leading "-": "123" becomes "-123", and "-123" stays
                // as it is.
                if (trans.GeneralLedgerVoucher != null && Parse.Left(trans.GeneralLedgerVoucher, 1) != "-")
                {
                    trans.GeneralLedgerVoucher = "-" + trans.GeneralLedgerVoucher;
                }

                if (trans.GeneralLedgerVoucher2 != null && Parse.Left(trans.GeneralLedgerVoucher2, 1) != "-")
                {
                    trans.GeneralLedgerVoucher2 = "-" + trans.GeneralLedgerVoucher2;
                }

                // When no row was updated, the method returns false and the links are not written.
                if (DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<Transactions>(trans, keyList, "Transactions", false) == 0)
                {
                    return false;
                }

                if (trans.SaleTransLink != null)
                {
                    keyList = new List<string>();
                    keyList.Add("Transnumber");
                    keyList.Add("TransnumberBuy");
                    // Links are written with the sale and position numbers together as key.
                    DatabaseHandler.Databases.TotalBase.UpdateListToDatabase<TransLink>(trans.SaleTransLink, keyList, "ProTransLink");
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the trans link and update rest in base.
        /// </summary>
        /// <returns><c>true</c>, if trans link and update rest in base was deleted, <c>false</c> otherwise.</returns>
        /// <param name="saleTrans">Sale transaction object.</param>
        public bool DeleteTransLinkAndUpdateRestInBase(Transactions saleTrans)
        {
            try
            {
                if (saleTrans.Transnumber != null)
                {
                    using (IDbConnection connection = CreateConnection())
                    {
                        // Adds back the quantity linked to this sale to Rest, and takes it off
                        // OpenedNumber, on the row whose Transnumber is the sale's. Example: links
                        // of 30 and 20 give Rest +50 and OpenedNumber -50.
                        string SQL = "UPDATE Transactions SET Rest=Rest+COALESCE((SELECT Sum(Number) FROM ProTransLink PTL WHERE PTL.Transnumber=" + saleTrans.Transnumber + "),0)"
                                   + ",OpenedNumber=OpenedNumber-COALESCE((SELECT Sum(Number) FROM ProTransLink PTL WHERE PTL.Transnumber="
                                   + saleTrans.Transnumber + "),0) WHERE Transnumber=" + saleTrans.Transnumber;
                        connection.Execute(SQL);

                        // The delete must come after the update, because the update's subqueries
                        // read these links.
                        string SQL1 = string.Format("DELETE FROM ProTransLink WHERE Transnumber={0}", saleTrans.Transnumber);
                        connection.Execute(SQL1);
                    }
                };

            }
            catch (Exception ex)
            {
                // Errors are logged and turned into false. A sale with no Transnumber does nothing
                // and returns true.
                StaticLog.Log(ex, "Error in DeleteTransLinkAndUpdateRestInBase:" + Environment.NewLine + ex.Message + Environment.NewLine + "Inner Exception : " + Environment.NewLine + ex.InnerException?.ToString(), LogLevel.Error, "DeleteTransLinkAndUpdateRestInBase");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the transaction criteria for a forms connnection to its primary Transactions record.
        /// </summary>
        /// <returns>The transaction criteria.</returns>
        /// <param name="positionCriteria">Position criteria.</param>
        /// <param name="advancedCriteria">Advanced criteria.</param>
        public string GetTransactionCriteria(Transactions positionCriteria, string advancedCriteria)
        {
            // Each non-empty field adds an AND condition. A value equal to "string" is ignored
            // like an empty one.
            string SQLCriteria = "";
            if (positionCriteria != null)
            {
                if ((positionCriteria.Transnumber ?? 0) != 0)
                {
                    // The Transnumber is compared as quoted text.
                    SQLCriteria = SQLCriteria + " AND Transactions.Transnumber='" + positionCriteria.Transnumber.ToString() + "'";
                }

                if ((positionCriteria.Symbol ?? "") != "" && positionCriteria.Symbol != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Symbol='" + SqlText(positionCriteria.Symbol) + "'";
                }

                if ((positionCriteria.SymbolName ?? "") != "" && positionCriteria.SymbolName != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.SymbolName='" + SqlText(positionCriteria.SymbolName) + "'";
                }

                if ((positionCriteria.CurrencyCode ?? "") != "" && positionCriteria.CurrencyCode != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.CurrencyCode='" + SqlText(positionCriteria.CurrencyCode) + "'";
                }

                if ((positionCriteria.Country ?? "") != "" && positionCriteria.Country != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Country='" + SqlText(positionCriteria.Country) + "'";
                }

                if ((positionCriteria.Module ?? "") != "" && positionCriteria.Module != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Module='" + SqlText(positionCriteria.Module) + "'";
                }

                if ((positionCriteria.ExchangeCode ?? "") != "" && positionCriteria.ExchangeCode != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.ExchangeCode='" + SqlText(positionCriteria.ExchangeCode) + "'";
                }

                //Classifications
                if ((positionCriteria.Category2 ?? "") != "" && positionCriteria.Category2 != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Category2='" + SqlText(positionCriteria.Category2) + "'";
                }

                if ((positionCriteria.Category3 ?? "") != "" && positionCriteria.Category3 != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Category3='" + SqlText(positionCriteria.Category3) + "'";
                }

                if ((positionCriteria.Category4 ?? "") != "" && positionCriteria.Category4 != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Category4='" + SqlText(positionCriteria.Category4) + "'";
                }

                if ((positionCriteria.Issuer ?? "") != "" && positionCriteria.Issuer != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Issuer='" + SqlText(positionCriteria.Issuer) + "'";
                }

                if ((positionCriteria.Portfolio ?? "") != "" && positionCriteria.Portfolio != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Portfolio='" + SqlText(positionCriteria.Portfolio) + "'";
                }

                if ((positionCriteria.Industry ?? "") != "" && positionCriteria.Industry != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Industry='" + SqlText(positionCriteria.Industry) + "'";
                }

                if ((positionCriteria.Sector ?? "") != "" && positionCriteria.Sector != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Sector='" + SqlText(positionCriteria.Sector) + "'";
                }


                if ((positionCriteria.Segment ?? "") != "" && positionCriteria.Segment != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Segment='" + SqlText(positionCriteria.Segment) + "'";
                }

                if ((positionCriteria.Investor ?? "") != "" && positionCriteria.Investor != "string")
                {
                    SQLCriteria = SQLCriteria + " AND Transactions.Investor='" + SqlText(positionCriteria.Investor) + "'";
                }
            }

            if ((advancedCriteria ?? "") != "")
            {
                // advancedCriteria is added as raw SQL after the field conditions.
                SQLCriteria = SQLCriteria + " AND " + advancedCriteria;
            }


            // Drops the leading connector. For example, Symbol ABC and Investor X give
            // "Transactions.Symbol='ABC' AND Transactions.Investor='X'", and no criteria give "".
            if (Parse.Left(SQLCriteria, 5) == " AND ")
            {
                SQLCriteria = SQLCriteria.Substring(5);
            }

            return SQLCriteria;
        }

        /// <summary>
        /// Calculates the expenses.
        /// </summary>
        /// <returns>The expenses.</returns>
        /// <param name="investor">Investor short code.</param>
        /// <param name="symbol">Symbol short code.</param>
        /// <param name="broker">Broker short code.</param>
        /// <param name="module">Module short code.</param>
        /// <param name="transType">Trans type short code.</param>
        /// <param name="number">Number.</param>
        /// <param name="rate">Rate.</param>
        public decimal CalculateExpenses(string investor, string symbol, string broker, string module, string transType, decimal number, decimal rate)
        {
            decimal Expenses = 0;
            decimal ExpensesPercent = 0;
            decimal ExpensesFixed = 0;
            decimal ExpensesMinumum = 0;

            // A null module is treated as Stocks for the settings lookup and the formula.
            if (module == null)
            {
                module = Modules.Stocks;
            }

            using (IDbConnection connection = CreateConnection(Modules.Service))
            {
                // The EstimateExpenses setting picks where the percent, fixed and minimum values
                // come from: the broker's Address row, the investor's Address row, or the module
                // settings. A missing Address value counts as "0".
                if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].EstimateExpenses == "Estimate from Broker")
                {
                    ExpensesPercent = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "BrokeragePercent", "ShortCode='" + SqlText(broker) + "'") ?? "0");
                    ExpensesFixed = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "FixedBrokerage", "ShortCode='" + SqlText(broker) + "'") ?? "0");
                    ExpensesMinumum = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "MinimumBrokerage", "ShortCode='" + SqlText(broker) + "'") ?? "0");

                }
                else if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].EstimateExpenses == "Estimate from Investor")
                {
                    ExpensesPercent = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "BrokeragePercent", "ShortCode='" + SqlText(investor) + "'") ?? "0");
                    ExpensesFixed = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "FixedBrokerage", "ShortCode='" + SqlText(investor) + "'") ?? "0");
                    ExpensesMinumum = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "MinimumBrokerage", "ShortCode='" + SqlText(investor) + "'") ?? "0");
                }
                else
                {
                    ExpensesPercent = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].ExpensesPercent;
                    ExpensesFixed = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].FixedExpenses;
                    ExpensesMinumum = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].MinimumExpenses;
                }

                // Example: 100 units at 50 with 0.1 percent and a fixed 10 give 5 + 10 = 15, which
                // a minimum of 20 raises to 20. For Bonds the rate is divided by 100 first. The
                // sign of number is ignored.
                Expenses = Math.Abs(number) * rate / (module == Modules.Bonds ? 100 : 1) * ExpensesPercent / 100 + ExpensesFixed;
                if (Expenses < ExpensesMinumum)
                {
                    Expenses = ExpensesMinumum;
                }


                return Expenses;
            }
        }

        /// <summary>
        /// Expenses the factors.
        /// </summary>
        /// <returns>The factors.</returns>
        /// <param name="investor">Investor short code.</param>
        /// <param name="symbol">Symbol short code.</param>
        /// <param name="broker">Broker short code.</param>
        /// <param name="module">Module short code.</param>
        /// <param name="transType">Trans type short code.</param>
        /// <param name="expensesPercent">Expenses percent. (validation)</param>
        /// <param name="expensesFixed">Expenses fixed. (validation)</param>
        /// <param name="expensesMinimum">Expenses minimum. (validation)</param>
        public void ExpensesFactors(string investor, string symbol, string broker, string module, string transType, out decimal expensesPercent, out decimal expensesFixed, out decimal expensesMinimum)
        {
            using (IDbConnection connection = CreateConnection(Modules.Service))
            {

                // Uses the same source selection as CalculateExpenses but returns the three raw
                // values. Each branch sets all out parameters before it returns.
                if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].EstimateExpenses == "Estimate from Broker")
                {
                    expensesPercent = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "BrokeragePercent", "ShortCode='" + SqlText(broker) + "'") ?? "0");
                    expensesFixed = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "FixedBrokerage", "ShortCode='" + SqlText(broker) + "'") ?? "0");
                    expensesMinimum = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "MinimumBrokerage", "ShortCode='" + SqlText(broker) + "'") ?? "0");
                    return;
                }
                if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].EstimateExpenses == "Estimate from Investor")
                {
                    expensesPercent = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "BrokeragePercent", "ShortCode='" + SqlText(investor) + "'") ?? "0");
                    expensesFixed = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "FixedBrokerage", "ShortCode='" + SqlText(investor) + "'") ?? "0");
                    expensesMinimum = CommonUtilsCore.Parse.ParseDecimal(GetFieldValue(Modules.Service, "Address", "MinimumBrokerage", "ShortCode='" + SqlText(investor) + "'") ?? "0");
                    return;
                }

                expensesPercent = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].ExpensesPercent;
                expensesFixed = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].FixedExpenses;
                expensesMinimum = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].MinimumExpenses;
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL string literal.
        /// </summary>
        /// <returns>The escaped value.</returns>
        /// <param name="value">Value to escape.</param>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal: "A'B"
            // becomes "A''B". Null gives null.
            return value?.Replace("'", "''");
        }

    }
}
