/*
 * Holds the Instruments root, whose Instrument children sit directly beneath it with no wrapper
 * element and fill InstrumentList in document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MarketDataProviderCore
{
    [XmlRoot(ElementName = "Instruments")]
    public class InstrumentsPB
    {
        [XmlElement(ElementName = "Instrument")]
        public List<InstrumentPB> InstrumentList { get; set; }
    }
}
