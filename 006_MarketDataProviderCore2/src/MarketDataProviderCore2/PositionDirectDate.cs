/*
 * Keeps the date as a double raw along with its fmt text.
 */
namespace MarketDataProviderCore2;

public class PositionDirectDate
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
