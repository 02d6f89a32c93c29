/*
 * Reads fund transactions from the FundTransactions table of the fund database into
 * FundTransaction objects. Both methods return null instead of an empty list when nothing matches.
 */
using DatabaseDefinitionCore;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace BusinessBaseCore.Models
{
    public class FundTransactionsRepository : IFundTransactionsRepository
    {
        public FundTransaction GetTransaction(long transnumber)
        {
            IList<FundTransaction> retItems = new List<FundTransaction>();
            // The numeric key goes straight into the clause, so no quoting is needed.
            string whereClause = "Transnumber=" + transnumber.ToString();
            retItems = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<FundTransaction>("FundTransactions", "*", whereClause, "", "", "FundTransactions");
            if (retItems != null && retItems.Count > 0)
            {
                return retItems.FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The criteria text is used as the where clause, so the caller supplies valid SQL with any
        /// quotes already escaped.
        /// </summary>
        public IList<FundTransaction> GetTransactions(string criteria)
        {
            IList<FundTransaction> retItems = new List<FundTransaction>();

            retItems = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<FundTransaction>("FundTransactions", "*", criteria, "", "", "FundTransactions");
            if (retItems != null && retItems.Count > 0)
            {
                return retItems;
            }
            else
            {
                return null;
            }
        }


    }
}
