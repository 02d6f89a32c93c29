/*
 * Keeps a double raw figure together with its fmt display string.
 */
namespace MarketDataProviderCore2;

public class PctHeld
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
