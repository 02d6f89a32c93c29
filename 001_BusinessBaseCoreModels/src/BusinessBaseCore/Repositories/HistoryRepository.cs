/*
 * Reads and writes daily price rows in a History table, keyed by Symbol and RateDate. The class
 * also derives scaled rates and assembles price grids for display or entry. WHERE clauses are
 * built as strings: text values go through SqlQuote and dates through Parse.ParseToDatabaseDate.
 * Most calls use the HistoryBase, TotalBase or ServiceBase handlers on DatabaseHandler.Databases.
 * GetHistoryList instead opens a Dapper connection from CreateConnection. SaveHistory calls
 * GetHistory first to learn whether a row already exists for the same symbol and date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using BusinessBaseCore.Models;
using CommonUtilsCore;
using DatabaseDefinitionCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace BusinessBaseCore.Models
{
    public class HistoryRepository : BaseRepository, IHistoryRepository
    {
        private IConfiguration _configuration;
        public HistoryRepository()
        {
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a SQL string literal; null stays
        /// null.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// An empty or null symbol leaves out the symbol clause, so the date condition alone picks
        /// the row. With exactDateMatch set, RateDate must equal endDate; otherwise any date up to
        /// and including endDate qualifies.
        /// </summary>
        public History GetHistory(string symbol, DateTime endDate, bool exactDateMatch)
        {
            string SQLTxt = "";
            if (symbol!="" && symbol!=null)
            {
                SQLTxt += "Symbol='" + SqlQuote(symbol) + "' AND ";
            }
            SQLTxt += "RateDate";
            if (exactDateMatch)
            {
                SQLTxt += "=";
            }
            else
            {
                SQLTxt += "<=";
            }
            SQLTxt += Parse.ParseToDatabaseDate(endDate) + " AND ";
            // Each clause ends in " AND ", which is 5 characters long, matching the 5 passed here.
            SQLTxt = CommonUtilsCore.Parse.LeftBut(SQLTxt, 5);
            return DatabaseHandler.Databases.HistoryBase.CreateListFromDatabaseTable<History>("History", "*", SQLTxt, "", "Symbol, RateDate", "History").FirstOrDefault();
        }

        /// <summary>
        /// Both date bounds are inclusive. An empty symbol returns every symbol in the range,
        /// ordered by symbol and then date.
        /// </summary>
        public IEnumerable<History> GetHistoryList(string symbol, DateTime fromDate, DateTime toDate)
        {
            string SQLTxt = "";
            if (symbol!="" && symbol!=null)
            {
                SQLTxt += "Symbol='" + SqlQuote(symbol) + "' AND ";
            }
            SQLTxt += "RateDate>=" + Parse.ParseToDatabaseDate(fromDate) + " AND ";
            SQLTxt += "RateDate<=" + Parse.ParseToDatabaseDate(toDate) + " AND ";
            SQLTxt = CommonUtilsCore.Parse.LeftBut(SQLTxt, 5);
            using (IDbConnection cnn = CreateConnection(Modules.History))
            {
                // By default, Dapper's Query buffers all rows into a list, so they are read before
                // the using block disposes the connection.
                return cnn.Query<History>("SELECT * FROM History WHERE " + SQLTxt + "ORDER BY Symbol, RateDate");
            }
        }

        public decimal? GetHistoricRate(string symbol, DateTime rateDate, bool divideRate = true)
        {
            // Sorting by RateDate DESC with a RateDate<= filter picks the latest rate on or before
            // rateDate. When no such rate exists, null is returned unchanged.
            decimal? returnRate = Parse.ParseDecimalOrNull(DatabaseHandler.Databases.HistoryBase.GetFieldValue("History","Rate","Symbol='"+SqlQuote(symbol)+"' AND RateDate<="+Parse.ParseToDatabaseDate(rateDate),"","RateDate DESC",""));
            if (!returnRate.HasValue)
            {
                return returnRate;
            }
            string module = DatabaseHandler.Databases.TotalBase.GetFieldValue("Instruments","Module","Symbol='"+SqlQuote(symbol)+"'","","","");
            // A symbol missing from Instruments but present as a currency code in Currency2 is
            // treated as a Forex module.
            if (module=="")
            {
                module=DatabaseHandler.Databases.ServiceBase.GetFieldValue("Currency2","Code","Code='"+SqlQuote(symbol)+"'","","","");
                if (module!="")
                {
                    module = Modules.Forex;
                }
            }
            int divide = 1;
            if (divideRate)
            {
                // Bond prices are divided by 100; for example, a stored 98.5 is returned as 0.985.
                if (module==Modules.Bonds)
                {
                    divide=100;
                }
                if (module==Modules.Forex)
                {
                    // For currencies, the divisor comes from the Divide column; for example, a
                    // Divide of 100 turns a stored 850 into 8.5.
                    divide=Parse.ParseInt(DatabaseHandler.Databases.ServiceBase.GetFieldValue("Currency2","Divide","Code='"+SqlQuote(symbol)+"'","","",""));
                }
            }
            return returnRate / divide;
        }

        /// <summary>
        /// viewTableMethod selects one of four query shapes: "New rates", "Last updated rates",
        /// "All historic rates" and "Symbol list". Any other value returns an empty DataTable.
        /// instrumentType is matched against the Module column.
        /// </summary>
        public DataTable GetPriceTable(string viewTableMethod, string instrumentType, string symbol, DateTime rateDate, bool onlyWithPosition)
        {
            string WhereList = "Module='" + SqlQuote(instrumentType) + "'";
            string symbolFilter = "";
            if (symbol != "")
            {
                symbolFilter = "Symbol='" + SqlQuote(symbol) + "'";
            }
            string DateFilter = "";
            // The filter starts with " AND ", so it can follow WhereList directly in the format
            // strings below.
            DateFilter = DateFilter + " AND RateDate<=" + Parse.ParseToDatabaseDate(rateDate);
            DataTable sp = new DataTable();
            string SQLPositionString = "";
            // Keeps only instruments or currencies whose Number total across transactions is not
            // zero, leaving out rows with TransnumberBuy -999 and the Deposits and Loan types.
            // Forex matches on the trade currency code instead of the symbol.
            if (onlyWithPosition)
            {
                if (instrumentType == "Forex")
                {
                    SQLPositionString = " AND Code IN (SELECT DISTINCT CurrencyTrade FROM Transactions WHERE TransnumberBuy<>-999 AND Type<>'Deposits' AND Type<>'Loan' GROUP BY CurrencyTrade HAVING Sum(Number)<>0)";
                }
                else
                {
                    SQLPositionString = " AND Symbol IN (SELECT DISTINCT Symbol FROM Transactions WHERE TransnumberBuy<>-999 AND Type<>'Deposits' AND Type<>'Loan' GROUP BY Symbol HAVING Sum(Number)<>0)";
                }
            }
            if (viewTableMethod == "New rates" || viewTableMethod == "Last updated rates")
            {
                string SelectQuery = "";
                if (viewTableMethod == "New rates")
                {
                    if (instrumentType == "Forex")
                    {
                        // Builds one blank template row per currency, dated rateDate with Source
                        // 'Manual', ready for manual entry.
                        SelectQuery = "SELECT {0} [Rate Date],'' Rate,Code Symbol,'FOREX' Module,'' Volume,'' Recorded,'' Changed,'Manual' Source FROM Currency2 WHERE Code<>'' {1} ORDER BY Code";
                        // When a symbol is given, it is matched as Code and the position filter is
                        // not applied; without a symbol, the position filter is used.
                        SelectQuery = String.Format(SelectQuery,Parse.ParseToDatabaseDate(rateDate),symbolFilter!=""?" AND "+symbolFilter.Replace("Symbol=","Code="):SQLPositionString);
                    }
                    else
                    {
                        SelectQuery = "SELECT {0} [Rate Date],'' Rate,Symbol,UPPER(Module) Module,'' Volume,'' Recorded,'' Changed,'Manual' Source FROM Instruments WHERE {1} ORDER BY Symbol";
                        SelectQuery = String.Format(SelectQuery,Parse.ParseToDatabaseDate(rateDate),WhereList+(symbolFilter!=""?" AND "+symbolFilter:"")+SQLPositionString);
                    }
                }
                else
                {
                    // History rows carry the currency in Symbol, so the Forex position filter is
                    // rewritten to test Symbol.
                    SQLPositionString = SQLPositionString.Replace(" AND Code IN "," AND Symbol IN ");
                    SelectQuery = "SELECT History.RateDate,Min(History.Rate) Rate,History.Symbol,Min(History.Module) Module,Min(History.Volume) Volume,Min(History.RecordDate) Recorded,Min(History.ChangeDate) Changed,Min(History.Source) Source ";
                    // The correlated subquery finds, for each symbol, its latest RateDate on or
                    // before rateDate, so each symbol shows only its last known price. The Min
                    // aggregates with GROUP BY merge duplicate rows for that symbol and date.
                    SelectQuery += String.Format("FROM History WHERE RateDate=(SELECT Max(RateDate) FROM History LH WHERE LH.RateDate<={0} AND LH.Symbol=History.Symbol) ",Parse.ParseToDatabaseDate(rateDate));
                    SelectQuery += " AND "+WhereList;
                    if (symbol != "")
                    {
                        SelectQuery += " AND "+symbolFilter;
                    }
                    SelectQuery += SQLPositionString;
                    SelectQuery += " GROUP BY History.Symbol,History.RateDate";
                    SelectQuery += " ORDER BY History.Symbol,History.RateDate";
                }
                sp = DatabaseHandler.Databases.TotalBase.FillDataTable(SelectQuery);
            }
            else if (viewTableMethod == "All historic rates")
            {
                // Lists every stored rate up to rateDate, with each symbol's newest rates first.
                string SelectQuery = "SELECT RateDate [Rate Date],Rate,Symbol,Module,Volume,RecordDate Recorded,ChangeDate Changed,Source FROM History WHERE {0}{1}{2} ORDER BY Symbol,RateDate DESC";
                SelectQuery = String.Format(SelectQuery,WhereList + (symbolFilter != "" ? " AND " + symbolFilter : ""),DateFilter, SQLPositionString);
                sp = DatabaseHandler.Databases.TotalBase.FillDataTable(SelectQuery);
            }
            else if (viewTableMethod == "Symbol list")
            {
                string SelectQuery = "SELECT DISTINCT Symbol FROM History WHERE {0}{1}{2} ORDER BY Symbol";
                // The symbol filter is not part of this query; the list covers every symbol of the
                // module that has history up to rateDate.
                SelectQuery = String.Format(SelectQuery, WhereList,DateFilter, SQLPositionString);
                sp = DatabaseHandler.Databases.TotalBase.FillDataTable(SelectQuery);
            }
            return sp;
        }

        /// <summary>
        /// Returns an empty string on success, or else a message saying why nothing was saved. When
        /// DoNotOverwriteHistoricPrices is set, an existing row for the same symbol and date blocks
        /// the save.
        /// </summary>
        public string SaveHistory(History history, IList<string> changedColumns, bool DoNotOverwriteHistoricPrices = true)
        {
            ErrorMessage = "";
            if (history == null)
            {
                return "History is empty!";
            }
            if (history.Symbol == null || history.Symbol == "")
            {
                return "Missing Symbol!";
            }
            // A year of 1901 or earlier counts as no date; an unset DateTime, for example, has
            // year 1.
            if (history.RateDate.Year <= 1901)
            {
                return "Missing RateDate";
            }
            History history1 = this.GetHistory(history.Symbol,history.RateDate,true);
            if (history1!=null & DoNotOverwriteHistoricPrices)
            {
                return "Historic price exists!";
            }
            // CloneObject is given the incoming row, the stored row (or null) and changedColumns,
            // and its result becomes the row to write.
            history1 = CommonUtilsCore.Parse.CloneObject(history, history1, changedColumns);
            if (history.Source == null)
            {
                history.Source = "Manual";
            }
            if (!history.RecordDate.HasValue)
            {
                history.RecordDate = DateTime.Now;
            }
            history.ChangeDate = DateTime.Now;
            // When no row came back, the incoming object itself is written. Its Module is filled
            // from Instruments, in upper case, if it was not already set.
            if (history1==null)
            {
                if (history.Module == null)
                {
                    string inTotal = ((object)DatabaseHandler.Databases.TotalBase.FinnFeltVerdi("Instruments", "Symbol='" + SqlQuote(history.Symbol) + "'", "Module"))?.ToString() ?? "";
                    if (inTotal != "")
                    {
                        history.Module = inTotal.ToUpper();
                    }
                }
                history1 = history;
            }
            List<string> keyFields = new List<string>();
            // Symbol and RateDate identify the row that UpdateClassObjectToDatabase writes to in
            // the History table.
            keyFields.Add("Symbol");
            keyFields.Add("RateDate");
            if (DatabaseHandler.Databases.HistoryBase.UpdateClassObjectToDatabase<History>(history1, keyFields, "History", false) > 0)
            {
                return "";
            }
            else
            {
                return DatabaseHandler.Databases.HistoryBase.ErrorMessage;
            }
        }

        /// <summary>
        /// Returns the count from DeleteTable for the row with this exact symbol and date; a null
        /// history or an empty symbol returns 0 without any query.
        /// </summary>
        public int DeleteHistory(History history)
        {
            if (history == null)
            {
                return 0;
            }
            if (history.Symbol == null || history.Symbol == "")
            {
                return 0;
            }
            string SQLTxt = String.Format("Symbol='{0}' AND RateDate={1}", SqlQuote(history.Symbol), Parse.ParseToDatabaseDate(history.RateDate));
            return DatabaseHandler.Databases.HistoryBase.DeleteTable("History", SQLTxt);
        }
    }
}
