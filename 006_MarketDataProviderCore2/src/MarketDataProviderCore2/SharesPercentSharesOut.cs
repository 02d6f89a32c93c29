/*
 * Holds a double raw paired with an fmt display string.
 */
namespace MarketDataProviderCore2;

public class SharesPercentSharesOut
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
