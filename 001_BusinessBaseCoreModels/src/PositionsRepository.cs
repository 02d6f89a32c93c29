/*
 * Builds aggregate SQL over Transactions joined to Address, Currency2 and Instruments, runs it
 * through Dapper, and returns grouped positions or income figures as Position objects; it also
 * assembles a multi-table portfolio DataSet. The public list methods check their input, then
 * GetPositionSql or GetIncomeTransactionsSql compose the query from three pieces. GetGroupFields
 * supplies the select and GROUP BY columns, GetPositionCriteria turns the filled properties of a
 * Position criteria object plus free-text criteria into a WHERE body, and the caller adds the
 * aggregate columns. The finished text passes through the TotalBase SQL parser together with the
 * report start and end dates before it is run. Criteria objects are changed in place to fill
 * missing report dates. GetPortfolioDataset loads its tables in stages and reports progress
 * through ProgressChanged, so a subscriber can cancel between stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using DBConnectionCore;
using CommonUtilsCore;
using System.Data;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Position is both the criteria input and the row type Dapper fills by column name, so the
    /// aliases written in the SQL (Asset, CostValueBase, InvestorName and so on) are what decide
    /// which Position properties receive values.
    /// </summary>
    public class PositionsRepository : BaseRepository, IPositionsRepository
    {
        /// <summary>
        /// Read only in GetPortfolioDataset, where the text returned by GetUserCriteria is appended
        /// to the filter; one instance is created per repository in the constructor.
        /// </summary>
        private IAddressRepository addressRep;

        /// <summary>
        /// Raised by onProgressChanged between the stages of GetPortfolioDataset; a handler sets
        /// its ref cancel argument to true to stop the load.
        /// </summary>
        public event ProgressReporterDelegate ProgressChanged;

        // Constructor.
        public PositionsRepository()
        {
            addressRep = new AddressRepository();
        }

        /// <summary>
        /// Returns null in two cases: no filter at all (null criteria and empty advanced text), or
        /// any exception, whose message is stored in ErrorMessage. Callers therefore test for null
        /// rather than an empty list. Each flag adds one block of aggregate columns in
        /// GetPositionSql; properties for blocks not requested keep their default values in the
        /// mapped objects.
        /// </summary>
        public List<Position> GetPositionsList(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Symbol", bool getAssetFields = true, bool getCostFields = false, bool getMarketValueFields = false, bool getMarketValueWithAccruedFields = false, bool getUnrealizedFields = false, bool getUnpaidFields = false, bool getInterestFields = false, bool getContributionFields = false)
        {
            try
            {
                // Null and empty advanced text are treated alike; with no criteria object either,
                // no query is built or run.
                if (positionCriteria == null && (advancedCriteria ?? "") == "")
                {
                    return null;
                }
                // Only an empty string falls back to per-symbol grouping; a null groupFields makes
                // Contains throw in GetGroupFields, which lands in the catch below and yields
                // null.
                if (groupFields == "")
                {
                    groupFields = "Transactions.Symbol";
                }

                string sqlQuery = GetPositionSql( positionCriteria,  advancedCriteria,  groupFields,  getAssetFields,  getCostFields,  getMarketValueFields,  getMarketValueWithAccruedFields,  getUnrealizedFields,  getUnpaidFields,  getInterestFields,  getContributionFields);

                using (IDbConnection dbConnection = this.CreateConnection(""))
                {
                    // The buffered flag makes Dapper read every row before the using block
                    // disposes the connection.
                    return dbConnection.Query<Position>(sqlQuery, null, null, true, null, null).ToList();
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept and the exception is not rethrown, so ErrorMessage
                // reflects the most recent failure.
                ErrorMessage = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Same null rules, defaults and flags as GetPositionsList, with the query awaited.
        /// </summary>
        public async Task<List<Position>> GetPositionsListAsync(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Symbol", bool getAssetFields = true, bool getCostFields = false, bool getMarketValueFields = false, bool getMarketValueWithAccruedFields = false, bool getUnrealizedFields = false, bool getUnpaidFields = false, bool getInterestFields = false, bool getContributionFields = false)
        {
            try
            {
                if (positionCriteria == null && (advancedCriteria ?? "") == "")
                {
                    return null;
                }
                if (groupFields == "")
                {
                    groupFields = "Transactions.Symbol";
                }

                string sqlQuery = GetPositionSql(positionCriteria, advancedCriteria, groupFields, getAssetFields, getCostFields, getMarketValueFields, getMarketValueWithAccruedFields, getUnrealizedFields, getUnpaidFields, getInterestFields, getContributionFields);

                using (IDbConnection connection = CreateConnection(""))
                {
                    // The await sits inside the using block so the connection stays open until the
                    // rows are read; if the cast of the QueryAsync result to List<Position>
                    // failed, the exception would be caught below and null returned.
                    return (List<Position>)await connection.QueryAsync<Position>(sqlQuery);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Composes the position query in a fixed order: normalise report dates, build the WHERE
        /// body, build select and group columns, append one aggregate block per flag, trim the
        /// trailing comma, add FROM, WHERE and GROUP BY, optionally HAVING, then pass the text
        /// through ParseSQL with the report dates. Base-currency amounts are computed as rate
        /// divided by Currency2.Divide times the instrument amount; for example a rate of 10.5,
        /// Divide 100 and an amount of 200 give 21.
        /// </summary>
        private string GetPositionSql(Position positionCriteria, string advancedCriteria, string groupFields, bool getAssetFields, bool getCostFields, bool getMarketValueFields, bool getMarketValueWithAccruedFields, bool getUnrealizedFields, bool getUnpaidFields, bool getInterestFields, bool getContributionFields)
        {
            // This changes the caller's criteria object. Comparing a null date with a DateTime is
            // false in C#, so null dates pass through this block untouched and are filled later by
            // GetPositionCriteria.
            if (positionCriteria != null)
            {
                // A start date below this cutoff is replaced by the same fixed default start that
                // GetPositionCriteria uses for a null start date.
                if (positionCriteria.ReportStartDate < new DateTime(1900, 1, 1))
                {
                    positionCriteria.ReportStartDate = new DateTime(1990, 1, 1);
                }
                if (positionCriteria.ReportEndDate < new DateTime(1990, 1, 1))
                {
                    positionCriteria.ReportEndDate = DateTime.Now.Date;
                }
            }

            // Must run before reportSettings is built below, because it fills null report dates on
            // positionCriteria and reportSettings then reads them.
            string tableCriteria = GetPositionCriteria(positionCriteria, advancedCriteria);

            string grouping = "";
            // fields is the select list and may contain the InvestorName alias; grouping is the
            // same list with that alias removed, for GROUP BY.
            string fields = GetGroupFields(positionCriteria, groupFields, out grouping);

            if (tableCriteria == "")
            {
                // Keeps the WHERE clause valid should GetPositionCriteria return empty text.
                tableCriteria = "Transactions.Investor<>''";
            }
            // Every block below ends with a comma, and this line already puts one after the group
            // columns, so the single trim after the blocks leaves a valid list; with all flags
            // false the query becomes SELECT fields FROM ...
            string sqlQuery = "SELECT " + fields + ",";

            if (getAssetFields)
            {
                // Net holding per group; the HAVING clause further down tests this same sum.
                sqlQuery += "Sum(tAsset) Asset,";
            }

            if (getCostFields)
            {
                // Cost amounts include expenses and are converted with
                // Transactions.CurrencyRateBuy, whereas the market blocks use tMarketCurrencyRate
                // and the unpaid and contribution blocks use Transactions.CurrencyRate.
                sqlQuery += "Sum(tCostValue+tCostExpenses) CostValueInstrument," +
                            "Sum(Transactions.CurrencyRateBuy/Currency2.Divide*(tCostValue+tCostExpenses)) CostValueBase," +
                            "Sum(tCostExpenses) CostExpensesInstrument," +
                            "Sum(Transactions.CurrencyRateBuy/Currency2.Divide*tCostExpenses) CostExpensesBase,";
            }

            if (getUnpaidFields)
            {
                // Counts only Buy and Sale rows traded on or before the report end date whose
                // PayDate is after that date and whose Paid flag is null or zero; every other row
                // adds 0 to the sum.
                sqlQuery += "Sum((CASE WHEN (Transactions.PayDate>«ReportEndDate» AND COALESCE(Transactions.Paid,0)=0) AND Transactions.TradeDate<=«ReportEndDate» AND (Transactions.TransType='Buy' OR Transactions.TransType='Sale') THEN tTransAmount+tTransExpenses ELSE 0 END)) UnpaidInstrument," +
                            "Sum((CASE WHEN (Transactions.PayDate>«ReportEndDate» AND COALESCE(Transactions.Paid,0)=0) AND Transactions.TradeDate<=«ReportEndDate» AND (Transactions.TransType='Buy' OR Transactions.TransType='Sale') THEN Transactions.CurrencyRate/Currency2.Divide*(tTransAmount+tTransExpenses) ELSE 0 END)) UnpaidBase,";
            }

            if (getMarketValueFields)
            {
                // MarketRate and MarketCurrencyRate are averaged instead of summed, so a group
                // spanning several rows with different rates gets their mean.
                sqlQuery += "Sum(tMarketValue) MarketValueInstrument," +
                            "Sum(tMarketCurrencyRate/Currency2.Divide*tMarketValue) MarketValueBase,Avg(tMarketRate) MarketRate,Avg(tMarketCurrencyRate) MarketCurrencyRate,";
            }

            if (getMarketValueWithAccruedFields)
            {
                // Market value plus tMarketInterestAccrued, converted with the market currency
                // rate for the base figure.
                sqlQuery += "Sum(tMarketValue+tMarketInterestAccrued) PortfolioValueInstrument," +
                            "Sum(tMarketCurrencyRate/Currency2.Divide*(tMarketValue+tMarketInterestAccrued)) PortfolioValueBase,";
            }

            if (getUnrealizedFields)
            {
                // Market value minus cost including expenses; the base figure converts each side
                // with its own rate (tMarketCurrencyRate for value, CurrencyRateBuy for cost), so
                // differences between those rates also show up in the result.
                sqlQuery += "Sum(tMarketValue-(tCostValue+tCostExpenses)) UnrealizedInstrument," +
                            "Sum(tMarketCurrencyRate/Currency2.Divide*tMarketValue-Transactions.CurrencyRateBuy/Currency2.Divide*(tCostValue+tCostExpenses)) UnrealizedBase,";
            }

            if (getInterestFields)
            {
                // End-of-period accrued interest uses the market currency rate, paid interest uses
                // CurrencyRateBuy, and opening accrued interest on the next statement uses
                // tOpeningCurrencyRate.
                sqlQuery += "Sum(tMarketInterestAccrued) InterestAccruedEndInstrument," +
                    "Sum(tMarketCurrencyRate/Currency2.Divide*tMarketInterestAccrued) InterestAccruedEndBase," +
                    "Sum(tTransInterestPaid) InterestPaidInstrument,Sum(Transactions.CurrencyRateBuy/Currency2.Divide*tTransInterestPaid) InterestPaidBase,";
                sqlQuery += "Sum(tOpeningInterestAccrued) InterestAccruedStartInstrument,Sum(tOpeningCurrencyRate/Currency2.Divide*tOpeningInterestAccrued) InterestAccruedStartBase,";
            }
            if (getContributionFields)
            {
                // Sums trade amount plus expenses for trades within the report period, leaving out
                // rows whose TransnumberBuy is -999 and rows whose IncludeInProfit is non-zero.
                sqlQuery += "Sum(CASE WHEN Transactions.TradeDate>=«ReportStartDate» AND Transactions.TradeDate<=«ReportEndDate» AND Transactions.TransnumberBuy<>-999 AND COALESCE(Transactions.IncludeInProfit,0)=0 THEN tTransAmount+tTransExpenses ELSE 0 END) ContributionInstrument," +
                    "Sum(CASE WHEN Transactions.TradeDate>=«ReportStartDate» AND Transactions.TradeDate<=«ReportEndDate» AND Transactions.TransnumberBuy<>-999 AND COALESCE(Transactions.IncludeInProfit,0)=0 THEN (tTransAmount+tTransExpenses)*Transactions.CurrencyRate/Currency2.Divide ELSE 0 END) ContributionBase,";
            }

            // Remove the last comma.
            sqlQuery = CommonUtilsCore.Parse.LeftBut(sqlQuery, 1);

            // The inner joins drop any transaction that has no matching Address, Currency2 or
            // Instruments row, so such rows never reach the sums.
            sqlQuery += " FROM Transactions INNER JOIN Address ON Transactions.Investor=Address.ShortCode INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code INNER JOIN Instruments ON Transactions.Symbol=Instruments.Symbol";

            // This end-date condition also applies when positionCriteria is null, in which case
            // today's date is used. grouping fills GROUP BY, so every non-aggregate column in the
            // select list has to be present in it.
            sqlQuery += string.Format(" WHERE {0} AND Transactions.TradeDate<={1} GROUP BY {2}", tableCriteria, (positionCriteria?.ReportEndDate.HasValue == true ? CommonUtilsCore.Parse.ParseToDatabaseDate(positionCriteria.ReportEndDate.GetValueOrDefault()) : CommonUtilsCore.Parse.ParseToDatabaseDate(DateTime.Now.Date)), grouping);

            // On a single transaction there may be 0 mv left after transactions.
            if (!getInterestFields)
            {
                // Drops groups whose net tAsset is practically zero, such as fully sold positions;
                // a sum of 0.0000004 is removed while 0.5 stays. When interest fields are
                // requested the clause is not added, so groups with no holding left still appear
                // with their interest figures.
                sqlQuery += " HAVING Abs(Sum(tAsset))>=0.000001";
            }
            // Create helpcolumns from Custom Criteria to be replaced by value in sql query.
            if (HelpColumnUtils.HelpColumns == null)
                SettingsRepository.XMLReadHelpColumns();

            // The fallbacks only matter when positionCriteria is null: the first day of the
            // current year and today. With criteria present, GetPositionCriteria has already
            // filled both dates.
            IReportSettings reportSettings = new DatabaseDefinitionCore.ReportSettings()
            {
                ReportStartDate = positionCriteria?.ReportStartDate ?? new DateTime(DateTime.Now.Year, 1, 1),
                ReportEndDate = positionCriteria?.ReportEndDate ?? DateTime.Now.Date
            };
            // The «ReportStartDate» and «ReportEndDate» tokens written into the aggregate blocks
            // are still literal text until this call, which receives the report dates through
            // reportSettings.
            sqlQuery = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase, reportSettings, sqlQuery);

            return sqlQuery;
        }

        /// <summary>
        /// Groups per transaction by default. There is no try/catch here, so exceptions from
        /// building or running the query reach the caller; only the no-filter case returns null.
        /// </summary>
        public List<Position> GetIncomeTransactions(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Transnumber")
        {
            if (positionCriteria == null && (advancedCriteria ?? "") == "")
            {
                return null;
            }

            string sqlQuery = GetIncomeTransactionsSql(positionCriteria, advancedCriteria, groupFields);

            using (IDbConnection dbConnection = this.CreateConnection(""))
            {
                return dbConnection.Query<Position>(sqlQuery, null, null, true, null, null).ToList();
            }
            
        }

        /// <summary>
        /// Same null rule as GetIncomeTransactions; exceptions, including a failing cast of the
        /// QueryAsync result, reach the caller.
        /// </summary>
        public async Task<List<Position>> GetIncomeTransactionsAsync(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Transnumber")
        {
            if (positionCriteria == null && (advancedCriteria ?? "") == "")
            {
                return null;
            }

            string sqlQuery = GetIncomeTransactionsSql(positionCriteria, advancedCriteria, groupFields);

            using (IDbConnection connection = CreateConnection(""))
            {
                return (List<Position>)await connection.QueryAsync<Position>(sqlQuery);
            }
        }

        /// <summary>
        /// Repeats the date normalisation, criteria and grouping steps of GetPositionSql, but uses
        /// one fixed select list with no flags, no HAVING clause and no fallback for an empty WHERE
        /// body.
        /// </summary>
        private string GetIncomeTransactionsSql(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Transnumber")
        {
            if (positionCriteria != null)
            {
                if (positionCriteria.ReportStartDate < new DateTime(1900, 1, 1))
                {
                    positionCriteria.ReportStartDate = new DateTime(1990, 1, 1);
                }
                if (positionCriteria.ReportEndDate < new DateTime(1990, 1, 1))
                {
                    positionCriteria.ReportEndDate = DateTime.Now.Date;
                }
            }

            string tableCriteria = GetPositionCriteria(positionCriteria, advancedCriteria);

            string grouping = "";
            string fields = GetGroupFields(positionCriteria, groupFields, out grouping);

            // Realized result counts Sale and Close rows inside the report period as amount minus
            // expenses minus cost minus cost expenses; dividend and interest counts rows with
            // TransnumberBuy -999 from the start date on. In the WHERE filter AND binds tighter
            // than OR, so the three Money/IncludeInProfit conditions together form the third
            // alternative after Number<0 and TransnumberBuy=-999.
            string sqlQuery = string.Format("SELECT {0},Sum(CASE WHEN (Transactions.TransType='Sale' OR Transactions.TransType='Close') And Transactions.TransnumberBuy<>-999  AND Transactions.TradeDate>=«ReportStartDate» AND Transactions.TradeDate<=«ReportEndDate» THEN tTransAmount-tTransExpenses-tCostValue-tCostExpenses ELSE 0 END) As RealizedInstrument," +
                "Sum(tCostInterestPaid) InterestPaidInstrument,Sum(Transactions.CurrencyRate/Currency2.Divide*tCostInterestPaid) InterestPaidBase,Sum(tTransAmount+tTransExpenses) TransAmountInstrument,Sum(Transactions.CurrencyRate/Currency2.Divide*(tTransAmount+tTransExpenses)) TransAmountBase,Sum((CASE WHEN Transactions.TradeDate>=«ReportStartDate» And Transactions.TransnumberBuy=-999 THEN tTransAmount ELSE 0 END)) DividendAndInterestInstrument,Sum((CASE WHEN Transactions.TradeDate>=«ReportStartDate» And Transactions.TransnumberBuy=-999 THEN tTransAmount*Transactions.CurrencyRate/Currency2.Divide ELSE 0 END)) DividendAndInterestBase,Sum((CASE WHEN Transactions.Module='Money' AND Transactions.IncludeInProfit<>0 AND NOT Transactions.IncludeInProfit IS NULL THEN tTransAmount ELSE 0 END)) IncomeAndExpenditureInstrument,Sum((CASE WHEN Transactions.Module='Money' AND Transactions.IncludeInProfit<>0 AND NOT Transactions.IncludeInProfit IS NULL THEN tTransAmount*Transactions.CurrencyRate/Currency2.Divide ELSE 0 END)) IncomeAndExpenditureBase  FROM Transactions INNER JOIN Address ON Transactions.Investor=Address.ShortCode INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code INNER JOIN Instruments ON Transactions.Symbol=Instruments.Symbol WHERE {1} AND (Transactions.Number<0 OR Transactions.TransnumberBuy=-999 OR Transactions.Module='Money' AND Transactions.IncludeInProfit<>0 AND NOT Transactions.IncludeInProfit IS NULL) GROUP BY {2}", fields, tableCriteria, grouping);

            // Create helpcolumns from Custom Criteria to be replaced by value in sql query.
            if (HelpColumnUtils.HelpColumns == null)
                SettingsRepository.XMLReadHelpColumns();

            IReportSettings reportSettings = new DatabaseDefinitionCore.ReportSettings()
            {
                ReportStartDate = positionCriteria?.ReportStartDate ?? new DateTime(DateTime.Now.Year, 1, 1),
                ReportEndDate = positionCriteria?.ReportEndDate ?? DateTime.Now.Date
            };
            sqlQuery = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase, reportSettings, sqlQuery);

            return sqlQuery;
        }

        /// <summary>
        /// Runs the async list query and returns its first row, or null when the list is null (no
        /// filter or an error) or empty.
        /// </summary>
        public async Task<Position> GetPosition(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Symbol", bool getAssetFields = true, bool getCostFields = false, bool getMarketValueFields = false, bool getMarketValueWithAccruedFields = false, bool getUnrealizedFields = false, bool getUnpaidFields = false, bool getInterestFields = false, bool getContributionFields = false)
        {
            List<Position> positionList = await GetPositionsListAsync(positionCriteria, advancedCriteria, groupFields, getAssetFields, getCostFields, getMarketValueFields, getMarketValueWithAccruedFields, getUnrealizedFields, getUnpaidFields, getInterestFields, getContributionFields);
            return positionList?.FirstOrDefault();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: ab'c becomes
        /// ab''c. Null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Appends " AND condition" for every non-null criteria property, then the advanced text,
        /// and finally strips the leading " AND ". For example Symbol ABC and Broker XYZ give
        /// TradeDate&lt;=end AND Transactions.Symbol='ABC' AND Transactions.Broker='XYZ'. Only null
        /// is skipped, so an empty string property still adds a condition that matches empty
        /// values. Also fills null report dates on positionCriteria, which the callers rely on
        /// afterwards.
        /// </summary>
        private string GetPositionCriteria(Position positionCriteria, string advancedCriteria)
        {
            string tableCriteria = "";
            if (positionCriteria != null)
            {
                if (positionCriteria.ReportStartDate == null)
                {
                    positionCriteria.ReportStartDate = new DateTime(1990, 1, 1);
                }
                if (positionCriteria.ReportEndDate == null)
                {
                    positionCriteria.ReportEndDate = DateTime.Now;
                }
                // This clause comes first whenever criteria exist, so the result is never empty in
                // that case; the date is turned into SQL text by ParseToDatabaseDate.
                tableCriteria += " AND Transactions.TradeDate<=" + CommonUtilsCore.Parse.ParseToDatabaseDate(positionCriteria.ReportEndDate ?? DateTime.Now);
                if (positionCriteria.Transnumber != null)
                {
                    tableCriteria += " AND Transactions.Transnumber='" + positionCriteria.Transnumber.ToString() + "'";
                }
                if (positionCriteria.Type != null)
                {
                    tableCriteria += " AND Transactions.Type='" + EscapeSql(positionCriteria.Type) + "'";
                }
                if (positionCriteria.Symbol != null)
                {
                    tableCriteria += " AND Transactions.Symbol='" + EscapeSql(positionCriteria.Symbol) + "'";
                }
                if (positionCriteria.Broker != null)
                {
                    tableCriteria += " AND Transactions.Broker='" + EscapeSql(positionCriteria.Broker) + "'";
                }
                if (positionCriteria.SymbolName != null)
                {
                    // From here most filters target Instruments columns; Portfolio filters on
                    // Transactions, and Investor and InvestorGroup filter on Address.
                    tableCriteria += " AND Instruments.SymbolName='" + EscapeSql(positionCriteria.SymbolName) + "'";
                }
                if (positionCriteria.CurrencyCode != null)
                {
                    tableCriteria += " AND Instruments.CurrencyCode='" + EscapeSql(positionCriteria.CurrencyCode) + "'";
                }
                if (positionCriteria.Country != null)
                {
                    tableCriteria += " AND Instruments.Country='" + EscapeSql(positionCriteria.Country) + "'";
                }
                if (positionCriteria.Module != null)
                {
                    tableCriteria += " AND Instruments.Module='" + EscapeSql(positionCriteria.Module) + "'";
                }
                if (positionCriteria.ExchangeCode != null)
                {
                    tableCriteria += " AND Instruments.ExchangeCode='" + EscapeSql(positionCriteria.ExchangeCode) + "'";
                }
                if (positionCriteria.Category2 != null)
                {
                    tableCriteria += " AND Instruments.Category2='" + EscapeSql(positionCriteria.Category2) + "'";
                }
                if (positionCriteria.Category3 != null)
                {
                    tableCriteria += " AND Instruments.Category3='" + EscapeSql(positionCriteria.Category3) + "'";
                }
                if (positionCriteria.Category4 != null)
                {
                    tableCriteria += " AND Instruments.Category4='" + EscapeSql(positionCriteria.Category4) + "'";
                }
                if (positionCriteria.Issuer != null)
                {
                    tableCriteria += " AND Instruments.Issuer='" + EscapeSql(positionCriteria.Issuer) + "'";
                }
                if (positionCriteria.Industry != null)
                {
                    tableCriteria += " AND Instruments.Industry='" + EscapeSql(positionCriteria.Industry) + "'";
                }
                if (positionCriteria.Sector != null)
                {
                    tableCriteria += " AND Instruments.Sector='" + EscapeSql(positionCriteria.Sector) + "'";
                }
                if (positionCriteria.Segment != null)
                {
                    tableCriteria += " AND Instruments.Segment='" + EscapeSql(positionCriteria.Segment) + "'";
                }
                if (positionCriteria.AssetClass != null)
                {
                    tableCriteria += " AND Instruments.AssetClass='" + EscapeSql(positionCriteria.AssetClass) + "'";
                }
                if (positionCriteria.Portfolio != null)
                {
                    tableCriteria += " AND Transactions.Portfolio='" + EscapeSql(positionCriteria.Portfolio) + "'";
                }
                if (positionCriteria.Investor != null)
                {
                    // The Investor property is compared with Address.ShortCode, which the join
                    // equates with Transactions.Investor.
                    tableCriteria += " AND Address.ShortCode='" + EscapeSql(positionCriteria.Investor) + "'";
                }
                if (positionCriteria.InvestorGroup != null)
                {
                    tableCriteria += " AND Address.InvestorGroup='" + EscapeSql(positionCriteria.InvestorGroup) + "'";
                }
            }
            if ((advancedCriteria ?? "") != "")
            {
                // The advanced text is appended verbatim after the structured filters, so it has
                // to be a complete SQL condition that can follow AND.
                tableCriteria += " AND " + advancedCriteria;
            }

            // Removes the separator in front of whichever condition came first; five characters is
            // exactly the length of " AND ".
            if (CommonUtilsCore.Parse.Left(tableCriteria, 5) == " AND ")
            {
                tableCriteria = tableCriteria.Substring(5);                
            }
            return tableCriteria;
        }

        /// <summary>
        /// Maps a comma list of qualified column names to select and GROUP BY text. Matching uses
        /// Contains, so tokens are found anywhere and in any order, and a token that is the start
        /// of a longer name matches too. Each hit is prepended, so output order is the reverse of
        /// check order: "Transactions.Broker,Instruments.Sector" becomes
        /// "Instruments.Sector,Transactions.Broker".
        /// </summary>
        private string GetGroupFields(Position positionCriteria, string groupFields, out string grouping)
        {
            string fields = "";

            // Symbol or transaction grouping pulls in the full set of descriptive investor and
            // instrument columns so each row carries them, and they all become part of GROUP BY as
            // well.
            if (groupFields.Contains(".Symbol") || groupFields.Contains(".Transnumber"))
            {
                fields = ",Transactions.Investor,Address.InvestorGroup,Address.Name InvestorName,Transactions.Portfolio,Transactions.Symbol,Instruments.SymbolName,Instruments.CurrencyCode,Instruments.Country,Instruments.Module,Instruments.ExchangeCode,Instruments.Issuer,Instruments.Industry,Instruments.Sector,Instruments.Segment" + fields;
            }
            if (groupFields.Contains("Transactions.Transnumber"))
            {
                fields = ",Transactions.Transnumber" + fields;
            }
            if (groupFields.Contains("Transactions.TransType"))
            {
                fields = ",Transactions.TransType" + fields;
            }
            if (groupFields.Contains("Transactions.Type"))
            {
                fields = ",Transactions.Type" + fields;
            }
            if (groupFields.Contains("Transactions.Broker"))
            {
                fields = ",Transactions.Broker" + fields;
            }
            if (groupFields.Contains("Instruments.CurrencyCode"))
            {
                fields = ",Instruments.CurrencyCode" + fields;
            }
            if (groupFields.Contains("Instruments.Country"))
            {
                fields = ",Instruments.Country" + fields;
            }
            if (groupFields.Contains("Instruments.Module"))
            {
                fields = ",Instruments.Module" + fields;
            }
            if (groupFields.Contains("Instruments.ExchangeCode"))
            {
                fields = ",Instruments.ExchangeCode" + fields;
            }
            if (groupFields.Contains("Instruments.Category2"))
            {
                fields = ",Instruments.Category2" + fields;
            }
            if (groupFields.Contains("Instruments.Category3"))
            {
                fields = ",Instruments.Category3" + fields;
            }
            if (groupFields.Contains("Instruments.Category4"))
            {
                fields = ",Instruments.Category4" + fields;
            }
            if (groupFields.Contains("Instruments.Issuer"))
            {
                fields = ",Instruments.Issuer" + fields;
            }
            if (groupFields.Contains("Instruments.Industry"))
            {
                fields = ",Instruments.Industry" + fields;
            }
            if (groupFields.Contains("Instruments.Sector"))
            {
                fields = ",Instruments.Sector" + fields;
            }
            if (groupFields.Contains("Instruments.Segment"))
            {
                fields = ",Instruments.Segment" + fields;
            }
            if (groupFields.Contains("Instruments.AssetClass"))
            {
                fields = ",Instruments.AssetClass" + fields;
            }
            if (groupFields.Contains("Transactions.Portfolio"))
            {
                fields = ",Transactions.Portfolio" + fields;
            }
            if (groupFields.Contains("Address.ShortCode"))
            {
                // Address.ShortCode is selected through its join partner Transactions.Investor, so
                // the result column is named Investor.
                fields = ",Transactions.Investor" + fields;
            }
            if (groupFields.Contains("Address.Name"))
            {
                // The InvestorName alias stays in the select list and is removed for GROUP BY
                // below.
                fields = ",Address.Name InvestorName" + fields;
            }
            if (groupFields.Contains("Address.InvestorGroup"))
            {
                fields = ",Address.InvestorGroup" + fields;
            }
            if (CommonUtilsCore.Parse.Left(fields, 1) == ",")
            {
                fields = fields.Substring(1);
            }
            // When no known token matched, the caller's text is used unchanged for both select and
            // group; "Transactions.Investor" on its own matches none of the checks above and
            // passes through as is.
            if (fields == "")
            {
                fields = groupFields;
            }

            // Removes every " InvestorName" occurrence, turning "Address.Name InvestorName" into
            // "Address.Name" so GROUP BY holds plain columns.
            grouping = fields.Replace(" InvestorName", "");

            return fields;
        }


        /// <summary>
        /// Loads the portfolio overview in three guarded stages: symbol positions with investor and
        /// sector sums derived in memory, raw transactions, and investor-level periodic
        /// performance. Each stage catches and logs its own failure and the method carries on, so
        /// the returned set may lack some tables and callers should look tables up by name. A
        /// cancel from ProgressChanged returns null and discards what was loaded. A null or empty
        /// investor loads all investors allowed by the remaining filter.
        /// </summary>
        public DataSet GetPortfolioDataset(string investor)
        {
            DataSet ds = new DataSet();

            string errorString = "";
            string errorMessageSource = "";
            string errorMessage = "";

            // Base filter excluding rows without an investor; a given investor narrows it, and the
            // text from addressRep.GetUserCriteria is appended last and shared by all three
            // stages.
            string advancedSearch = "NOT Investor IS NULL";
            if ((investor ?? "") != "")
            {
                advancedSearch += " AND Investor='" + EscapeSql(investor) + "'";
            }
            advancedSearch += addressRep.GetUserCriteria("");

            // Data for 'Investor Summary'.
            System.Data.DataTable dtInvestor = new System.Data.DataTable("PositionsInvestor");
            // Filled from investorSums and added to the set only after the symbol query has
            // succeeded.
            dtInvestor.Columns.Add(new System.Data.DataColumn("Investor", typeof(String)));
            dtInvestor.Columns.Add(new System.Data.DataColumn("Market Value", typeof(Double)));

            // Data for 'Sector'.
            System.Data.DataTable dtSector = new System.Data.DataTable("PositionsSector");
            dtSector.Columns.Add(new System.Data.DataColumn("Investor", typeof(String)));
            dtSector.Columns.Add(new System.Data.DataColumn("Sector", typeof(String)));
            dtSector.Columns.Add(new System.Data.DataColumn("Market Value", typeof(Double)));
            dtSector.Columns.Add(new System.Data.DataColumn("Weight", typeof(Decimal)));

            // Data for 'Portfolio Summary'.
            System.Data.DataTable dtSymbol = new System.Data.DataTable("PositionsSymbol");
            System.Data.DataTable dtTransaction = new System.Data.DataTable("Transactions");

            // Progress is reported before each stage at 20, 80 and 100 percent; a cancel at any of
            // these points returns null.
            if (!onProgressChanged(20, "Receive Positions Investor data..."))
            {
                return null;
            }

            try
            {
                // Groups per investor, sector and symbol; Market Model comes from a correlated
                // subquery on Address, and Weight is selected as a decimal column.
                string query = string.Format("SELECT Investor, Sector, Symbol, SymbolName Description, CurrencyCode, Country, (SELECT TOP 1 MarketModel FROM Address WHERE ShortCode = Investor) As [Market Model],Sum(tCostValue) [Cost Value], Sum(tMarketValue) [Market Value], CONVERT(decimal, 0.00) [Weight] FROM Transactions WHERE {0} GROUP BY Investor, Sector, Symbol, SymbolName, CurrencyCode, Country", advancedSearch);
                // SQLConv returns the result as a DataTable, which is renamed before being added
                // so the set holds it as PositionsSymbol.
                dtSymbol = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.SQLParse.SQLConv(DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase, null, query);
                dtSymbol.TableName = "PositionsSymbol";
                ds.Tables.Add(dtSymbol);

                // Investor totals are computed in memory from the symbol rows instead of another
                // query; Sum over double? skips null market values and gives 0 for a group whose
                // values are all null.
                var investorSums = dtSymbol.AsEnumerable()
                    .GroupBy(row => row.Field<string>("Investor"))
                    .Select(grp => new
                    {
                        Investor = grp.Key,
                        MarketValue = grp.Select(r => r.Field<double?>("Market Value")).Sum()
                    });

                foreach (var sums in investorSums)
                {
                    dtInvestor.Rows.Add(sums.Investor, sums.MarketValue);
                }
                ds.Tables.Add(dtInvestor);

                // Groups on the investor and sector pair, so the same sector appears once per
                // investor, with market values and Weight values summed per pair.
                var sectorSums = dtSymbol.AsEnumerable()
                .GroupBy(row => new
                {
                    InvestorGrouped = row.Field<string>("Investor"),
                    SectorGrouped = row.Field<string>("Sector")
                })
                .Select(grp => new
                {
                    Investor = grp.Key.InvestorGrouped,
                    Sector = grp.Key.SectorGrouped,
                    MarketValue = grp.Sum(r => r.Field<double?>("Market Value")),
                    PercentWeight = grp.Sum(r => r.Field<decimal>("Weight"))
                });

                foreach (var sums in sectorSums)
                {   
                    dtSector.Rows.Add(sums.Investor, sums.Sector, sums.MarketValue, sums.PercentWeight);
                }

                ds.Tables.Add(dtSector);
            }
            catch (Exception ex)
            {
                // Failure messages are gathered in errorString for the final log entry, and the
                // method continues with the next stage.
                errorMessageSource = "Creating Positions DataTable";
                errorMessage = ex.Message;
                errorString += errorMessageSource + ":" + Environment.NewLine + errorMessage + Environment.NewLine;
                CommonUtilsCore.GlobalLog.StaticLog.Log(errorMessageSource, errorMessage, CommonUtilsCore.Logger.LogLevel.Error, "GetPortfolioDataset");
            }

            if (!onProgressChanged(80, "Receive Positions Transaction data..."))
            {
                return null;
            }

            try
            {
                string query = string.Format("SELECT Transnumber,Reference,Investor,Type,TransType,Module,Instrument,Symbol,SymbolName,Sector,TradeDate,Number,Transactions.Rate,CurrencyTrade,CurrencyRate,Expenses,tTransAmount [Amount in Currency],tTransAmount*Transactions.CurrencyRate/Currency2.Divide [Amount in Base],Broker,Portfolio FROM Transactions INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code WHERE {0}", advancedSearch);
                dtTransaction = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.SQLParse.SQLConv(DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase, null, query);
                // This stage tests the database object's ErrorMessage instead of relying on an
                // exception; when it is set the failure is logged and the table is left out of the
                // set.
                if ((DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.ErrorMessage ?? "") != "")
                {
                    CommonUtilsCore.GlobalLog.StaticLog.Log(DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.ErrorMessage, CommonUtilsCore.Logger.LogLevel.Error, "GetPortfolioDataset()");
                }
                else
                {
                    dtTransaction.TableName = "Transactions";
                    ds.Tables.Add(dtTransaction);
                }
            }
            catch (Exception ex)
            {
                errorMessageSource = "Creating DataTable Transactions";
                errorMessage = ex.Message;
                errorString += errorMessageSource + ":" + Environment.NewLine + errorMessage + Environment.NewLine;
                CommonUtilsCore.GlobalLog.StaticLog.Log(errorMessageSource, errorMessage, CommonUtilsCore.Logger.LogLevel.Error, "GetPortfolioDataset");
            }

            // Data for 'Investor Summary'.
            if (!onProgressChanged(100, "Receive Performance Investor data..."))
            {
                return null;
            }
            try
            {
                // Reads PeriodicPerformance rows at investor level using the same filter plus
                // CalcLevel='Investor', returned as a table named PerformanceInvestor.
                System.Data.DataTable dataTable = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.GetDataTableValues("PeriodicPerformance", "CalcLevel,Investor,StartDate,EndDate,TWRPercent,CalcIndex,IndexPercent,IndexCurrency", advancedSearch + " AND CalcLevel='Investor'", "", "EndDate", "PerformanceInvestor");
                ds.Tables.Add(dataTable);
            }
            catch (Exception ex)
            {
                errorMessageSource = "Creating DataTable performanceInvestor";
                errorMessage = ex.Message;
                errorString += errorMessageSource + ":" + Environment.NewLine + errorMessage + Environment.NewLine;
                CommonUtilsCore.GlobalLog.StaticLog.Log(errorMessageSource, errorMessage, CommonUtilsCore.Logger.LogLevel.Error, "GetPortfolioDataset");
            }

            // A combined message is logged once more at the end if any stage failed, in addition
            // to each stage's own log entry.
            if (errorString != "")
            {

                CommonUtilsCore.GlobalLog.StaticLog.Log("Investment Monitor failed to bind datasource to controls:" + Environment.NewLine + errorString, CommonUtilsCore.Logger.LogLevel.Error, "GetPortfolioDataSet()");
            }
            return ds;
        }

        /// <summary>
        /// Raises ProgressChanged and returns false when a handler asked to cancel; with no
        /// subscribers it returns true. With several handlers the same ref flag is passed to each
        /// in turn, so a later handler sees, and can overwrite, an earlier handler's choice.
        /// </summary>
        bool onProgressChanged(int progressPercent, string progressText)
        {
            bool cancel = false;
            if (ProgressChanged != null)
            {
                this.ProgressChanged(progressPercent, progressText, ref cancel);
            }
            return !cancel;
        }
    }
}
