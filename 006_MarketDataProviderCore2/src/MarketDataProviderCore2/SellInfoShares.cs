/*
 * Double raw plus short fmt and long longFmt text forms.
 */
namespace MarketDataProviderCore2;

public class SellInfoShares
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
