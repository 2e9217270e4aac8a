// Stand-in for the Advanced Inspector's class attribute: marks a class for the editor's custom
// inspector; it has no effect at run time.
using System;

namespace AdvancedInspector
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AdvancedInspectorAttribute : Attribute
    {
        public AdvancedInspectorAttribute(bool inspectDefaultItems, bool showScript)
        {
        }
    }
}
