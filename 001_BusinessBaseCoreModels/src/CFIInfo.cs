/*
 * Holds six key/value string pairs: a category, a group and four attributes. KeyValuePair is an
 * immutable struct, so changing one part means assigning a whole new pair.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BusinessBaseCore.Models
{
    public class CFIInfo
    {
        public KeyValuePair<string,string> Category { get; set; }
        public KeyValuePair< string,string> Group { get; set; }
        public KeyValuePair< string,string> Attribute1 { get; set; }
        public KeyValuePair< string,string> Attribute2 { get; set; }
        public KeyValuePair< string,string> Attribute3 { get; set; }
        public KeyValuePair<string, string> Attribute4 { get; set; }

        public CFIInfo()
        {
            // A default pair has null Key and Value, so readers must expect nulls until a real
            // pair is assigned.
            Category = new KeyValuePair<string,string>();
            Group = new KeyValuePair<string, string>();
            Attribute1 = new KeyValuePair<string, string>();
            Attribute2 = new KeyValuePair<string, string>();
            Attribute3 = new KeyValuePair<string, string>();
            Attribute4 = new KeyValuePair<string, string>();
        }
    }
}
