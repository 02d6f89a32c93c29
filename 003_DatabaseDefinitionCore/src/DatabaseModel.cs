/*
 * Builds in-memory lists of database object definitions. InitializeDatabaseViews appends views to
 * DatabaseViews, each tagged with two string arguments. InitializeDatabaseTriggers appends
 * triggers to DatabaseTriggers, and InitializeDatabaseFunctions appends functions to
 * DatabaseFunctions, each tied to the HistoryBase, TotalBase or FundBase connector. Most SQL text
 * comes from project resources, while the transaction, position and default-portfolio definitions
 * are assembled in code. Some views read other registered views or call dbo.fn_HistoricRate, so
 * those objects must exist in the database before the views that use them are created.
 * AddDatabaseTable and CloneObject help build table definitions: the first resets the shared field
 * and index lists, the second copies an object by reflection.
 */
using System;
using System.Collections.Generic;
using DBConnectionCore;
using CommonUtilsCore;
using DBUpdateCore;

namespace DatabaseDefinitionCore
{
    public static partial class DatabaseModel
    {
        /// <summary>
        /// Appends view definitions to DatabaseViews, each a name, its SELECT text and two string
        /// tags. The method only adds entries, so a second call registers every view again. It also
        /// runs one DROP TABLE at once against TotalBase, so calling it changes the database, not
        /// just the list.
        /// </summary>
        public static void InitializeDatabaseViews()
        {
            // The same view name recurs with a different last argument, for example Address with
            // Ledger, Fund and Total. Within DatabaseViews a view is told apart by its name
            // together with that argument, not by its name alone.
            DatabaseViews.Add(new DatabaseView("ModelPortfolioHeader", "SELECT * FROM ModelPortfolioHeader", "Total", "Service"));
            DatabaseViews.Add(new DatabaseView("Address", "SELECT * FROM Address", "Service", "Ledger"));
            DatabaseViews.Add(new DatabaseView("Currency2", "SELECT * FROM Currency2", "Service", "Ledger"));
            DatabaseViews.Add(new DatabaseView("Portfolio", "SELECT * FROM Portfolio", "Service", "Ledger"));
            DatabaseViews.Add(new DatabaseView("Instruments", "SELECT * FROM Instruments", "Total", "Ledger"));
            DatabaseViews.Add(new DatabaseView("CountryCodes", "SELECT * FROM CountryCodes", "Service", "Ledger"));

            DatabaseViews.Add(new DatabaseView("History", "SELECT * FROM History", "History", "Fund"));
            DatabaseViews.Add(new DatabaseView("CorporateActions", "SELECT * FROM CorporateActions", "History", "Fund"));
            DatabaseViews.Add(new DatabaseView("GeneralLedger", "SELECT * FROM GeneralLedger", "Ledger", "Fund"));
            DatabaseViews.Add(new DatabaseView("Address", "SELECT * FROM Address", "Service", "Fund"));
            DatabaseViews.Add(new DatabaseView("Category", "SELECT * FROM Category", "Service", "Fund"));
            DatabaseViews.Add(new DatabaseView("Currency2", "SELECT * FROM Currency2", "Service", "Fund"));
            DatabaseViews.Add(new DatabaseView("TaxValues", "SELECT * FROM TaxValues", "Service", "Fund"));
            DatabaseViews.Add(new DatabaseView("Users", "SELECT * FROM Users", "Service", "Fund"));
            DatabaseViews.Add(new DatabaseView("TaxPosition", "SELECT * FROM TaxPosition", "Total", "Fund"));
            DatabaseViews.Add(new DatabaseView("TaxRealisation", "SELECT * FROM TaxRealisation", "Total", "Fund"));
            DatabaseViews.Add(new DatabaseView("TaxBuy", "SELECT * FROM TaxBuy", "Total", "Fund"));
            DatabaseViews.Add(new DatabaseView("TaxTransport", "SELECT * FROM TaxTransport", "Total", "Fund"));
            DatabaseViews.Add(new DatabaseView("Translation", "SELECT * FROM Translation", "Total", "Fund"));
            DatabaseViews.Add(new DatabaseView("Instruments", "SELECT * FROM Instruments", "Total", "Fund"));

            DatabaseViews.Add(new DatabaseView("History", "SELECT * FROM History", "History", "Total"));
            DatabaseViews.Add(new DatabaseView("CorporateActions", "SELECT * FROM CorporateActions", "History", "Total"));
            DatabaseViews.Add(new DatabaseView("DirtyHistory", "SELECT * FROM DirtyHistory", "History", "Total"));
            DatabaseViews.Add(new DatabaseView("GeneralLedger", "SELECT * FROM GeneralLedger", "Ledger", "Total"));
            DatabaseViews.Add(new DatabaseView("Address", "SELECT * FROM Address", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("Category", "SELECT * FROM Category", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("Currency2", "SELECT * FROM Currency2", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("PaidFee", "SELECT * FROM PaidFee", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("Limits", "SELECT * FROM Limits", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("DailyPortfolio", "SELECT * FROM DailyPortfolio", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("IndexPerformance", "SELECT * FROM IndexPerformance", "Service", "Total"));
            // Here the registered name differs from the table in the SELECT, as with
            // FundTransactions, MirrorTransFund and SaleTrans below. Code that looks a view up
            // must use the first argument, not the source table name.
            DatabaseViews.Add(new DatabaseView("OptionsService", "SELECT * FROM Options", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("TaxValues", "SELECT * FROM TaxValues", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("MarketModel", "SELECT * FROM MarketModel", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("ReportDates", "SELECT * FROM ReportDates", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("UserReportDates", "SELECT * FROM UserReportDates", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("CountryCodes", "SELECT * FROM CountryCodes", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("Users", "SELECT * FROM Users", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("Interest", "SELECT * FROM Interest", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("SharedOwnership", "SELECT * FROM SharedOwnership", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("Memo", "SELECT * FROM Memo", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("WebUsers", "SELECT * FROM WebUsers", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("WebUserAccess", "SELECT * FROM WebUserAccess", "Service", "Total"));
            DatabaseViews.Add(new DatabaseView("ModuleSetup", "SELECT * FROM ModuleSetup", "Service", "Total"));

            DatabaseViews.Add(new DatabaseView("FundTransactions", "SELECT * FROM Transactions", "Fund", "Total"));
            DatabaseViews.Add(new DatabaseView("Funds", "SELECT * FROM Funds", "Fund", "Total"));
            DatabaseViews.Add(new DatabaseView("Sales", "SELECT * FROM Sales", "Fund", "Total"));
            DatabaseViews.Add(new DatabaseView("MirrorTransFund", "SELECT * FROM MirrorTrans", "Fund", "Total"));
            DatabaseViews.Add(new DatabaseView("FundType", "SELECT * FROM FundType", "Fund", "Total"));
            DatabaseViews.Add(new DatabaseView("SaleTrans", "SELECT * FROM ProTransLink", "Total", "Total"));

            // Joins each ProTransactions row to its instrument; because the join is INNER, a
            // transaction whose Symbol has no Instruments row is left out. SymbolName, Sector,
            // ISIN and Category2 are exposed twice, the second time as StockName, StockType,
            // ISINNumber and StockCategory, so readers can use either name. InstrumentMarketRate
            // calls dbo.fn_HistoricRate with GETDATE(), so its value changes each time the view is
            // read, and the function must already exist on the same database.
            string TransactionsView = "SELECT ProTransactions.*," +
"Instruments.Module," +
"Instruments.SymbolName," +
"Instruments.SymbolName StockName," +
"dbo.fn_HistoricRate(Instruments.Symbol,GETDATE(),'') InstrumentMarketRate," +
"Instruments.Sector," +
"Instruments.Sector StockType," +
"Instruments.ISIN," +
"Instruments.ISIN ISINNumber," +
"Instruments.Ticker," +
"Instruments.RICCode," +
"Instruments.LEI," +
"Instruments.CurrencyCode," +
"Instruments.OpenDate," +
"Instruments.ExpiryDate," +
"Instruments.LinkType," +
"Instruments.LinkString," +
"Instruments.Strike," +
"Instruments.AmEur," +
"Instruments.ClosePrice," +
"Instruments.UnderlyingSymbol," +
"Instruments.CallPut," +
"Instruments.Segment," +
"Instruments.InstrumentID," +
"Instruments.VATNumber," +
"Instruments.LotSize," +
"Instruments.FaceValue," +
"Instruments.Volume," +
"Instruments.NominalAmount," +
"Instruments.ExchangeCode," +
"Instruments.BIC," +
"Instruments.Issuer," +
"Instruments.Category2," +
"Instruments.Category2 StockCategory," +
"Instruments.Industry," +
"Instruments.Country," +
"Instruments.Category3," +
"Instruments.Category4," +
"Instruments.NumberInContract," +
"Instruments.PricePerContract," +
"Instruments.CalculationFactor," +
"Instruments.ConstantDuration," +
"Instruments.Cusip," +
"Instruments.Sedol," +
"Instruments.TypeAccount," +
"Instruments.TermOfBalance," +
"Instruments.Owner," +
"Instruments.IBAN," +
"Instruments.FirstInterest," +
"Instruments.FirstInstalment," +
"Instruments.DaysToSettlement," +
"Instruments.TermOfInterest " +
"FROM ProTransactions INNER JOIN Instruments ON ProTransactions.Symbol=Instruments.Symbol";

            // Both names get identical SQL, so editing TransactionsView changes both views.
            // PositionsView below selects FROM Transactions, so this view has to be created before
            // PositionsSymbol.
            DatabaseViews.Add(new DatabaseView("Transactions",TransactionsView, "Total","Total"));
            DatabaseViews.Add(new DatabaseView("DetailedTransactions", TransactionsView, "Total", "Total"));

            // A view cannot share its name with a table in the same schema, so any FuturePayments
            // table is dropped right away, before the view of that name is registered. Whatever
            // rows that table held are gone after this call.
            if (DatabaseHandler.Databases.TotalBase.TableExists("FuturePayments"))
            {
                DatabaseHandler.Databases.TotalBase.Execute("DROP TABLE FuturePayments");
            }
            DatabaseViews.Add(new DatabaseView("FuturePayments", Properties.Resources.ViewFuturePayments, "Total", "Total"));

            int UseTrAmount = 1;
            string View_MarketValue, View_MarketValuePrev, View_MarketValueInt;
            string View_Position;
            string View_Amount;
            string TransAmount;

            // These report settings serve only as input to ParseSQL. The end date is set to a
            // fixed value whose database-formatted text is later searched for and replaced with
            // the column name ReportDate. That turns an expression built for one report date into
            // one evaluated against each ReportDates row.
            DBConnectionCore.IReportSettings report = new DBConnectionCore.ReportSettings();
            report.ReportEndDate = new DateTime(1911, 11, 11);
            // Divides tMarketCurrencyRate by Currency2.Divide, which refers to the Currency2 table
            // joined in PositionsView on CurrencyTrade. That join must stay in the view for this
            // expression to resolve.
            View_MarketValue = "tMarketCurrencyRate/Currency2.Divide*(tMarketValue+tMarketInterestAccrued) ";
            View_Position = "tAsset ";
            View_MarketValueInt = "0 ";
            // Each expression goes through ParseSQL and then the same date replacement. If the
            // parsed text does not contain the formatted end date, Replace changes nothing and the
            // expression stays exactly as ParseSQL returned it.
            View_MarketValue = DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseHandler.Databases.TotalBase, report, View_MarketValue);
            View_MarketValue = View_MarketValue.Replace(CommonUtilsCore.Parse.ParseToDatabaseDate(report.ReportEndDate), "ReportDate");
            // The previous-day value is the same expression with every ReportDate occurrence
            // shifted back one day, so a test against ReportDate becomes one against
            // Dateadd(day,-1,ReportDate). This must follow the replacement above, since before it
            // the text holds no ReportDate to shift.
            View_MarketValuePrev = View_MarketValue.Replace("ReportDate", "Dateadd(day,-1,ReportDate)");
            View_MarketValueInt = DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseHandler.Databases.TotalBase, report, View_MarketValueInt);
            View_MarketValueInt = View_MarketValueInt.Replace(CommonUtilsCore.Parse.ParseToDatabaseDate(report.ReportEndDate), "ReportDate");
            View_Position = DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseHandler.Databases.TotalBase, report, View_Position);
            View_Position = View_Position.Replace(CommonUtilsCore.Parse.ParseToDatabaseDate(report.ReportEndDate), "ReportDate");
            if (UseTrAmount != 0)
            {
                int IsCountOnExpDate = 0;
                string TransAmoOrVal;
                if (IsCountOnExpDate == 0)
                {
                    TransAmoOrVal = "tTransAmount";
                }
                else
                {
                    TransAmoOrVal = "tTransAmountOrMarketValue";
                }
                // A transaction adds its trade amount plus expenses and interest paid, converted
                // by CurrencyRate over Currency2.Divide, only when IncludeInProfit is 0 or NULL;
                // any other value adds 0. A row with IncludeInProfit=1 therefore drops out of
                // Amount but still counts in MarketValue and Position, whose expressions have no
                // such test.
                TransAmount = "(CASE WHEN Transactions.IncludeInProfit=0 OR Transactions.IncludeInProfit IS NULL THEN Transactions.CurrencyRate/Currency2.Divide*(" + TransAmoOrVal + "+tTransExpenses+tTransInterestPaid) ELSE 0 END)";
            }
            else
            {
                TransAmount = "Transactions.CurrencyRate/Currency2.Divide*(tTransAmount+tTransExpenses+tTransInterestPaid+tInterestAmount)";
            }
            TransAmount = DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseHandler.Databases.TotalBase, report, TransAmount);
            TransAmount = TransAmount.Replace(CommonUtilsCore.Parse.ParseToDatabaseDate(report.ReportEndDate), "ReportDate");

            View_Amount = TransAmount;
            // Produces one row per investor, portfolio, symbol, currency code, module and report
            // date. The CROSS JOIN pairs every transaction with every ReportDates row, and each
            // CASE decides whether that transaction counts for that date. MarketValue, Position
            // and AccruedInterest sum trades up to and including the date, MarketValuePrev sums
            // trades strictly before it, and Amount sums only trades on that exact day. The INNER
            // JOIN on Currency2 drops transactions whose CurrencyTrade has no matching Code.
            string PositionsView = "SELECT Investor,Portfolio,Symbol,CurrencyCode,Module,ReportDate," +
"Sum(CASE WHEN TradeDate<=ReportDate THEN " + View_MarketValue + " ELSE 0 END) As MarketValue," +
"Sum(CASE WHEN TradeDate<ReportDate THEN " + View_MarketValuePrev + " ELSE 0 END) As MarketValuePrev," +
"Sum(CASE WHEN TradeDate<=ReportDate THEN " + View_Position + " ELSE 0 END) As Position," +
"Sum(CASE WHEN TradeDate=ReportDate THEN " + View_Amount + " ELSE 0 END) As Amount, " +
"Sum(CASE WHEN TradeDate<=ReportDate THEN " + View_MarketValueInt + " ELSE 0 END) As AccruedInterest " +
"FROM Transactions " +
"CROSS JOIN ReportDates INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code " +
"WHERE ReportDate>=(SELECT TOP 1 TradeDate FROM Transactions PT " +
"WHERE PT.Investor=Transactions.Investor " +
"ORDER BY PT.TradeDate)" +
"GROUP BY Investor,Portfolio,Symbol,CurrencyCode,Module,ReportDate";
            // The WHERE clause keeps a report date only if it falls on or after the investor's
            // earliest TradeDate in Transactions. With report dates D1 < D2 and an investor whose
            // first trade lies between them, only D2 yields rows for that investor.
            DatabaseViews.Add(new DBUpdateCore.DatabaseView("PositionsSymbol", PositionsView, "Total", "Total"));
        }
        /// <summary>
        /// Registers seven trigger definitions, six against TotalBase and one against HistoryBase,
        /// each with its SQL text taken from project resources. Like the other initializers it only
        /// appends, so repeated calls duplicate entries.
        /// </summary>
        public static void InitializeDatabaseTriggers()
        {
            DatabaseTriggers.Add(new DatabaseTrigger(DatabaseHandler.Databases.TotalBase, "TriggerDirtyTransactions", Properties.Resources.TriggerDirtyTransactions, "20210101"));
            DatabaseTriggers.Add(new DatabaseTrigger(DatabaseHandler.Databases.TotalBase, "TriggerDirtyInstruments", Properties.Resources.TriggerDirtyInstruments, "20210101"));
            DatabaseTriggers.Add(new DatabaseTrigger(DatabaseHandler.Databases.TotalBase, "TriggerProTransactionsInsertOrUpdate", Properties.Resources.TriggerProTransactionsInsertOrUpdate, "20211209"));
            DatabaseTriggers.Add(new DatabaseTrigger(DatabaseHandler.Databases.TotalBase, "TriggerProTransactionsDelete", Properties.Resources.TriggerProTransactionsDelete, "20211209"));
            DatabaseTriggers.Add(new DatabaseTrigger(DatabaseHandler.Databases.TotalBase, "TriggerInstrumentsInsertOrUpdate", Properties.Resources.TriggerInstrumentsInsertOrUpdate, "20211209"));
            DatabaseTriggers.Add(new DatabaseTrigger(DatabaseHandler.Databases.TotalBase, "TriggerInstrumentsDelete", Properties.Resources.TriggerInstrumentsDelete, "20211209"));
            DatabaseTriggers.Add(new DatabaseTrigger(DatabaseHandler.Databases.HistoryBase, "TriggerDirtyHistory", Properties.Resources.TriggerDirtyHistory, "20210101"));
        }
        /// <summary>
        /// Registers function definitions, mostly against TotalBase. Each entry pairs a connector
        /// with a name and the CREATE text; the text comes from resources except for
        /// fn_GetDefaultPortfolio, which is written inline below.
        /// </summary>
        public static void InitializeDatabaseFunctions()
        {
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_FinnAntallDager", Properties.Resources.Function_fn_FinnAntallDager, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_ForrigeTerm", Properties.Resources.Function_fn_ForrigeTerm, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_NesteTerm", Properties.Resources.Function_fn_NesteTerm, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_FinnRentefot", Properties.Resources.Function_fn_FinnRentefot, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_BondsAccrued", Properties.Resources.Function_fn_BondsAccrued, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_UBRente", Properties.Resources.Function_fn_UBRente, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_AccruedInterest", Properties.Resources.Function_fn_AccruedInterest, "20220509"));

            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_DurationTime", Properties.Resources.Function_fn_DurationTime, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_FinnUtRest", Properties.Resources.Function_fn_FinnUtRest, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_NesteRPC", Properties.Resources.Function_fn_NesteRPC, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_CurCF", Properties.Resources.Function_fn_CurCF, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_CF", Properties.Resources.Function_fn_CF, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_NV", Properties.Resources.Function_fn_NV, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_NVt", Properties.Resources.Function_fn_NVt, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_BeregnEffRente", Properties.Resources.Function_fn_BeregnEffRente, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_BondsDuration", Properties.Resources.Function_fn_BondsDuration, "20220509"));

            // These six functions are registered once per connector, giving three entries with the
            // same name, one each for HistoryBase, TotalBase and FundBase, so each database gets
            // its own copy. The TotalBase copy of fn_HistoricRate is the one the Transactions view
            // calls.
            List<DataConnector> functionBases = new List<DataConnector>();
            functionBases.Add(DatabaseHandler.Databases.HistoryBase);
            functionBases.Add(DatabaseHandler.Databases.TotalBase);
            functionBases.Add(DatabaseHandler.Databases.FundBase);
            foreach (DataConnector functionBase in functionBases)
            {
                DatabaseFunctions.Add(new DatabaseFunction(functionBase, "fn_FindOrigSymbol", Properties.Resources.Function_fn_FindOrigSymbol, "20220509"));
                DatabaseFunctions.Add(new DatabaseFunction(functionBase, "fn_GetFromSymbol", Properties.Resources.Function_fn_GetFromSymbol, "20220509"));
                DatabaseFunctions.Add(new DatabaseFunction(functionBase, "fn_GetCARate", Properties.Resources.Function_fn_GetCARate, "20220509"));
                DatabaseFunctions.Add(new DatabaseFunction(functionBase, "fn_HistoricRate", Properties.Resources.Function_fn_HistoricRate, "20220509"));
                DatabaseFunctions.Add(new DatabaseFunction(functionBase, "fn_CurrencyDivide", Properties.Resources.Function_fn_CurrencyDivide, "20220509"));
                DatabaseFunctions.Add(new DatabaseFunction(functionBase, "fn_ClientCurrency", Properties.Resources.Function_fn_ClientCurrency, "20220509"));
            }

            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_RateDivide", Properties.Resources.Function_fn_RateDivide, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_OpeningRate", Properties.Resources.Function_fn_OpeningRate, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_FindOrigBuyDate", Properties.Resources.Function_fn_FindOrigBuyDate, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_TranslatedText", Properties.Resources.Function_fn_TranslatedText, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_GetReportStartDate", Properties.Resources.Function_fn_GetReportStartDate, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_GetReportEndDate", Properties.Resources.Function_fn_GetReportEndDate, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_GetReportConstant", Properties.Resources.Function_fn_GetReportConstant, "20220509"));
            // Resolves a portfolio code through a chain of fallbacks, each tried only when the
            // step before found nothing. It first looks for a portfolio owned by the investor
            // whose PortfolioType matches or is NULL or empty, then for any portfolio the investor
            // owns. Next it tries the investor's Address.DefaultPortfolio, then the module's
            // ModuleSetup.DefaultPortfolio, and finally returns the literal UNKNOWN. TOP 1 has no
            // ORDER BY, so when several rows qualify the query does not fix which one is returned.
            string fn_GetDefaultPortfolio = "CREATE FUNCTION [dbo].[fn_GetDefaultPortfolio](@Investor varchar(50),@Module varchar(255),@Currency varchar(15),@PortfolioType varchar(30)) " +
"RETURNS nvarchar(15) AS BEGIN " +
"DECLARE @Portfolio nvarchar(15);" +
"SET @Portfolio=(SELECT TOP 1 Code FROM Portfolio WHERE Owner=@Investor AND (PortfolioType=@PortfolioType OR PortfolioType IS NULL OR PortfolioType = ''));" +
"IF @Portfolio IS NULL " +
"SET @Portfolio=(SELECT TOP 1 Code FROM Portfolio WHERE Owner=@Investor);" +
"IF @Portfolio IS NULL " +
"SET @Portfolio=(SELECT TOP 1 DefaultPortfolio FROM Address WHERE ShortCode=@Investor);" +
"IF @Portfolio IS NULL " +
"SET @Portfolio=(SELECT TOP 1 DefaultPortfolio FROM ModuleSetup WHERE Module=@Module);" +
"RETURN COALESCE(@Portfolio,'UNKNOWN');" +
"End";
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.TotalBase, "fn_GetDefaultPortfolio", fn_GetDefaultPortfolio, "20221221"));

            // These two are registered on FundBase only, under names without the fn_ prefix that
            // their resource entries carry.
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.FundBase, "GetUnitsOnDate", Properties.Resources.Function_fn_GetUnitsOnDate, "20220509"));
            DatabaseFunctions.Add(new DatabaseFunction(DatabaseHandler.Databases.FundBase, "GetInvestorUnitsOnDate", Properties.Resources.Function_fn_GetInvestorUnitsOnDate, "20220509"));
        }
        /// <summary>
        /// Appends a finished table definition and, unless keepFieldList is true, starts new
        /// DatabaseFields and DatabaseIndices lists for the next table. It assigns new lists rather
        /// than clearing the old ones, so any object already holding the previous lists keeps their
        /// entries. Passing true lets the next table keep adding to the same lists.
        /// </summary>
        static void AddDatabaseTable(DatabaseTable newTable, bool keepFieldList = false)
        {
            DatabaseTables.Add(newTable);
            if (!keepFieldList)
            {
                DatabaseFields = new List<DatabaseField>();
            }
            if (!keepFieldList)
            {
                DatabaseIndices = new List<DatabaseIndex>();
            }
        }
        public enum GenerateOption { WithoutRepetition, WithRepetition };
        /// <summary>
        /// Makes a shallow copy of o under a new name. InvokeMember with CreateInstance and null
        /// arguments calls the type's parameterless constructor and throws MissingMethodException
        /// if there is none. Every public property with a setter is copied from o, except one named
        /// exactly Name, which receives newName instead. Fields and read-only properties keep the
        /// constructor's values, and reference-typed values are shared with the original. For an
        /// object with Name A and Size 3, CloneObject(o, "B") returns one with Name B and Size 3.
        /// </summary>
        public static object CloneObject(object o, string newName)
        {
            Type t = o.GetType();
            System.Reflection.PropertyInfo[] pi = t.GetProperties();
            Object p = t.InvokeMember("",
                        System.Reflection.BindingFlags.CreateInstance, null,
                        o, null);
            foreach (System.Reflection.PropertyInfo info in pi)
            {
                if (info.CanWrite)
                {
                    if (info.Name != "Name")
                    {
                        // GetValue with a null index list fails on a writable indexer, so a type
                        // that has one cannot be cloned this way.
                        info.SetValue(p, info.GetValue(o, null), null);
                    }
                    else
                    {
                        info.SetValue(p, newName, null);
                    }
                }
            }
            return p;
        }
    }

}
