/*
 * Carries one amount as a raw long plus two formatted texts.
 */
namespace MarketDataProviderCore2;

public class Earnings
{
    public long raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
