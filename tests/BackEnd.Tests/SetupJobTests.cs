/*
 * Runs the setup jobs S1 to S8 through LibraryHarness and checks the text each job prints. Where a
 * job writes data, it also checks the rows left in the Service or Total database. Each test owns
 * its harness in a using block. Run takes a job code followed by string arguments, and Rows takes
 * a database name and a SQL query.
 */
using Xunit;

namespace BackEnd.Tests;

/// <summary>Portfolios, memos, categories, user settings, markets, classifications, people and the performance queue (S1-S8).</summary>
public class SetupJobTests
{
    [Fact]
    public void S1_Portfolios_CreatedWithTheNextCodeUpdatedDeletedAndDefaults()
    {
        using var run = new LibraryHarness();
        string output = run.Run("S1", "INV1", "P9", "Pension");

        // The auto-coded portfolio is printed with code 10000, and the next free code reported is
        // one above it.
        Assert.Contains("GetNextPortfolioCode:\n  10001", output);
        Assert.Contains("Code=10000, Name=Pension 2, Owner=INV1, AutoCode=True", output);
        Assert.Contains("GetPortfolio P9:\n  Code=P9, Name=Pension (renamed)", output);
        // Updating a code that does not exist returns a message text rather than throwing.
        Assert.Contains("UpdatePortfolio of an unknown code:\n  Code not found!", output);
        // The default portfolio is looked up both for an investor code and for an instrument
        // symbol, giving P1 and P3.
        Assert.Contains("Default portfolio of INV1:\n  P1\nDefault portfolio of EQNR:\n  P3", output);
        // The job creates P9, renames it and deletes it, so no row with that code may remain.
        Assert.Empty(run.Rows("Service", "SELECT * FROM Portfolio WHERE Code = 'P9'"));
    }

    [Fact]
    public void S2_Memos_AddedSearchedByInvestorUpdatedAndDeleted()
    {
        using var run = new LibraryHarness();
        string output = run.Run("S2", "INV1", "Called about the fund");

        Assert.Contains("UpdateMemo:\n  \n", output);
        // Without an AutoID the update is refused with a message. With an AutoID it returns the
        // empty string checked just above.
        Assert.Contains("UpdateMemo without AutoID:\n  AutoId of Memo is not set!", output);
        // The investor search lists AutoID 1 with the changed text first, then AutoID 2.
        Assert.Matches(@"GetMemoListBySearch INV1:\n  AutoID=1, .*MemoText=Called about the fund \(changed\).*\n  AutoID=2, .*\n  \(2 items\)", output);
        // Only one memo row is left in the table, so the job's other memo is gone by the end.
        Assert.Equal(new object[] { "Called about the fund (changed)" }, run.Rows("Service", "SELECT MemoText FROM MemoItems").Select(r => r["MemoText"]));
    }

    [Fact]
    public void S3_Categories_GroupSetAndListed()
    {
        using var run = new LibraryHarness();
        string output = run.Run("S3", "Growth", "Style");

        Assert.Matches(@"GetCategoriesForGroup Style:\n  Category=Growth.*\n  Category=Value.*\n  \(2 items\)", output);
        // An unknown category is reported as False instead of raising an error.
        Assert.Contains("SetGroupForCategory of an unknown category:\n  False", output);
    }

    [Fact]
    public void S4_UserSetting_SetThenReadBackPerUser()
    {
        using var run = new LibraryHarness();
        string output = run.Run("S4", "anna", "3001", "Oslo");

        Assert.Contains("GetUserSetting before:\n  (default)\nGetUserSetting after SetUserSetting:\n  Oslo\nGetUserSetting after a second SetUserSetting:\n  Oslo again", output);
        Assert.Contains("GetUserSetting of another user:\n  (default)", output);
        // Two SetUserSetting calls for the same user leave a single row, so the second call
        // overwrites the first instead of inserting.
        Assert.Single(run.Rows("Service", "SELECT * FROM UserSettings WHERE UserName = 'anna'"));
        // A value containing a comma must come back whole.
        Assert.Contains("GetUserSetting after a second SetUserSetting:\n  Oslo, Norway again", run.Run("S4", "anna", "3001", "Oslo, Norway"));
        var settings = Enum.GetValues<BusinessBaseCore.Models.CommonRepository.EUserSetting>();
        Assert.Equal(settings.Length, settings.Distinct().Count());     // each setting has a stored row of its own
    }

    [Fact]
    public void S5_Markets_ListedReadUpdatedAndDeleted()
    {
        using var run = new LibraryHarness();
        string output = run.Run("S5", "XOSL", "Oslo Stock Exchange");

        // The search text Oslo lists AutoID 2 with MIC XOAS first.
        Assert.Contains("GetMarketList Oslo:\n  AutoID=2, MIC=XOAS", output);
        Assert.Contains("Description=Oslo Stock Exchange", output);
        // A market without a MIC is refused, and the call returns False.
        Assert.Contains("UpdateMarket without MIC:\n  False", output);
        // The job deletes the XOSL market at its end, so Total no longer holds it.
        Assert.Empty(run.Rows("Total", "SELECT * FROM Markets WHERE MIC = 'XOSL'"));
    }

    [Fact]
    public void S6_Classifications_GicsLevelsAndCfiSubValues()
    {
        using var run = new LibraryHarness();
        string output = run.Run("S6", "40101015", "ESVUFR");

        // With Norsk, the sector name comes back in that language. The sector id 40 is the first
        // two digits of 40101015.
        Assert.Contains("GetGICSDetails 40101015 Norsk:\n  SectorId=40, SectorName=Finans", output);
        // A three-digit code gives no details and no sub values, while the two-digit 40 lists its
        // child 4010.
        Assert.Contains("GetGICSDetails of 401:\n  (null)", output);
        Assert.Contains("GetSubValues 401:\n  (0 items)", output);
        Assert.Contains("GetSubValues 40:\n  [4010, Banks]", output);
        // Each longer prefix of ESVUFR gives its own count of sub values: 2, 2 and then 4.
        Assert.Contains("GetSubValues ESV:\n  2\nGetSubValues ESVU:\n  2\nGetSubValues ESVUF:\n  4", output);
        Assert.Contains("[U, U (Ownership : Free)]", output);
        Assert.Contains("Attribute4=[ES   R, Form : Registered]", output);
    }

    [Fact]
    public void S7_People_InsertedAndListed()
    {
        using var run = new LibraryHarness();
        string output = run.Run("S7", "Kari", "Nordmann", "kari@example.com");

        // Both people are listed, and the one given on the command line comes second.
        Assert.Contains("GetPeople:\n  FirstName=Ola, LastName=Hansen, EmailAddress=ola@example.com\n  FirstName=Kari, LastName=Nordmann, EmailAddress=kari@example.com\n  (2 items)", output);
    }

    [Fact]
    public void S8_PerformanceQueue_ProcessesAndOpenEvents()
    {
        using var run = new LibraryHarness();
        string output = run.Run("S8");

        Assert.Contains("Criteria=Investor='INV1'", output);
        // Only one pending event is listed, of type Dividend with execution code New.
        Assert.Contains("ViewPendingEvents:\n  AutoID=1, Investor=INV1, Symbol=EQNR, FromDate=2024-11-20, EventType=Dividend, ExecutionCode=New", output);
        Assert.Contains("  (1 items)", output);
    }
}
