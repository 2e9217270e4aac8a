// Stand-in for the Advanced Inspector's Expandable attribute: an editor display hint with no
// effect at run time.
using System;

namespace AdvancedInspector
{
    public class ExpandableAttribute : Attribute
    {
    }
}
