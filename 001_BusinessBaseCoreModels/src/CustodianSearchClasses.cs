/*
 * Shapes a search request body: a core name, a keyword, paging and sort settings, and exactly
 * three criteria entries.
 */
namespace BusinessBaseCore.Models
{
    public class RequestPayload
    {
        public string core { get; set; }
        /// <summary>
        /// This is a public field, not a property, and Json.NET still serializes it.
        /// </summary>
        public RequestCriteria[] criteria = new RequestCriteria[3];
        public string keyword { get; set; }
        public string pagingSize { get; set; }
        public string sortField { get; set; }
        public int start { get; set; }
        public string wt { get; set; }

        /// <summary>
        /// Fills all three slots, so callers can set criteria[0] to criteria[2] directly without
        /// null checks.
        /// </summary>
        public RequestPayload()
        {
            this.criteria[0] = new RequestCriteria();
            this.criteria[1] = new RequestCriteria();
            this.criteria[2] = new RequestCriteria();
        }
    }

    public class RequestCriteria
    {
        public bool isParent { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string value { get; set; }
    }
}
