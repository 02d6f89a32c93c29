/*
 * Groups a list of Trend entries with an int maxAge; trend stays null until assigned.
 */
using System.Collections.Generic;

namespace MarketDataProviderCore2;

public class RecommendationTrend
{
    public List<Trend> trend { get; set; }
    public int maxAge { get; set; }
}
