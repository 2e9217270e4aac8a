/*
 * Serializable data that pairs an item name with its outfit power entries, each holding a power
 * type and an integer value, plus a lookup by type.
 */
using System;
using UnityEngine;
using LORVIVIO;
using AdvancedInspector;

[Serializable]
[Expandable]
public class ItemOutfitPower
{
    public string       m_ItemName;

    [Collection(ExpandElements = true)]
    public OutfitPower[] m_Powers;

    /// <summary>
    /// A linear search that returns the first entry of that type, or null when none matches.
    /// </summary>
    public OutfitPower GetPower(eOutfitPower lType)
    {
        for (int i = 0; i < m_Powers.Length; i++)
        {
            if (m_Powers[i].m_PowerType == lType)
                return m_Powers[i];
        }

        return null;
    }

}

[Serializable]
[Expandable]
public class OutfitPower
{
    public eOutfitPower m_PowerType;
    public int          m_Value;
}
