/*
 * Runs the register jobs X1 to X4 through LibraryHarness and checks their printed listings. X1
 * downloads and searches FIRDS files, X2 filters LEI records from a CSV, X3 lists custodians with
 * their activities, and X4 reads the MIC list by country and by code. Each listing prints the call
 * and its arguments, then one indented line per record and a closing item count. Several
 * assertions match that count together with the next call's name, so they pin down exactly where
 * one listing ends.
 */
using Xunit;

namespace BackEnd.Tests;

/// <summary>FIRDS files, LEI look-up, the ESMA custodians register and the ISO MIC list (X1-X4), through the registers' stand-in.</summary>
public class RegisterJobTests
{
    [Fact]
    public void X1_FirdsFiles_LatestFullFilesOfTheCategoryAndTheLatestDeltaDownloadedAndSearched()
    {
        using var run = new LibraryHarness();
        // The arguments are a date range, the CFI category, a currency and an exchange code.
        string output = run.Run("X1", "2024-11-25", "2024-12-31", "E", "NOK", "XOSL");

        // Only the latest full file of the category and the latest delta file are left as XML.
        Assert.Contains("DownloadFIRDSFiles E:\n  Files downloaded!\nXML files:\n  DLTINS_20241209_01of01.xml\n  FULINS_E_20241207_01of01.xml\n  (2 items)", output);
        Assert.Contains("DownloadFIRDSFiles only delta files:\n  Files downloaded!\nXML files:\n  DLTINS_20241209_01of01.xml\n  (1 items)", output);
        // A progress line reports the unzip of each downloaded archive from the firds/zip folder.
        Assert.Contains("status 100%: Unzip file " + Path.Combine("firds", "zip", "FULINS_E_20241207_01of01.zip"), output);
        Assert.Contains("GetFIRDSInstruments CFI E:\n  ISIN=NO0000000001, FullName=Nordlys Kraft ASA ordinary shares, ShortName=NORDLYS/SH, CFICode=ESVUFR, CurrencyCode=NOK, CountryCode=NO, Issuer=5967007LIEEXZX0EXA01, ExchangeCode=XOSL, OpenDate=2013-05-02", output);
        Assert.Contains("ISIN=SE0000000003", output);
        Assert.Contains("GetFIRDSInstruments NOK on XOSL:\n  ISIN=NO0000000001", output);
        Assert.Contains("  ISIN=NO0000000004, FullName=Nordlys Kraft ASA rights", output);   // the delta file, any CFI
        // Takes every item-count line after the first instrument listing, which proves there are
        // exactly two listings with two rows each.
        Assert.Equal(new[] { "(2 items)", "(2 items)" }, output.Split('\n').SkipWhile(l => !l.StartsWith("GetFIRDSInstruments")).Where(l => l.StartsWith("  (")).Select(l => l.Trim()));
    }

    [Fact]
    public void X2_LeiLookup_FiltersRecordsAndKeepsQuotedCommas()
    {
        using var run = new LibraryHarness();
        string output = run.Run("X2", "NO", "5967007LIEEXZX0EXA02", "Skärgård Invest AB");

        // POBox keeps the comma that sits inside a quoted CSV field.
        Assert.Contains("GetAddressListFromGLEIFCSV NO:\n  AutoID=0, ShortCode=912345678, Name=Nordlys Kraft ASA, AddressRoad=Kraftveien 1, POBox=Postboks 100, Sentrum, AddressCity=0101 Oslo, Country=Norway", output);
        Assert.Contains("Name=Fjord Fisk AS, AddressRoad=Bryggen 7, AddressCity=5003 Bergen, Country=Norway", output);
        Assert.Contains("GetAddressListFromGLEIFCSV NO 5967007LIEEXZX0EXA02:\n  AutoID=0, ShortCode=987654321", output);
        Assert.Contains("LEI=549300EXAMPLESE00003", output);
        // The country search alone returns two records before the search by LEI.
        Assert.Contains("  (2 items)\nGetAddressListFromGLEIFCSV NO 5967007LIEEXZX0EXA02:", output);
        // Searches by a name with an ampersand and non-ASCII letters, in another country and with
        // an empty LEI.
        Assert.Contains("GetAddressListFromGLEIFCSV Berg & Sønn ApS:\n  AutoID=0, ShortCode=30001111", run.Run("X2", "DK", "", "Berg & Sønn ApS"));
    }

    [Fact]
    public void X3_Custodians_OfTypeCountryAndServiceSinceTwentyTwelveWithTheirActivities()
    {
        using var run = new LibraryHarness();
        string output = run.Run("X3", "MIF", "NO", "Norway", "Safekeeping and administration", "Nordlys");

        // Authorities are looked up by the country's name.
        Assert.Contains("GetAuthorities Norway:\n  Finanstilsynet", output);
        Assert.Contains("GetCustodianList MIF NO Safekeeping and administration:\n  id=NO_MIF_1, ae_entityTypeCode=MIF, ae_entityName=Nordlys Kraft Securities AS", output);
        Assert.DoesNotContain("NO_MIF_2", output);   // its safekeeping was notified before 2012
        Assert.Contains("GetCustodianList MIF named Nordlys:\n  id=NO_MIF_1", output);
        // A custodian's activities are listed by its id, each with its own id built on the
        // custodian's.
        Assert.Contains("GetActivityList NO_MIF_1:\n  id=NO_MIF_1_2, ac_serviceName=Investment advice", output);
        Assert.Contains("ac_serviceName=Safekeeping and administration, ac_authorisationNotificationDateStr=2015-03-01", output);
    }

    [Fact]
    public void X4_MicList_ByCountryAndByMic()
    {
        using var run = new LibraryHarness();
        string output = run.Run("X4", "NO", "XSTO");

        Assert.Contains("GetMarketListFromWeb NO:\n  AutoID=0, MIC=XOSL, OperatingMIC=XOSL, OS=O, Country=Norway, City=OSLO, CountryCode=NO, Description=OSLO BORS ASA, Status=ACTIVE, StatusDate=2023-05-01", output);
        // A segment MIC is listed under its operating MIC with OS=S.
        Assert.Contains("MIC=XOAS, OperatingMIC=XOSL, OS=S", output);
        Assert.Contains("GetMarketListFromWeb MIC XSTO:\n  AutoID=0, MIC=XSTO", output);
        // The country listing holds two markets.
        Assert.Contains("  (2 items)\nGetMarketListFromWeb MIC XSTO", output);
    }
}
