/*
 * Holds the date as a double raw together with its fmt text.
 */
namespace MarketDataProviderCore2;

public class SharesShortPreviousMonthDate
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
