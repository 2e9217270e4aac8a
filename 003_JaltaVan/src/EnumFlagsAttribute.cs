/*
 * Marks an enum field as a set of flags of the given enum type, so the inspector edits it as a
 * mask rather than a single value.
 */
using System;
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
    public readonly Type enumType;

    public EnumFlagsAttribute(Type lEnumType)
    {
        enumType = lEnumType;
    }
}
