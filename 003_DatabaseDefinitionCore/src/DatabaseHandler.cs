/*
 * Starts up the application's database layer from command-line arguments and a settings file, and
 * keeps everything in static state. InitializeDatabase runs the steps in a fixed order. First,
 * GetStartParameters fills StartParameters, including the application folder. Next,
 * GetSettingsFromFile uses that folder to read SQLINFO.SYS into SQLInfo and to set IsSQLServer and
 * InvestorJoinPath. Default report settings are built after that. It then probes a provider on the
 * Service database, stores the working one in SQLInfo.Provider, and opens one DataConnector per
 * database through GetDCInfo, which builds connection details from SQLInfo. Connection strings of
 * the open connections go to ConnectionStringDictionary, and AllowedModules flags are set for each
 * connected database and for module folders found under the application folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using CommonUtilsCore;
using static CommonUtilsCore.Logger;
using static CommonUtilsCore.GlobalLog;
using DBConnectionCore;
using DBUpdateCore;

namespace DatabaseDefinitionCore
{
    public static class DatabaseHandler
    {
        /// <summary>
        /// Folder that GetSettingsFromFile resolved as the application path; GetDCInfo copies it
        /// into every connection info as AccessPath.
        /// </summary>
        public static string InvestorJoinPath;
        /// <summary>
        /// True only when SQLINFO.SYS exists in the application folder; GetDCInfo fills server,
        /// prefix and provider only when it is set.
        /// </summary>
        public static bool IsSQLServer;

        /// <summary>
        /// When true, GetDCInfo uses the trimmed prefix itself as the database name with an empty
        /// prefix, and InitializeDatabase passes an empty name; InitializeDatabase sets it false
        /// before connecting.
        /// </summary>
        public static bool TotalOnly;

        /// <summary>
        /// Handed unchanged to every DataConnector constructor here; each connector then gets its
        /// own SQLParser assigned right after construction.
        /// </summary>
        public static ISQLParser DefaultSQLParser;
        /// <summary>
        /// Stays null until SetDefaultReportSettings runs, so GetDefaultReportSettings returns null
        /// before InitializeDatabase reaches that step.
        /// </summary>
        public static IReportSettings DefaultReportSettings = null;

        /// <summary>
        /// One connector per database; each call to InitializeDatabase replaces all of them.
        /// </summary>
        public static class Databases
        {
            public static DataConnector TotalBase;
            public static DataConnector ServiceBase;
            public static DataConnector HistoryBase;
            public static DataConnector LedgerBase;

            public static DataConnector FundBase;
        }

        /// <summary>
        /// Returns false when argument parsing throws or the settings file is missing or
        /// unreadable, but throws when the Service database can't be reached with either provider,
        /// so callers must handle both outcomes. Returns true once all connectors are built; a
        /// connector whose connection did not open is still assigned, and only its connection
        /// string is left out of ConnectionStringDictionary.
        /// </summary>
        public static bool InitializeDatabase(string[] args)
        {
            // Maps database name to connection string, only for connections found open; published
            // at the end as ConnectionStringDictionary.
            Dictionary<string, string> dicTest = new Dictionary<string, string>();

            IDatabaseConnectionInfo dci;
            string strMessage = "";

            StaticLog.Log("GetStartParameters(args)", LogLevel.Full, "InitializeDatabase");
            try
            {
                // Without arguments StartParameters.ApplicationPath is left as it is, so
                // GetSettingsFromFile falls back to the assembly folder when it is empty.
                if (args != null && args.Length > 0)
                {
                    GetStartParameters(args);
                }
            }
            catch (Exception ex)
            {
                StaticLog.Log("GetStartParameters(args) failed : " + ex.Message, LogLevel.Minimal, "InitializeDatabase");
                return false;
            }

            StaticLog.Log("GetSettingsFromFile()", LogLevel.Full, "InitializeDatabase");
            strMessage = "";
            try
            {
                strMessage = GetSettingsFromFile();
            }
            catch (Exception ex)
            {
                StaticLog.Log("GetSettingsFromFile() failed : " + ex.Message, LogLevel.Minimal, "InitializeDatabase");
                strMessage = ex.Message;
                return false;
            }

            // A non-empty message means SQLINFO.SYS was not found; no connection is attempted
            // then.
            if (strMessage != "")
            {
                return false;
            }

            try
            {
                SetDefaultReportSettings();
                TotalOnly = false;
                // The first connector is a probe on the Service database with no explicit
                // provider, so GetDCInfo picks SQLInfo.Provider, or MSOLEDBSQL when that is empty.
                dci = GetDCInfo(SQLInfo.ServerName, TotalOnly ? "" : "Service", false, false);
                StaticLog.Log("GetDCInfo(..) : Database Provider=" + dci.DatabaseProvider + ", Server Name=" + dci.ServerName + ", Database Prefix=" + dci.DatabasePrefix, LogLevel.Full, "InitializeDatabase");
                Databases.ServiceBase = new DataConnector(dci, DefaultSQLParser, ref StaticLog);
                if ((Databases.ServiceBase.ErrorMessage ?? "") != "")
                {
                    // Retries with the SQLOLEDB provider when the first attempt reports an error;
                    // a second error aborts initialization through the catch below.
                    dci.DatabaseProvider = "SQLOLEDB";
                    Databases.ServiceBase = new DataConnector(dci, DefaultSQLParser, ref StaticLog);
                    if ((Databases.ServiceBase.ErrorMessage ?? "") != "")
                    {
                        strMessage = "Can't find a proper installed SQL Server provider for databases!";
                        StaticLog.Log(strMessage, LogLevel.Minimal, "InitializeDatabase");
                        throw new Exception(Databases.ServiceBase.ErrorMessage + " " + strMessage);
                    }
                }

                // Storing the working provider here is what makes every later GetDCInfo call use
                // it, because GetDCInfo prefers SQLInfo.Provider over its provider argument when
                // IsSQLServer is true. Example: the first attempt fails and SQLOLEDB succeeds, so
                // all five databases then connect with SQLOLEDB.
                SQLInfo.Provider = dci.DatabaseProvider;

                int TotalActive = 1;
                if (TotalActive == 0 && !Directory.Exists(StartParameters.ApplicationPath + Path.DirectorySeparatorChar + "Total"))
                {
                }
                else
                {
                    // The name argument becomes DatabaseName in GetDCInfo; the provider argument
                    // is overridden there by SQLInfo.Provider, which now holds the probed
                    // provider.
                    Databases.TotalBase = new DataConnector(GetDCInfo(SQLInfo.ServerName, TotalOnly ? "" : "Total", false, false, dci.DatabaseProvider), DefaultSQLParser, ref StaticLog);
                    Databases.TotalBase.SQLParse = new SQLParser(Databases.TotalBase);
                    // Module flags are set whether or not the connection opened; only the
                    // dictionary entry depends on the open state.
                    AllowedModules.Total = true;
                    AllowedModules.Index = true;
                    // A null Connection makes the ?. comparison false, so no entry is added for
                    // it.
                    if (Databases.TotalBase.Connection?.State == System.Data.ConnectionState.Open)
                    {
                        dicTest.Add("Total", Databases.TotalBase.Connection.ConnectionString);
                    };
                }

                int ServiceActive = 1;
                if (ServiceActive == 0 && !Directory.Exists(StartParameters.ApplicationPath + Path.DirectorySeparatorChar + "Service"))
                {
                }
                else
                {
                    // Replaces the probe connector with a new one that also gets its own
                    // SQLParser.
                    Databases.ServiceBase = new DataConnector(GetDCInfo(SQLInfo.ServerName, TotalOnly ? "" : "Service", false, false, dci.DatabaseProvider), DefaultSQLParser, ref StaticLog);
                    Databases.ServiceBase.SQLParse = new SQLParser(Databases.ServiceBase);
                    AllowedModules.Service = true;
                    if (Databases.ServiceBase.Connection?.State == System.Data.ConnectionState.Open)
                    {
                        dicTest.Add("Service", Databases.ServiceBase.Connection.ConnectionString);
                    };
                }

                int HistoryActive = 1;
                if (HistoryActive == 0 && !Directory.Exists(StartParameters.ApplicationPath + Path.DirectorySeparatorChar + "Service"))
                {
                }
                else
                {
                    // Same sequence as for Total and Service: build, attach a parser, set the
                    // module flag, and record the string if open.
                    Databases.HistoryBase = new DataConnector(GetDCInfo(SQLInfo.ServerName, TotalOnly ? "" : "History", false, false, dci.DatabaseProvider), DefaultSQLParser, ref StaticLog);
                    Databases.HistoryBase.SQLParse = new SQLParser(Databases.HistoryBase);
                    AllowedModules.History = true;
                    if (Databases.HistoryBase.Connection?.State == System.Data.ConnectionState.Open)
                    {
                        dicTest.Add("History", Databases.HistoryBase.Connection.ConnectionString);
                    };
                }

                int LedgerBaseActive = 1;
                if (LedgerBaseActive == 0 && !Directory.Exists(StartParameters.ApplicationPath + Path.DirectorySeparatorChar + "Ledger"))
                {
                }
                else
                {
                    Databases.LedgerBase = new DataConnector(GetDCInfo(SQLInfo.ServerName, TotalOnly ? "" : "Ledger", false, false, dci.DatabaseProvider), DefaultSQLParser, ref StaticLog);
                    Databases.LedgerBase.SQLParse = new SQLParser(Databases.LedgerBase);
                    AllowedModules.Ledger = true;
                    if (Databases.LedgerBase.Connection?.State == System.Data.ConnectionState.Open)
                    {
                        dicTest.Add("Ledger", Databases.LedgerBase.Connection.ConnectionString);
                    };
                }


                int FundActive = 1;
                if (FundActive == 0 && !Directory.Exists(StartParameters.ApplicationPath + Path.DirectorySeparatorChar + "Fund"))
                {
                }
                else
                {
                    // Fund is the last database opened; AllowedModules.Fund is set even if this
                    // connection did not open.
                    Databases.FundBase = new DataConnector(GetDCInfo(SQLInfo.ServerName, TotalOnly ? "" : "Fund", false, false, dci.DatabaseProvider), DefaultSQLParser, ref StaticLog);
                    Databases.FundBase.SQLParse = new SQLParser(Databases.FundBase);
                    AllowedModules.Fund = true;
                    if (Databases.FundBase.Connection?.State == System.Data.ConnectionState.Open)
                    {
                        dicTest.Add("Fund", Databases.FundBase.Connection.ConnectionString);
                    };
                }



                // Replaces the whole dictionary, so entries from an earlier call are dropped.
                ConnectionStringDictionary = dicTest;

                // Reads the UseReplicatedData option through the Service connector; a null value
                // becomes an empty string before ParseBool. Only when that parse gives false are
                // the Stocks, Bonds, Derivat and Money modules enabled, each one only if a folder
                // with that name exists under the application path.
                if (Parse.ParseBool(Databases.ServiceBase.FinnFeltVerdi("Options", "", "UseReplicatedData")?.ToString() ?? "") == false)
                {
                    if (Directory.Exists(StartParameters.ApplicationPath + Path.DirectorySeparatorChar + "Stocks"))
                    {
                        AllowedModules.Stocks = true;
                        // Stocks also enables Index, as Total does above.
                        AllowedModules.Index = true;
                    }

                    if (Directory.Exists(StartParameters.ApplicationPath + Path.DirectorySeparatorChar + "Bonds"))
                    {
                        AllowedModules.Bonds = true;
                    }


                    if (Directory.Exists(StartParameters.ApplicationPath + Path.DirectorySeparatorChar + "Derivat"))
                    {
                        AllowedModules.Derivat = true;
                    }

                    if (Directory.Exists(StartParameters.ApplicationPath + Path.DirectorySeparatorChar + "Money"))
                    {
                        AllowedModules.Money = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry adds the server and the prefix on separate lines after the error
                // text.
                string msg = string.Format("{0}{1}Server : {2}{3}Database : {4}{5}", ex.Message, Environment.NewLine, SQLInfo.ServerName, Environment.NewLine, SQLInfo.SQLPrefix, Environment.NewLine);

                StaticLog.Log(msg, LogLevel.Minimal, "InitializeDatabase");
                // The thrown exception carries the caught message and the caught exception's own
                // inner exception, not the caught exception itself.
                throw new Exception(ex.Message ?? "", ex.InnerException);
            }

            return true;
        }

        /// <summary>
        /// Builds connection details for one database. The result's IsSQLServer is the negation of
        /// connectAccess. The provider argument is applied first, but when the static IsSQLServer
        /// is true it is overwritten by SQLInfo.Provider, or by MSOLEDBSQL when that is empty. The
        /// argument therefore only takes effect when IsSQLServer is false.
        /// </summary>
        private static IDatabaseConnectionInfo GetDCInfo(string sqlServer, string databaseName,
                                              bool connectAccess, bool thrustedConnection, string provider = "")
        {
            DatabaseConnectionInfo dci = new DatabaseConnectionInfo();
            dci.IsSQLServer = !connectAccess;
            dci.IsTrustedConnection = thrustedConnection;
            if (provider != "")
            {
                dci.DatabaseProvider = provider;
            }

            if (IsSQLServer)
            {
                dci.ServerName = SQLInfo.ServerName;
                dci.DatabasePrefix = SQLInfo.SQLPrefix;
                dci.DatabaseName = databaseName;

                if ((SQLInfo.Provider ?? "") != "")
                {
                    dci.DatabaseProvider = SQLInfo.Provider;
                }
                else
                {
                    dci.DatabaseProvider = "MSOLEDBSQL";
                }

                if (TotalOnly)
                {
                    // In TotalOnly mode the prefix itself names a single database. A prefix of
                    // "Acme " (with the trailing space GetSettingsFromFile adds) becomes database
                    // "Acme" with an empty prefix.
                    dci.DatabaseName = SQLInfo.SQLPrefix.Trim();
                    dci.DatabasePrefix = "";
                }
            }

            // Set for both Access and SQL Server connections.
            dci.AccessPath = InvestorJoinPath;

            // Credentials depend only on connectAccess; the trusted-connection flag does not
            // change them.
            if (connectAccess)
            {
                dci.User = "Admin";
                dci.Password = "";
            }
            else
            {
                dci.User = "dbuser";
                dci.Password = "<DB_PASSWORD>";
            }

            return dci;
        }

        /// <summary>
        /// Resolves the application folder, then reads SQLINFO.SYS from it into SQLInfo. Returns an
        /// empty string on success and a message when the file is missing; InitializeDatabase
        /// treats any non-empty result as failure. IsSQLServer and InvestorJoinPath are set in both
        /// cases.
        /// </summary>
        public static string GetSettingsFromFile()
        {
            string filePath;
            string currentLine;
            string strPath = "";

            List<string> sqlInfoLines = new List<string>();

            if (string.IsNullOrEmpty(StartParameters.ApplicationPath))
            {
                // With no folder from the arguments, it starts from the folder of the executing
                // assembly.
                strPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                StaticLog.Log("GetSettingsFromFile()", "Program startup directory : " + strPath, LogLevel.Full, "GetSettingsFromFile");

                // When the settings file isn't beside the assembly, it steps up one level by
                // removing a known program folder name, or otherwise the last path segment.
                if (!File.Exists(strPath + Path.DirectorySeparatorChar + "SQLINFO.SYS"))
                {
                    if (strPath.EndsWith("InvestorJoinMain"))
                    {
                        // 17 is the 16 characters of InvestorJoinMain plus the separator before
                        // it. For C:\Apps\InvestorJoinMain (24 characters) the length passed is 7,
                        // the length of C:\Apps.
                        strPath = Parse.Left(strPath, strPath.Length - 17);
                    }
                    else if (strPath.EndsWith("MarketDataProvider"))
                    {
                        strPath = Parse.Left(strPath, strPath.Length - 19);
                    }
                    else if (strPath.EndsWith("InvestorJoin"))
                    {
                        strPath = Parse.Left(strPath, strPath.Length - 13);
                    }
                    else if (strPath.EndsWith("InvestorJoinMain\\"))
                    {
                        // The forms ending in a backslash remove one more character for the
                        // trailing separator.
                        strPath = Parse.Left(strPath, strPath.Length - 18);
                    }
                    else if (strPath.EndsWith("MarketDataProvider\\"))
                    {
                        strPath = Parse.Left(strPath, strPath.Length - 20);
                    }
                    else if (strPath.EndsWith("InvestorJoin\\"))
                    {
                        strPath = Parse.Left(strPath, strPath.Length - 14);
                    }
                    else
                    {
                        // The fallback passes the index of the last backslash, so the final folder
                        // is dropped whatever its name.
                        strPath = Parse.Left(strPath, strPath.LastIndexOf("\\"));
                    }
                }
                // Stored so that later calls and the module folder checks in InitializeDatabase
                // use the same folder.
                StartParameters.ApplicationPath = strPath;
            }
            else
            {
                strPath = StartParameters.ApplicationPath;
            }

            StaticLog.Log("GetSettingsFromFile()", "Application startup directory : " + strPath, LogLevel.Full, "GetSettingsFromFile");

            bool sqlInfoBracket = false;

            // Set before the file check, so it holds the folder even when SQLINFO.SYS is missing.
            InvestorJoinPath = strPath;

            if (File.Exists(strPath + Path.DirectorySeparatorChar + "SQLINFO.SYS"))
            {
                filePath = strPath + Path.DirectorySeparatorChar + "SQLINFO.SYS";
                string msg = "SQLINFO.SYS file found in the Application path " + strPath;
                StaticLog.Log("GetSettingsFromFile()", msg, LogLevel.Full, "GetSettingsFromFile");
                IsSQLServer = true;
            }
            else
            {
                filePath = "";
                string msg = "No SQLINFO.SYS file found in the Application path " + strPath;
                StaticLog.Log("GetSettingsFromFile()", msg, LogLevel.Minimal, "GetSettingsFromFile");
                IsSQLServer = false;
                // This early return leaves SQLInfo unchanged.
                return msg;
            }

            StreamReader sr = new StreamReader(filePath);
            // All lines are kept; a line that is exactly [SQLINFO], anywhere in the file, switches
            // parsing from positional to key=value form.
            while ((currentLine = sr.ReadLine()) != null)
            {
                sqlInfoLines.Add(currentLine);

                if (currentLine == "[SQLINFO]")
                {
                    sqlInfoBracket = true;
                }
            }

            sr.Close();

            if (sqlInfoBracket == false)
            {
                // Positional form: line one is the server, line two the prefix, and an optional
                // line three the provider. A file with fewer than two lines sets nothing.
                if (sqlInfoLines.Count >= 2)
                {
                    SQLInfo.ServerName = sqlInfoLines[0];
                    SQLInfo.SQLPrefix = sqlInfoLines[1];

                    if (sqlInfoLines.Count >= 3)
                    {
                        SQLInfo.Provider = sqlInfoLines[2];
                    }
                }
            }
            else
            {
                // Each line is tested against every key by prefix, so a later line with the same
                // key overwrites an earlier one. ExternalPrefix does not start with Prefix, so
                // those two keys don't clash.
                foreach (string str in sqlInfoLines)
                {
                    if (str.StartsWith("Server"))
                    {
                        SQLInfo.ServerName = GetSettingValue(str);
                    }

                    if (str.StartsWith("Prefix"))
                    {
                        SQLInfo.SQLPrefix = GetSettingValue(str);
                    }

                    if (str.StartsWith("Provider"))
                    {
                        SQLInfo.Provider = GetSettingValue(str);
                    }

                    if (str.StartsWith("ExternalPrefix"))
                    {
                        SQLInfo.ExternalPrefix = GetSettingValue(str);
                    }

                    if (str.StartsWith("ExternalTables"))
                    {
                        SQLInfo.ExternalTables = GetSettingValue(str);
                    }

                    if (str.StartsWith("ExternalDealsTables"))
                    {
                        SQLInfo.ExternalDealsTables = GetSettingValue(str);
                    }

                    if (str.StartsWith("ProBrokerDatabase"))
                    {
                        SQLInfo.ProBrokerDatabase = GetSettingValue(str);
                    }

                    if (str.StartsWith("ProInvestDatabase"))
                    {
                        SQLInfo.ProInvestDatabase = GetSettingValue(str);
                    }

                    if (str.StartsWith("CreateViews"))
                    {
                        // Only the exact value 1 counts as true; any other text, including "true",
                        // gives false.
                        SQLInfo.CreateViews = GetSettingValue(str) == "1";
                    }

                    if (str.StartsWith("ExternalSchema"))
                    {
                        SQLInfo.ExternalSchema = GetSettingValue(str);
                    }

                    if (str.StartsWith("IsOracle"))
                    {
                        SQLInfo.IsOracle = GetSettingValue(str) == "1";
                    }

                    if (str.StartsWith("Collation"))
                    {
                        SQLInfo.Collation = GetSettingValue(str);
                    }
                }
            }

            // A prefix not ending in an underscore gets a trailing space: "Acme" becomes "Acme ",
            // while "Acme_" stays as it is. TotalOnly mode in GetDCInfo trims this space off
            // again.
            if (Parse.Right(SQLInfo.SQLPrefix, 1) != "_")
            {
                SQLInfo.SQLPrefix = SQLInfo.SQLPrefix + " ";
            }

            return "";
        }

        /// <summary>
        /// Returns the text after the first equals sign, cut to 255 characters. With no equals
        /// sign, IndexOf gives -1, so the whole line is returned.
        /// </summary>
        private static string GetSettingValue(string line)
        {
            string value = line.Substring(line.IndexOf("=") + 1);
            return value.Length > 255 ? value.Substring(0, 255) : value;
        }

        /// <summary>
        /// Sets ApplicationPath from the base directory with a known program folder name stripped,
        /// then walks the arguments. A path-like argument replaces ApplicationPath; any other
        /// argument is read as /Name=Value and matched against the known names regardless of case.
        /// Unknown names are ignored, and the flag names Repair, Print, Debug and Silent ignore
        /// their value.
        /// </summary>
        public static void GetStartParameters(string[] args)
        {
            List<string> parameterNames = new string[] { "Repair", "StartReport", "Print", "Debug", "Silent", "Investor",
                                                        "Portfolio", "StartDate", "EndDate", "StartExport", "JobID", "PrinterName" }.ToList();
            string p;
            string paramName;
            int c1 = 0, c2 = 0;

            StartParameters.ApplicationPath = AppDomain.CurrentDomain.BaseDirectory;
            // 19 is the length of MarketDataProvider with its trailing backslash; Parse.LeftBut is
            // given the same count as the suffix that was compared.
            if (Parse.Right(StartParameters.ApplicationPath, 19) == "MarketDataProvider\\")
            {
                StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 19);
            }
            else if (Parse.Right(StartParameters.ApplicationPath, 18) == "MarketDataProvider")
            {
                StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 18);
            }
            else if (Parse.Right(StartParameters.ApplicationPath, 16) == "InvestorJoinMain")
            {
                StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 16);
            }
            else if (Parse.Right(StartParameters.ApplicationPath, 17) == "InvestorJoinMain\\")
            {
                StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 17);
            }
            else if (Parse.Right(StartParameters.ApplicationPath, 12) == "InvestorJoin")
            {
                StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 12);
            }
            else if (Parse.Right(StartParameters.ApplicationPath, 13) == "InvestorJoin\\")
            {
                StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 13);
            }

            string m = "StartParameters.ApplicationPath=" + StartParameters.ApplicationPath;
            StaticLog.Log(m, LogLevel.Debug, "GetStartParameters(string[] args)");

            foreach (string str in args)
            {
                if (str != "")
                {
                    // An argument counts as a path when it has no slash at all, or has a
                    // colon-backslash or a double backslash after its first character. Example:
                    // C:\Data and /C:\Data are both paths, and a bare word such as Repair is also
                    // taken as a path, not as a flag.
                    if (str.IndexOf("/") < 0 || str.IndexOf(":\\") > 0 || str.IndexOf("\\\\") > 0)
                    {
                        // A leading slash before a path is dropped.
                        if (str.Substring(0, 1) == "/")
                        {
                            StartParameters.ApplicationPath = str.Substring(1);
                        }
                        else
                        {
                            StartParameters.ApplicationPath = str;
                        }
                        // Here only the MarketDataProvider and InvestorJoinMain suffixes are
                        // stripped.
                        if (Parse.Right(StartParameters.ApplicationPath, 19) == "MarketDataProvider\\")
                        {
                            StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 19);
                        }
                        else if (Parse.Right(StartParameters.ApplicationPath, 18) == "MarketDataProvider")
                        {
                            StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 18);
                        }
                        else if (Parse.Right(StartParameters.ApplicationPath, 16) == "InvestorJoinMain")
                        {
                            StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 16);
                        }
                        else if (Parse.Right(StartParameters.ApplicationPath, 17) == "InvestorJoinMain\\")
                        {
                            StartParameters.ApplicationPath = Parse.LeftBut(StartParameters.ApplicationPath, 17);
                        }

                        m = "StartParameters.ApplicationPath=" + StartParameters.ApplicationPath;
                        StaticLog.Log(m, LogLevel.Debug, "GetStartParameters(string[] args)");
                        // Path arguments skip the name/value parsing below.
                        continue;
                    }
                }

                // c1 becomes the index just after the first slash: -1 (no slash) maps to 0, 0 maps
                // to 1, and any n above 0 maps to n + 1.
                c1 = str.IndexOf("/");
                if (c1 > 0)
                {
                    c1 = c1 + 1;
                }
                if (c1 == 0)
                {
                    c1 = 1;
                }

                if (c1 < 0)
                {
                    c1 = 0;
                }

                // c2 is the first equals sign after the name start, or the end of the string.
                // Example: /Investor=ABC gives c1 1 and c2 9, so the name is INVESTOR and the
                // value ABC; /Print gives c2 6, the name PRINT and an empty value.
                c2 = str.IndexOf("=", c1);
                if (c2 < 0)
                {
                    c2 = str.Length;
                }

                // An empty argument reaches this point with c1 0 and c2 0, so it is skipped.
                if (c2 > 0)
                {
                    paramName = str.Substring(c1, c2 - c1).ToUpper();

                    p = "";
                    if (c2 < str.Length)
                    {
                        p = str.Substring(c2 + 1);
                    }

                    // paramName is already upper-case, so this lookup only checks that the name is
                    // known; the checks below compare against upper-case literals.
                    string paramValue = parameterNames.Find(s => (s.ToUpper() == paramName.ToUpper()));
                    if (paramValue != null)
                    {
                        if (paramName == "REPAIR")
                        {
                            StartParameters.Repair = true;
                        }

                        if (paramName == "STARTREPORT")
                        {
                            StartParameters.StartReport = p;
                        }

                        if (paramName == "PRINT")
                        {
                            StartParameters.Print = true;
                        }

                        if (paramName == "DEBUG")
                        {
                            StartParameters.Debug = true;
                        }

                        if (paramName == "SILENT")
                        {
                            StartParameters.Silent = true;
                        }

                        if (paramName == "INVESTOR")
                        {
                            StartParameters.Investor = p;
                        }

                        if (paramName == "PORTFOLIO")
                        {
                            StartParameters.Portfolio = p;
                        }

                        if (paramName == "STARTDATE")
                        {
                            StartParameters.StartDate = p;
                        }

                        if (paramName == "ENDDATE")
                        {
                            StartParameters.EndDate = p;
                        }

                        if (paramName == "STARTEXPORT")
                        {
                            StartParameters.StartExport = p;
                        }

                        if (paramName == "JOBID")
                        {
                            StartParameters.JobID = p;
                        }

                        if (paramName == "PRINTERNAME")
                        {
                            StartParameters.PrinterName = p;
                        }
                    }
                }
            }

            // The final path is logged at Full level, after the Debug-level entries written along
            // the way.
            StaticLog.Log("GetStartParameters(..)", "StartParameters.ApplicationPath=" + StartParameters.ApplicationPath, LogLevel.Full, "GetStartParameters");
        }

        /// <summary>
        /// Uses NOK as base currency, a fixed early start date, today's local date with the time
        /// cut off as end date, and an empty current user.
        /// </summary>
        public static void SetDefaultReportSettings()
        {
            DefaultReportSettings = new ReportSettings();
            DefaultReportSettings.CurrentUser = "";
            DefaultReportSettings.BaseCurrency = "NOK";
            DefaultReportSettings.ReportStartDate = new DateTime(1990, 1, 1);
            DefaultReportSettings.ReportEndDate = DateTime.Now.Date;
        }

        /// <summary>
        /// Returns the shared instance itself, so a change made by one caller is seen by every
        /// later caller.
        /// </summary>
        public static IReportSettings GetDefaultReportSettings()
        {
            return DefaultReportSettings;
        }

        /// <summary>
        /// Filled by GetSettingsFromFile. ServerName, SQLPrefix and Provider feed GetDCInfo, and
        /// InitializeDatabase overwrites Provider with the provider that connected.
        /// </summary>
        public static class SQLInfo
        {
            public static string ServerName;
            public static string SQLPrefix;
            public static string Provider;
            public static string ExternalPrefix;
            public static string ExternalTables;
            public static string ExternalDealsTables;
            public static string ProBrokerDatabase;
            public static string ProInvestDatabase;
            public static bool CreateViews;
            public static string ExternalSchema;
            public static bool IsOracle;
            public static string Collation;
        }

        /// <summary>
        /// Filled by GetStartParameters; GetSettingsFromFile also sets ApplicationPath when it is
        /// still empty. Value parameters keep the raw text after the equals sign, with no date or
        /// number parsing.
        /// </summary>
        public static class StartParameters
        {
            public static string ApplicationPath;
            public static bool Repair;
            public static string StartReport;
            public static bool Print;
            public static bool Debug;
            public static bool Silent;
            public static string Investor;
            public static string Portfolio;
            public static string StartDate;
            public static string EndDate;
            public static string StartExport;
            public static string JobID;
            public static string PrinterName;
        }

        /// <summary>
        /// InitializeDatabase only ever sets these to true, never back to false.
        /// </summary>
        public static class AllowedModules
        {
            public static bool Bonds;
            public static bool Derivat;
            public static bool Forex;
            public static bool Fund;
            public static bool History;
            public static bool Index;
            public static bool Ledger;
            public static bool Money;
            public static bool Service;
            public static bool Stocks;
            public static bool Total;
        }

        /// <summary>
        /// Keys are the database names Total, Service, History, Ledger and Fund, and only for
        /// connections that were open during InitializeDatabase.
        /// </summary>
        public static Dictionary<string, string> ConnectionStringDictionary = new Dictionary<string, string>();
    }
}
