/*
 * Pairs a double raw with fmt and longFmt; the strings stay null until set.
 */
namespace MarketDataProviderCore2;

public class SharesShortPriorMonth
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
