/*
 * Class whose only member is a settable string naming the record type.
 */
namespace CommonUtilsCore;

public class BaseRecord
{
    public string RecordType { get; set; }

}
