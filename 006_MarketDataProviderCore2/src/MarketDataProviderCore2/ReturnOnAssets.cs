/*
 * Holds a double raw and fmt; raw defaults to zero when unset.
 */
namespace MarketDataProviderCore2;

public class ReturnOnAssets
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
