/*
 * Holds a login user record and the display texts for the access levels a user can have.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class UserClass
    {
        /// <summary>
        /// User is a caller-supplied key for Dapper.Contrib; User, Password, Name and Level are all
        /// marked Required for validation.
        /// </summary>
        [ExplicitKey, Required] public string User { get; set; }

        /// <summary>
        /// Browsable(false) hides Password from property grids and similar designers.
        /// </summary>
        [Browsable(false), Required] public string Password { get; set; }

        [Required] public string Name { get; set; }

        [Required] public UserAccessLevels Level { get; set; }

        public DateTime LastChanged { get; set; }
        public int IncorrectLogins { get; set; }
        public string Profile { get; set; }
        public string LegalEntity { get; set; }
    }
    /// <summary>
    /// Each text starts with a number and " : ", running from 0 to 50 as the described rights
    /// narrow.
    /// </summary>
    public static class UserAccessDescription
    {
        public static string Admin = "0 : Administrator (All rights with adding users)";
        public static string BackOffice = "1 : Backoffice (All rights)";
        public static string FrontOffice = "10 : Frontoffice (Approved not allowed)";
        public static string Controller = "20 : Controller (View records, not change)";
        public static string ReportsOnlyWithSave = "30 : Reports only (Save Report allowed)";
        public static string ReportsOnlyWithoutSave = "40 : Reports only (Save Report not allowed)";
        public static string AccessDenied = "50 : Access denied (No access allowed)";
    }
}
