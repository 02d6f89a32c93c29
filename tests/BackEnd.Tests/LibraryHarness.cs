using RegistersStandIn;
using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// Runs the library example (LibraryExample.Program) the way ./run-library-example.sh does: the SQL Server stand-in
/// with the schema, the example's rows and the test's own rows, the registers' stand-in with the example's register
/// files, and an installation folder with SQLINFO.SYS, HelpColumns.xml and the report files.
/// </summary>
public sealed class LibraryHarness : StandInHarness
{
    private readonly RegistersServer registers;

    public LibraryHarness(string rows = "") : base(rows, "LibraryExample/example/example-data.sql")
    {
        File.Copy(Path.Combine(Repo, "003_DatabaseDefinitionCore/Database/HelpColumns.xml"), Path.Combine(Install, "HelpColumns.xml"));
        foreach (string file in Directory.GetFiles(Path.Combine(Repo, "001_BusinessBaseCoreModels/Reports")))
            File.Copy(file, Path.Combine(Install, Path.GetFileName(file)));
        int port = FreePort();
        registers = RegistersServer.Start(port, Path.Combine(Repo, "LibraryExample/example/registers"));
        LibraryExample.Program.RegistersUrl = $"http://127.0.0.1:{port}";
    }

    /// <summary>Runs one job with its arguments; returns what the example printed.</summary>
    public string Run(params string[] args) => Capture(() => Assert.Equal(0, LibraryExample.Program.Run("inst", args)));

    public override void Dispose()
    {
        registers.Dispose();
        base.Dispose();
    }
}
