// Stand-in for NGUI's UIAtlas: a list of named sprites, looked up by name.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

    public List<UISpriteData> spriteList
    {
        get { return mSprites; }
        set { mSprites = value; }
    }

    /// <summary>The sprite of that name, or null when the atlas has none.</summary>
    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        for (int i = 0; i < mSprites.Count; i++)
        {
            UISpriteData lSprite = mSprites[i];
            if (lSprite != null && lSprite.name == name)
            {
                return lSprite;
            }
        }
        return null;
    }
}
