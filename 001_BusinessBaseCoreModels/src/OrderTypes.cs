/*
 * Pairs short order-type codes with readable names and builds a lookup keyed by code. Here each
 * name field is declared before its code field, the reverse of the other code classes.
 */
using System.Collections.Generic;
namespace BusinessBaseCore.Models
{
    public static class OrderTypes
        {
        
        public static string MarketOrder = "Market Order";
        public static string MarketOrderCode = "MO";

        public static string LimitOrder = "Limit Order";
        public static string LimitOrderCode = "LO";

        public static string StopOrder = "Stop Order";
        public static string StopOrderCode = "SO";

        public static string StopLimitOrder = "Stop-Limit Order";
        public static string StopLimitOrderCode = "STO";

        public static string TrailingStopOrder = "Trailing Stop Order";
        public static string TrailingStopOrderCode = "TSO";

        /// <summary>
        /// Returns a new dictionary on each call, starting with an empty code mapped to an empty
        /// name. The fields are assignable, so two codes set to the same value would make the
        /// initializer throw ArgumentException.
        /// </summary>
        public static Dictionary<string, string> GetOrderTypes()
        {
            Dictionary<string, string> retList = new Dictionary<string, string> {
                {"",""},
                {MarketOrderCode,MarketOrder},
                {LimitOrderCode,LimitOrder},
                {StopOrderCode, StopOrder},
                {StopLimitOrderCode,StopLimitOrder},
                {TrailingStopOrderCode,TrailingStopOrder}
            };
            return retList;
        }
    }
}
