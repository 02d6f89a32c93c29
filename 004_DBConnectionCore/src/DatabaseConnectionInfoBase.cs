/*
 * Declares two property-only contracts: one for the details needed to reach a database, one for
 * the options that shape a report. Neither holds behaviour, so implementers supply the storage and
 * any derived values.
 */
using System;

namespace DBConnectionCore {
    public interface IDatabaseConnectionInfo {
        string AccessPath { get; set; }
        /// <summary>
        /// This is the only get-only member in either interface, so callers can read it but cannot
        /// assign it through this contract.
        /// </summary>
        string ConnectionString { get; }
        string DatabaseName { get; set; }
        string DatabasePrefix { get; set; }
        string DatabaseProvider { get; set; }
        bool IsSQLServer { get; set; }
        bool IsTrustedConnection { get; set; }
        string Password { get; set; }
        string ServerName { get; set; }
        string ServerAlias { get; set; }
        string SettingsPath { get; set; }
        string User { get; set; }
        string Collation { get; set; }
    }

    public interface IReportSettings {
        string BaseCurrency { get; set; }
        string DetaljertSumFelt { get; set; }
        bool InsertGrandTotal { get; set; }
        bool MultiReport { get; set; }
        string GroupField { get; set; }
        string MultiReportInvestor { get; set; }
        string MultiReportPortfolio { get; set; }
        /// <summary>
        /// The contract does not require the end date to fall after the start date.
        /// </summary>
        DateTime ReportEndDate { get; set; }
        DateTime ReportStartDate { get; set; }
        string SimpleCriteria { get; set; }
        string CurrentUser { get; set; }
    }
}
