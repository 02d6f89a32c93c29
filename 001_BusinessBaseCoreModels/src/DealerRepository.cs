/*
 * Fetches one dealer's charge record from the FundBase "Dealer" table by short code, returning the
 * first matching row or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessBaseCore.Models;
using CommonUtilsCore;
using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
	public class DealerRepository : IDealerRepository
    {

        public DealerCharge GetDealerCharges(string dealerCode)
        {
            IEnumerable<DealerCharge> dealers = new List<DealerCharge>();
            DealerCharge dealer = new DealerCharge();
            // Each single quote is doubled so the code stays inside the SQL string literal, e.g.
            // O'Neil becomes 'O''Neil'.
            string sqlWhere = "ShortCode='" + dealerCode?.Replace("'", "''") + "'";
            dealers = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<DealerCharge>("Dealer", "*", sqlWhere, "", "", "Dealer");
            // Both a null list and an empty list end in a null result.
            if (dealers == null)
                return null;
            return dealers.FirstOrDefault();
        }
    }
}
