using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonUtilsCore;
using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The installation's settings, read once from the Service database tables that their model
    /// classes map (ModuleSetup, FundSetup, GeneralSetup), and the signed-in user.
    /// </summary>
    public static class SettingsRepository
    {
        private static List<ModuleSetupClass> moduleSetup;
        private static FundSetupClass fundSetup;
        private static GeneralSetupClass generalSetup;

        public static string CurrentUser { get; set; } = "";

        /// <summary>
        /// SQL criteria limiting the investors the current user may see; empty when all are visible.
        /// </summary>
        public static string VisibleInvestorSQL { get; set; } = "";

        public static List<ModuleSetupClass> ModuleSetup =>
            moduleSetup ??= DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<ModuleSetupClass>("SELECT * FROM ModuleSetup");

        public static FundSetupClass FundSetup =>
            fundSetup ??= DatabaseHandler.Databases.ServiceBase.CreateObjectFromDatabaseTable<FundSetupClass>("SELECT * FROM FundSetup") ?? new FundSetupClass();

        public static GeneralSetupClass GeneralSetup =>
            generalSetup ??= DatabaseHandler.Databases.ServiceBase.CreateObjectFromDatabaseTable<GeneralSetupClass>("SELECT * FROM GeneralSetup") ?? new GeneralSetupClass();

        /// <summary>
        /// The position of a module's row in ModuleSetup, or -1 when the module has none.
        /// </summary>
        public static int ModuleIndex(string module)
        {
            return ModuleSetup.FindIndex(m => string.Equals(m.Module, module, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Loads the help columns from HelpColumns.xml in the installation folder.
        /// </summary>
        public static void XMLReadHelpColumns()
        {
            string path = DatabaseHandler.StartParameters.ApplicationPath ?? "";
            HelpColumnUtils.HelpColumns = new BusinessLogic(path).ReadHelpColumnsFromFile(Path.Combine(path, "HelpColumns.xml"));
        }
    }
}
