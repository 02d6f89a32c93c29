/*
 * Checks the schema update job and the schema reading job by running them through LibraryHarness
 * and matching the text each one prints. Each test creates its own harness in a using block, calls
 * Run with a job code and its arguments, and asserts on lines of the returned output. D1 also
 * calls DatabaseRepository.RunUpdate directly against DatabaseHandler.Databases.TotalBase and runs
 * Dapper inserts on that connection. One D2 test passes a setup script to the harness so that the
 * job reads a table the test has just created.
 */
using BusinessBaseCore.Models;
using Dapper;
using DatabaseDefinitionCore;
using DBUpdateCore;
using Xunit;

namespace BackEnd.Tests;

/// <summary>The schema update from a model and the schema reading (D1-D2).</summary>
public class SchemaJobTests
{
    [Fact]
    public void D1_SchemaUpdate_MakesTheModelsObjectsAndASecondRunChangesNothing()
    {
        using var run = new LibraryHarness();
        string output = run.Run("D1", "EQNR");

        // RunUpdate reports success with an empty string, so the job prints an empty indented line
        // under its heading.
        Assert.Contains("RunUpdate:\n  \n", output);
        // The primary key PK_RatingAgencies is on ShortCode, not on AutoID, and Weight keeps a
        // scale of 8. The expected line fixes the column order and the index order, so reordering
        // fields in the model breaks this match.
        Assert.Contains("RatingAgencies: AutoID BigInt NOT NULL, ShortCode NVarChar(10) NOT NULL, Description NVarChar(50), Country NVarChar(2), Added DateTime, Weight Decimal(20,8) NOT NULL; " +
                        "index Country (Country); index PK_RatingAgencies (ShortCode) primary unique\n", output);
        Assert.Matches(@"\n  Instruments: Symbol .*, RatingSource NVarChar\(10\)", output);
        Assert.Contains("  FN fn_RatingAgencyName\n", output);
        Assert.Contains("  TR trg_RatingAgencies_Description\n", output);
        Assert.Contains("ShortCode=MDY, Description=Moody's, Country=US, Weight=0.25000000\n  ShortCode=SP, Description=SP, Country=US, Weight=0.50000000", output);
        Assert.Contains("Symbol=EQNR, SymbolName=Equinor, ShortCode=MDY, Description=Moody's", output);
        Assert.Contains("MDY=Moody's, XX=XX", output);
        // A second run must also return the empty string, and the catalog listing taken around it
        // must show zero changed objects. This checks that the update can be repeated without
        // changing anything.
        Assert.Contains("RunUpdate again:\n  \ncatalog objects changed by the second run:\n  (0 items)", output);
        // The slice runs from the last value-list line of the first pass to the second run's
        // heading, so it holds only the second run's progress text.
        string secondProgress = output[output.IndexOf("MDY=Moody's, XX=XX")..output.IndexOf("RunUpdate again:")];
        Assert.DoesNotMatch("Create Table|Create Field|Changing Field|Create Index|Set to not nullable", secondProgress);
        Assert.Contains("AgencyCountries:\n  Country=US, Agencies=2", output);
        Assert.Contains("ImportRows: AutoID BigInt NOT NULL, Code NVarChar(12), Amount Decimal(20,8), Booked DateTime", output);   // CreateTable keeps a decimal's fraction
        Assert.Contains("GetDatabaseTableList has ImportRows:\n  False", output);

        // A one-column table whose Code index carries DBIndexAttribute.Unique alone, with no
        // primary key flag.
        var codes = new DatabaseTable("Total", "UniqueCodes", new List<DatabaseField> { new("Code", DBFieldType.Text, 10, "20261201") },
            new List<DatabaseIndex> { new("Code", DBIndexAttribute.Unique, "20261201") }, "20261201");
        var total = DatabaseHandler.Databases.TotalBase;
        // Only the total base and this one table are passed, and every other argument is null. The
        // empty string means the update raised no error.
        Assert.Equal("", DatabaseRepository.RunUpdate(new() { total }, new() { codes }, null, null, null, null, new DateTime(2020, 1, 1), null));
        // The first insert must succeed, so that the second one can fail only on the duplicate
        // key.
        total.Connection.Execute("INSERT INTO UniqueCodes (Code) VALUES ('A')");
        Assert.ThrowsAny<Exception>(() => total.Connection.Execute("INSERT INTO UniqueCodes (Code) VALUES ('A')"));   // a unique index that is not clustered
    }

    [Fact]
    public void D2_SchemaReading_FieldsTablesValueListsAndTheScript()
    {
        using var run = new LibraryHarness();
        string output = run.Run("D2", "Instruments");

        Assert.Contains("GetDatabaseFieldNames Instruments:\n  Symbol\n  ISIN\n", output);
        Assert.Contains("date fields:\n  ChangeDate\n  ExpiryDate\n  FirstInstalment\n  FirstInterest\n  OpenDate\n  RateDate\n  RecordDate\n  (7 items)", output);
        Assert.Contains("  ClosePrice Double\n", output);
        Assert.Contains("GetFieldType Instruments.Symbol:\n  String", output);
        Assert.Matches(@"GetDatabaseTableList Total:\n(  \w+\n)*  Instruments\n", output);
        Assert.DoesNotContain("  DetailedTransactions\n", output.Substring(output.IndexOf("GetDatabaseTableList Total:"), output.IndexOf("GetDatabaseTableList Total with views") - output.IndexOf("GetDatabaseTableList Total:")));
        Assert.Contains("  Ticker - NVarChar, YES COLLATION SQL_Latin1_General_CP1_CI_AS\n", output);
        Assert.Contains("  index PK__Instruments (Symbol) primary unique\n", output);
        Assert.Contains("GetFieldValueList Instruments.CurrencyCode:\n  NOK\n  USD\n  (2 items)", output);
        Assert.Contains("[EQNR, EQNR (Equinor)]", output);
        Assert.Contains("GetFieldValue SQL:\n  8\nGetFieldValue table form:\n  TEL", output);
        Assert.Contains("[NOR27, NOR27 (Fixed Income)]", output);
        Assert.Contains("[EQNR, EQNR (Equities)]", output);
    }

    [Fact]
    public void D2_VarcharAndCharColumns_AreRead()
    {
        // The extra script creates Codes in the total database before the job reads its schema.
        using var run = new LibraryHarness("USE [Invest Total]\nGO\nCREATE TABLE Codes (Code varchar(12) NOT NULL, Kind char(1) NULL, Name nvarchar(40) NULL)\n");
        string output = run.Run("D2", "Codes");

        // VarChar and Char keep their lengths in the listing, while NVarChar is printed without
        // one.
        Assert.Contains("DBInfo Codes:\n  Code - VarChar(12), NO COLLATION SQL_Latin1_General_CP1_CI_AS\n  Kind - Char(1), YES COLLATION SQL_Latin1_General_CP1_CI_AS\n" +
                        "  Name - NVarChar, YES COLLATION SQL_Latin1_General_CP1_CI_AS\n", output);
    }
}
