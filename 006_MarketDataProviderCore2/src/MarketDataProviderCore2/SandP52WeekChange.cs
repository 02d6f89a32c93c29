/*
 * Pairs a double raw with fmt; both start unset (zero and null).
 */
namespace MarketDataProviderCore2;

public class SandP52WeekChange
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
