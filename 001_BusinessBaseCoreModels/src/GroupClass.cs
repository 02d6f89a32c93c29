/*
 * Maps a group row keyed by its Group name, which callers must supply, since ExplicitKey means no
 * generated key.
 */
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class GroupClass
    {
        [ExplicitKeyAttribute]
        public string Group { get; set; }
        public string Users { get; set; }
        public string LegalEntity { get; set; }
    }
}
