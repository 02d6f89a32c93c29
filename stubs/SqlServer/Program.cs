// Stand-in for SQL Server (which can't be had on these machines): a small TDS 7.4 server on 127.0.0.1
// that hands each statement to SQLite, one database file per catalog, and sends the results back the way
// Microsoft.Data.SqlClient expects them. Not SQL Server: only the protocol and T-SQL that the back-office
// program sends are served.
//
//   dotnet run --project stubs/SqlServer -- --port 14330 --data <folder> [script.sql ...]
//
// Scripts named on the command line run first, the way sqlcmd -i runs them (GO separators,
// CREATE DATABASE, USE [db]); then it prints one line and serves until stopped.
namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 14330;
            string data = Path.Combine(Directory.GetCurrentDirectory(), "sqldata");
            var scripts = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
                else scripts.Add(args[i]);
            }

            using var server = TdsServer.Start(port, data, scripts, Console.Out);
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{server.Port} (data in {data})");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
