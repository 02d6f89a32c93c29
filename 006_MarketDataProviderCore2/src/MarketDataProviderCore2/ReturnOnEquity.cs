/*
 * Pairs a double raw with its fmt string; nothing ties them together.
 */
namespace MarketDataProviderCore2;

public class ReturnOnEquity
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
