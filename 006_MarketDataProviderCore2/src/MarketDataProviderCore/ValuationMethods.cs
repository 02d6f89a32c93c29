namespace MarketDataProviderCore
{
    /// <summary>
    /// Codes of the valuation methods an instrument's price may come from (see GetValuationMethods).
    /// </summary>
    public static class ValuationMethods
    {
        public const string QMP = "QMP";
        public const string QMPS = "QMPS";
        public const string AVM = "AVM";
        public const string AEM = "AEM";
        public const string IEM = "IEM";
    }
}
