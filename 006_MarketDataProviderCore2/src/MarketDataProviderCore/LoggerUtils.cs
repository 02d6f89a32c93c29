/*
 * Echoes each log line either to the console or to WriteConsole subscribers, and keeps every line
 * in a static buffer that SaveLog writes to MarketDataLog.txt and ClearLog empties. Because the
 * buffer is static, all instances add to and save the same text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace MarketDataProviderCore
{
    public class LoggerUtils
    {

        public delegate void ConsoleWriter(LoggerUtils m, ProgressEventArgs e);
        public event ConsoleWriter WriteConsole;
        /// <summary>
        /// One args object is reused for every event, so handlers see its Status overwritten by the
        /// next line rather than receiving a fresh object.
        /// </summary>
        public ProgressEventArgs e = new ProgressEventArgs("");
        public static StringBuilder LogString = new StringBuilder();

        public LoggerUtils()
        {
        }

        public void WriteLine(string str)
        {
            if (StartParameters.IsConsoleApp)
            {
                if (!StartParameters.RunSilent)
                {
                    Console.WriteLine(str);
                }
            }
            else
            {
                e.Status = str;
                if (WriteConsole != null)
                {
                    WriteConsole(this, e);
                }
            }

            // Appended even when RunSilent suppresses console output or no handler is attached, so
            // the saved file holds every line.
            LogString.Append(str).Append(Environment.NewLine);

        }

        /// <summary>
        /// Does nothing when the log is empty. With Append false, an existing MarketDataLog.txt
        /// under GarrofenPath is replaced.
        /// </summary>
        public void SaveLog(bool Append = false)
        {
            if (LogString != null && LogString.Length > 0)
            {
                string fileName = StartParameters.GarrofenPath + "/MarketDataLog.txt";

                if (Append)
                {
                    using (StreamWriter writer = File.AppendText(fileName))
                    {
                        writer.Write(LogString.ToString());
                        writer.Close();
                        writer.Dispose();
                    }
                }
                else
                {
                    using (StreamWriter writer = new StreamWriter(fileName))
                    {
                        writer.Write(LogString.ToString());
                        writer.Close();
                        writer.Dispose();
                    }
                }

            }
        }

        public void ClearLog()
        {
            LogString.Clear();
            // After this the buffer holds one newline, so a following SaveLog still writes a file
            // instead of doing nothing.
            WriteLine("");
        }
    }
}
