/*
 * Looks up funds and share classes in the fund database and computes an instrument's account
 * balance from the total database. Search text has its single quotes doubled before being placed
 * in a where clause; an empty string removes the filter, and null returns null.
 * UpdateStaticFieldsAndGetFund combines GetFund with a historic rate from HistoryRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtilsCore;
using System.Data;
using System.Data.SqlClient;
using DBConnectionCore;
using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
    public class FundsRepository : IFundsRepository
    {
        public FundsRepository()
        {
 
        }

        /// <summary>
        /// Matches the text exactly or as a substring of the short code, the address name or the
        /// company number, ordered by FundName; "ABC" matches the short code "XABCY".
        /// </summary>
        public IEnumerable<Fund> GetFundList(string fundText)
        {
            if (fundText == null)
                return null;
            string safeText = fundText.Replace("'", "''");
            string whereClause = "(Funds.ShortCode='" + safeText + "' OR Funds.ShortCode Like '%" + safeText + "%' OR Address.Name='" + safeText + "' OR Address.Name Like '%" + safeText + "%' OR CompanyNumber='" + safeText + "' OR CompanyNumber Like '%" + safeText + "%')";
            if (fundText == "")
            {
                whereClause = "";
            }

            return DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<Fund>("Funds INNER JOIN Address ON Funds.ShortCode=Address.ShortCode", "Funds.*,Address.Name FundName", whereClause, "", "FundName", "Funds");
            
        }

        public Fund GetFund(string fundcode)
        {
            if (fundcode == null)
                return null;

            IList<Fund> retItems = new List<Fund>();
            // Exact short-code match; only the first row is returned.
            string whereClause = "ShortCode='" + fundcode.Replace("'", "''") + "'";
            retItems = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<Fund>("Funds", "*", whereClause, "", "ShortCode", "Funds");
            if (retItems!=null && retItems.Count > 0)
            {
                return retItems.FirstOrDefault();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns null for an empty code or an unknown fund. When no historic rate exists the
        /// stored Rate stays, and the change is made only on the returned object, not saved.
        /// </summary>
        public Fund UpdateStaticFieldsAndGetFund(string fundcode, DateTime updateDate)
        {
            if (string.IsNullOrEmpty(fundcode))
                return null;

            var fund = GetFund(fundcode);

            if (fund == null)
                return null;

            // The fund's rate is its last NAV on or before the date.
            fund.Rate = new HistoryRepository().GetHistoricRate(fundcode, updateDate, false) ?? fund.Rate;
            return fund;
        }

        /// <summary>
        /// Sums each transaction's market value times tMarketCurrencyRate divided by the currency's
        /// Divide, for payments on or before the date. A value of 1000 at rate 10 with Divide 100
        /// adds 100. It returns 0 when there are no rows or the sum is NULL.
        /// </summary>
        public double AccountBalance(string symbol, DateTime updateDate)
        {
            string sSQLCommand = String.Format("SELECT Sum(tMarketCurrencyRate/Currency2.Divide*tMarketValue) BalanceOnDate FROM Transactions INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code INNER JOIN Instruments ON Transactions.Symbol=Instruments.Symbol WHERE Transactions.Symbol='{0}' AND Transactions.PayDate<={1}", symbol?.Replace("'", "''"), Parse.ParseToDatabaseDate(updateDate));

            IReportSettings iReportSettings = new ReportSettings();
            iReportSettings.ReportEndDate = updateDate;
            // The command goes through SQLConv with a report end date equal to updateDate before
            // it runs.
            DataTable tableDT = DatabaseHandler.Databases.TotalBase.SQLParse.SQLConv(DatabaseHandler.Databases.TotalBase, iReportSettings, sSQLCommand);

            if (tableDT != null && tableDT.Rows.Count > 0)
            {
                if (tableDT.Rows[0]["BalanceOnDate"].ToString() != "")
                {
                    return double.Parse(tableDT.Rows[0]["BalanceOnDate"].ToString());
                }
            }

            return 0;
        }

        /// <summary>
        /// Share classes of one fund ordered by FundCode and ShareClassCode; empty text returns
        /// every share class.
        /// </summary>
        public IEnumerable<ShareClass> GetShareClassList(string fundText)
        {
            if (fundText == null)
                return null;
            string whereClause = "FundCode='" + fundText.Replace("'", "''") + "'";
            if (fundText == "")
            {
                whereClause = "";
            }
            return DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<ShareClass>("ShareClass", "ShareClass.*", whereClause, "", "FundCode,ShareClassCode", "ShareClass");
        }

        
    }
}
