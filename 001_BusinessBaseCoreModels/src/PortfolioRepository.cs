/*
 * Provides create, read, update and delete operations for Portfolio rows in the Service database,
 * plus a lookup that picks a default portfolio code. Each method opens its own connection through
 * the inherited CreateConnection and runs either a Dapper query or one of the base class helpers.
 * Creation can fill a blank code from a sequence counter kept in the general settings. Updates
 * first load the stored row, copy only the named changed columns onto it, and write those columns
 * back. The lookup walks from investor to instrument to module to general settings, stopping at
 * the first non-empty code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models {
    public class PortfolioRepository : BaseRepository {
        public PortfolioRepository() : base() {
        }

        // start of Portfolio CRUD
        // Portfolio Reads
        public IEnumerable<Portfolio> GetPortfolios(string owner = "", string criteria = "") {
            using (IDbConnection lcnDB = CreateConnection(Modules.Service)) {
                lcnDB.Open();

                DynamicParameters parameters = new DynamicParameters();
                string whereQuery = "";
                // Owner is bound as a parameter, but criteria is spliced in as raw SQL, so callers
                // must pass a valid condition; for example owner "A" with criteria "Active=1"
                // gives " WHERE Owner=@Owner AND Active=1".
                if ((owner ?? "") != "") { whereQuery = " WHERE Owner=@Owner"; parameters.Add("Owner", owner); }
                if ((criteria ?? "") != "" && whereQuery == "") { whereQuery = " WHERE " + criteria; }
                if ((criteria ?? "") != "" && whereQuery != "") { whereQuery = whereQuery + " AND " + criteria; }

                string query = "SELECT * FROM Portfolio" + whereQuery;

                var result = lcnDB.Query<Portfolio>(query, parameters);
                return result;
            }
        }

        public Portfolio? GetPortfolio(string portfolioCode) {
            using (IDbConnection lcnDB = CreateConnection(Modules.Service)) {
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("Code", portfolioCode, DbType.String, ParameterDirection.Input);
                return lcnDB.QueryFirstOrDefault<Portfolio>(@"SELECT * FROM Portfolio WHERE [Code]=@Code", parameters);
            }
        }

        // Portfolio Create
        public bool CreatePortfolio(Portfolio portfolio) {
            // Cleared first so a stale message from an earlier call never survives a successful
            // insert.
            ErrorMessage = "";
            if (portfolio == null) { return false; }
            if ((portfolio.Code ?? "") == "") {
                if (SettingsRepository.GeneralSetup.InsertPortfolioNumber) {
                    // AutoCode marks that the code came from the counter rather than the caller.
                    portfolio.Code = GetNextPortfolioCode();
                    portfolio.AutoCode = true;
                }
            }
            // Also reached when auto-numbering is off or GetNextPortfolioCode returns an empty
            // string.
            if ((portfolio.Code ?? "") == "") { ErrorMessage = "Code is required!"; return false; }

            using (IDbConnection lcnDB = CreateConnection(Modules.Service)) {
                try {
                    lcnDB.Insert<Portfolio>(portfolio);
                    return true;
                }
                catch (Exception ex) {
                    ErrorMessage = ex.Message;
                    return false;
                }
            }
        }

        // Portfolio Update
        public string UpdatePortfolio(Portfolio portfolio, IList<string> changedColumns) {
            if ((portfolio.Code ?? "") == "") { return "Missing Code for updating!"; }

            Portfolio? dbPortfolio = GetPortfolio(portfolio.Code);
            if (dbPortfolio == null) { return "Code not found!"; }

            // Only the properties named in changedColumns are copied from the incoming object onto
            // the stored row, so other stored values are kept.
            dbPortfolio = CommonUtilsCore.Parse.CloneObject<Portfolio, Portfolio>(portfolio, dbPortfolio, changedColumns);

            using (IDbConnection lcnDB = CreateConnection(Modules.Service)) {
                // A result of zero rows is reported as a failure message; success is signalled by
                // the empty string.
                int results = UpdateChangedToDatabase(dbPortfolio, Modules.Service, changedColumns, "Portfolio", true, true);
                if (results == 0) { return "Portfolio was not updated!"; }
                return "";
            }
        }

        // Delete
        public bool DeletePortfolio(string? code) {
            // A null code returns false without touching the database.
            if (code == null) { return false; }
            using (IDbConnection lcnDB = CreateConnection(Modules.Service)) {
                string query = "DELETE FROM Portfolio WHERE Code=@Code";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("Code", code);
                // True only when at least one row was removed.
                return DeleteData(Modules.Service, query, parameters) > 0;
            }
        }
        // end of Portfolio CRUD

        // Portfolio Lookups
        public string GetPortfolio(string module = "", string symbol = "", string investor = "") {
            // Priority is investor's address default, then the instrument's default, then the
            // module setup, then the general setup.
            string lstrPortfolio = "";

            if (lstrPortfolio == "") {
                if ((investor ?? "") != "") {
                    // Single quotes are doubled so the value stays one SQL string literal, for
                    // example O'Neil becomes 'O''Neil'.
                    lstrPortfolio = DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.GetFieldValue("SELECT DefaultPortfolio FROM Address WHERE ShortCode='" + investor!.Replace("'", "''") + "'", "DefaultPortfolio") ?? "";
                }
            }

            if (lstrPortfolio == "") {
                if ((symbol ?? "") != "") {
                    lstrPortfolio = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.GetFieldValue("SELECT DefaultPortfolio FROM Instruments WHERE Symbol='" + symbol!.Replace("'", "''") + "'", "DefaultPortfolio") ?? "";
                }
            }

            if (lstrPortfolio == "") {
                if ((module ?? "") != "") {
                    // Reads the DefaultPortfolio of the setup entry found for this module name.
                    lstrPortfolio = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].DefaultPortfolio!;
                }
            }

            if (lstrPortfolio == "") { lstrPortfolio = SettingsRepository.GeneralSetup.DefaultPortfolio; }

            return lstrPortfolio;
        }

        public string GetNextPortfolioCode() {
            // With no counter configured an empty code is returned, which makes CreatePortfolio
            // fail with "Code is required!".
            if (!SettingsRepository.GeneralSetup.NextPortfolioCode.HasValue) { return ""; }
            long lintLastSequential = CommonRepository.GetNextTransnumber(CommonRepository.TransnumberType.Portfolio);

            // The new sequence value is also stored back into the in-memory settings.
            SettingsRepository.GeneralSetup.NextPortfolioCode = lintLastSequential;
            return lintLastSequential.ToString();
        }
    }
}
