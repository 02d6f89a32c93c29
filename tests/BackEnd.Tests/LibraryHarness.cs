using Xunit;

namespace BackEnd.Tests;

/// <summary>
/// Runs the library example (LibraryExample.Program) the way ./run-library-example.sh does: the SQL Server stand-in
/// with the schema, the example's rows and the test's own rows, and an installation folder with SQLINFO.SYS and
/// HelpColumns.xml.
/// </summary>
public sealed class LibraryHarness : StandInHarness
{
    public LibraryHarness(string rows = "") : base(rows, "LibraryExample/example/example-data.sql") =>
        File.Copy(Path.Combine(Repo, "003_DatabaseDefinitionCore/Database/HelpColumns.xml"), Path.Combine(Install, "HelpColumns.xml"));

    /// <summary>Runs one job with its arguments; returns what the example printed.</summary>
    public string Run(params string[] args) => Capture(() => Assert.Equal(0, LibraryExample.Program.Run("inst", args)));
}
