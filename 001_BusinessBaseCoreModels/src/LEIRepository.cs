/*
 * Looks up legal entities in the GLEIF LEI-records CSV export and maps each record to a company
 * Address. GetAddressListFromGLEIFCSV calls GetGLEIFCSVList, which builds a filtered query on
 * GLEIFUrl, downloads the CSV, and splits it into rows of fields, keeping the header as the first
 * row. The mapper finds every column by its header name, skips the header row, and fills one
 * Address per data row. It also runs a CountryCodes query against the ServiceBase database for
 * each mapped row.
 */
using CommonUtilsCore;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
    public static class LEIRepository
    {
        /// <summary>GLEIF's LEI-records CSV export; a caller may point it at another server.</summary>
        public static string GLEIFUrl { get; set; } = "https://api.gleif.org/export/v1/lei-records.csv";

        public static List<Address> GetAddressListFromGLEIFCSV(string countryCode, string LEICode, string entityName)
        {
            var objList = GetGLEIFCSVList(countryCode,LEICode,entityName);

            // A null list means the download or parse threw; an empty body yields zero rows.
            // Either way the caller gets null, not an empty list.
            if (objList == null || objList.Count < 1) return null;

            var header = objList[0];

            var retList = new List<Address>();

            foreach (var line in objList)
            {
                // Rows with a single field cannot hold a record and are skipped.
                if (line != null && line.Count > 1)
                {
                    // Mapping happens only when the header has an LEI column. The header row
                    // itself is skipped because its LEI cell reads "LEI".
                    if (header.FindIndex(s => s.Equals("LEI")) >= 0)
                        if(line[header.FindIndex(s => s.Equals("LEI"))]!="LEI")
                        {
                            var oneAddress = new Address();

                            // The registration authority's entity ID serves as both ShortCode and
                            // ID.
                            oneAddress.ShortCode = line[header.FindIndex(s => s.Equals("Entity.RegistrationAuthority.RegistrationAuthorityEntityID"))];
                            oneAddress.ID = oneAddress.ShortCode;
                            oneAddress.Name = line[header.FindIndex(s => s.Equals("Entity.LegalName"))];
                            oneAddress.AddressRoad = line[header.FindIndex(s => s.Equals("Entity.HeadquartersAddress.FirstAddressLine"))];
                            // POBox receives the legal address's first line and is blanked when it
                            // repeats the headquarters line.
                            oneAddress.POBox = line[header.FindIndex(s => s.Equals("Entity.LegalAddress.FirstAddressLine"))];
                            if (oneAddress.POBox == oneAddress.AddressRoad) oneAddress.POBox = "";
                            // Joins postal code and city with a space, e.g. "0150" and "Oslo" give
                            // "0150 Oslo".
                            oneAddress.AddressCity = line[header.FindIndex(s => s.Equals("Entity.LegalAddress.PostalCode"))] + " " + line[header.FindIndex(s => s.Equals("Entity.LegalAddress.City"))];
                            oneAddress.LEI = line[header.FindIndex(s => s.Equals("LEI"))];
                            oneAddress.AddressType = "Company";
                            // Turns the requested country code into a country name via
                            // CountryCodes.StockCode, doubling single quotes so the value stays
                            // inside the SQL literal.
                            string retVal = DatabaseHandler.Databases.ServiceBase.GetFieldValue("SELECT TOP 1 Country FROM CountryCodes WHERE StockCode='" + countryCode?.Replace("'", "''") + "'", "Country");
                            oneAddress.Country = retVal;
                            oneAddress.OpenDate = Parse.ParseDate(line[header.FindIndex(s => s.Equals("Registration.InitialRegistrationDate"))], "yyyy-MM-dd").Date;
                            oneAddress.JuristicPerson = true;
                            retList.Add(oneAddress);

                        }
                }
            }

            return retList;
        }


        /// <summary>
        /// Returns every CSV record as a list of strings, header first, or null after logging any
        /// exception from the request or the parser.
        /// </summary>
        private static List<List<string>>? GetGLEIFCSVList(string countryCode, string LEICode, string entityName)
        {
            string url = "";
            url = GLEIFUrl + "?";
            // Each non-empty argument adds one escaped filter, and empty strings add nothing.
            if (countryCode != "")
            {
                url = url + "filter[entity.addresses.country]=" + Uri.EscapeDataString(countryCode);
            }
            if (LEICode != "")
            {
                url = url + "&filter[lei]=" + Uri.EscapeDataString(LEICode);
            }
            if (entityName != "")
            {
                url = url + "&filter[entity.legalName]=" + Uri.EscapeDataString(entityName);
            }
            // When the country filter is absent, the first filter begins with "&". For example,
            // LEI "X" alone gives "csv?&filter[lei]=X", which becomes "csv?filter[lei]=X".
            url = url.Replace("?&", "?");

            var restClient = new RestClient(url);
            var restRequest = new RestRequest(url, Method.Get);
            try
            {
                var response = restClient.Execute(restRequest);
                var content = "";
                // A null response leaves the content empty, so the parser reads no rows and an
                // empty list is returned.
                if(response!=null)
                    content = response.Content;
                // Quoted fields may hold commas and line breaks.
                using var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(new System.IO.StringReader(content)) { Delimiters = new[] { "," }, HasFieldsEnclosedInQuotes = true };
                var retVal = new List<List<string>>();
                while (!parser.EndOfData)
                    retVal.Add(parser.ReadFields().ToList());
                return retVal;
            }
            catch (Exception exception)
            {
                GlobalLog.StaticLog.Log(exception, exception.Message, CommonUtilsCore.Logger.LogLevel.Error, "GetGLEIFRecord");
                return null;
            }
        }

    }
}
