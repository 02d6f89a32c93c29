/*
 * Stores a double raw with its fmt string; raw defaults to zero.
 */
namespace MarketDataProviderCore2;

public class SellPercentInsiderShares
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
