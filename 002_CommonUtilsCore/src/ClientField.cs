/*
 * Attribute, allowed on any target and repeatable, whose settable properties describe a client
 * field: lookup, extra value and label, criteria, change method, read-only flag, format, and a
 * negative column with its value; it holds data only.
 */
namespace CommonUtilsCore;

[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public sealed class ClientField : Attribute
{
    public string Field
    {
        get;
        set; 
    }
	
    public string Lookup
    {
        get;
        set; 
    }

    public string Extra
    {
        get;
        set; 
    }

    public string ExtraLabel
    {
        get;
        set; 
    }

    public string Criteria
    {
        get;
        set; 
    }
	
    public string ChangeMethod
    {
        get;
        set; 
    }
	
    public bool ReadOnly
    {
        get;
        set;                
	
    }
	
    public string Format
    {
        get;
        set; 

    }
        
    public string NegativeColumn
    {
        get;
        set;
    }
        
    public string NegativeColumnValue
    {
        get;
        set;
    }

}
