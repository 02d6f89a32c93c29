/*
 * raw is typed as object, so any value fits, and callers must check its runtime type before using
 * it.
 */
namespace MarketDataProviderCore2;

public class Value
{
    public object raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
