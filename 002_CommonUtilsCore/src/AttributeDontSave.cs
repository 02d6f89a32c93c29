/*
 * Marker attribute with no data, usable on methods, properties, fields and parameters.
 */
namespace CommonUtilsCore;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class AttributeDontSave : Attribute
{
    public AttributeDontSave() { }
}
