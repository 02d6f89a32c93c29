using System;
using System.Linq;
using CommonUtilsCore;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Country rules: settlement days counted over working days and public holidays.
    /// </summary>
    public class CountryRepository : BaseRepository
    {
        /// <summary>
        /// The trade date moved forward by the instrument's DaysToSettlement, or the module's when the
        /// instrument has none, counting only weekdays that are not public holidays in the instrument's
        /// country (the base country when it has none).
        /// </summary>
        public DateTime GetSettlementDate(string module, DateTime tradeDate, string symbol)
        {
            var instrument = LoadFirstOrDefault<Instruments, object>(Modules.Total, "SELECT * FROM Instruments WHERE Symbol=@Symbol", new { Symbol = symbol ?? "" });
            int moduleIndex = SettingsRepository.ModuleIndex(module);
            long days = instrument?.DaysToSettlement ?? (moduleIndex >= 0 ? SettingsRepository.ModuleSetup[moduleIndex].DaysToSettlement : null) ?? 0;
            string country = (instrument?.Country ?? "") != "" ? instrument.Country : SettingsRepository.GeneralSetup.BaseCountry;
            var holidays = LoadData<DateTime, object>(Modules.Total, "SELECT HolidaysDate FROM PublicHolidays WHERE Country=@Country", new { Country = country })
                .Select(d => d.Date).ToHashSet();

            DateTime settlementDate = tradeDate.Date;
            while (days > 0)
            {
                settlementDate = settlementDate.AddDays(1);
                if (settlementDate.DayOfWeek != DayOfWeek.Saturday && settlementDate.DayOfWeek != DayOfWeek.Sunday && !holidays.Contains(settlementDate))
                    days--;
            }
            return settlementDate;
        }
    }
}
