// Stand-in for the Advanced Inspector's Collection attribute: editor display settings for a list
// or array field, with no effect at run time.
using System;

namespace AdvancedInspector
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CollectionAttribute : Attribute
    {
        public bool ExpandElements { get; set; }

        public Type EnumType { get; set; }

        public bool Sortable { get; set; }
    }
}
