using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

namespace BackEnd.Tests;

/// <summary>
/// The SQL Server stand-in started in-process on a free port of 127.0.0.1 with the shipped schema, then the given
/// example rows and the test's own rows, and an installation folder "inst" whose SQLINFO.SYS points at it.
/// </summary>
public class StandInHarness : IDisposable
{
    protected static readonly string Repo = FindRepo();
    private readonly TdsServer sql;
    private readonly string previousDirectory = Directory.GetCurrentDirectory();

    public string Root { get; } = Directory.CreateTempSubdirectory("backend").FullName;
    public string Install => Path.Combine(Root, "inst");

    public StandInHarness(string rows, params string[] exampleRows)
    {
        File.WriteAllText(Path.Combine(Root, "rows.sql"), rows);
        var scripts = exampleRows.Select(f => Path.Combine(Repo, f)).Prepend(Path.Combine(Repo, "003_DatabaseDefinitionCore/Database/BackEnd.sql"));
        sql = TdsServer.Start(0, Path.Combine(Root, "data"), scripts.Append(Path.Combine(Root, "rows.sql")).ToArray());
        Directory.CreateDirectory(Install);
        File.WriteAllLines(Path.Combine(Install, "SQLINFO.SYS"), new[] { $"127.0.0.1,{sql.Port};TrustServerCertificate=True", "Invest" });
    }

    /// <summary>Rows of a table in one of the stand-in's databases, each as column name to value.</summary>
    public List<Dictionary<string, object>> Rows(string database, string sqlText)
    {
        using var c = new SqliteConnection("Data Source=" + Path.Combine(Root, "data", "Invest " + database + ".db") + ";Pooling=False");
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = sqlText;
        using var r = cmd.ExecuteReader();
        var rows = new List<Dictionary<string, object>>();
        while (r.Read())
            rows.Add(Enumerable.Range(0, r.FieldCount).ToDictionary(r.GetName, i => r.GetValue(i)));
        return rows;
    }

    /// <summary>Runs code with the working directory at Root and the console captured; returns what it printed.</summary>
    protected string Capture(Action run)
    {
        Directory.SetCurrentDirectory(Root);
        var console = new StringWriter();
        var previousOut = Console.Out;
        var previousIn = Console.In;
        Console.SetOut(console);
        Console.SetIn(new StringReader(""));
        try
        {
            run();
        }
        finally
        {
            Console.SetOut(previousOut);
            Console.SetIn(previousIn);
        }
        return console.ToString();
    }

    public virtual void Dispose()
    {
        Directory.SetCurrentDirectory(previousDirectory);
        sql.Dispose();
    }

    protected static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private static string FindRepo()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln")))
            dir = dir.Parent!;
        return dir.FullName;
    }
}
