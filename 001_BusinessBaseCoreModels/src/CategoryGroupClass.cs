/*
 * Settable record of a category group, its address types and two selection flags.
 */
namespace BusinessBaseCore.Models
{
    public class CategoryGroupClass
    {
        public string CategoryGroup { get; set; }
        public string AddressTypes { get; set; }
        public bool MultiSelect { get; set; }
        public bool Sequential { get; set; }
    }
}
