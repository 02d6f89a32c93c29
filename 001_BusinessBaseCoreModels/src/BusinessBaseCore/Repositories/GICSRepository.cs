/*
 * Looks up rows in a GICS classification table, whose codes grow two digits per level: 2 for
 * sector, 4 for industry group, 6 for industry and 8 for sub-industry. Each method builds a SQL
 * string by pasting in values passed through SqlQuote, then runs it through
 * DatabaseHandler.Databases.TotalBase. The language argument chooses between the GICSMap table and
 * the GICSMapNorwegian table. One lookup matches on any filled-in field of a criteria object, the
 * second on a single code, and GetSubValues lists the id and name of every child one level below a
 * code.
 */
using CommonUtilsCore;
using DatabaseDefinitionCore;
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessBaseCore.Models;
using System.Data;
using Dapper;

namespace BusinessBaseCore.Models
{
    public class GICSRepository
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example
        /// O'Neil becomes O''Neil. A null value comes back as null.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value?.Replace("'", "''");
        }

        public GICSMap GetGICSDetails(GICSMap GICSCriteria, string language = "English")
        {
            string filterSQL;
            // This clause is always true for rows with a sector, so each filter below can begin
            // with " AND " without checking whether it is the first one.
            filterSQL = "SectorId<>''";
            if ((GICSCriteria.SectorId??"")!="")
            {
                filterSQL += " AND SectorId='" + SqlQuote(GICSCriteria.SectorId) + "'";
            }
            if ((GICSCriteria.SectorName ?? "") != "")
            {
                filterSQL += " AND SectorName='" + SqlQuote(GICSCriteria.SectorName) + "'";
            }
            if ((GICSCriteria.IndustryGroupId??"")!="")
            {
                filterSQL += " AND IndustryGroupId='" + SqlQuote(GICSCriteria.IndustryGroupId) + "'";
            }
            if ((GICSCriteria.IndustryGroupName??"")!="")
            {
                filterSQL += " AND IndustryGroupName='" + SqlQuote(GICSCriteria.IndustryGroupName) + "'";
            }
            if ((GICSCriteria.IndustryId??"")!="")
            {
                filterSQL += " AND IndustryId='" + SqlQuote(GICSCriteria.IndustryId) + "'";
            }
            if ((GICSCriteria.IndustryName??"")!="")
            {
                filterSQL += " AND IndustryName='" + SqlQuote(GICSCriteria.IndustryName) + "'";
            }
            if ((GICSCriteria.SubIndustryId??"")!="")
            {
                filterSQL += " AND SubIndustryId='" + SqlQuote(GICSCriteria.SubIndustryId) + "'";
            }
            if ((GICSCriteria.SubIndustryName??"") != "")
            {
                filterSQL += " AND SubIndustryName='" + SqlQuote(GICSCriteria.SubIndustryName) + "'";
            }
            if ((GICSCriteria.SubIndustryDescription??"")!="")
            {
                // The description is a substring match, not an equality: the value is wrapped in %
                // on both sides.
                filterSQL += " AND SubIndustryDescription Like '%" + SqlQuote(GICSCriteria.SubIndustryDescription) + "%'";
            }
            string languageSuffix = "";
            // The comparison ignores case, so "norsk", "Norsk" and "NORWEGIAN" all select the
            // Norwegian table; any other value keeps the plain table.
            if (language.ToUpper() == "NORWEGIAN" || language.ToUpper() == "NORSK")
            {
                languageSuffix = "Norwegian";
            }
            string SQLTxt = "SELECT * FROM GICSMap" + languageSuffix + " WHERE " + filterSQL;
            // Only the first matching row is returned, or null when nothing matches; with loose
            // criteria, several rows can match.
            return DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<GICSMap>(SQLTxt).FirstOrDefault();
        }

        /// <summary>
        /// The length of the code decides which id column is matched. For example, "4510" has 4
        /// characters and is looked up as IndustryGroupId='4510'.
        /// </summary>
        public GICSMap GetGICSDetails(string GICSCode, string language = "English")
        {
            if ((GICSCode ?? "") == "")
            {
                return null;
            }
            // A code longer than 8 characters cannot be a GICS level, so the method returns null
            // without querying.
            if ((GICSCode ?? "").Length > 8)
            {
                return null;
            }
            string SQLTxt = "";
            if (GICSCode.Length == 0)
            {
                SQLTxt = "SELECT * FROM <GICSTable>";
            }
            else if (GICSCode.Length == 2)
            {
                SQLTxt = "SELECT * FROM GICSMap WHERE SectorId='" + SqlQuote(GICSCode) + "'";
            }
            else if (GICSCode.Length == 4)
            {
                SQLTxt = "SELECT * FROM GICSMap WHERE IndustryGroupId='" + SqlQuote(GICSCode) + "'";
            }
            else if (GICSCode.Length == 6)
            {
                SQLTxt = "SELECT * FROM GICSMap WHERE IndustryId='" + SqlQuote(GICSCode) + "'";
            }
            else if (GICSCode.Length == 8)
            {
                SQLTxt = "SELECT * FROM GICSMap WHERE SubIndustryId='" + SqlQuote(GICSCode) + "'";
            }
            // A code of odd length names no level.
            if (SQLTxt == "")
            {
                return null;
            }
            // Language
            string languageSuffix = "";
            if (language.ToUpper() == "NORWEGIAN" || language.ToUpper() == "NORSK")
            {
                languageSuffix = "Norwegian";
            }
            // The table name is the only place "GICSMap" appears in these queries, so this swaps
            // in GICSMapNorwegian when that language was chosen.
            SQLTxt = SQLTxt.Replace("GICSMap", "GICSMap" + languageSuffix);
            return DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<GICSMap>(SQLTxt).FirstOrDefault();
        }

        /// <summary>
        /// Returns the children one level below the code, as id mapped to name. An empty or null
        /// code gives all sectors, and a 6-digit industry gives its sub-industries.
        /// </summary>
        public Dictionary<string, string> GetSubValues(string GICSCode, string language = "English")
        {
            Dictionary<string, string> valueList = new Dictionary<string, string>();
            GICSCode = GICSCode ?? "";
            // An 8-digit sub-industry has no children, so any code over 6 characters returns null
            // instead of an empty dictionary.
            if ((GICSCode??"").Length>6)
            {
                return null;
            }

            string SQLText = "";
            if (GICSCode.Length==0)
            {
                SQLText = "SELECT DISTINCT SectorId,SectorName FROM GICSMap";
            }
            else if (GICSCode.Length==2)
            {
                SQLText = "SELECT DISTINCT IndustryGroupId,IndustryGroupName FROM GICSMap WHERE SectorId='" + SqlQuote(GICSCode) + "'";
            }
            else if (GICSCode.Length == 4)
            {
                SQLText = "SELECT DISTINCT IndustryId,IndustryName FROM GICSMap WHERE IndustryGroupId='" + SqlQuote(GICSCode) + "'";
            }
            else if (GICSCode.Length == 6)
            {
                SQLText = "SELECT DISTINCT SubIndustryId,SubIndustryName FROM GICSMap WHERE IndustryId='" + SqlQuote(GICSCode) + "'";
            }
            // A code of odd length names no level.
            if (SQLText == "")
            {
                return valueList;
            }
            string languageSuffix = "";
            if (language.ToUpper() == "NORWEGIAN" || language.ToUpper() == "NORSK")
            {
                languageSuffix = "Norwegian";
            }
            SQLText = SQLText.Replace("GICSMap", "GICSMap" + languageSuffix);

            DataTable resultTable = DatabaseHandler.Databases.TotalBase.FillDataTable(SQLText);
            if (resultTable == null || resultTable.Rows==null)
            {
                return valueList;
            }    
            foreach (DataRow resultRow in resultTable.Rows)
            {
                // DISTINCT works on (id, name) pairs, so one id can still show up twice with
                // different names; only the first name read for an id is kept.
                if(!valueList.ContainsKey(resultRow[0].ToString()))
                    valueList.Add(resultRow[0].ToString(), resultRow[1].ToString());
            }

            return valueList;
        }

    }
}
