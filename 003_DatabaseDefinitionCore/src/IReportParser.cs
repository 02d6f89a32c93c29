namespace DatabaseDefinitionCore
{
    using DBConnectionCore;

    /// <summary>
    /// Expands the placeholders of a report expression into SQL text.
    /// </summary>
    public interface IReportParser
    {
        string SettInnSQL(string SQLUttr, IReportSettings repConst);
    }
}
