/*
 * Plain data holder for investor, portfolio, broker, symbol and trade date values, with an empty
 * constructor and no behavior.
 */
using System;

namespace BusinessBaseCore.Models
{
    public class SaleConnection
    {
        public string Investor { get; set; }
        public string Portfolio { get; set; }
        public string Broker { get; set; }
        public string Symbol { get; set; }
        public DateTime TradeDate { get; set; }

        public SaleConnection()
        {
        }
    }
}
