/*
 * Links a web user ID to an investor; both are marked ExplicitKey, so callers supply them.
 */
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class WebUserAccess
    {
        [ExplicitKey, Required] public int UserID { get; set; }
        [ExplicitKey, Required] public string Investor { get; set; }
        public string Description { get; set; }

    }
}
