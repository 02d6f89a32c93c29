/*
 * Holds a double raw yield and its fmt string.
 */
namespace MarketDataProviderCore2;

public class TrailingAnnualDividendYield
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
