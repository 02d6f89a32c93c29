/*
 * Groups a list of RapidAPIHistory entries with an int maxAge; history is null until assigned.
 */
using System.Collections.Generic;

namespace MarketDataProviderCore2;

public class UpgradeDowngradeHistory
{
    public List<RapidAPIHistory> history { get; set; }
    public int maxAge { get; set; }
}
