/*
 * Reads performance process rows and the New or Pending events from the TotalBase database into
 * typed lists, one fixed SQL query per method.
 */
using System.Collections.Generic;

namespace BusinessBaseCore.Models {
    public static class PerformanceRepository {
        public static List<PerformanceProcess> GetPerformanceProcessList() {
            string lstrSQL = "SELECT * FROM PerformanceProcess";

            return DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<PerformanceProcess>(lstrSQL);
        }

        public static List<PendingEvents> ViewPendingEvents() {
            // Descending ExecutionCode puts Pending before New, then rows sort by investor,
            // symbol, currency and start date.
            string lstrSQL = "SELECT * FROM PendingEvents WHERE ExecutionCode='New' OR ExecutionCode='Pending' ORDER BY ExecutionCode DESC,Investor,Symbol,CurrencyCode,FromDate";

            return DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<PendingEvents>(lstrSQL);
        }
    }
}
