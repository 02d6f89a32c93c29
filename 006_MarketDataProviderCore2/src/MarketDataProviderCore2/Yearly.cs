namespace MarketDataProviderCore2;

/// <summary>
/// Ties an int date to Revenue and Earnings objects; both stay null until assigned.
/// </summary>
public class Yearly
{
    public int date { get; set; }
    public Revenue revenue { get; set; }
    public Earnings earnings { get; set; }
}
