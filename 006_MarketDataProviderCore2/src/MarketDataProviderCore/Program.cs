/*
 * Runs one historic-price update session from the command line. Main sets up a file log and
 * requires appsettings.json beside the entry assembly. It then reads start parameters from the
 * arguments and makes sure a database connection exists, setting one up through DatabaseHandler if
 * needed. With a connection, each enabled provider repository updates historic prices in turn, and
 * XML files can be written afterwards. Any exception is logged and printed, not rethrown.
 * ProgressEventArgs carries a status text with progress counts.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CommonUtilsCore;
using static CommonUtilsCore.Logger;
using DatabaseDefinitionCore;
using DBConnectionCore;
using RestSharp;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Reflection;

namespace MarketDataProviderCore
{
    public static class Program
    {

        public static event LoggerUtils.ConsoleWriter WriteConsole;

        /// <summary>
        /// Passing -1 to AttachConsole selects the parent process's console rather than a specific
        /// process id.
        /// </summary>
        private const Int32 ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        private static extern Boolean AttachConsole(Int32 dwProcessId);

        /// <summary>
        /// Built once in Main from appsettings.json before any repository is created. Being public
        /// and static, other code can read settings from it.
        /// </summary>
        public static IConfiguration Configuration;

        /// <summary>
        /// Created in Main, then used to read the start parameters from args and, at the end, to
        /// write the XML files.
        /// </summary>
        public static CommonMarketDataRepository commonMarketDataRep;

        /// <summary>
        /// Rep to all market data. Will be one of this: <br></br>
        /// - MillistreamMarketDataRepository <br></br>
        /// - YahooMarketDataRepository <br></br>
        /// - RapidAPIMarketDataRepository <br></br>
        /// </summary>
        static IMarketDataRepository marketDataRep;

        public static void Main(string[] args)
        {

            try
            {
                bool showDebugInfo = false;

                System.Console.WriteLine("GlobalLog.StaticLog = new Logger();");

                GlobalLog.StaticLog = new Logger();

                // The log file goes in the base directory.
                GlobalLog.StaticLog.LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HistoricPriceLog.txt");

                // Arguments are joined with spaces, so { "/debug", "x" } becomes "/debug x". The
                // text "no arguments" is only for the log line; args itself is left unchanged.
                string argVal = string.Join(" ", args);
                if (argVal == "")
                    argVal = "no arguments";

                // The test is a case-insensitive substring check, so "/Debug" or any argument
                // containing "/DEBUG" turns on the extra console trace.
                if (argVal.ToUpper().Contains("/DEBUG"))
                    showDebugInfo = true;

                GlobalLog.StaticLog.Log("Program started with arguments : " + argVal, LogLevel.Info, "Main");

                if (showDebugInfo)
                    System.Console.WriteLine("var builder = ...");
                if (showDebugInfo)
                    System.Console.WriteLine("Path.GetDirectoryName(Assembly.GetEntryAssembly().Location=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                // The path comes from the entry assembly's folder, not the working directory. A
                // missing file is reported to the log and the console, and the
                // FileNotFoundException is then caught by the outer catch, ending the run.
                string appSettingsFile = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/appsettings.json";
                if (!File.Exists(appSettingsFile))
                {
                    GlobalLog.StaticLog.Log("Can't find file " + appSettingsFile, LogLevel.Error, "Main");
                    System.Console.WriteLine("Can't find file " + appSettingsFile);
                    throw new FileNotFoundException(appSettingsFile);
                }

                // The base path is the same folder checked above, so AddJsonFile resolves to the
                // file already confirmed to exist.
                var builder = new ConfigurationBuilder()
                .SetBasePath(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location))
                .AddJsonFile("appsettings.json");
                if (showDebugInfo)
                    System.Console.WriteLine("Configuration = builder.Build();");
                Configuration = builder.Build();
                if (showDebugInfo)
                    System.Console.WriteLine("commonMarketDataRep = new CommonMarketDataRepository();");
                commonMarketDataRep = new CommonMarketDataRepository();

                // Attaches to the console of the parent process, if there is one (kernel32, so
                // Windows only). The return value is ignored, so a failure here does not stop the run.
                if (OperatingSystem.IsWindows())
                    AttachConsole(ATTACH_PARENT_PROCESS);
                if (showDebugInfo)
                    System.Console.WriteLine("StartParameters.SymbolCriteria = \"\";");
                // Reset to empty before the start parameters are read from args.
                StartParameters.SymbolCriteria = "";

                // Must run before the Use* flags, WriteXMLFiles, RunSilent and GarrofenPath are
                // read below.
                commonMarketDataRep.InitializeStartParameters(args);

                if (showDebugInfo)
                    System.Console.WriteLine("bool baseOK = (Databases.ServiceBase != null && Databases.ServiceBase.HasConnection);");
                // True only when ServiceBase exists and already reports a connection. Otherwise
                // the database is set up from start parameters and the result of
                // InitializeDatabase decides the run.
                bool baseOK = DatabaseHandler.Databases.ServiceBase != null && DatabaseHandler.Databases.ServiceBase.HasConnection;
                if (!baseOK)
                {
                    if (showDebugInfo)
                        System.Console.WriteLine("Into if (!baseOK)");
                    // With no command-line arguments, StartParameters.GarrofenPath becomes the
                    // single argument for the database start parameters. It is read after
                    // InitializeStartParameters has run.
                    if (args == null || args.Length == 0) { 
                        args = new string[1];
                        args[0] = StartParameters.GarrofenPath;
                    }

                    DatabaseHandler.GetStartParameters(args);
                    System.Console.WriteLine("baseOK = DatabaseHandler.InitializeDatabase(args);");
                    baseOK = DatabaseHandler.InitializeDatabase(args);
                }

                bool HasRunUpdate;

                if (baseOK)
                {
                    if (showDebugInfo)
                        System.Console.WriteLine("Into if (baseOK)");



                    // Providers run in a fixed order: Millistream, Yahoo, RapidAPI. Only the first
                    // enabled one is passed true. With only Yahoo and RapidAPI enabled, Yahoo gets
                    // true and RapidAPI gets false. Each enabled provider replaces marketDataRep,
                    // so it ends up holding the last one.
                    HasRunUpdate = false;

                    if (StartParameters.UseMillistream)
                    {
                        marketDataRep = new MillistreamMarketDataRepository();
                        marketDataRep.UpdateHistoricPrice(!HasRunUpdate);
                        HasRunUpdate = true;
                    }

                    if (StartParameters.UseYahoo)
                    {
                        marketDataRep = new YahooMarketDataRepository();
                        marketDataRep.UpdateHistoricPrice(!HasRunUpdate);
                        HasRunUpdate = true;
                    }

                    if (StartParameters.UseRapidAPI)
                    {
                        marketDataRep = new RapidAPIMarketDataRepository();
                        marketDataRep.UpdateHistoricPrice(!HasRunUpdate);
                        HasRunUpdate = true;
                    }

                    // Runs after every enabled provider has finished its update.
                    if (StartParameters.WriteXMLFiles)
                    {
                        commonMarketDataRep.CreateXMLFiles();
                    }

                    // The prompt is written even in silent mode; only the wait for a key is
                    // skipped. An exception while waiting is logged and swallowed, so Main still
                    // ends normally.
                    try
                    {
                        Console.Write("Press a key to exit!");
                        if (!StartParameters.RunSilent) {
                            Console.Read();
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalLog.StaticLog.Log(ex, ex.Message, CommonUtilsCore.Logger.LogLevel.Error, "UpdateHistoricPrice");
                    }
                }
                else
                {
                    // With no database connection, no update runs. The collected log text is only
                    // shown when debug output is on.
                    string logTxt = GlobalLog.StaticLog.GetLog();
                    if (showDebugInfo)
                        System.Console.WriteLine("logTxt : " + logTxt);
                    return;
                }
             }
            catch(Exception ex)
            {
                // Logs the exception and prints its message, its inner exception's message (empty
                // when there is none) and its stack trace. Main then returns normally.
                GlobalLog.StaticLog.Log(ex, ex.Message, CommonUtilsCore.Logger.LogLevel.Error, "UpdateHistoricPrice");
                System.Console.WriteLine("ex.Message : " + ex.Message + Environment.NewLine + "ex.Message : " + ex.InnerException?.Message + Environment.NewLine + "Stack trace : " + ex.StackTrace.ToString());
            }
        }
    }

    /// <summary>
    /// Holds a status text plus a maximum and a current value, from which a completion fraction is
    /// derived on read.
    /// </summary>
    public class ProgressEventArgs
    {
        public ProgressEventArgs(string status)
        {
            Status = status;
        }
        public string Status { get; set; }
        public int ProgressMax { get; set; }
        public int ProgressValue { get; set; }
        /// <summary>
        /// Backing field for ProgressPercent; it holds whatever the getter last computed.
        /// </summary>
        decimal progressPercent;
        public decimal ProgressPercent
        {
            get
            {
                // Divides as decimal, so 3 of 4 gives 0.75, a fraction and not a percent. While
                // ProgressMax is 0 it gives 0. The getter always recomputes, so a value set
                // through the setter is overwritten on the next read.
                progressPercent = ProgressMax == 0 ? 0 : (decimal)ProgressValue / ProgressMax;
                return progressPercent;
            }
            set { progressPercent = value; }
        }

    }
}
