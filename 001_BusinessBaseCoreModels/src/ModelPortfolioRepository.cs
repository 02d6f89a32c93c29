/*
 * Loads and saves model portfolios, each one a ModelPortfolioHeader row plus its
 * ModelPortfolioDetails rows, in the TotalBase database. Each read builds a SQL criteria string,
 * doubling single quotes in text values. It fetches the matching headers, then runs one details
 * query per header, joined to Instruments for descriptive columns. Saving writes the header first,
 * assigning a new id when it is zero. It then deletes stored detail rows whose symbols are no
 * longer present and writes the remaining details under that id.
 */
using DatabaseDefinitionCore;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtilsCore;
using BusinessBaseCore.Models;

namespace BusinessBaseCore.Models
{
    public class ModelPortfolioRepository : IModelPortfolioRepository
    {
        public ModelPortfolio GetModelPortfolio(string modelPortfolioName)
        {
            ModelPortfolio mHolder = new ModelPortfolio();
            // An empty or null name returns null. An unknown name instead returns a ModelPortfolio
            // whose header was never set.
            if ((modelPortfolioName ?? "") == "") return null;
            string criteria = "ModelPortfolioName='" + modelPortfolioName.Replace("'", "''") + "'";
            // Only the first matching header is used.
            ModelPortfolioHeader mPortfolioHeader = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<ModelPortfolioHeader>("ModelPortfolioHeader", "*", criteria, "", "ModelPortfolioName", "ModelPortfolioHeader").FirstOrDefault();
            if (mPortfolioHeader != null)
            {
                mHolder.ModelPortfolioHeader = mPortfolioHeader;
                string criteriaDetails = "ModelPortfolioId=" + mPortfolioHeader.ModelPortfolioId.ToString();
                // The LEFT JOIN keeps detail rows whose symbol is missing from Instruments.
                // PercentWeightSlider is the weight times 100 (0.25 gives 25), and FixedWeight is
                // always selected as 0.
                IList<ModelPortfolioDetails> mPortfolioDetails = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<ModelPortfolioDetails>("ModelPortfolioDetails LEFT JOIN Instruments ON ModelPortfolioDetails.Symbol=Instruments.Symbol", "ModelPortfolioDetails.*,ModelPortfolioDetails.PercentWeight*100 PercentWeightSlider,Instruments.SymbolName,Instruments.AssetClass,Instruments.Sector,Instruments.CurrencyCode,Instruments.Country,0 FixedWeight", criteriaDetails, "", "ModelPortfolioDetails.Symbol", "ModelPortfolioDetails");
                if (mPortfolioDetails != null)
                {
                    mHolder.ModelPortfolioDetails = mPortfolioDetails;
                }
            }
            return mHolder;
        }

        public ModelPortfolio GetModelPortfolio(int modelPortfolioId)
        {
            ModelPortfolio mHolder = new ModelPortfolio();
            // Only negative ids return null, so id 0 still runs the query.
            if (modelPortfolioId < 0) return null;
            string criteria = "ModelPortfolioId=" + modelPortfolioId.ToString();
            ModelPortfolioHeader mPortfolioHeader = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<ModelPortfolioHeader>("ModelPortfolioHeader", "*", criteria, "", "ModelPortfolioName", "ModelPortfolioHeader").FirstOrDefault();
            if (mPortfolioHeader != null)
            {
                mHolder.ModelPortfolioHeader = mPortfolioHeader;
                string criteriaDetails = "ModelPortfolioId=" + mPortfolioHeader.ModelPortfolioId.ToString();
                // Unlike the by-name query, this column list also selects Instruments.Module.
                IList<ModelPortfolioDetails> mPortfolioDetails = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<ModelPortfolioDetails>("ModelPortfolioDetails LEFT JOIN Instruments ON ModelPortfolioDetails.Symbol=Instruments.Symbol", "ModelPortfolioDetails.*,ModelPortfolioDetails.PercentWeight*100 PercentWeightSlider,Instruments.Module,Instruments.SymbolName,Instruments.AssetClass,Instruments.Sector,Instruments.CurrencyCode,Instruments.Country,0 FixedWeight", criteriaDetails, "", "ModelPortfolioDetails.Symbol", "ModelPortfolioDetails");
                if (mPortfolioDetails != null)
                {
                    mHolder.ModelPortfolioDetails = mPortfolioDetails;
                }
            }
            return mHolder;
        }

        public IList<ModelPortfolio> GetModelPortfolioList(string modelPortfolioNameFilter, decimal maximumRiskFactor = 0)
        {
            IList<ModelPortfolio> mHolderList = new List<ModelPortfolio>();
            // Headers with an empty name are always excluded.
            string criteria = "ModelPortfolioName<>''";
            // The filter is an exact name match, not a pattern. A null filter passes this test and
            // adds ModelPortfolioName='', so nothing matches.
            if (modelPortfolioNameFilter != "")
                criteria = criteria + " AND ModelPortfolioName='" + modelPortfolioNameFilter?.Replace("'", "''") + "'";
            // A limit of 0 means no risk limit. For example, 3.5 adds "AND RiskFactor<=3.5".
            if (maximumRiskFactor != 0)
                criteria = criteria + " AND RiskFactor<=" + maximumRiskFactor.ToString();

            IList<ModelPortfolioHeader> mPortfolioHeaderList = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<ModelPortfolioHeader>("ModelPortfolioHeader", "*", criteria, "", "ModelPortfolioName", "ModelPortfolioHeader");
            if (mPortfolioHeaderList != null)
            {
                foreach (ModelPortfolioHeader mHeader in mPortfolioHeaderList)
                {
                    ModelPortfolio mHolder = new ModelPortfolio();
                    mHolder.ModelPortfolioHeader = mHeader;
                    string criteriaDetails = "ModelPortfolioId=" + mHeader.ModelPortfolioId.ToString();
                    // This column list selects neither Instruments.AssetClass nor
                    // Instruments.Module.
                    IList<ModelPortfolioDetails> mPortfolioDetails = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<ModelPortfolioDetails>("ModelPortfolioDetails LEFT JOIN Instruments ON ModelPortfolioDetails.Symbol=Instruments.Symbol", "ModelPortfolioDetails.*,ModelPortfolioDetails.PercentWeight*100 PercentWeightSlider,Instruments.SymbolName,Instruments.Sector,Instruments.CurrencyCode,Instruments.Country,0 FixedWeight", criteriaDetails, "", "ModelPortfolioDetails.Symbol", "ModelPortfolioDetails");
                    if (mPortfolioDetails != null)
                    {
                        mHolder.ModelPortfolioDetails = mPortfolioDetails;
                    }
                    mHolderList.Add(mHolder);
                }
            }
            return mHolderList;
        }

        /// <summary>
        /// Applies the same criteria as GetModelPortfolioList but returns only the names, with an
        /// empty list when the query yields null.
        /// </summary>
        public IList<string> GetModelPortfolioNameList(string modelPortfolioNameFilter, decimal maximumRiskFactor = 0)
        {
            string criteria = "ModelPortfolioName<>''";
            if (modelPortfolioNameFilter != "")
                criteria = criteria + " AND ModelPortfolioName='" + modelPortfolioNameFilter?.Replace("'", "''") + "'";
            if (maximumRiskFactor != 0)
                criteria = criteria + " AND RiskFactor<=" + maximumRiskFactor.ToString();

            IList<ModelPortfolioHeader> mPortfolioHeaderList = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<ModelPortfolioHeader>("ModelPortfolioHeader", "*", criteria, "", "ModelPortfolioName", "ModelPortfolioHeader");
            if (mPortfolioHeaderList != null)
                return mPortfolioHeaderList.Select(m => m.ModelPortfolioName).ToList();
            return new List<string>();
        }

        public bool SaveModelPortfolio(ModelPortfolio modelPortfolio)
        {
            // Assumes a non-null header, since its id is read straight away.
            if (modelPortfolio == null) return false;

            List<string> viewColList = new List<string>();
            viewColList.Add("ModelPortfolioId");

            // A zero id marks a new portfolio, which gets the table's highest id plus one (max 7
            // gives 8), or 1 when the table has no rows.
            if (modelPortfolio.ModelPortfolioHeader.ModelPortfolioId == 0)
            {
                string ModelPortfolioId = DatabaseHandler.Databases.TotalBase.GetFieldValue("ModelPortfolioHeader", "Max(ModelPortfolioId)", "", "", "", "");
                if ((ModelPortfolioId ?? "") == "") ModelPortfolioId = "1";
                else ModelPortfolioId = (Parse.ParseInt(ModelPortfolioId) + 1).ToString();
                modelPortfolio.ModelPortfolioHeader.ModelPortfolioId = int.Parse(ModelPortfolioId);
            }

            int retVal = DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<ModelPortfolioHeader>(modelPortfolio.ModelPortfolioHeader, viewColList, "ModelPortfolioHeader", false);
            // Details are touched only when the header write reports at least one affected row.
            if (retVal > 0)
            {
                string symbolList = "";
                // Null details count as an empty list. Each detail is stamped with the header id,
                // so new portfolios link to the id assigned above.
                foreach (ModelPortfolioDetails mPortfolioDetails in modelPortfolio.ModelPortfolioDetails ?? new List<ModelPortfolioDetails>())
                {
                    mPortfolioDetails.ModelPortfolioId = modelPortfolio.ModelPortfolioHeader.ModelPortfolioId;
                    // Builds a quoted, comma-separated symbol list, e.g. A and B give "'A','B',".
                    // The trailing comma is removed next.
                    symbolList = symbolList + "'" + mPortfolioDetails.Symbol?.Replace("'", "''") + "',";
                }
                if (symbolList != "")
                    symbolList = Parse.LeftBut(symbolList, 1);
                // Removes this portfolio's stored details whose symbols are absent from the list.
                // With no details supplied, every detail row of the portfolio is deleted.
                string sql = "DELETE FROM ModelPortfolioDetails WHERE ModelPortfolioId=" + modelPortfolio.ModelPortfolioHeader.ModelPortfolioId.ToString();
                if (symbolList != "")
                    sql = sql + " AND Symbol NOT IN (" + symbolList + ")";
                DatabaseHandler.Databases.TotalBase.Execute(sql);
                viewColList.Add("ModelPortfolioId");
                viewColList.Add("Symbol");
                // The details write count is added to the header's, and the method returns true
                // when the total is positive.
                retVal = retVal + DatabaseHandler.Databases.TotalBase.UpdateListToDatabase<ModelPortfolioDetails>(modelPortfolio.ModelPortfolioDetails, viewColList, "ModelPortfolioDetails");
            }

            return retVal > 0;
        }
    }
}
