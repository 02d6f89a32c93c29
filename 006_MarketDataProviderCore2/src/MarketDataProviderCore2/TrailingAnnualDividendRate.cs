/*
 * Keeps a double raw rate with its fmt display text.
 */
namespace MarketDataProviderCore2;

public class TrailingAnnualDividendRate
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
