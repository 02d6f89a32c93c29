/*
 * Loads help column definitions from an XML file through XmlSerializer, with the nested
 * HelpColumnCollection mapping the HelpColumns root and its Column elements. The path given to the
 * constructor is the fallback folder when the requested file is missing. After loading, the marker
 * forms in each formula become literal « and » characters, and HelpColumnUtils.AddDependencies
 * links columns whose formulas name each other.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace CommonUtilsCore;

public class BusinessLogic
{
    private string applicationPath;

    public BusinessLogic(string startPath)
    {
        applicationPath = startPath;

    }
    public List<HelpColumn> ReadHelpColumnsFromFile(string helpColumnFile)
    {
        List<HelpColumn> helpColumns = new List<HelpColumn>();

        if (!File.Exists(helpColumnFile))
        {
            // If the fallback HelpColumns.xml is missing too, the method returns an empty list.
            helpColumnFile = applicationPath + "\\HelpColumns.xml";
        }
        
        if (File.Exists(helpColumnFile))
        {
            // The file is decoded as UTF-16 (Encoding.Unicode).
            using (TextReader reader = new StreamReader(helpColumnFile, System.Text.Encoding.Unicode))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(HelpColumnCollection));
                // Cast the deserialized object to the appropriate XmlSer class type .
                HelpColumnCollection helpColCol = (HelpColumnCollection)serializer.Deserialize(reader);

                helpColumns = new List<HelpColumn>(helpColCol.HelpColumns);

                for (int i = 0; i < helpColumns.Count; i++)
                {
                    helpColumns[i].HelpColFunc = helpColumns[i].HelpColFunc.Replace("&#171;", "«");
                    helpColumns[i].HelpColFunc = helpColumns[i].HelpColFunc.Replace("&#187;", "»");
                    helpColumns[i].HelpColFunc = helpColumns[i].HelpColFunc.Replace("+#171;", "«");
                    helpColumns[i].HelpColFunc = helpColumns[i].HelpColFunc.Replace("+#187;", "»");
                }

                HelpColumnUtils.AddDependencies(helpColumns);
            }

        }

        return helpColumns;

    }

    [XmlRoot("HelpColumns")]
    public class HelpColumnCollection
    {
        [XmlElement("Column")]
        public HelpColumn[] HelpColumns { get; set; }
    }


}
