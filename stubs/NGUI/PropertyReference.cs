// Stand-in for NGUI's PropertyReference: names a field or property of a component and reads or
// writes it by reflection (private and static members included).
using System;
using System.Reflection;
using UnityEngine;

[Serializable]
public class PropertyReference
{
    const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    [SerializeField] Component mTarget;
    [SerializeField] string mName;

    [NonSerialized] FieldInfo mField;
    [NonSerialized] PropertyInfo mProperty;

    public PropertyReference()
    {
    }

    public PropertyReference(Component target, string fieldName)
    {
        mTarget = target;
        mName = fieldName;
    }

    public bool isValid
    {
        get { return mTarget != null && !string.IsNullOrEmpty(mName); }
    }

    /// <summary>Looks the member up on the target's class and its bases; false if there is none.</summary>
    bool Cache()
    {
        if (mTarget != null && !string.IsNullOrEmpty(mName))
        {
            for (Type lType = mTarget.GetType(); lType != null; lType = lType.BaseType)
            {
                mField = lType.GetField(mName, kFlags | BindingFlags.DeclaredOnly);
                mProperty = mField == null ? lType.GetProperty(mName, kFlags | BindingFlags.DeclaredOnly) : null;
                if (mField != null || mProperty != null)
                {
                    return true;
                }
            }
        }
        mField = null;
        mProperty = null;
        return false;
    }

    /// <summary>The member's current value, or null when it cannot be read.</summary>
    public object Get()
    {
        if (mProperty == null && mField == null && isValid)
        {
            Cache();
        }
        if (mProperty != null)
        {
            return mProperty.CanRead ? mProperty.GetValue(mTarget, null) : null;
        }
        if (mField != null)
        {
            return mField.GetValue(mTarget);
        }
        return null;
    }

    /// <summary>Writes the value, converted to the member's type (to text with ToString); false if it cannot be.</summary>
    public bool Set(object value)
    {
        if (mProperty == null && mField == null && isValid)
        {
            Cache();
        }
        Type lType = mProperty != null ? mProperty.PropertyType : (mField != null ? mField.FieldType : null);
        if (lType == null || (mProperty != null && !mProperty.CanWrite))
        {
            return false;
        }
        object lValue;
        if (value == null || lType.IsInstanceOfType(value))
        {
            lValue = value;
        }
        else if (lType == typeof(string))
        {
            lValue = value.ToString();
        }
        else
        {
            try
            {
                lValue = Convert.ChangeType(value, lType);
            }
            catch (Exception)
            {
                return false;
            }
        }
        if (mProperty != null)
        {
            mProperty.SetValue(mTarget, lValue, null);
        }
        else
        {
            mField.SetValue(mTarget, lValue);
        }
        return true;
    }
}
