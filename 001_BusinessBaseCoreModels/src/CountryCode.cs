/*
 * Maps one country to its codes in several schemes: stock, currency, user, tax and ISO codes, the
 * codes used by several external data services, and a region. Every field is a plain string with
 * no key or required markers.
 */
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class CountryCode
    {
        public string Country { get; set; }
        public string StockCode { get; set; }
        public string CurrencyCode { get; set; }
        public string UserCode { get; set; }
        public string TaxCode { get; set; }
        public string ISOCode { get; set; }
        public string BloombergCode { get; set; }
        public string EcovisionCode { get; set; }
        public string FalconCode { get; set; }
        public string ReuterCode { get; set; }
        public string SixTraderCode { get; set; }
        public string OnlineTraderCode { get; set; }
        public string NetfondsCode { get; set; }
        public string YahooCode { get; set; }
        public string Region { get; set; }
    }

}
