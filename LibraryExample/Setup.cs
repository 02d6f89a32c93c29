// The library example's jobs on the set-up registers (S1-S8 of ../shared/JOBS.md): the caller's part only, each
// call's answer printed. SqlDataAccess is the data access that PeopleData's caller hands in.
using BusinessBaseCore.Models;
using CommonUtilsCore;
using Dapper;
using DataAccessLibrary;
using DatabaseDefinitionCore;
using Microsoft.Data.SqlClient;

namespace LibraryExample
{
    /// <summary>The caller's data access for PeopleData: Dapper on the Service database that the example opened.</summary>
    public class SqlDataAccess : ISqlDataAccess
    {
        /// <summary>
        /// Opens a new SqlConnection on each call from the Service entry of DatabaseHandler's
        /// connection strings, so that entry must be in place before PeopleData is used. Dapper
        /// opens the closed connection for the query, and the using disposes it afterwards.
        /// </summary>
        private static SqlConnection Connection() => new(DatabaseHandler.ConnectionStringDictionary["Service"]);

        public async Task<List<T>> LoadDataAsync<T, U>(string sql, U parameters)
        {
            using var connection = Connection();
            // ToList turns Dapper's sequence into the List the interface promises; each row maps
            // to T by column name.
            return (await connection.QueryAsync<T>(sql, parameters)).ToList();
        }

        public async Task SaveDataAsync<T>(string sql, T parameters)
        {
            using var connection = Connection();
            await connection.ExecuteAsync(sql, parameters);
        }
    }

    public static partial class Program
    {
        /// <summary>
        /// Creates, renames, reads, looks up defaults and deletes portfolios in that order, so each
        /// step sees the rows the earlier ones left.
        /// </summary>
        private static void Portfolios(string investor, string code, string name)
        {
            var portfolios = new PortfolioRepository();
            Show("CreatePortfolio " + code, portfolios.CreatePortfolio(new Portfolio { Code = code, Name = name, Owner = investor, PortfolioType = "Stocks" }));
            // No Code is given here, so whatever code this portfolio gets comes from the
            // repository. GetNextPortfolioCode is asked right after.
            Show("CreatePortfolio with the next code", portfolios.CreatePortfolio(new Portfolio { Name = name + " 2", Owner = investor }));
            Show("GetNextPortfolioCode", portfolios.GetNextPortfolioCode());
            // The list names the only field to write. The unknown code NONE on the next line shows
            // the answer when no row matches.
            Show("UpdatePortfolio Name", portfolios.UpdatePortfolio(new Portfolio { Code = code, Name = name + " (renamed)" }, new List<string> { "Name" }));
            Show("UpdatePortfolio of an unknown code", portfolios.UpdatePortfolio(new Portfolio { Code = "NONE" }, new List<string> { "Name" }));
            Show("GetPortfolios " + investor, portfolios.GetPortfolios(investor));
            Show("GetPortfolio " + code, portfolios.GetPortfolio(code));
            // The module-based lookup goes from most to least specific: module, symbol and
            // investor, then without the investor, then the Bonds module alone.
            Show("Default portfolio of " + investor, portfolios.GetPortfolio(Modules.Stocks, "EQNR", investor));
            Show("Default portfolio of EQNR", portfolios.GetPortfolio(Modules.Stocks, "EQNR", ""));
            Show("Default portfolio of the module", portfolios.GetPortfolio(Modules.Bonds, "", ""));
            Show("DeletePortfolio " + code, portfolios.DeletePortfolio(code));
            Show("GetPortfolios", portfolios.GetPortfolios());
        }

        private static async Task Memos(string investor, string text)
        {
            var memos = new MemoRepository();
            Show("AddMemo", memos.AddMemo(new Memo { Code = investor, MemoText = text, MemoDate = new DateTime(2024, 12, 2), MemoType = "Call" }));
            Show("AddMemo", memos.AddMemo(new Memo { Code = investor, MemoText = text + ", follow-up", MemoDate = new DateTime(2024, 12, 9), MemoType = "Meeting" }));
            // Doubling each single quote keeps an investor name with an apostrophe inside the SQL
            // string literal of the criteria text.
            Show("GetMemoListByCriteria Code", await memos.GetMemoListByCriteria("Code='" + investor.Replace("'", "''") + "'", "AutoID,Code,MemoDate,MemoText"));
            // Memo 1 is read back, changed in place and saved with UpdateMemo. A Memo without
            // AutoID follows to show the answer for a missing key.
            var memo = memos.GetMemo(1);
            Show("GetMemo 1", memo);
            memo.MemoText = text + " (changed)";
            Show("UpdateMemo", memos.UpdateMemo(memo, null));
            Show("UpdateMemo without AutoID", memos.UpdateMemo(new Memo(), null));
            Show("GetMemoListBySearch " + investor, await memos.GetMemoListBySearch(investor, "AutoID,Code,MemoText"));
            // After memo 2 is deleted, the criteria 1=1 matches every row, listing what remains.
            Show("DeleteMemo 2", memos.DeleteMemo(2));
            Show("GetMemoListByCriteria", await memos.GetMemoListByCriteria("1=1", "AutoID,MemoText"));
        }

        private static void Categories(string category, string group)
        {
            var categories = new CategoryRepository();
            Show("GetCategories", categories.GetCategories());
            // The category gets its group before the group's categories are listed, so the list
            // reflects the change.
            Show("SetGroupForCategory " + category + " " + group, categories.SetGroupForCategory(category, group));
            Show("GetCategoriesForGroup " + group, categories.GetCategoriesForGroup(group));
            Show("GetCategory " + category, categories.GetCategory(category));
            Show("SetGroupForCategory of an unknown category", categories.SetGroupForCategory("NONE", group));
        }

        private static void UserSettings(string user, int setting, string value)
        {
            // CurrentUser is static, so the user set here applies to every setting call until it
            // is cleared below.
            SettingsRepository.CurrentUser = user;
            Show("GetUserSetting before", CommonRepository.GetUserSetting(setting, "(default)"));
            CommonRepository.SetUserSetting(setting, value);
            Show("GetUserSetting after SetUserSetting", CommonRepository.GetUserSetting(setting, "(default)"));
            // The same setting is written twice, and the read that follows shows which value it
            // returns.
            CommonRepository.SetUserSetting(setting, value + " again");
            Show("GetUserSetting after a second SetUserSetting", CommonRepository.GetUserSetting(setting, "(default)"));
            // Clearing CurrentUser makes the last read run for a different user than the one that
            // wrote the value.
            SettingsRepository.CurrentUser = "";
            Show("GetUserSetting of another user", CommonRepository.GetUserSetting(setting, "(default)"));
        }

        private static void Markets(string mic, string description)
        {
            var markets = new MarketRepository();
            Show("GetMarketList", markets.GetMarketList());
            Show("GetMarketList Oslo", markets.GetMarketList("Oslo"));
            Show("GetMarketListFromDatabase", markets.GetMarketListFromDatabase("Country='NORWAY'"));
            var market = markets.GetMarket(mic);
            Show("GetMarket " + mic, market);
            // The update runs only when the MIC exists. DeleteMarket and a final read follow
            // either way.
            if (market != null)
            {
                market.Description = description;
                Show("UpdateMarket", markets.UpdateMarket(market));
                Show("GetMarket " + mic, markets.GetMarket(mic));
            }
            Show("UpdateMarket without MIC", markets.UpdateMarket(new Market()));
            Show("DeleteMarket " + mic, markets.DeleteMarket(mic));
            Show("GetMarket " + mic, markets.GetMarket(mic));
        }

        private static void Classifications(string gics, string cfi)
        {
            var gicsRepository = new GICSRepository();
            Show("GetGICSDetails " + gics, gicsRepository.GetGICSDetails(gics));
            Show("GetGICSDetails " + gics + " Norsk", gicsRepository.GetGICSDetails(gics, "Norsk"));
            Show("GetGICSDetails by name", gicsRepository.GetGICSDetails(new GICSMap { IndustryName = "Banks" }));
            // gics must have at least three characters and cfi at least five, or the ranges below
            // throw ArgumentOutOfRangeException.
            Show("GetGICSDetails of " + gics[..3], gicsRepository.GetGICSDetails(gics[..3]));
            Show("GetSubValues", gicsRepository.GetSubValues(""));
            Show("GetSubValues " + gics[..2], gicsRepository.GetSubValues(gics[..2]));
            Show("GetSubValues " + gics[..3], gicsRepository.GetSubValues(gics[..3]));
            Show("GetCFIInfo " + cfi, CFIRepository.GetCFIInfo(cfi));
            // Counts sub-values for each prefix of the CFI code, from the empty prefix up to its
            // first five characters. For ESVUFR the prefixes are "", E, ES, ESV, ESVU and ESVUF.
            for (int length = 0; length <= 5; length++)
                Show("GetSubValues " + cfi[..length], CFIRepository.GetSubValues(cfi[..length]).Count);
            Show("GetSubValues " + cfi[..3], CFIRepository.GetSubValues(cfi[..3]));
            Show("GetModule " + cfi, CFIRepository.GetModule(cfi));
        }

        private static async Task People(string firstName, string lastName, string email)
        {
            // PeopleData gets its database access through SqlDataAccess, so the person goes into
            // the Service database and GetPeople reads it back.
            var people = new PeopleData(new SqlDataAccess());
            await people.InsertPerson(new PersonModel { FirstName = firstName, LastName = lastName, EmailAddress = email });
            Show("GetPeople", await people.GetPeople());
        }

        private static void PerformanceQueue()
        {
            Show("GetPerformanceProcessList", PerformanceRepository.GetPerformanceProcessList());
            Show("ViewPendingEvents", PerformanceRepository.ViewPendingEvents());
        }
    }
}
