/*
 * Reads and updates rows of the Category table through the shared ServiceBase database handler,
 * building each filter or SET clause as a single-quoted string literal. Every method passes its
 * input through EscapeSql before splicing it into the clause, then returns the mapped rows, the
 * first match, or whether the update changed anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace BusinessBaseCore.Models
{
    public class CategoryRepository : ICategoryRepository
    {
        /// <summary>
        /// Doubles single quotes so the value stays inside its quoted literal, and treats null as
        /// empty; for example, it's becomes it''s.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        public IEnumerable<CategoryClass> GetCategories()
        {
            new List<CategoryClass>();
            // Empty filter and sort arguments request the table without a WHERE restriction.
            return DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<CategoryClass>
                ("Category", @"*"
                    , "", "", "Category", "Category");
        }


        //Category                                                                                                                                                                              
        public IEnumerable<CategoryClass> GetCategoriesForGroup(string categoryGroupGet)
        {
            new List<CategoryClass>();
            string query = "CategoryGroup='" + EscapeSql(categoryGroupGet) + "'";
            return DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<CategoryClass>
                ("Category", @"*"
                    , query, "", "Category", "Category");
        }

        public CategoryClass GetCategory(string categoryGet)
        {
            IEnumerable<CategoryClass> categoryList = new List<CategoryClass>();
            CategoryClass category = new CategoryClass();
            string query = "Category='" + EscapeSql(categoryGet) + "'";
            categoryList = DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<CategoryClass>
                ("Category", @"*"
                    , query, "", "Category", "Category");
            // Guards a null list from the handler; an empty list still gives null through
            // FirstOrDefault.
            if (categoryList == null)
            {
                return null;
            }
            else
            {
                return categoryList.FirstOrDefault<CategoryClass>();
            }
        }


        public bool SetGroupForCategory(string category, string group)
        {
            // True only when the count returned by UpdateTable is above zero.
            return DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.UpdateTable("Category", "CategoryGroup='" + EscapeSql(group) + "'", "Category='" + EscapeSql(category) + "'") > 0;
        }
    }
}
