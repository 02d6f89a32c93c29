namespace BusinessBaseCore.Models
{
    /// <summary>
    /// One information group of a module and the groups it may be combined with (comma-separated).
    /// </summary>
    public class GroupConnection
    {
        public string GroupName { get; set; }
        public string ConnectedGroups { get; set; }
        public string Module { get; set; }
    }
}
