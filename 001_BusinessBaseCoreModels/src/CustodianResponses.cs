/*
 * Shapes for deserializing the Solr-style JSON replies that CustodianRepository reads. Each reply
 * is a collection holding a responseHeader and a response, and the response holds numFound, start
 * and a docs array. Entity and activity replies share ResponseHeader and Params but differ in
 * their response and document types. Property names follow the JSON keys as written, and most
 * dates are kept as strings, so no date parsing happens on load.
 */
using BusinessBaseCore.Models;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Target type for deserializing GetCustodianList's reply.
    /// </summary>
    public class EntityResponseCollection
    {
        public ResponseHeader responseHeader { get; set; }
        public EntityResponse response { get; set; }
    }

    /// <summary>
    /// Target type for deserializing GetActivityList's reply.
    /// </summary>
    public class ActivityResponseCollection
    {
        public ResponseHeader responseHeader { get; set; }
        public ActivityResponse response { get; set; }
    }

    public class ResponseHeader
    {
        public int status { get; set; }
        public int QTime { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword params serve as the property name, and it still binds
        /// to the "params" key.
        /// </summary>
        public Params @params { get; set; }
    }

    public class Params
    {
        public string q { get; set; }
        public string indent { get; set; }
        public string fl { get; set; }
        public string start { get; set; }
        /// <summary>
        /// Typed as object so that either a single string or an array can be stored without a type
        /// mismatch.
        /// </summary>
        public object fq { get; set; }
        public string sort { get; set; }
        public string rows { get; set; }
        public string wt { get; set; }
    }

    public class EntityResponse
    {
        /// <summary>
        /// numFound is the total number of matches, so it can exceed docs.Length when the rows
        /// limit cuts the reply short.
        /// </summary>
        public int numFound { get; set; }
        public int start { get; set; }
        public EntityDocs[] docs { get; set; }
    }

    public class ActivityResponse
    {
        public int numFound { get; set; }
        public int start { get; set; }
        public ActivityDocs[] docs { get; set; }
    }

    // Docs returned by entity query
    public class EntityDocs
    {
        public string id { get; set; }
        public string ae_entityTypeCode { get; set; }
        public string ae_lastUpdate { get; set; }
        public string ae_lastUpdateStr { get; set; }
        public string ae_lei { get; set; }
        public string ae_headOfficeLei { get; set; }
        public string ae_entityName { get; set; }
        public string[] collectorParent { get; set; }
        public string ae_officeType { get; set; }
        public string ae_competentAuthority { get; set; }
        public string ae_homeMemberState { get; set; }
        public string ae_hostMemberState { get; set; }
        public string ae_headOfficeAddress { get; set; }
        public string ae_branchAddress { get; set; }
        public string ae_comment { get; set; }
        public string ae_status { get; set; }
        public string ae_authorisationNotificationDate { get; set; }
        public string ae_authorisationNotificationDateStr { get; set; }
        public string ae_authorisationWithdrawalEndDateStr { get; set; }
        public string entity_type { get; set; }
        public string type_s { get; set; }
        public string ae_entityTypeLabel { get; set; }
        public string _root_ { get; set; }
        /// <summary>
        /// These two are numeric, so a JSON null or a non-numeric value in these keys makes
        /// deserialization fail.
        /// </summary>
        public int ae_dbId { get; set; }
        public long _version_ { get; set; }
        public string timestamp { get; set; }
    }

    // Docs returned by activity query
    public class ActivityDocs
    {
        public string id { get; set; }
        public string ac_serviceName { get; set; }
        public string ac_authorisationNotificationDateStr { get; set; }
        public string ac_status { get; set; }
        public string ac_comment { get; set; }
        public string entity_type { get; set; }
        public string _root_ { get; set; }
        public string type_s { get; set; }
        public string ac_authorisationEndDate { get; set; }
        public string ac_authorisationNotificationDate { get; set; }
        public long _version_ { get; set; }
        public string timestamp { get; set; }
    }
}
