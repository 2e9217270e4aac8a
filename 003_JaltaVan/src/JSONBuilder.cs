/*
 * Writes JSON text piece by piece into one reused buffer: objects, named arrays whose elements are
 * opened and closed one by one, and named values. Commas go between the members of each object
 * or array, strings are escaped, and numbers are written in the invariant culture; a float always
 * carries a decimal point, so a JSON reader gives it back as a double.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class JSONBuilder
{
    private readonly StringBuilder m_Builder;

    // One entry per open object, array or array element: whether it already has a member, so the
    // next member needs a comma before it. The first entry is the top level.
    private readonly List<bool> m_HasMember = new List<bool>();

    public JSONBuilder(int lCapacity)
    {
        m_Builder = new StringBuilder(lCapacity);
        Clear();
    }

    public void Clear()
    {
        m_Builder.Length = 0;
        m_HasMember.Clear();
        m_HasMember.Add(false);
    }

    public void BeginObject()
    {
        BeginMember();
        m_Builder.Append('{');
        m_HasMember.Add(false);
    }

    public void EndObject()
    {
        EndLevel();
        m_Builder.Append('}');
    }

    public void BeginArray(string lName)
    {
        BeginNamedMember(lName);
        m_Builder.Append('[');
        m_HasMember.Add(false);
    }

    public void EndArray()
    {
        EndLevel();
        m_Builder.Append(']');
    }

    /// <summary>
    /// Opens the next element of the current array; what is written until EndArrayElement is
    /// that element.
    /// </summary>
    public void BeginArrayElement()
    {
        BeginMember();
        m_HasMember.Add(false);
    }

    public void EndArrayElement()
    {
        EndLevel();
    }

    public void AppendValue(string lName, string lValue)
    {
        BeginNamedMember(lName);
        AppendString(lValue);
    }

    public void AppendValue(string lName, int lValue)
    {
        BeginNamedMember(lName);
        m_Builder.Append(lValue.ToString(CultureInfo.InvariantCulture));
    }

    public void AppendValue(string lName, float lValue)
    {
        BeginNamedMember(lName);
        AppendFloat(lValue);
    }

    public void AppendValue(string lName, bool lValue)
    {
        BeginNamedMember(lName);
        m_Builder.Append(lValue ? "true" : "false");
    }

    public void AppendValue(string lName, Vector3 lValue)
    {
        BeginNamedMember(lName);
        m_Builder.Append("{\"x\":");
        AppendFloat(lValue.x);
        m_Builder.Append(",\"y\":");
        AppendFloat(lValue.y);
        m_Builder.Append(",\"z\":");
        AppendFloat(lValue.z);
        m_Builder.Append('}');
    }

    public override string ToString()
    {
        return m_Builder.ToString();
    }

    private void BeginMember()
    {
        int lLevel = m_HasMember.Count - 1;
        if (m_HasMember[lLevel])
        {
            m_Builder.Append(',');
        }
        m_HasMember[lLevel] = true;
    }

    private void BeginNamedMember(string lName)
    {
        BeginMember();
        AppendString(lName);
        m_Builder.Append(':');
    }

    private void EndLevel()
    {
        if (m_HasMember.Count > 1)
        {
            m_HasMember.RemoveAt(m_HasMember.Count - 1);
        }
    }

    private void AppendFloat(float lValue)
    {
        if (float.IsNaN(lValue) || float.IsInfinity(lValue))
        {
            // JSON has no such numbers.
            m_Builder.Append("null");
            return;
        }
        string lText = lValue.ToString("R", CultureInfo.InvariantCulture);
        m_Builder.Append(lText);
        if (lText.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
        {
            m_Builder.Append(".0");
        }
    }

    private void AppendString(string lValue)
    {
        if (lValue == null)
        {
            m_Builder.Append("null");
            return;
        }
        m_Builder.Append('"');
        foreach (char lChar in lValue)
        {
            switch (lChar)
            {
                case '"': m_Builder.Append("\\\""); break;
                case '\\': m_Builder.Append("\\\\"); break;
                case '\n': m_Builder.Append("\\n"); break;
                case '\r': m_Builder.Append("\\r"); break;
                case '\t': m_Builder.Append("\\t"); break;
                case '\b': m_Builder.Append("\\b"); break;
                case '\f': m_Builder.Append("\\f"); break;
                default:
                    if (lChar < ' ')
                    {
                        m_Builder.Append("\\u").Append(((int)lChar).ToString("x4"));
                    }
                    else
                    {
                        m_Builder.Append(lChar);
                    }
                    break;
            }
        }
        m_Builder.Append('"');
    }
}
