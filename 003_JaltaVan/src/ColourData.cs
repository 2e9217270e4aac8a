/*
 * A background and foreground colour pair, set in the inspector for leaderboard rows.
 */
using UnityEngine;

[System.Serializable]
public class ColourData
{
    public Color BgColor;
    public Color FgColor;
}
