/*
 * Holds the date as a double raw together with an fmt string.
 */
namespace MarketDataProviderCore2;

public class PositionIndirectDate
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
