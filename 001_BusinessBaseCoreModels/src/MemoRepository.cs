/*
 * Reads, adds, updates and deletes memo rows in the ServiceBase Memo table, where each row is
 * identified by a numeric AutoID. The search methods build or accept SQL criteria, let the caller
 * choose which columns come back, and order results by MemoDate. UpdateMemo calls GetMemo to
 * confirm the row exists and then writes through UpdateChangedToDatabase from BaseRepository.
 * Boolean results mean at least one row was affected, and UpdateMemo reports failure as text,
 * empty on success.
 */
using DatabaseDefinitionCore;
using Dapper.Contrib.Extensions;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonUtilsCore;

namespace BusinessBaseCore.Models
{
    public class MemoRepository : BaseRepository, IMemoRepository
    {
        public async Task<IEnumerable<Memo>> GetMemoListBySearch(string memoText, string retFields = "*")
        {
            if (memoText == null) return null;

            List<Memo> collList = new List<Memo>();

            string searchText = memoText.Replace("'", "''");
            // ShortCode, Name and ID are each matched exactly or by substring. Empty text is not
            // special-cased, so it becomes LIKE '%%' on each field.
            string criteria = "(ShortCode='" + searchText + "' OR ShortCode Like '%" + searchText + "%' OR Name='" + searchText + "' OR Name Like '%" + searchText + "%' OR ID='" + searchText + "' OR ID Like '%" + searchText + "%')";
            return DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<Memo>("Memo", retFields, criteria, "", "MemoDate", "Memo");
        }

        public async Task<IEnumerable<Memo>> GetMemoListByCriteria(string criteriaText, string retFields = "*")
        {
            if (criteriaText == null) return null;

            List<Memo> collList = new List<Memo>();
            // The criteria text is used verbatim, with no quote doubling.
            string criteria = criteriaText;
            return DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<Memo>("Memo", retFields, criteria, "", "MemoDate", "Memo");
        }

        public Memo GetMemo(long autoID, string retFields = "*")
        {
            // An AutoID of 0 means no memo, and the query is skipped.
            if (autoID == 0) return null;
            IEnumerable<Memo> collList = new List<Memo>();
            string criteria = "AutoID=" + autoID.ToString();
            collList = DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<Memo>("Memo", retFields, criteria, "", "MemoDate", "Memo");
            if (collList != null && collList.Count() > 0) return collList.First();
            return null;
        }

        public bool AddMemo(Memo newMemo)
        {
            if (newMemo == null) return false;

            List<string> viewColList = new List<string>();
            // AutoID is the key column for the write. The method returns true when the call
            // reports at least one affected row.
            viewColList.Add("AutoID");
            return DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.UpdateClassObjectToDatabase<Memo>(newMemo, viewColList, "Memo", false) > 0;
        }

        public string UpdateMemo(Memo memo, IList<string> changedColumns)
        {
            if (memo == null) return "Memo is null!";
            if (memo.AutoID == null) return "AutoId of Memo is not set!";

            // Reading the stored row first means a missing memo returns "Memo not found!" rather
            // than reaching a zero-row update.
            var dbMemo = GetMemo(memo.AutoID ?? 0);
            if (dbMemo == null) return "Memo not found!";
            dbMemo = Parse.CloneObject<Memo, Memo>(memo, dbMemo, changedColumns);

            using (var connection = CreateConnection(Modules.Service))
            {
                // Only the columns named in changedColumns are written. A zero count returns the
                // inherited ErrorMessage text.
                if (this.UpdateChangedToDatabase(memo, Modules.Service, changedColumns, "Memo", true, true) > 0)
                    return "";
                else
                    return ErrorMessage;
            }
        }

        public bool DeleteMemo(long autoID)
        {
            // Zero means no memo, so nothing is deleted and false is returned.
            if (autoID == 0) return false;

            string criteria = "AutoID=" + autoID.ToString();
            return DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.DeleteTable("Memo", criteria) > 0;
        }
    }
}
