using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
    public class AddressRepository : BaseRepository, IAddressRepository
    {
        /// <summary>
        /// The current user's investor restriction (SettingsRepository.VisibleInvestorSQL, written on
        /// Address.Investor) applied to the given investor field, "Investor" when none is named; empty
        /// when the user sees every investor.
        /// </summary>
        public string GetUserCriteria(string fieldName)
        {
            if (SettingsRepository.VisibleInvestorSQL.Length == 0)
                return "";
            return SQLParser.ReplaceEx(SettingsRepository.VisibleInvestorSQL, "Address.Investor", (fieldName ?? "") == "" ? "Investor" : fieldName);
        }
    }
}
