/*
 * Pairs a double raw with an fmt string.
 */
namespace MarketDataProviderCore2;

public class TotalCashPerShare
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
