/*
 * Maps one Instrument XML element to an object through XmlSerializer, with each property bound to
 * a child element of the same upper-case name, and InstrumentsPB holds a list of these. Prices and
 * the nominal value are read as decimals, while the three timestamps stay as raw strings, so any
 * date parsing happens wherever they are used.
 */
using System.Xml.Serialization;

namespace MarketDataProviderCore
{
    [XmlRoot(ElementName = "Instrument")]
    public class InstrumentPB
    {

        [XmlElement(ElementName = "VP_NO")]
        public string VP_NO { get; set; }

        [XmlElement(ElementName = "TS_EXCH_ID")]
        public string TS_EXCH_ID { get; set; }

        [XmlElement(ElementName = "ISO_CURR")]
        public string ISO_CURR { get; set; }

        [XmlElement(ElementName = "VP_NAME")]
        public string VP_NAME { get; set; }

        [XmlElement(ElementName = "TICKER_CODE")]
        public string TICKER_CODE { get; set; }

        [XmlElement(ElementName = "COUNTRY_CODE")]
        public string COUNTRY_CODE { get; set; }

        [XmlElement(ElementName = "VP_TYPE")]
        public string VP_TYPE { get; set; }

        [XmlElement(ElementName = "SECTOR_CODE")]
        public string SECTOR_CODE { get; set; }

        [XmlElement(ElementName = "VP_GROUP")]
        public string VP_GROUP { get; set; }

        [XmlElement(ElementName = "INSTRUMENT_SOURCE")]
        public string INSTRUMENT_SOURCE { get; set; }

        [XmlElement(ElementName = "VP_COMMENT")]
        public string VP_COMMENT { get; set; }

        [XmlElement(ElementName = "ISSUER_LEI")]
        public string ISSUER_LEI { get; set; }

        [XmlElement(ElementName = "SEDOL_NO")]
        public string SEDOL_NO { get; set; }

        /// <summary>
        /// Non-nullable, so a missing NOM_VALUE element leaves 0, which can't be told apart from a
        /// real zero; the same holds for the price and rate fields below.
        /// </summary>
        [XmlElement(ElementName = "NOM_VALUE")]
        public decimal NOM_VALUE { get; set; }

        /// <summary>
        /// Nullable, unlike the other decimals, so when the element is absent the property stays
        /// null instead of 0.
        /// </summary>
        [XmlElement(ElementName = "ESG_SCORE")]
        public decimal? ESG_SCORE { get; set; }

        [XmlElement(ElementName = "CLOSE_PRICE")]
        public decimal CLOSE_PRICE { get; set; }

        [XmlElement(ElementName = "CLOSE_TIMESTAMP")]
        public string CLOSE_TIMESTAMP { get; set; }

        [XmlElement(ElementName = "LAST_RATE")]
        public decimal LAST_RATE { get; set; }

        [XmlElement(ElementName = "LAST_TIMESTAMP")]
        public string LAST_TIMESTAMP { get; set; }

        [XmlElement(ElementName = "THEORETICAL_PRICE")]
        public decimal THEORETICAL_PRICE { get; set; }

        [XmlElement(ElementName = "THEORETICAL_TIMESTAMP")]
        public string THEORETICAL_TIMESTAMP { get; set; }

    }
}
