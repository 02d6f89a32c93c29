/*
 * Stores the date as a double raw plus its fmt string.
 */
namespace MarketDataProviderCore2;

public class StartDate
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
