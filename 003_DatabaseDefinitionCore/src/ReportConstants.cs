/*
 * Defines the placeholder tokens and period names offered when setting up reports, and two methods
 * that build lists of them. The date tokens are names wrapped in «» marks, while the period names
 * are plain text. GetDateConstantList chooses token groups by three flags, and
 * GetPeriodConstantList returns every period name. Both methods build a new list on each call, so
 * a caller may change the list it gets without affecting later calls.
 */
using System.Collections.Generic;

namespace DatabaseDefinitionCore
{
    /// <summary>
    /// Holds only constants and list builders. A constant added here reaches the pickers only if it
    /// is also added to one of the two methods below.
    /// </summary>
    public static class ReportConstants
    {
        /// <summary>
        /// Date tokens in «» marks. GetDateConstantList splits them into a start-date group and an
        /// end-date group. Today and CurrDate are the only ones offered in both groups.
        /// </summary>
        public const string DATE_TODAY = "«Date»";
        public const string DATE_CURRDATE = "«CurrDate»";
        public const string DATE_REPORTSTARTDATE = "«ReportStartDate»";
        public const string DATE_REPORTENDDATE = "«ReportEndDate»";
        public const string DATE_LASTMONTHLASTDATE = "«LastMonthLastDate»";
        public const string DATE_LASTMONTHFIRSTDATE = "«LastMonthFirstDate»";
        public const string DATE_THISMONTHFIRSTDATE = "«ThisMonthFirstDate»";
        public const string DATE_THISMONTHLASTDATE = "«ThisMonthLastDate»";
        public const string DATE_LASTYEARLASTDATE = "«LastYearLastDate»";
        public const string DATE_LASTYEARFIRSTDATE = "«LastYearFirstDate»";
        public const string DATE_THISYEARFIRSTDATE = "«ThisYearFirstDate»";
        public const string DATE_THISYEARLASTDATE = "«ThisYearLastDate»";
        public const string DATE_THISQUARTERFIRSTDATE = "«ThisQuarterFirstDate»";
        public const string DATE_LASTQUARTERFIRSTDATE = "«LastQuarterFirstDate»";
        public const string DATE_LASTQUARTERLASTDATE = "«LastQuarterLastDate»";
        /// <summary>
        /// Yesterday and the three Previous tokens below are offered only in the end-date group,
        /// alongside the last-date tokens.
        /// </summary>
        public const string DATE_YESTERDAY = "«Yesterday»";
        public const string DATE_PREVIOUSYEAR = "«PreviousYear»";
        public const string DATE_PREVIOUSQUARTER = "«PreviousQuarter»";
        public const string DATE_PREVIOUSMONTH = "«PreviousMonth»";
        public const string DATE_LASTWEEKLASTDATE = "«LastWeekLastDate»";
        public const string DATE_THISWEEKFIRSTDATE = "«ThisWeekFirstDate»";
        public const string DATE_THISWEEKLASTDATE = "«ThisWeekLastDate»";
        /// <summary>
        /// These three open and subscription dates are offered only in the start-date group.
        /// </summary>
        public const string DATE_INVESTOROPENDATE = "«InvestorOpenDate»";
        public const string DATE_ACCOUNTOPENDATE = "«AccountOpenDate»";
        public const string DATE_FIRSTSUBSCRIPTIONDATE = "«FirstSubscriptionDate»";
        /// <summary>
        /// These two are not dates. GetDateConstantList still returns them, but only when
        /// includeReportFieldConstants is true.
        /// </summary>
        public const string CONST_MULTIREPORTINVESTOR = "«MultiReportInvestor»";
        public const string CONST_BASECURRENCY = "«BaseCurrency»";

        /// <summary>
        /// Period names are plain text without «» marks, and GetPeriodConstantList lists them in
        /// declaration order.
        /// </summary>
        public const string PERIOD_THISWEEK = "This Week";
        public const string PERIOD_THISMONTH = "This Month";
        public const string PERIOD_THISQUARTER = "This Quarter";
        public const string PERIOD_THISYEAR = "This Year";
        public const string PERIOD_PREVOIUSWEEK = "Previous Week";
        public const string PERIOD_PREVOIUSMONTH = "Previous Month";
        public const string PERIOD_PREVOIUSQUARTER = "Previous Quarter";
        public const string PERIOD_PREVOIUSYEAR = "Previous Year";

        public const string PERIOD_PREVOIUS2WEEKS = "Previous 2 Weeks";
        public const string PERIOD_PREVOIUS2MONTHS = "Previous 2 Months";
        public const string PERIOD_PREVOIUS2QUARTERS = "Previous 2 Quarters";
        public const string PERIOD_PREVOIUS2YEARS = "Previous 2 Years";

        public const string PERIOD_PREVOIUS3WEEKS = "Previous 3 Weeks";
        public const string PERIOD_PREVOIUS3MONTHS = "Previous 3 Months";
        /// <summary>
        /// The larger counts are uneven. Months go up to 4 and years up to 5, but weeks and
        /// quarters stop at 3, and the Last group below follows the same pattern.
        /// </summary>
        public const string PERIOD_PREVOIUS4MONTHS = "Previous 4 Months";
        public const string PERIOD_PREVOIUS3QUARTERS = "Previous 3 Quarters";
        public const string PERIOD_PREVOIUS3YEARS = "Previous 3 Years";
        public const string PERIOD_PREVOIUS4YEARS = "Previous 4 Years";
        public const string PERIOD_PREVOIUS5YEARS = "Previous 5 Years";

        /// <summary>
        /// Day counts exist only in the Last form, from Today up to 5 days.
        /// </summary>
        public const string PERIOD_TODAY = "Today";
        public const string PERIOD_LAST2DAYS = "Last 2 Days";
        public const string PERIOD_LAST3DAYS = "Last 3 Days";
        public const string PERIOD_LAST4DAYS = "Last 4 Days";
        public const string PERIOD_LAST5DAYS = "Last 5 Days";

        public const string PERIOD_LASTWEEK = "Last Week";
        public const string PERIOD_LASTMONTH = "Last Month";
        public const string PERIOD_LASTQUARTER = "Last Quarter";
        public const string PERIOD_LASTYEAR = "Last Year";

        public const string PERIOD_LAST2WEEKS = "Last 2 Weeks";
        public const string PERIOD_LAST2MONTHS = "Last 2 Months";
        public const string PERIOD_LAST2QUARTERS = "Last 2 Quarters";
        public const string PERIOD_LAST2YEARS = "Last 2 Years";

        public const string PERIOD_LAST3WEEKS = "Last 3 Weeks";
        public const string PERIOD_LAST3MONTHS = "Last 3 Months";
        public const string PERIOD_LAST4MONTHS = "Last 4 Months";
        public const string PERIOD_LAST3QUARTERS = "Last 3 Quarters";
        public const string PERIOD_LAST3YEARS = "Last 3 Years";
        public const string PERIOD_LAST4YEARS = "Last 4 Years";
        public const string PERIOD_LAST5YEARS = "Last 5 Years";

        public const string PERIOD_SINCESTART = "Since Start";

        /// <summary>
        /// Groups are appended in a fixed order: the shared tokens, then start tokens, then end
        /// tokens, then the two field tokens. For example, (true, false, false) gives 13 entries:
        /// Date, CurrDate and the 11 start tokens. (true, true, false) gives 2 + 11 + 12 = 25
        /// entries, and setting all three flags gives 27. With every flag false, the result is an
        /// empty list, not null.
        /// </summary>
        public static List<string> GetDateConstantList(bool includeStartDateConstants, bool includeEndDateConstants, bool includeReportFieldConstants)
        {
            var dateConstList = new List<string>();
            // The shared tokens are added once under either flag, so setting both flags does not
            // duplicate them.
            if (includeStartDateConstants || includeEndDateConstants)
            {
                dateConstList.Add(DATE_TODAY);
                dateConstList.Add(DATE_CURRDATE);
            }
            if (includeStartDateConstants == true)
            {
                dateConstList.Add(DATE_REPORTSTARTDATE);
                dateConstList.Add(DATE_LASTMONTHFIRSTDATE);
                dateConstList.Add(DATE_THISMONTHFIRSTDATE);
                dateConstList.Add(DATE_LASTYEARFIRSTDATE);
                dateConstList.Add(DATE_THISYEARFIRSTDATE);
                dateConstList.Add(DATE_THISQUARTERFIRSTDATE);
                dateConstList.Add(DATE_LASTQUARTERFIRSTDATE);
                dateConstList.Add(DATE_THISWEEKFIRSTDATE);
                dateConstList.Add(DATE_INVESTOROPENDATE);
                dateConstList.Add(DATE_ACCOUNTOPENDATE);
                dateConstList.Add(DATE_FIRSTSUBSCRIPTIONDATE);
            }
            if (includeEndDateConstants == true)
            {
                dateConstList.Add(DATE_REPORTENDDATE);
                dateConstList.Add(DATE_LASTMONTHLASTDATE);
                dateConstList.Add(DATE_THISMONTHLASTDATE);
                dateConstList.Add(DATE_LASTYEARLASTDATE);
                dateConstList.Add(DATE_THISYEARLASTDATE);
                dateConstList.Add(DATE_LASTQUARTERLASTDATE);
                dateConstList.Add(DATE_YESTERDAY);
                dateConstList.Add(DATE_PREVIOUSYEAR);
                dateConstList.Add(DATE_PREVIOUSQUARTER);
                dateConstList.Add(DATE_PREVIOUSMONTH);
                dateConstList.Add(DATE_LASTWEEKLASTDATE);
                dateConstList.Add(DATE_THISWEEKLASTDATE);
            }
            // This check does not depend on the date flags, so (false, false, true) returns just
            // the two field tokens.
            if(includeReportFieldConstants== true)
            {
                dateConstList.Add(CONST_MULTIREPORTINVESTOR);
                dateConstList.Add(CONST_BASECURRENCY);
            }
            return dateConstList;
        }

        /// <summary>
        /// Returns all 40 period names in their declaration order, grouped as This, Previous,
        /// Previous N, days, Last, Last N and Since Start.
        /// </summary>
        public static List<string> GetPeriodConstantList()
        {
            // The order of this initializer is the order callers receive. A period constant
            // missing from it is never offered, even though it is declared above.
            return new List<string>
            {
                PERIOD_THISWEEK,
                PERIOD_THISMONTH,
                PERIOD_THISQUARTER,
                PERIOD_THISYEAR,

                PERIOD_PREVOIUSWEEK,
                PERIOD_PREVOIUSMONTH,
                PERIOD_PREVOIUSQUARTER,
                PERIOD_PREVOIUSYEAR,

                PERIOD_PREVOIUS2WEEKS,
                PERIOD_PREVOIUS2MONTHS,
                PERIOD_PREVOIUS2QUARTERS,
                PERIOD_PREVOIUS2YEARS,

                PERIOD_PREVOIUS3WEEKS,
                PERIOD_PREVOIUS3MONTHS,
                PERIOD_PREVOIUS4MONTHS,
                PERIOD_PREVOIUS3QUARTERS,
                PERIOD_PREVOIUS3YEARS,
                PERIOD_PREVOIUS4YEARS,
                PERIOD_PREVOIUS5YEARS,

                PERIOD_TODAY,
                PERIOD_LAST2DAYS,
                PERIOD_LAST3DAYS,
                PERIOD_LAST4DAYS,
                PERIOD_LAST5DAYS,

                PERIOD_LASTWEEK,
                PERIOD_LASTMONTH,
                PERIOD_LASTQUARTER,
                PERIOD_LASTYEAR,

                PERIOD_LAST2WEEKS,
                PERIOD_LAST2MONTHS,
                PERIOD_LAST2QUARTERS,
                PERIOD_LAST2YEARS,

                PERIOD_LAST3WEEKS,
                PERIOD_LAST3MONTHS,
                PERIOD_LAST4MONTHS,
                PERIOD_LAST3QUARTERS,
                PERIOD_LAST3YEARS,
                PERIOD_LAST4YEARS,
                PERIOD_LAST5YEARS,

                PERIOD_SINCESTART,
            };
        }
    }
}
