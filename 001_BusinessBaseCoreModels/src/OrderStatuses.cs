/*
 * Lists order status texts as public static fields. Unlike the other code classes, there is no
 * separate short code and no lookup method, so the display text itself is the value.
 */
namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The class is not static, so it can be instantiated even though it has only static members.
    /// </summary>
    public class OrderStatuses
    {
        public static string AcceptedForBidding = "Accepted for bidding";
        public static string New = "New";
        public static string PendingNew = "Pending New";
        public static string PartiallyFilled = "Partially Filled";
        public static string Filled = "Filled";
        public static string DoneForDay = "Done for Day";
        public static string Calculated = "Calculated";
        public static string PendingCancel = "Pending Cancel";
        public static string PendingReplace = "Pending Replace";
        public static string Canceled = "Canceled";
        public static string Rejected = "Rejected";
        public static string Stopped = "Stopped";
        public static string Expired = "Expired";
        public static string Suspended="Suspended";
    }
}
