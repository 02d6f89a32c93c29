namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Access levels of UserClass; the values are the leading numbers of UserAccessDescription.
    /// </summary>
    public enum UserAccessLevels
    {
        Admin = 0,
        BackOffice = 1,
        FrontOffice = 10,
        Controller = 20,
        ReportsOnlyWithSave = 30,
        ReportsOnlyWithoutSave = 40,
        AccessDenied = 50
    }
}
