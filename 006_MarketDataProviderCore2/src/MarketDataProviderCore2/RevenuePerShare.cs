/*
 * Holds a double raw along with an fmt string.
 */
namespace MarketDataProviderCore2;

public class RevenuePerShare
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
