/*
 * Holds a double raw alongside fmt; nothing keeps the two consistent.
 */
namespace MarketDataProviderCore2;

public class ProfitMargins
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
