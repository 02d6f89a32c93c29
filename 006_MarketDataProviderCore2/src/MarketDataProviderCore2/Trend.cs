namespace MarketDataProviderCore2;

/// <summary>
/// Analyst recommendation counts for one period.
/// </summary>
public class Trend
{
    public string period { get; set; }
    public int strongBuy { get; set; }
    public int buy { get; set; }
    public int hold { get; set; }
    public int sell { get; set; }
    public int strongSell { get; set; }
}
