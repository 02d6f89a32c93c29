/*
 * Manages cash investment accounts, which are Instruments rows in the Money module, and the cash
 * transactions booked against them. Most queries are built as SQL text with quotes doubled by
 * EscapeSql, run on DatabaseHandler.Databases.TotalBase and mapped into model lists.
 * GetBalanceList sums transactions per account up to a date. AccruedInterest starts from those
 * balances, walks each later balance change and records one interest row per period in
 * AccruedInterestDetails. UpdateToMoney, UpdateToMoneyExisting and DeleteFromMoney write or remove
 * a Money transaction tied to a source transaction number, then call UpdateAccountBalance to
 * recompute the account's Volume.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using Dapper.Contrib.Extensions;
using CommonUtilsCore;
using static CommonUtilsCore.GlobalLog;
using DatabaseDefinitionCore;
using DataAccessLibrary;
using DatabaseHandler = DatabaseDefinitionCore.DatabaseHandler;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Exposes day-count codes as read-only string properties.
    /// </summary>
    static class DaysMonth
    {
        public static string DaysF30
        {
            get { return "F30"; }
        }
        public static string Days360
        {
            get { return "360"; }
        }
        public static string Days365
        {
            get { return "365"; }
        }
        public static string Days366
        {
            get { return "366"; }
        }
    }

    public class CashRepository : BaseRepository, ICashRepository
    {
        /// <summary>
        /// Shared across calls on the same repository instance: AccruedInterest removes only the
        /// rows for the symbol it is recalculating, so rows for other symbols stay from earlier
        /// calls.
        /// </summary>
        public List<AccruedInterestDetail> AccruedInterestDetails { get; set; } = new List<AccruedInterestDetail>();

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, and turns
        /// null into an empty string; for example it's becomes it''s.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns the first Money-module instrument with that symbol, or null when the query
        /// yields no row.
        /// </summary>
        public Instruments GetInvestmentAccount(string investmentAccount)
        {
            ErrorMessage = "";
            string query =
            "SELECT * FROM Instruments " +
            "WHERE [Module]='Money' AND Symbol='" + EscapeSql(investmentAccount) + "'";
            return DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Instruments>(query).FirstOrDefault();
        }

        /// <summary>
        /// Picks the first account GetInvestmentAccounts returns, in whatever order the database
        /// gives, since that query has no ORDER BY. When none matches it sets ErrorMessage and
        /// returns an empty Instruments rather than null, so callers must check the object's
        /// contents.
        /// </summary>
        public Instruments GetDefaultInvestmentAccount(string investor, string currencyCode, string portfolioCode = "")
        {
            var instrumentList = GetInvestmentAccounts(investor, currencyCode, portfolioCode);
            if (instrumentList.FirstOrDefault() != null)
            {
                return instrumentList.FirstOrDefault();
            }

            ErrorMessage = "No legal accounts found for the given paratmeters! " + DatabaseHandler.Databases.TotalBase.ErrorMessage;
            return new Instruments();
        }

        /// <summary>
        /// An account matches when the investor is its issuer or owner. Its currency must be the
        /// base currency or the requested one, and an empty currencyCode accepts any currency. Its
        /// default portfolio must be the requested one, empty, null or CASH, and an empty
        /// portfolioCode accepts any portfolio. Example: base EUR, request USD, which returns the
        /// investor's EUR and USD accounts.
        /// </summary>
        public List<Instruments> GetInvestmentAccounts(string investor, string currencyCode, string portfolioCode = "")
        {
            ErrorMessage = "";
            string query =
            "SELECT * FROM Instruments " +
            "WHERE [Module]='Money' " +
                "AND (Issuer='" + EscapeSql(investor) + "' OR Owner='" + EscapeSql(investor) + "') " +
                "AND (CurrencyCode='" + SettingsRepository.GeneralSetup.BaseCurrency + "' OR CurrencyCode='" + EscapeSql(currencyCode) + "' OR '" + EscapeSql(currencyCode) + "'='') " +
                "AND (DefaultPortfolio='" + EscapeSql(portfolioCode) + "' OR DefaultPortfolio ='' OR DefaultPortfolio IS NULL " + 
                    "OR '" + EscapeSql(portfolioCode) + "'='' OR DefaultPortfolio ='CASH')";

            return DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Instruments>(query);
        }

        /// <summary>
        /// Rejects a null account or an empty Symbol before touching the database. Returns true
        /// only when the Dapper.Contrib insert returns a positive value; an exception is kept in
        /// ErrorMessage and gives false.
        /// </summary>
        public bool CreateInvestmentAccount(Instruments investmentAccount)
        {
            if (investmentAccount == null)
            {
                return false;
            }
            if ((investmentAccount.Symbol ?? "") == "")
            {
                return false;
            }
            using (IDbConnection cn = CreateConnection())
            {
                try
                {
                    return cn.Insert(investmentAccount) > 0;
                }
                catch(Exception eX)
                {
                    ErrorMessage = eX.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Loads the stored row for the symbol and merges it with the incoming object through
        /// CloneObject. The result is written through UpdateChangedToDatabase with the same
        /// changedColumns. An empty string means success; any other return value is the error text.
        /// </summary>
        public string UpdateInvestmentAccount(Instruments investmentAccount, IList<string> changedColumns)
        {
            if ((investmentAccount.Symbol ?? "") == "")
            {
                return "Missing Symbol (Investment Account) for updating!";
            }
            var instrument = GetInvestmentAccount(investmentAccount.Symbol);
            if (instrument == null)
            {
                return "Symbol (Investment Account) not found!";
            }
            // The object returned by CloneObject, not investmentAccount itself, is the one written
            // below.
            instrument = investmentAccount.CloneObject<Instruments, Instruments>(instrument, changedColumns);
            if (investmentAccount == null)
            {
                return "No Investment Account found!";
            }
            if ((investmentAccount.Symbol ?? "") == "")
            {
                return "No Investment Account provided!";
            }
            using (IDbConnection cn = CreateConnection())
            {
                // A zero result from UpdateChangedToDatabase is reported as a failed update.
                if (UpdateChangedToDatabase<Instruments>(instrument, Modules.Total, changedColumns, "Instruments", true, true) == 0)
                {
                    return "Investment Account was not updated!";
                }
            }
            return "";
        }

        /// <summary>
        /// Deletes by symbol with a bound parameter. Only null is rejected, so an empty code still
        /// runs the delete, and it returns true only when DeleteData reports more than zero rows.
        /// The WHERE clause does not filter on Module.
        /// </summary>
        public bool  DeleteInvestmentAccount(string code)
        {
            if (code == null)
            {
                return false;
            }

            using (IDbConnection cn = CreateConnection())
            {
                string sql =
                    "DELETE FROM Instruments " +
                    "WHERE Symbol=@Symbol";
                var param = new DynamicParameters();
                param.Add("Symbol", code);

                return DeleteData(Modules.Total, sql, param) > 0;
            }
        }

        /// <summary>
        /// Returns one row per investor, broker, symbol and currency combination, with paid amounts
        /// and interest summed up to balanceDate. Returns an empty list when both filters are null
        /// and null when the query finds no rows; AccruedInterest relies on that null.
        /// </summary>
        public List<Position> GetBalanceList(string investor, string account, DateTime balanceDate, bool balanceOnPayDate, bool ignoreZeroBalance)
        {
            ErrorMessage = "";
            var report = new Position();
            if (investor == null && account == null)
            {
                return new List<Position>();
            }

            string queryWhere = "";
            // Balances are cut off either at trade date or, when balanceOnPayDate is set, at pay
            // date; the chosen column is also used for the current-year interest test.
            string balanceDateField = "Transactions.TradeDate";

            if (balanceOnPayDate)
            {
                balanceDateField = "Transactions.PayDate";
            }

            // A year before 1970, for example default(DateTime) with year 1, is treated as no date
            // given, and the current time is used.
            if (balanceDate.Year < 1970)
            {
                report.ReportEndDate = DateTime.Now;
            }
            else
            {
                report.ReportEndDate = balanceDate;
            }

            if (investor != "" && investor != null)
            {
                queryWhere += " AND Transactions.Investor='" + EscapeSql(investor) + "'";
            }

            if (account != "" && account != null)
            {
                queryWhere += " AND Transactions.Symbol='" + EscapeSql(account) + "'";
            }

            // The filter is inserted right after WHERE, so a leading AND is stripped; investor A
            // and account B give Transactions.Investor='A' AND Transactions.Symbol='B'.
            if (queryWhere.Left(5) == " AND ")
            {
                queryWhere = queryWhere.Substring(5);
            }

            // Placeholders: {0} select fields, {1} filter, {2} end date used twice, {3} group by,
            // {4} optional HAVING. The «» tokens are left for ParseSQL below. Rows whose
            // CurrencyCode is the base currency are scaled by CurrencyRate over fn_CurrencyDivide;
            // other rows use factor 1. Interest paid counts only from «ThisYearFirstDate».
            // Instruments whose ExpiryDate is before the end date are left out.
            string query =
                "SELECT {0}," +
                "Sum((CASE WHEN Transactions.CurrencyCode='«BaseCurrency»' THEN Transactions.CurrencyRate/dbo.fn_CurrencyDivide(Transactions.CurrencyTrade) ELSE 1 END)*Transactions.PaidAmount) Asset," +
                "Min(tMarketCurrencyRate) MarketCurrencyRate," +
                "Sum((CASE WHEN " + balanceDateField + ">=«ThisYearFirstDate» THEN Transactions.InterestPay ELSE 0 END)) InterestPaidInstrument," +
                "Sum((CASE WHEN Transactions.CurrencyCode='«BaseCurrency»' THEN Transactions.CurrencyRate/dbo.fn_CurrencyDivide(Transactions.CurrencyTrade) ELSE 1 END)*(CASE WHEN " + balanceDateField + ">=«ThisYearFirstDate» THEN Transactions.InterestPay/dbo.fn_CurrencyDivide(Transactions.CurrencyTrade) ELSE 0 END)) InterestPaidBase," +
                "Sum((CASE WHEN Transactions.CurrencyCode='«BaseCurrency»' THEN Transactions.CurrencyRate/dbo.fn_CurrencyDivide(Transactions.CurrencyTrade) ELSE 1 END)*Transactions.PaidAmount) MarketValueInstrument," +
                "Sum((CASE WHEN Transactions.CurrencyCode='«BaseCurrency»' THEN Transactions.CurrencyRate/dbo.fn_CurrencyDivide(Transactions.CurrencyTrade) ELSE tMarketCurrencyRate/dbo.fn_CurrencyDivide(Transactions.CurrencyTrade) END)*Transactions.PaidAmount) MarketValueBase," +
                "Sum(tMarketInterestAccrued) InterestAccruedInstrument,Sum(tMarketCurrencyRate*tMarketInterestAccrued/dbo.fn_CurrencyDivide(Transactions.CurrencyTrade)) InterestAccruedBase " + 
                "FROM Transactions " +
                "INNER JOIN Address ON Transactions.Investor=Address.ShortCode " +
                "INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code " +
                "INNER JOIN Instruments ON Transactions.Symbol=Instruments.Symbol " +
                "WHERE {1} AND Transactions.Module='Money' AND " + balanceDateField + "<={2} AND (Instruments.ExpiryDate IS NULL OR Instruments.ExpiryDate>={2}) " +
                "GROUP BY {3}" +
                "{4}";

            // The list starts with a comma, and both the GROUP BY copy and the SELECT copy drop
            // it, so the two lists are identical, as SQL requires for the non-aggregated columns.
            string fields = ",Transactions.Investor,Transactions.Broker,Transactions.Symbol,Instruments.SymbolName,Transactions.CurrencyCode,Instruments.OpenDate,Instruments.ExpiryDate";
            string groupBy = fields.Substring(1);
            if (fields.Left(1) == ",")
            {
                fields = fields.Substring(1);
            }

            string having = "";
            // When ignoreZeroBalance is set, groups whose scaled paid-amount sum has an absolute
            // value below 0.000001 are dropped, so rounding leftovers do not show up as open
            // balances.
            if (ignoreZeroBalance)
            {
                having = " HAVING Abs(Sum((CASE WHEN Transactions.CurrencyCode='«BaseCurrency»' THEN Transactions.CurrencyRate ELSE 1 END)*Transactions.PaidAmount)/dbo.fn_CurrencyDivide(Transactions.CurrencyCode))>=0.000001";
            }

            // ReportEndDate was set just above, so the DateTime.Now.Date fallback applies only if
            // it is still null.
            query = string.Format(query, fields, queryWhere, CommonUtilsCore.Parse.ParseToDatabaseDate(report.ReportEndDate ?? DateTime.Now.Date), groupBy, having);
            ReportSettings reportSettings = new ReportSettings();
            reportSettings.ReportEndDate = report.ReportEndDate ?? DateTime.Now.Date;

            // Help columns are read from the settings file when they are not loaded yet, before
            // the query is passed to ParseSQL.
            if (CommonUtilsCore.HelpColumnUtils.HelpColumns == null )
            {
                SettingsRepository.XMLReadHelpColumns();
            }

            query = DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseHandler.Databases.TotalBase, reportSettings, query);
            var positions = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Position>(query);
            // No rows is reported by returning null with the database handler's error text, not an
            // empty list.
            if (positions.Count > 0)
            {
                return positions;
            }
            else
            {
                ErrorMessage = DatabaseHandler.Databases.TotalBase.ErrorMessage;
                return null;
            }
        }

        /// <summary>
        /// Accrues simple interest per account from fromDate to toDate. It starts from pay-date
        /// balances at fromDate, zero balances included, and adds each later balance change in
        /// pay-date order. Each period is charged as balance times OriginalInterest/100 times days
        /// over days in the year. The sum per position goes to InterestAccruedEndInstrument, and
        /// each period is added to AccruedInterestDetails.
        /// </summary>
        public List<Position> AccruedInterest(string investor, string account, DateTime fromDate, DateTime toDate)
        {
            ErrorMessage = "";
            IInstrumentsRepository instrumentsRepository = new InstrumentsRepository();

            Position report = new Position();
            List<Position> bondsList = new List<Position>();

            // At least one of investor or account is required; otherwise an empty list comes back
            // with ErrorMessage set.
            if (string.IsNullOrEmpty(account) && string.IsNullOrEmpty(investor))
            {
                ErrorMessage = "Provide eighter investor or account!";
                return bondsList;
            }
            report.ReportEndDate = toDate;

            bondsList = GetBalanceList(investor, account, fromDate, true, false);
            // With no balances found, a single placeholder position with zero accrued interest is
            // returned, so callers always get one row per requested account.
            if (bondsList == null)
            {
                var dummyAccount = new Position();
                dummyAccount.Investor = investor;
                dummyAccount.Symbol = account;
                dummyAccount.ReportEndDate = toDate;
                dummyAccount.InterestAccruedEndInstrument = 0;
                bondsList = new List<Position>();
                bondsList.Add(dummyAccount);
                return bondsList;
            }
            foreach (Position balance in bondsList)
            {
                decimal totalInterestAccruedInstrument = 0;
                decimal asset = balance.Asset;

                //get all transactions for that account
                string query =
                    "SELECT Transactions.Symbol,BalanceChanges.PayDate ReportEndDate,Sum((CASE WHEN BalanceChanges.CurrencyCode='«BaseCurrency»' THEN BalanceChanges.CurrencyRate ELSE 1 END)*BalanceChanges.PaidAmount)/Currency2.Divide Asset," +
                    "(SELECT COALESCE((SELECT TOP 1 InterestRate FROM BondsEvent),OriginalInterest) FROM Instruments WHERE Instruments.Symbol=Transactions.Symbol) InterestRate " +
                    "FROM Transactions " +
                    "INNER JOIN Transactions BalanceChanges ON Transactions.Symbol=BalanceChanges.Symbol " +
                    "INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code " +
                    "WHERE Transactions.PayDate>{0} AND BalanceChanges.PayDate>{1} AND Transactions.PayDate<={2} AND BalanceChanges.PayDate<={3} AND {4} " +
                    "GROUP BY Transactions.Symbol,Currency2.Divide,BalanceChanges.PayDate " +
                    "HAVING Abs(Sum(BalanceChanges.Number))>=0.000001 " +
                    "ORDER BY Transactions.Symbol,Currency2.Divide,BalanceChanges.PayDate";

                // The balance-change query self-joins Transactions per symbol, sums changes by pay
                // date within (fromDate, toDate], drops dates whose Number sum is near zero and
                // orders by pay date, so the loop below walks forward in time.
                string queryWhere = "";
                if (balance.Investor != "" && balance.Investor != null)
                {
                    queryWhere += " AND Transactions.Investor='" + EscapeSql(balance.Investor) + "'";
                }

                if (balance.Symbol != "" && balance.Symbol != null)
                {
                    queryWhere += " AND Transactions.Symbol='" + EscapeSql(balance.Symbol) + "'";
                }
                else
                {
                    // Without a symbol on the position, this condition ties both sides of the
                    // self-join to the same symbol instead.
                    queryWhere += " AND Transactions.Symbol=BalanceChanges.Symbol";
                }

                if (queryWhere.Left(5) == " AND ")
                {
                    queryWhere = queryWhere.Substring(5);
                }

                // fromDate fills both lower-bound placeholders and toDate both upper-bound ones,
                // so each side of the join is limited to the same window.
                query = string.Format(query, 
                    CommonUtilsCore.Parse.ParseToDatabaseDate(fromDate), CommonUtilsCore.Parse.ParseToDatabaseDate(fromDate),
                    CommonUtilsCore.Parse.ParseToDatabaseDate(toDate), CommonUtilsCore.Parse.ParseToDatabaseDate(toDate),
                    queryWhere);
                ReportSettings reportSettings = new ReportSettings();
                reportSettings.ReportEndDate = report.ReportEndDate ?? DateTime.Now.Date;
                query = DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseHandler.Databases.TotalBase, reportSettings, query);
                var bondTransactions = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Position>(query);
                // Start date of the period currently being accrued; it moves to each change date
                // as the loop advances.
                DateTime fromMarketDate = fromDate;

                // Interest is computed only when the instrument is found; otherwise the position
                // keeps whatever InterestAccruedEndInstrument it had.
                var instrument = instrumentsRepository.GetInstrument(balance.Symbol);
                if (instrument != null)
                {
                    string interestCalculate = instrument.InterestCalculate;
                    //remove all possible existing AI from the same symbol
                    AccruedInterestDetails.RemoveAll(a => a.Symbol == balance.Symbol);

                    // Opening row: zero prior balance, the starting asset as the change, and no
                    // days accrued.
                    var interestDetail = new AccruedInterestDetail();
                    interestDetail.Symbol = balance.Symbol;
                    interestDetail.Balance = 0;
                    interestDetail.BalanceChange = asset;
                    interestDetail.AccruedDate = fromMarketDate;
                    interestDetail.DaysInYear = GetDaysInYear(interestDetail.AccruedDate, interestCalculate);
                    interestDetail.DaysFromLast = 0;
                    interestDetail.AccruedFromLast = 0;
                    interestDetail.InterestRate = (decimal)instrument.OriginalInterest;
                    AccruedInterestDetails.Add(interestDetail);

                    // Each change first accrues interest on the running balance from the previous
                    // date to the change date, then adds the change. Example: 1000 at 5% from 1
                    // Jan 2023 with +500 on 2 Mar gives 60 days, 1000*5/100*60/365 = 8.22, and the
                    // balance becomes 1500.
                    foreach (var bondTransaction in bondTransactions)
                    {
                        //calculate AI
                        interestDetail = new AccruedInterestDetail();
                        interestDetail.Symbol = balance.Symbol;
                        interestDetail.Balance = asset;
                        interestDetail.BalanceChange = bondTransaction.Asset;
                        interestDetail.AccruedDate = bondTransaction.ReportEndDate ?? DateTime.Now.Date;
                        interestDetail.DaysInYear = GetDaysInYear(interestDetail.AccruedDate, interestCalculate);
                        // Days are truncated to whole days by the int cast of TotalDays.
                        interestDetail.DaysFromLast = (int)((bondTransaction.ReportEndDate ?? DateTime.Now.Date) - fromMarketDate).TotalDays;
                        interestDetail.AccruedFromLast = asset * (decimal)instrument.OriginalInterest / 100 * interestDetail.DaysFromLast / interestDetail.DaysInYear;
                        interestDetail.InterestRate = (decimal)instrument.OriginalInterest;
                        AccruedInterestDetails.Add(interestDetail);

                        totalInterestAccruedInstrument += interestDetail.AccruedFromLast;
                        asset += bondTransaction.Asset;
                        fromMarketDate = bondTransaction.ReportEndDate ?? DateTime.Now.Date;
                    }

                    // Closing period from the last change date to toDate. Continuing the example
                    // with toDate 31 Dec 2023 gives 304 days, 1500*5/100*304/365 = 62.47, so the
                    // total is about 70.68.
                    interestDetail = new AccruedInterestDetail();
                    interestDetail.Symbol = balance.Symbol;
                    interestDetail.Balance = asset;
                    interestDetail.BalanceChange = 0;
                    interestDetail.AccruedDate = report.ReportEndDate ?? DateTime.Now.Date;
                    interestDetail.DaysInYear = GetDaysInYear(interestDetail.AccruedDate, interestCalculate);
                    interestDetail.DaysFromLast = (int)((report.ReportEndDate ?? DateTime.Now.Date) - fromMarketDate).TotalDays;
                    interestDetail.AccruedFromLast = asset * (decimal)instrument.OriginalInterest / 100 * interestDetail.DaysFromLast / interestDetail.DaysInYear;
                    interestDetail.InterestRate = (decimal)instrument.OriginalInterest;
                    AccruedInterestDetails.Add(interestDetail);

                    totalInterestAccruedInstrument += interestDetail.AccruedFromLast;
                    fromMarketDate = report.ReportEndDate ?? DateTime.Now.Date;
                    balance.InterestAccruedEndInstrument = totalInterestAccruedInstrument;
                }
            }
            return bondsList;
        }

        /// <summary>
        /// The value of interestCalculate.Right(3) must parse as an integer, or int.Parse throws. A
        /// value of 360 is returned as is. Any other value gives 366 when February of calcDate's
        /// year has 29 days and 365 otherwise, so a code ending in 365 still yields 366 for a date
        /// in 2024.
        /// </summary>
        private int GetDaysInYear(DateTime calcDate, string interestCalculate)
        {
            int daysInMonth = 28;
            int predefindDaysInYear = int.Parse(interestCalculate.Right(3));
            //https://stackoverflow.com/questions/1179382/how-to-get-the-number-of-days-in-a-specific-month-of-a-specific-year
            //Calculate how many days in the month of february this year
            var febuary = new DateTime(calcDate.Year, 3, 1);
            // The day before 1 March is the last day of February, so its Day is 28 or 29.
            febuary = febuary.Subtract(new TimeSpan(1, 0, 0, 0));
            febuary = febuary.Date;
            daysInMonth = febuary.Day;

            if (predefindDaysInYear == 360)
            {
                return predefindDaysInYear;
            }
            else
            {
                if (daysInMonth == 29)
                {
                    return 366;
                }
                else
                {
                    return 365;
                }
            }
        }

        /// <summary>
        /// Creates or updates the single Money transaction linked to a source transaction and
        /// returns an empty string on success or the error text. If investor is empty, no account
        /// is looked up, nothing is written and an empty string comes back.
        /// </summary>
        public string UpdateToMoney(string investmentAccount, string investor, string counterpart, decimal amount, string currencyCode, decimal currencyRate, 
            DateTime transDate, DateTime settlementDate, DateTime? payDate, string sourceModule, string transType, string sourceType, long? sourceTransnumber, string textField, string paymentDescription, bool paid = false)
        {
            decimal currencyRateBase = currencyRate;
            ErrorMessage = "";
            string returnErrorMessage = "";

            try
            {
                string infoQuery = "";
                List<Instruments> investmentAccounts = new List<Instruments>();

                if (investmentAccount != "" && investor != "")  //if account is passed, than check if user is issuer or owner of the account
                {
                    infoQuery =
                        "SELECT * FROM Instruments " +
                        "WHERE [Module]='Money' AND (Issuer='" + EscapeSql(investor) + "' OR Owner='" + EscapeSql(investor) + "') AND Symbol='" + EscapeSql(investmentAccount) + "'";
                    investmentAccounts = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Instruments>(infoQuery);
                    if (investmentAccounts.Count == 0)
                    {
                        returnErrorMessage = string.Format("Investor {0} is not the owner of the investment account {1}!", investor, investmentAccount);
                    }
                    else if (investmentAccounts[0].CurrencyCode != SettingsRepository.GeneralSetup.BaseCurrency && currencyCode != investmentAccounts[0].CurrencyCode)
                    {
                        returnErrorMessage = string.Format("Investment Account {0} is in currency {1}, and there can't be transactions in currency {2} there!", investmentAccount, investmentAccounts[0].CurrencyCode, currencyCode);
                    }
                }
                else if (investmentAccount == "" && investor != "")   //if account is empty, then get any cash account from the user
                {
                    investmentAccounts = GetInvestmentAccounts(investor, currencyCode);
                    if (investmentAccounts.Count == 0)
                    {
                        returnErrorMessage = string.Format("No Investment Account with currency {0} or {1} found!", SettingsRepository.GeneralSetup.BaseCurrency, currencyCode);
                    }
                    else if (investmentAccounts.Count > 1)
                    {
                        returnErrorMessage = string.Format("Multiple Investment Accounts with currency {0} or {1} found, please select investment account and try again!", SettingsRepository.GeneralSetup.BaseCurrency, currencyCode);
                    }
                }

                if (investmentAccounts.Count > 0 && returnErrorMessage == "")
                {
                    var instrumentAccount = investmentAccounts[0];
                    investmentAccount = instrumentAccount.Symbol;
                    // Builds the link key IJ-<MODULE>-<TYPE>-<number>; for example Fund, Buy and
                    // 42 give IJ-FUND-BUY-42.
                    string activity = "IJ-";
                    activity += sourceModule.ToUpper() + "-";
                    activity += transType.ToUpper() + "-";
                    activity += sourceTransnumber;

                    
                    // Looks for an existing row by source number or link key, so calling again for
                    // the same source updates that row instead of adding another.
                    string query =
                        "SELECT * FROM Transactions " +
                        "WHERE [Module]='Money' AND (SourceTransnumber=" + sourceTransnumber + " OR Activity='" + EscapeSql(activity) + "')";
                    var investmentAccountsTransactions = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Transactions>(query);
                    long transnumber;
                    // A new row takes the next transaction number from CommonRepository; an
                    // existing row keeps its own, or 0 when it has none.
                    if (investmentAccountsTransactions.Count == 0)
                    {
                        investmentAccountsTransactions.Add(new Transactions());
                        transnumber = CommonRepository.GetNextTransnumber(CommonRepository.TransnumberType.ProTransactions);
                        investmentAccountsTransactions[0].Transnumber = transnumber;
                    }
                    else
                    {
                        transnumber = investmentAccountsTransactions[0].Transnumber ?? 0;
                    }
                    // Only the first matching row is rewritten, and every listed field is
                    // overwritten on both insert and update.
                    investmentAccountsTransactions[0].Symbol = investmentAccount;
                    investmentAccountsTransactions[0].Investor = investor;
                    investmentAccountsTransactions[0].Rate = 1;
                    investmentAccountsTransactions[0].Number = amount;
                    investmentAccountsTransactions[0].Rest = amount;
                    investmentAccountsTransactions[0].Broker = instrumentAccount.Issuer;
                    investmentAccountsTransactions[0].Expenses = 0;
                    investmentAccountsTransactions[0].Include = false;
                    investmentAccountsTransactions[0].InterestPay = 0;
                    investmentAccountsTransactions[0].TradeDate = transDate;
                    investmentAccountsTransactions[0].SettlementDate = settlementDate;
                    investmentAccountsTransactions[0].PayDate = payDate;
                    investmentAccountsTransactions[0].CurrencyTrade = currencyCode;
                    investmentAccountsTransactions[0].CurrencyRate = currencyRateBase;
                    investmentAccountsTransactions[0].Portfolio = instrumentAccount.DefaultPortfolio;
                    investmentAccountsTransactions[0].Activity = activity;
                    investmentAccountsTransactions[0].InvestmentAccount = investmentAccount;
                    investmentAccountsTransactions[0].VPSAccount = instrumentAccount.CurrencyCode;
                    investmentAccountsTransactions[0].Paid = paid;

                    investmentAccountsTransactions[0].RateBuy = 1;
                    investmentAccountsTransactions[0].CurrencyRateBuy = currencyRateBase;
                    investmentAccountsTransactions[0].ExpensesBuy = 0;
                    investmentAccountsTransactions[0].InterestPayBuy = 0;
                    investmentAccountsTransactions[0].Type = TransTypes.Deposits;
                    investmentAccountsTransactions[0].Reference = activity;
                    investmentAccountsTransactions[0].TransType = transType;
                    investmentAccountsTransactions[0].Source = sourceModule;
                    investmentAccountsTransactions[0].ChangeDate = DateTime.Now;
                    // A null RecordDate marks a new row; on update the original creation time is
                    // kept.
                    if (investmentAccountsTransactions[0].RecordDate == null) //Insert
                    {
                        investmentAccountsTransactions[0].RecordDate = DateTime.Now;
                    }
                    investmentAccountsTransactions[0].Instrument = "Cash Deposits";
                    investmentAccountsTransactions[0].TextField = textField;
                    investmentAccountsTransactions[0].SourceTransnumber = sourceTransnumber;
                    investmentAccountsTransactions[0].IncludeInProfit = 0;
                    investmentAccountsTransactions[0].TransactionId = transnumber;
                    // The pay currency rate is set only for paid rows, and PaidAmount below is
                    // amount only when paid. Unpaid rows therefore add nothing to the PaidAmount
                    // sums in GetBalanceList.
                    if (paid)
                    {
                        investmentAccountsTransactions[0].PayCurrencyRate =  currencyRate;
                    }

                    // The id type defaults to ProTransaction. In the Fund module it becomes
                    // FundTransaction for source type FundTrans and ShareholderTransaction for any
                    // other source type.
                    string transactionIdType = "ProTransaction";
                    if (sourceModule == Modules.Fund && sourceType == "FundTrans")
                    {
                        transactionIdType = "FundTransaction";
                    }
                    if (sourceModule == Modules.Fund && sourceType != "FundTrans")
                    {
                        transactionIdType = "ShareholderTransaction";
                    }
                    investmentAccountsTransactions[0].TransactionIdType = transactionIdType;
                    investmentAccountsTransactions[0].Counterpart = counterpart;
                    investmentAccountsTransactions[0].PaidAmount = paid ? amount : 0;

                    // Reads come from the Transactions table while the write goes to
                    // ProTransactions, given a one-item list holding Transnumber.
                    List<string> changedColumns = new List<string>();
                    changedColumns.Add("Transnumber");
                    DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<Transactions>(investmentAccountsTransactions[0], changedColumns, "ProTransactions");
                    // Volume is recomputed after every write so the stored account balance follows
                    // its transactions.
                    UpdateAccountBalance(investmentAccount);
                }
            }
            catch (Exception eX)
            {
                // Failures are logged, the database handler's error is copied to ErrorMessage, and
                // the exception text is returned.
                StaticLog.Log(eX.Message, CommonUtilsCore.Logger.LogLevel.Debug, "UpdateToMoney");
                ErrorMessage = DatabaseHandler.Databases.TotalBase.ErrorMessage;
                return eX.Message;
            }
            return returnErrorMessage;
        }

        /// <summary>
        /// Changes amount and text on an existing Money transaction found by transaction number,
        /// source number or both. When both are given, both must match. PaidAmount is left
        /// unchanged.
        /// </summary>
        public string UpdateToMoneyExisting(long? transnumber, long? sourceTransnumber, string textField, decimal amount)
        {
            ErrorMessage = "";
            string returnErrorMessage = "";

            try
            {
                if (transnumber == null && sourceTransnumber == null)
                {
                    return "One of Transnumber or SourceTransnumber must be set!";
                }

                string infoQuery = "";

                string where = "";
                if (transnumber != null)
                {
                    where = " AND Transnumber=" + transnumber;
                }
                if (sourceTransnumber != null)
                {
                    where += " AND SourceTransnumber=" + sourceTransnumber;
                }
                infoQuery =
                    "SELECT * FROM Transactions " +
                    "WHERE [Module]='Money'" + where;
                var moneyTransactions = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Transactions>(infoQuery);
                // Only the first matching row is updated.
                if (moneyTransactions.Count == 0)
                {
                    return "No Money record with that criteria!";
                }
                moneyTransactions[0].Number = amount;
                moneyTransactions[0].Rest = amount;
                moneyTransactions[0].ChangeDate = DateTime.Now;
                moneyTransactions[0].RecordDate = moneyTransactions[0].RecordDate == null ? DateTime.Now : moneyTransactions[0].RecordDate;
                moneyTransactions[0].TextField = textField;
                List<string> changedColumns = new List<string>();
                changedColumns.Add("Transnumber");
                DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<Transactions>(moneyTransactions[0], changedColumns, "ProTransactions");
                // The balance is recomputed for the symbol stored on the updated row.
                UpdateAccountBalance(moneyTransactions[0].Symbol);
            }
            catch (Exception eX)
            {
                StaticLog.Log(eX.Message, CommonUtilsCore.Logger.LogLevel.Debug, "UpdateToMoneyExisting");
                ErrorMessage = DatabaseHandler.Databases.TotalBase.ErrorMessage;
                return eX.Message;
            }
            return returnErrorMessage;
        }

        /// <summary>
        /// Sets Volume to the sum of Number over the account's ProTransactions rows, with
        /// base-currency rows scaled by CurrencyRate over fn_CurrencyDivide and other rows at
        /// factor 1. It sums Number, not PaidAmount, so unpaid rows count here. With no rows, SQL
        /// Sum yields NULL.
        /// </summary>
        public void UpdateAccountBalance(string investmentAccount)
        {
            string query =
                "UPDATE Instruments " +
                "SET Volume=(" +
                        "SELECT Sum(T.Number*(CASE WHEN T.CurrencyTrade='" + SettingsRepository.GeneralSetup.BaseCurrency + "' THEN T.CurrencyRate/dbo.fn_CurrencyDivide(T.CurrencyTrade) ELSE 1 END)) " +
                        "FROM ProTransactions T " +
                        "WHERE T.Symbol='" + EscapeSql(investmentAccount) + "'" +
                    ") " +
                "WHERE Instruments.Symbol='" + EscapeSql(investmentAccount) + "'";

            DatabaseHandler.Databases.TotalBase.Execute(query);
        }

        /// <summary>
        /// Removes every ProTransactions row carrying the source number and recomputes the balance
        /// of the first matching Money row's symbol. Returns an empty string when nothing matched
        /// or on success, and the exception text on failure.
        /// </summary>
        public string DeleteFromMoney(long sourceTransnumber)
        {
            string returnErrorMessage = "";

            try
            {
                //check if Money translations already are set for that trans number
                string query =
                    "SELECT * FROM Transactions " +
                    "WHERE [Module]='Money' AND SourceTransnumber=" + sourceTransnumber;
                var transactions = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Transactions>(query);
                // The lookup runs first so the account symbol is known before its rows are
                // deleted.
                if (transactions.Count >= 1)
                {
                    query =
                        "DELETE FROM ProTransactions " +
                        "WHERE SourceTransnumber=" + sourceTransnumber;
                    DatabaseHandler.Databases.TotalBase.Execute(query);
                    UpdateAccountBalance(transactions[0].Symbol);
                }
            }
            catch (Exception eX)
            {
                // Exceptions are logged and returned as text, like the other write methods.
                StaticLog.Log(eX.Message, CommonUtilsCore.Logger.LogLevel.Debug, "DeleteFromMoney");
                ErrorMessage = DatabaseHandler.Databases.TotalBase.ErrorMessage;
                return eX.Message;
            }
            return returnErrorMessage;
        }


    }
}
