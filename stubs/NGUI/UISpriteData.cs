// Stand-in for NGUI's UISpriteData: one named sprite of an atlas.
[System.Serializable]
public class UISpriteData
{
    public string name = "Sprite";
}
