/*
 * Reads financial-instrument reference data out of downloaded XML files and fetches those files
 * from a register service. DownloadFIRDSFiles requests a CSV file list and parses it through
 * GetFIRDSFileCSVList and GetCSVFileListFromFIRDS. It keeps only the latest full and delta
 * publication, then hands the links to DownloadAndUnzipFiles, which stores each zip under ZIPPath
 * and extracts it into XMLPath. GetFIRDSInstruments lists the XML files in a folder, has SQL
 * Server shred each one with the search criteria applied, and builds FIRDSInstrument objects from
 * the rows. Both public methods store the worker and event handler in fields that
 * DownloadAndUnzipFiles reads, report progress through ReportStatus, and turn a pending
 * cancellation into TaskCanceledException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using DatabaseDefinitionCore;
using RestSharp;
using CommonUtilsCore;


namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The current call's worker and event handler live in instance fields, so a second call on the
    /// same instance replaces those of a call still running.
    /// </summary>
    public class FIRDSRepository
    {
        /// <summary>
        /// One static downloader is shared by every instance and is used only by
        /// DownloadAndUnzipFiles.
        /// </summary>
        private static IWebFileRepository webFileRep = new WebFileRepository();
        public delegate void AddItemDelegate(FIRDSInstrument selectedInstrument);
        public delegate void SetParameterValueDelegate(FIRDSInstrument selectedInstrument);
        /// <summary>
        /// Set only in the catch paths, to the instruments collected before the failure; a normal
        /// finish returns the list without setting it.
        /// </summary>
        public List<FIRDSInstrument> RetInstruments { get; set; }
        public event UpdateStatusDelegate UpdateStatus;
        public delegate void UpdateStatusDelegate(string statusMsg);

        /// <summary>
        /// Set by both public methods before any work, because DownloadAndUnzipFiles reports
        /// through this field rather than through a parameter.
        /// </summary>
        private FIRDSEventHandler _firdsEventHandler;
        private BackgroundWorker _backgroundWorker;
        private FIRDSEventHandler firdsEventHandler;

        /// <summary>
        /// Returns the instruments from every matching file. After an interrupt, cancel or error it
        /// returns the rows gathered so far, unless the worker has a cancellation pending, in which
        /// case it throws TaskCanceledException.
        /// </summary>
        public IList<FIRDSInstrument> GetFIRDSInstruments(string pathToXMLFiles, FIRDSInstrument FIRDSInstrumentCriteria, BackgroundWorker backgroundWorker, FIRDSEventHandler firdsEventHandler)
        {
            _firdsEventHandler = firdsEventHandler;
            _backgroundWorker = backgroundWorker;
            string cs;
            List<FIRDSInstrument> instrumentList = new List<FIRDSInstrument>();
            try
            {
                int batchId = 0;
                // The highest existing BatchId, or 0 when the table has no rows; every selected
                // row carries this value, and it is not incremented here.
                string LastBatchId = DatabaseRepository.GetFieldValueList<string>(Modules.Total,"SELECT Max(BatchId) As BatchId FROM FIRDSInstruments", "BatchId", "").FirstOrDefault();
                if (LastBatchId!="" && LastBatchId != null)
                { batchId = Parse.ParseInt(LastBatchId); }
 
                // Each non-empty criterion appends " AND <condition>" with single quotes doubled;
                // CFICode is a prefix match, ExchangeCode and FullName are substring matches, and
                // the rest are exact.
                string sSQLWhereClause = "";
 
                if ((FIRDSInstrumentCriteria.CFICode??"") != "")
                {
                    // Prefix match: a CFICode of "ES" becomes LIKE 'ES%'.
                    sSQLWhereClause = sSQLWhereClause + " AND " +
                    "c.value('(FinInstrmGnlAttrbts/ClssfctnTp/text())[1]','VARCHAR(6)') Like '" + FIRDSInstrumentCriteria.CFICode.Replace("'", "''") + "%'";
                }
                if ((FIRDSInstrumentCriteria.CurrencyCode??"") != "")
                {
                    sSQLWhereClause = sSQLWhereClause + " AND " +
                    "c.value('(FinInstrmGnlAttrbts/NtnlCcy/text())[1]','VARCHAR(7)')='" + FIRDSInstrumentCriteria.CurrencyCode.Replace("'", "''") + "'";
                }
                if ((FIRDSInstrumentCriteria.ExchangeCode??"") != "")
                {
                    // Only the first trading-venue Id of each record is compared, read as
                    // VARCHAR(4).
                    sSQLWhereClause = sSQLWhereClause + " AND " +
                    "c.value('(TradgVnRltdAttrbts/Id/text())[1]','VARCHAR(4)') Like '%" + FIRDSInstrumentCriteria.ExchangeCode.Replace("'", "''") + "%'";
                }
                if ((FIRDSInstrumentCriteria.CountryCode??"") != "")
                {
                    sSQLWhereClause = sSQLWhereClause + " AND " +
                    "c.value('(TechAttrbts/RlvntCmptntAuthrty/text())[1]','VARCHAR(2)')='" + FIRDSInstrumentCriteria.CountryCode.Replace("'", "''") + "'";
                }
                if ((FIRDSInstrumentCriteria.Issuer??"") != "")
                {
                    sSQLWhereClause = sSQLWhereClause + " AND " +
                    "c.value('(Issr/text())[1]','VARCHAR(20)')='" + FIRDSInstrumentCriteria.Issuer.Replace("'", "''") + "'";
                }
                if ((FIRDSInstrumentCriteria.ISIN??"") != "")
                {
                    sSQLWhereClause = sSQLWhereClause + " AND " +
                    "c.value('(FinInstrmGnlAttrbts/Id/text())[1]','VARCHAR(15)')='" + FIRDSInstrumentCriteria.ISIN.Replace("'", "''") + "'";
                }
                if ((FIRDSInstrumentCriteria.FullName??"") != "")
                {
                    sSQLWhereClause = sSQLWhereClause +  " AND " +
                    "c.value('(FinInstrmGnlAttrbts/FullNm/text())[1]','VARCHAR(255)') Like '%" + FIRDSInstrumentCriteria.FullName.Replace("'", "''") + "%'";  
                }
                // Turns the leading " AND " into " WHERE ". With only an ISIN given, " AND
                // c.value(...)='X'" becomes " WHERE c.value(...)='X'"; with no criteria the clause
                // stays empty and every record is returned.
                if (Parse.Left(sSQLWhereClause,5)==" AND ")
                {
                    sSQLWhereClause = " WHERE " + sSQLWhereClause.Substring(5);
                }
                // The first CFI letter narrows full files to that category, so "DBFTFB" keeps
                // names containing "FULINS_D"; an empty letter keeps all FULINS_ files, and
                // DLTINS_ files are kept in both cases.
                string startLetter="";
                if ((FIRDSInstrumentCriteria.CFICode ?? "").Length>0)
                {
                    startLetter = Parse.Left(FIRDSInstrumentCriteria.CFICode, 1);
                }
                var files = Directory.EnumerateFiles(pathToXMLFiles, "*.XML", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }).Where(s => s.ToUpper().Contains("FULINS_" + startLetter) || s.ToUpper().Contains("DLTINS_")).ToList();

                int i = 0;
                int n = files.Count();
                foreach (string fileName in files)
                {
                    i += 1;
                    // Progress as a percentage of files started: file 3 of 8 gives 37.5, which the
                    // (int) casts truncate to 37. An empty folder never enters the loop, so n is
                    // never zero here.
                    Decimal percent = ((Decimal)i / (Decimal)n) * 1000/10;
                    // OPENROWSET BULK reads the file as one blob on the database server, so the
                    // path must be reachable from that server. TRY_CAST gives NULL for content
                    // that is not XML, which produces no rows. The default namespace covers the
                    // payload and ns1 the wrapper, and each RefData node becomes one row. SET
                    // DATEFORMAT dmy governs how the date strings are cast.
                    string sSQLCommand = "DECLARE @tbl TABLE(ID INT IDENTITY PRIMARY KEY, XMLData XML, LoadedDateTime DATETIME DEFAULT GETDATE());" +
                    "SET DATEFORMAT dmy;" +
                    "INSERT INTO @tbl(XMLData) SELECT TRY_CAST(BulkColumn AS XML) AS BulkColumn FROM OPENROWSET(BULK '" + fileName.Replace("'", "''") + "', SINGLE_BLOB) AS x; " +
                    "WITH XMLNAMESPACES(DEFAULT 'urn:iso:std:iso:20022:tech:xsd:auth.017.001.02', 'urn:iso:std:iso:20022:tech:xsd:head.003.001.01' AS ns1) " +
                    "SELECT " + batchId.ToString() + " AS BatchId," +
                    "c.value('(FinInstrmGnlAttrbts/Id/text())[1]', 'VARCHAR(30)') AS ISIN," +
                    "c.value('(FinInstrmGnlAttrbts/FullNm/text())[1]', 'VARCHAR(255)') AS FullName," +
                    "c.value('(FinInstrmGnlAttrbts/ShrtNm/text())[1]', 'VARCHAR(255)') AS ShortName," +
                    "c.value('(FinInstrmGnlAttrbts/ClssfctnTp/text())[1]', 'VARCHAR(30)') AS CFICode," +
                    "c.value('(FinInstrmGnlAttrbts/NtnlCcy/text())[1]', 'VARCHAR(30)') AS CurrencyCode," +
                    "c.value('(Issr/text())[1]', 'VARCHAR(30)') AS Issuer," +
                    "c.value('(TradgVnRltdAttrbts/Id/text())[1]', 'VARCHAR(30)') AS ExchangeCode," +
                    "c.value('(TechAttrbts/RlvntCmptntAuthrty/text())[1]', 'VARCHAR(2)') AS CountryCode," +
                    "TRY_CAST(c.value('(TradgVnRltdAttrbts/FrstTradDt/text())[1]', 'VARCHAR(30)') AS datetime2) AS OpenDate," +
                    "TRY_CAST(c.value('(TradgVnRltdAttrbts/TermntnDt/text())[1]', 'VARCHAR(30)') AS datetime2) AS ExpiryDate," +
                    "c.value('(DerivInstrmAttrbts/PricMltplr/text())[1]', 'VARCHAR(30)') AS NumberInContract " +
                    "FROM @tbl AS tbl CROSS APPLY tbl.xmldata.nodes('/ns1:BizData/ns1:Pyld/Document/FinInstrmRptgRefDataRpt/RefData') AS t(c) " +
                    sSQLWhereClause;

                    long fileSize = new FileInfo(fileName).Length;
                    // Size in MB from 1048576 bytes each: 52428800 bytes shows as "50.00".
                    cs=string.Format("Open query for file {0}/{1} {2} ({3}MB)", i, n, fileName, ((Decimal)fileSize / 1048576).ToString("0.00"));
                    firdsEventHandler.ReportStatus(cs, (int)percent);

                    // Cancellation is checked before each file's query, before reading its rows,
                    // and before each row is added; the throw lands in the TaskCanceledException
                    // catch below.
                    if (_backgroundWorker.CancellationPending)
                    {
                        throw new TaskCanceledException();
                    }
                    // A null reader skips the file without a message.
                    var tableDT = DatabaseHandler.Databases.TotalBase.OpenDataReader(sSQLCommand);

                    if (tableDT != null)
                    {
                        if (_backgroundWorker.CancellationPending)
                        {
                            throw new TaskCanceledException();
                        }

                        cs = string.Format("Adding instruments from file {0}", fileName);
                        firdsEventHandler.ReportStatus(cs,(int)percent);

                        while (tableDT.Read())
                        {
                            FIRDSInstrument instrument = new FIRDSInstrument();
                            instrument.ISIN = tableDT["ISIN"]?.ToString();
                            instrument.CurrencyCode = tableDT["CurrencyCode"]?.ToString();
                            instrument.ExchangeCode = tableDT["ExchangeCode"]?.ToString();
                            instrument.FullName = tableDT["FullName"]?.ToString();
                            instrument.ShortName = tableDT["ShortName"]?.ToString();
                            instrument.Issuer = tableDT["Issuer"]?.ToString();
                            instrument.CFICode = tableDT["CFICode"]?.ToString();
                            instrument.CountryCode = tableDT["CountryCode"]?.ToString();
                            instrument.OpenDate = Parse.ParseDate(tableDT["OpenDate"]?.ToString(), "mm.DD.yyyy");
                            instrument.ExpiryDate = Parse.ParseDate(tableDT["ExpiryDate"]?.ToString(), "mm.DD.yyyy");
                            instrument.NumberInContract = Parse.ParseDouble(tableDT["NumberInContract"]?.ToString());
                            cs = string.Format("Adding instrument {0}, ISIN {1} from file ", instrument.FullName, instrument.ISIN);
                            if (_backgroundWorker.CancellationPending)
                            {
                                throw new TaskCanceledException();
                            }
                            firdsEventHandler.ReportStatus(cs, (int)percent);

                            // Rows from all files go into one list; an ISIN present in both a full
                            // and a delta file appears twice.
                            instrumentList.Add(instrument);
                        }

                    }
                    
                }
            }
            catch (System.Threading.ThreadInterruptedException ex)
            {
                cs = string.Format("Operation interrupted!");
                // Each catch follows the same pattern: keep the partial list, and if the worker is
                // cancelling, throw a fresh TaskCanceledException out of the method. Otherwise it
                // reports the message at 100 and returns the rows collected so far.
                this.RetInstruments = instrumentList;
                if (_backgroundWorker.CancellationPending)
                {
                    throw new TaskCanceledException();
                }
                firdsEventHandler.ReportStatus(cs, 100);
                return instrumentList;
            }
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                cs = string.Format("Operation cancelled!");
                this.RetInstruments = instrumentList;
                if (_backgroundWorker.CancellationPending)
                {
                    throw new TaskCanceledException();
                }
                firdsEventHandler.ReportStatus(cs, 100);
                return instrumentList;
            }
            catch (Exception ex)
            {

                // The exception text follows the message directly, with no separator.
                cs = string.Format("Error adding FIRDS instruments!"+ex.Message);
                this.RetInstruments = instrumentList;
                if (_backgroundWorker.CancellationPending)
                {
                    throw new TaskCanceledException();
                }
                firdsEventHandler.ReportStatus(cs, 100);
                return instrumentList;
            }
            // Reached only when every file was processed without an exception.
            cs = "Operation finished!";
            firdsEventHandler.ReportStatus(cs, 100);
            return instrumentList;
        }

        /// <summary>ESMA's register of FIRDS files; a caller may point it at another server.</summary>
        public static string FIRDSFilesUrl { get; set; } = "https://registers.esma.europa.eu/solr/esma_registers_firds_files/select";

        /// <summary>
        /// Set by DownloadFIRDSFiles and read by DownloadAndUnzipFiles as the extraction folder;
        /// ZIPPath is the download folder.
        /// </summary>
        public string XMLPath { get; set; }
        public string ZIPPath { get; set; }
        /// <summary>
        /// Returns "Files downloaded!", the accumulated per-file error text, the no-files message,
        /// or null after an exception has been reported and logged.
        /// </summary>
        public string DownloadFIRDSFiles(string zipPath, string xmlPath, DateTime startDate, DateTime endDate, bool onlyDeltaFiles, bool deleteZipFiles, string CFICategory,BackgroundWorker backgroundWorker, FIRDSEventHandler firdsEventHandler)
        {
            _firdsEventHandler = firdsEventHandler;
            _backgroundWorker = backgroundWorker;
            string retVal="";
            try
            {
                XMLPath = xmlPath;
                ZIPPath = zipPath;
                // Selects files published from 00:00:00 UTC on startDate to 23:59:59 UTC on
                // endDate, as CSV, up to 1000 rows.
                string url = FIRDSFilesUrl + "?q=*&fq=publication_date:[<StartDate>T00:00:00Z+TO+<EndDate>T23:59:59Z]&wt=csv&indent=true&start=0&rows=1000";
                url = url.Replace("<StartDate>", startDate.ToString("yyyy-MM-dd"));
                url = url.Replace("<EndDate>", endDate.ToString("yyyy-MM-dd"));

                if (onlyDeltaFiles)
                {
                    url = url.Replace("<FileType>", endDate.ToString("DLTINS"));
                }
                else
                {
                    url = url.Replace("<FileType>", endDate.ToString("FULINS"));
                }

                var _client = new RestClient(url);
                var _request = new RestRequest(url, Method.Get);
                var _response = _client.Execute(_request);
                List<FIRDSFileInfo> retList = GetCSVFileListFromFIRDS(_response.Content);

                if (retList == null || retList.Count == 0)
                {
                    return "No FIRDS files found in the given period!";
                }
                // Max compares the date strings with the default string comparer; with no FULINS
                // rows it yields null, and the matching RemoveAll then has nothing to remove.
                string lastFullDate = retList.Where(t => t.file_type == "FULINS").Max(d => d.publication_date);
                string lastDeltaDate = retList.Where(t => t.file_type == "DLTINS").Max(d => d.publication_date);
                // Keeps one publication per type: FULINS rows dated D1 and D2 reduce to the D2
                // rows.
                retList.RemoveAll(t => t.file_type == "FULINS" && t.publication_date != lastFullDate);
                retList.RemoveAll(t => t.file_type == "DLTINS" && t.publication_date != lastDeltaDate);
                if (onlyDeltaFiles)
                {
                    retList.RemoveAll(t => t.file_type == "FULINS");
                }
                if ((CFICategory ?? "") != "")
                {
                    // Filters only full files, and it compares against an upper-cased file name,
                    // so the category must be given in upper case. With "E", full files whose
                    // names lack "FULINS_E" are dropped, while delta files stay.
                    retList.RemoveAll(t => t.file_type == "FULINS" && !t.file_name.ToUpper().Contains("FULINS_" + CFICategory));
                }
                retVal = DownloadAndUnzipFiles(retList.Select(f => f.download_link).ToList(), deleteZipFiles);
            }
            catch (Exception ex)
            {
                retVal = ex.Message;

                // A pending cancellation escapes as TaskCanceledException; any other failure is
                // reported, logged, and turned into a null result.
                if (_backgroundWorker.CancellationPending)
                {
                    throw new TaskCanceledException();
                }
                firdsEventHandler.ReportStatus(retVal, 100);

                GlobalLog.StaticLog.Log(ex, ex.Message, CommonUtilsCore.Logger.LogLevel.Error, "DownloadFIRDSFiles");
                return null;
            }
            if (retVal=="")
            {
                retVal = "Files downloaded!";
            }
            return retVal;

        }

        /// <summary>
        /// Splits the text into rows on CRLF or LF and into cells on commas, removing every double
        /// quote. A cell containing a comma or "~" is split wrongly, and a trailing newline adds a
        /// last row with one empty cell. Null input throws inside the try, is logged, and returns
        /// null.
        /// </summary>
        public List<List<string>> GetFIRDSFileCSVList(string content)
        {
            try
            {
                // CRLF is replaced first so the pair yields one row break, not two.
                content = content.Replace("\r\n", "~");
                content = content.Replace("\n", "~");
                var rows = content.Split('~');
                List<List<string>> retList = new List<List<string>>();

                foreach (var row in rows)
                {
                    string[] arr = row.Split(',');
                    for (int i = 0; i < arr.Length; i++)
                    {
                        arr[i] = arr[i].Replace("\"", "");
                    }

                    retList.Add(arr.ToList());
                }

                return retList;
            }
            catch (Exception ex)
            {
                GlobalLog.StaticLog.Log(ex, ex.Message, CommonUtilsCore.Logger.LogLevel.Error, "GetFIRDSFileCSVList");
                return null;
            }
        }

        /// <summary>
        /// Maps CSV rows to FIRDSFileInfo by header name, filling every property except _root_.
        /// Rows with fewer than two cells are skipped, as is the header row, whose download_link
        /// cell holds its own name. With no download_link header the result is empty. A missing
        /// other header makes FindIndex return -1, and the indexer then throws to the caller.
        /// </summary>
        public List<FIRDSFileInfo> GetCSVFileListFromFIRDS(string CSVContent)
        {
            List<List<string>> targetCSV = GetFIRDSFileCSVList(CSVContent);

            if (targetCSV == null || targetCSV.Count < 1)
            {
                return null;
            }

            var CSVHead = targetCSV[0];
            List<FIRDSFileInfo> retList = new List<FIRDSFileInfo>();

            foreach (var row in targetCSV)
            {
                FIRDSFileInfo fileItem = new FIRDSFileInfo();
                if (row.Count > 1)
                {
                    if (CSVHead.FindIndex(s => s.Equals("download_link")) >= 0)
                    {
                        if (row[CSVHead.FindIndex(s => s.Equals("download_link"))] != "download_link")
                        {
                            fileItem.download_link = row[CSVHead.FindIndex(s => s.Equals("download_link"))];
                            fileItem._version_ = row[CSVHead.FindIndex(s => s.Equals("_version_"))];
                            fileItem.file_name = row[CSVHead.FindIndex(s => s.Equals("file_name"))];
                            fileItem.file_type = row[CSVHead.FindIndex(s => s.Equals("file_type"))];
                            fileItem.published_instrument_file_id = row[CSVHead.FindIndex(s => s.Equals("published_instrument_file_id"))];
                            fileItem.publication_date = row[CSVHead.FindIndex(s => s.Equals("publication_date"))];
                            fileItem.id = row[CSVHead.FindIndex(s => s.Equals("id"))];
                            fileItem.timestamp = row[CSVHead.FindIndex(s => s.Equals("timestamp"))];
                            retList.Add(fileItem);
                        }
                    }
                }
            }

            return retList;
        }

        /// <summary>
        /// Downloads each URL into ZIPPath under the URL's file name, extracts it into XMLPath, and
        /// optionally deletes the zip. An ordinary error adds a line to the result and moves to the
        /// next URL. An interrupt or cancel stops the loop, returning its message or rethrowing
        /// when cancellation is pending.
        /// </summary>
        private string DownloadAndUnzipFiles(List<string> downloadFiles, bool deleteZipFiles)
        {
            string retVal = "";
            int i = 0;
            int n = downloadFiles.Count;
            foreach (var url in downloadFiles)
            {
                i = i + 1;
                try
                {
                    Decimal percent = ((Decimal)i / (Decimal)n) * 1000/10;
                    if (_backgroundWorker.CancellationPending)
                    {
                        throw new TaskCanceledException();
                    }
                    _firdsEventHandler.ReportStatus("Download file " + url, (int)percent);
                    string zipFile = Path.Combine(ZIPPath, Path.GetFileName(url));

                    if (!File.Exists(Path.GetDirectoryName(zipFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(zipFile));
                    }

                    retVal = webFileRep.WebGetFile(url, zipFile);
                    _firdsEventHandler.ReportStatus("Unzip file " + zipFile, (int)percent);
                    // This overload throws IOException when an extracted file already exists in
                    // XMLPath, which the general catch records for that URL.
                    ZipFile.ExtractToDirectory(zipFile, XMLPath);
                    if (deleteZipFiles)
                    {
                        File.Delete(zipFile);
                    }
                }
                catch (System.Threading.ThreadInterruptedException ex)
                {
                    retVal = string.Format("Operation Interrupted!");
                    if (_backgroundWorker.CancellationPending)
                    {
                        throw new TaskCanceledException();
                    }
                    _firdsEventHandler.ReportStatus(retVal, 100);

                    return retVal;
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    retVal = string.Format("Operation Cancelled!");

                    if (_backgroundWorker.CancellationPending)
                    {
                        throw new TaskCanceledException();
                    }
                    _firdsEventHandler.ReportStatus(retVal, 100);
                    return retVal;
                }
                catch (Exception ex)
                {
                    // Each failing file adds one line, and the loop goes on to the next URL.
                    retVal = retVal + ex.Message + Environment.NewLine;
                }
            }
            return retVal;
        }
    }

    /// <summary>
    /// One shredded reference-data record; the dates and the price multiplier are parsed from the
    /// reader's text values.
    /// </summary>
    public class FIRDSInstrument
    {
        public string ISIN { get; set; }
        public string FullName { get; set; }
        public string ShortName { get; set; }
        public string CFICode { get; set; }
        public string CurrencyCode { get; set; }
        public string CountryCode { get; set; }
        public string Issuer { get; set; }
        public string ExchangeCode { get; set; }
        public DateTime OpenDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public Double NumberInContract { get; set; }
    }

    /// <summary>
    /// Property names equal the CSV column headers they are read from.
    /// </summary>
    public class FIRDSFileInfo
    {
        public string download_link { get; set; }
        public string _version_ { get; set; }
        public string file_name { get; set; }
        public string file_type { get; set; }
        public string published_instrument_file_id { get; set; }
        public string _root_ { get; set; }
        public string publication_date { get; set; }
        public string id { get; set; }
        public string timestamp { get; set; }
    }

    

    /// <summary>
    /// Relays status text and a 0–100 percentage to subscribers; ReportStatus does nothing when
    /// none are attached.
    /// </summary>
    public class FIRDSEventHandler
    {
        public event FIRDSEventDelegate FIRDSStatus;

        public void ReportStatus(string status, int percent)
        {
            FIRDSStatus?.Invoke(this, new FIRDSArgs(status, percent));
        }

        public delegate void FIRDSEventDelegate(object sender, FIRDSArgs e);

        public class FIRDSArgs : EventArgs
        {
            public string Status { get; set; }
            public int Percent { get; set; }

            public FIRDSArgs(string status, int percent)
            {
                this.Status = status;
                this.Percent = percent;
            }
        }
    }
}
