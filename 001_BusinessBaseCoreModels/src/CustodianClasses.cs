/*
 * Plain data holders for a custodian entity and for one of its authorised activities. They have
 * settable properties and no behaviour of their own. Their dates are nullable DateTime values, so
 * an absent date stays null instead of becoming DateTime.MinValue.
 */
using System;

namespace BusinessBaseCore.Models
{
    public class Custodian
    {
        public string EntityType { get; set; }
        public string EntityName { get; set; }
        public string EntityId { get; set; }
        public string HomeCountry { get; set; }
        public string HostCountry { get; set; }
        public DateTime? NotificationDate { get; set; }
        public string Status { get; set; }
        public string MIC { get; set; }
        public string LEI { get; set; }
        public string Comment { get; set; }
        public string HeadOfficeAddress { get; set; }
        public string BranchAddress { get; set; }
        public string Authority { get; set; }
    }

    /// <summary>
    /// Holds one service entry. EntityId and ActivityId are strings, so any identifier text can be
    /// stored without numeric parsing.
    /// </summary>
    public class CustodianActivity
    {
        public string EntityId { get; set; }
        public string ActivityId { get; set; }
        public string ServiceName { get; set; }
        public string Comment { get; set; }
        public string Status { get; set; }
        public DateTime? AuthorisationNotificationDate { get; set; }
        public DateTime? AuthorisationEndDate { get; set; }
    }
}
