/*
 * A dotted version number such as "2.1.4", compared part by part as numbers (so 2.10 is later
 * than 2.9). Missing parts count as 0, so "2.1" equals "2.1.0"; a part's trailing non-digits are
 * ignored, and an empty or missing version is 0.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Parts are reduced to trimmed numbers with trailing zeros dropped, so Compare, Equals and
/// GetHashCode all agree. For example, "2.1" and "2.1.0" both become 2, 1.
/// </summary>
public class VersionNumber
{
    private readonly string m_Text;
    private readonly int[] m_Parts;

    /// <summary>
    /// Each dot-separated part keeps only its leading digits: "2.1.4b" gives 2, 1, 4, and a part
    /// that starts with a non-digit, as in "2.x", gives 0. A null string is read as empty. An empty
    /// string splits into one empty part, which becomes 0 and is then dropped, leaving no parts.
    /// </summary>
    public VersionNumber(string lVersion)
    {
        m_Text = lVersion ?? string.Empty;
        List<int> lParts = new List<int>();
        foreach (string lPart in m_Text.Trim().Split('.'))
        {
            int lValue = 0;
            for (int i = 0; i < lPart.Length && char.IsDigit(lPart[i]); i++)
            {
                lValue = lValue * 10 + (lPart[i] - '0');
            }
            lParts.Add(lValue);
        }
        // Trailing zero parts are dropped so equal versions have equal parts.
        while (lParts.Count > 0 && lParts[lParts.Count - 1] == 0)
        {
            lParts.RemoveAt(lParts.Count - 1);
        }
        m_Parts = lParts.ToArray();
    }

    public static bool operator >(VersionNumber lA, VersionNumber lB)
    {
        return Compare(lA, lB) > 0;
    }

    public static bool operator <(VersionNumber lA, VersionNumber lB)
    {
        return Compare(lA, lB) < 0;
    }

    public static bool operator ==(VersionNumber lA, VersionNumber lB)
    {
        return Compare(lA, lB) == 0;
    }

    public static bool operator !=(VersionNumber lA, VersionNumber lB)
    {
        return Compare(lA, lB) != 0;
    }

    /// <summary>
    /// A null reference sorts below every version, even an empty one, and two nulls are equal.
    /// Otherwise the shorter part list is padded with zeros: "2.10" against "2.9" compares 2 with
    /// 2, then 10 with 9, and returns 1.
    /// </summary>
    private static int Compare(VersionNumber lA, VersionNumber lB)
    {
        if (ReferenceEquals(lA, null) || ReferenceEquals(lB, null))
        {
            return (ReferenceEquals(lA, null) ? 0 : 1) - (ReferenceEquals(lB, null) ? 0 : 1);
        }
        int lCount = Math.Max(lA.m_Parts.Length, lB.m_Parts.Length);
        for (int i = 0; i < lCount; i++)
        {
            int lPartA = i < lA.m_Parts.Length ? lA.m_Parts[i] : 0;
            int lPartB = i < lB.m_Parts.Length ? lB.m_Parts[i] : 0;
            if (lPartA != lPartB)
            {
                return lPartA < lPartB ? -1 : 1;
            }
        }
        return 0;
    }

    public override bool Equals(object lOther)
    {
        return lOther is VersionNumber && Compare(this, (VersionNumber)lOther) == 0;
    }

    /// <summary>
    /// Built from the trimmed parts, so versions that Compare finds equal, such as "2.1" and
    /// "2.1.0", hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        int lHash = 17;
        foreach (int lPart in m_Parts)
        {
            lHash = lHash * 31 + lPart;
        }
        return lHash;
    }

    /// <summary>
    /// Returns the text as given, so two equal versions may print differently.
    /// </summary>
    public override string ToString()
    {
        return m_Text;
    }
}
