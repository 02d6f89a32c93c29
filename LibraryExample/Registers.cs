/*
 * Points four register repositories at one base address and runs lookups against them, each result
 * handed to Show. PointRegistersHere writes the repositories' static URL fields from RegistersUrl,
 * so it must run before FirdsFiles, LeiLookup, Custodians or MicList if they are to reach that
 * address. FirdsFiles works on disk: it clears the firds folder, downloads two rounds of files,
 * lists them, and then searches the extracted XML.
 */
using BusinessBaseCore.Models;

namespace LibraryExample
{
    public static partial class Program
    {
        /// <summary>Where the registers' web services answer: the stand-in that ./run-library-example.sh starts.</summary>
        public static string RegistersUrl = "http://127.0.0.1:14380";

        /// <summary>
        /// Each URL is built by concatenation at call time, so a later change to RegistersUrl
        /// reaches the repositories only if this method runs again.
        /// </summary>
        private static void PointRegistersHere()
        {
            LEIRepository.GLEIFUrl = RegistersUrl + "/export/v1/lei-records.csv";
            CustodianRepository.ESMARegistersUrl = RegistersUrl;
            FIRDSRepository.FIRDSFilesUrl = RegistersUrl + "/solr/esma_registers_firds_files/select";
            MarketRepository.MICListUrl = RegistersUrl + "/sites/default/files/ISO10383_MIC/ISO10383_MIC.xml";
        }

        /// <summary>Downloads the FIRDS files of the window into firds/zip and firds/xml, which it empties first, and searches them.</summary>
        private static void FirdsFiles(DateTime startDate, DateTime endDate, string cfiCategory, string currencyCode, string exchangeCode)
        {
            // Removing the whole firds tree first keeps files from an earlier run out of the
            // listings and searches below.
            if (Directory.Exists("firds"))
                Directory.Delete("firds", true);
            var status = new FIRDSEventHandler();
            status.FIRDSStatus += (sender, e) => Console.WriteLine("  status " + e.Percent + "%: " + e.Status);
            var firds = new FIRDSRepository();
            // First round: archives go into firds/zip and extracted files into firds/xml, passing
            // the CFI category. Each download gets its own BackgroundWorker but shares the one
            // status handler.
            Show("DownloadFIRDSFiles " + cfiCategory, firds.DownloadFIRDSFiles(Path.Combine("firds", "zip"), Path.Combine("firds", "xml"), startDate, endDate, false, true, cfiCategory, new System.ComponentModel.BackgroundWorker(), status));
            // Lists the folder the repository holds in XMLPath after the download, sorted by file
            // name so the order is stable. It gives null when that folder does not exist.
            Show("XML files", Directory.Exists(firds.XMLPath) ? Directory.GetFiles(firds.XMLPath).Select(Path.GetFileName).Order().ToList() : null);
            // Second round, with the two flags swapped and no category, extracting into
            // firds/delta instead.
            Show("DownloadFIRDSFiles only delta files", firds.DownloadFIRDSFiles(Path.Combine("firds", "zip"), Path.Combine("firds", "delta"), startDate, endDate, true, false, "", new System.ComponentModel.BackgroundWorker(), status));
            Show("XML files", Directory.Exists(firds.XMLPath) ? Directory.GetFiles(firds.XMLPath).Select(Path.GetFileName).Order().ToList() : null);
            // SQL Server reads the files itself, so it is given their full path.
            string xmlPath = Path.GetFullPath(Path.Combine("firds", "xml"));
            // Searches the same XML folder twice, once by CFI code and once by currency and
            // exchange. Each filter is set on an otherwise empty FIRDSInstrument.
            Show("GetFIRDSInstruments CFI " + cfiCategory, firds.GetFIRDSInstruments(xmlPath, new FIRDSInstrument { CFICode = cfiCategory }, new System.ComponentModel.BackgroundWorker(), status));
            Show("GetFIRDSInstruments " + currencyCode + " on " + exchangeCode, firds.GetFIRDSInstruments(xmlPath, new FIRDSInstrument { CurrencyCode = currencyCode, ExchangeCode = exchangeCode }, new System.ComponentModel.BackgroundWorker(), status));
        }

        private static void LeiLookup(string countryCode, string lei, string entityName)
        {
            // Narrows the GLEIF lookup three ways: by country alone, by country and LEI, and by
            // entity name alone, with empty strings in the other positions.
            Show("GetAddressListFromGLEIFCSV " + countryCode, LEIRepository.GetAddressListFromGLEIFCSV(countryCode, "", ""));
            Show("GetAddressListFromGLEIFCSV " + countryCode + " " + lei, LEIRepository.GetAddressListFromGLEIFCSV(countryCode, lei, ""));
            Show("GetAddressListFromGLEIFCSV " + entityName, LEIRepository.GetAddressListFromGLEIFCSV("", "", entityName));
        }

        private static void Custodians(string entityTypeCode, string countryCode, string country, string serviceName, string name)
        {
            var custodians = new CustodianRepository();
            Show("GetEntityTypes", custodians.GetEntityTypes().Count);
            // GetValueOrDefault yields null for a country the authority dictionary lacks. The
            // custodian query below then passes an empty string in its place.
            Show("GetAuthorities " + country, custodians.GetAuthorities().GetValueOrDefault(country));
            Show("GetServiceNames", custodians.GetServiceNames().ContainsKey(serviceName));
            var list = custodians.GetCustodianList(entityTypeCode, "", countryCode, serviceName, custodians.GetAuthorities().GetValueOrDefault(country) ?? "");
            Show("GetCustodianList " + entityTypeCode + " " + countryCode + " " + serviceName, list);
            Show("GetCustodianList " + entityTypeCode + " named " + name, custodians.GetCustodianList(entityTypeCode, name));
            // A null list is replaced by an empty array, so no activity lookups run.
            foreach (var custodian in list ?? new EntityDocs[0])
                Show("GetActivityList " + custodian.id, custodians.GetActivityList(custodian.id));
        }

        private static void MicList(string countryCode, string mic)
        {
            var markets = new MarketRepository();
            Show("GetMarketListFromWeb " + countryCode, markets.GetMarketListFromWeb(countryCode));
            Show("GetMarketListFromWeb MIC " + mic, markets.GetMarketListFromWeb("", mic));
        }
    }
}
