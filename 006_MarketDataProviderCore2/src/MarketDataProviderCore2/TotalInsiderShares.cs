/*
 * Stores a double raw alongside fmt and longFmt strings.
 */
namespace MarketDataProviderCore2;

public class TotalInsiderShares
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
