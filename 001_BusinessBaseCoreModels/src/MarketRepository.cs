/*
 * Reads and maintains market records keyed by MIC in the TotalBase Markets table, and can also
 * build Market objects from the ISO MIC XML list found at MICListUrl. Database lookups build SQL
 * criteria strings, with single quotes doubled, and hand them to CreateListFromDatabaseTable.
 * Updates go through UpdateClassObjectToDatabase, and deletes go through the DeleteData helper of
 * BaseRepository. The web path does not touch the database: GetMarketListFromWeb returns mapped
 * objects and stores nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DatabaseDefinitionCore;
using Dapper;
using System.Xml.Serialization;
using CommonUtilsCore;

namespace BusinessBaseCore.Models
{
    public class MarketRepository : BaseRepository
    {
        public string ErrorMessage = "";

        /// <summary>ISO's MIC list (ISO 10383) as XML; a caller may point it at another server.</summary>
        public static string MICListUrl { get; set; } = "https://www.iso20022.org/sites/default/files/ISO10383_MIC/ISO10383_MIC.xml";

        public MarketRepository()
        {
        }

        public IEnumerable<Market> GetMarketList(string marketText = "")
        {
            // Null yields null. An empty string means no filter and returns every market ordered
            // by Description.
            if (marketText == null) return null;

            List<Market> collList = new List<Market>();
            string searchText = marketText.Replace("'", "''");
            // MIC, Description and OperatingMIC are each matched exactly or as a substring, so
            // "XL" finds MIC "XLON".
            string criteria = "(MIC='" + searchText + "' OR MIC Like '%" + searchText + "%' OR Description='" + searchText + "' OR Description Like '%" + searchText + "%' OR OperatingMIC='" + searchText + "' OR OperatingMIC Like '%" + searchText + "%')";
            // An empty criteria is passed instead of the LIKE '%%' clauses that empty text would
            // produce.
            if (marketText == "") criteria = "";
            return DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Market>("Markets", "*", criteria, "", "Description", "Markets");
        }

        public IEnumerable<Market> GetMarketListFromWeb(string countryCode = "", string mic = "")
        {
            IList<Market> retList = new List<Market>();
            string path = MICListUrl;
            var serializer = new XmlSerializer(typeof(dataroot));
            System.Net.WebClient net = new System.Net.WebClient();
            // The whole XML document is downloaded synchronously. It is then turned into UTF-8
            // bytes so that XmlSerializer can read it from a MemoryStream.
            var xml = System.Text.Encoding.Default.GetString(net.DownloadData(path));
            var EmailText = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml));
            dataroot markets = (dataroot)serializer.Deserialize(EmailText);
            if (markets != null)
            {
                if (markets.MICsListbyCountry != null)
                {
                    if (markets.MICsListbyCountry.Length > 0)
                    {
                        foreach (var m in markets.MICsListbyCountry)
                        {
                            // A row is kept when its ISO 3166 code or its MIC matches exactly.
                            // With both arguments empty nothing matches, and an empty list is
                            // returned.
                            if ((countryCode != "" && m.ISOCOUNTRYCODEISO3166 == countryCode) || (mic != "" && m.MIC == mic))
                            {
                                Market newMarket = new Market();
                                newMarket.Country = m.COUNTRY;
                                newMarket.City = m.CITY;
                                newMarket.MIC = m.MIC;
                                newMarket.OperatingMIC = m.OPERATINGMIC;
                                newMarket.CountryCode = m.ISOCOUNTRYCODEISO3166;
                                newMarket.OS = m.OS;
                                newMarket.Status = m.STATUS;
                                DateTime statusDate = new DateTime();
                                // StatusDate keeps its default when the text does not parse as a
                                // date.
                                if (DateTime.TryParse(m.STATUSDATE, out statusDate))
                                    newMarket.StatusDate = statusDate;
                                newMarket.Description = m.NAMEINSTITUTIONDESCRIPTION;
                                newMarket.Comments = m.COMMENTS;
                                newMarket.Website = m.WEBSITE;
                                retList.Add(newMarket);
                            }
                        }
                    }
                }
            }
            return retList;
        }

        public IList<Market> GetMarketListFromDatabase(string criteria = "")
        {
            // The criteria goes in as given, so it must be valid SQL. An empty string returns all
            // rows ordered by MIC.
            return DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Market>("Markets", "*", criteria, "", "MIC", "Markets");
        }

        public Market GetMarket(string marketCode)
        {
            if (marketCode == null) return null;

            IList<Market> collList = new List<Market>();
            string criteria = "MIC='" + marketCode.Replace("'", "''") + "'";
            collList = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Market>("Markets", "*", criteria, "", "MIC", "Markets");
            // Only the first row is returned. The result is null when the MIC is unknown or the
            // query returns null.
            if (collList != null && collList.Count > 0) return collList[0];
            return null;
        }

        public bool UpdateMarket(Market market)
        {
            if (market == null)
                return false;
            // MIC is the key column given to UpdateClassObjectToDatabase, so a blank MIC is
            // rejected before any database call.
            if ((market.MIC ?? "") == "")
                return false;

            List<string> viewColList = new List<string>();
            viewColList.Add("MIC");
            return DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<Market>(market, viewColList, "Markets", true) > 0;
        }

        public bool DeleteMarket(string code)
        {
            if (code == null) return false;
            using (var connection = CreateConnection(Modules.Service))
            {
                // The code is bound as a Dapper parameter, not spliced into the SQL text. True
                // means at least one row was deleted.
                string sql = "DELETE FROM Markets WHERE MIC=@Code";
                var parameter = new DynamicParameters();
                parameter.Add("Code", code);
                return this.DeleteData(Modules.Total, sql, parameter) > 0;
            }
        }

    }
}
