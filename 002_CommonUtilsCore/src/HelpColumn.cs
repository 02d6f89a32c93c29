/*
 * XMLHelpColumn carries the serialized text of a help column: name, formula, description and
 * group. HelpColumn adds Editable and Level and keeps a name-keyed map of the help columns its
 * formula depends on, which is excluded from XML.
 */
using System.Xml.Serialization;

namespace CommonUtilsCore;

[XmlInclude(typeof(HelpColumn))]
[Serializable()]
public class XMLHelpColumn
{
    private string helpColName;
    private string helpColFunc;
    private string description;
    private string infoGroup;

    public string HelpColName
    {
        get { return helpColName; }
        set { helpColName = value; }
    }
    public string HelpColFunc
    {
        get { return helpColFunc; }
        set { helpColFunc = value; }
    }
    public string Description
    {
        get { return description; }
        set { description = value; }
    }
    public string InfoGroup
    {
        get { return infoGroup; }
        set { infoGroup = value; }
    }
}

[Serializable()]
public class HelpColumn : XMLHelpColumn
{
	private Dictionary<string, HelpColumn> mColDepend;

	public HelpColumn() { mColDepend = new Dictionary<string, HelpColumn>(); }

	private bool editable;
    public bool Editable
    {
        get { return editable; }
        set { editable = value; }
    }

    private int level;
    public int Level
    {
        get { return level; }
        set { level = value; }
    }

    /// <summary>
    /// Filled after loading through AddDepend, called by HelpColumnUtils.AddDependencies.
    /// </summary>
    [XmlIgnore]
	public Dictionary<string, HelpColumn> Depending
	{
		get { return mColDepend;  }
	}
	public void AddDepend(HelpColumn cHC)
	{
		if (mColDepend == null)
			mColDepend = new Dictionary<string, HelpColumn>();

		// A name already present is ignored, so the first column added under that name stays.
		if(!mColDepend.ContainsKey(cHC.HelpColName))
			mColDepend.Add(cHC.HelpColName, cHC);
	}
}
