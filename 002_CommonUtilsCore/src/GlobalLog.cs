using static CommonUtilsCore.Logger;

namespace CommonUtilsCore;

/// <summary>
///  Declares a log that can be used throughout a program state.
/// </summary>
public static class GlobalLog
{
    /// <summary>
    /// Static log that can be accesses directly via GlobalLog.StaticLog
    /// </summary>
    public static Logger StaticLog = new ();
}
