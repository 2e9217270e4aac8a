// Stand-in for NGUI's UILabel: keeps its text, font and colours, and sizes itself to the printed
// text, each character taking 0.6 of the font size in width and each line the font size in height.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    const float kCharacterWidth = 0.6f;

    static readonly Regex s_Markup = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisuc]|/?su[bp]|/?url(?:=[^\]]*)?)\]");

    [SerializeField] UIFont mFont;
    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] int mMaxLineCount = 0;
    [SerializeField] bool mApplyGradient = false;
    [SerializeField] Color mGradientTop = Color.white;
    [SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
    [SerializeField] Color mEffectColor = Color.black;

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? "";
            ProcessText();
        }
    }

    /// <summary>Clamped to 0..256 as NGUI does.</summary>
    public int fontSize
    {
        get { return mFontSize; }
        set
        {
            mFontSize = Mathf.Clamp(value, 0, 256);
            ProcessText();
        }
    }

    public int maxLineCount
    {
        get { return mMaxLineCount; }
        set
        {
            mMaxLineCount = Mathf.Max(value, 0);
            ProcessText();
        }
    }

    public UIFont bitmapFont
    {
        get { return mFont; }
        set { mFont = value; }
    }

    public bool applyGradient
    {
        get { return mApplyGradient; }
        set { mApplyGradient = value; }
    }

    public Color gradientTop
    {
        get { return mGradientTop; }
        set { mGradientTop = value; }
    }

    public Color gradientBottom
    {
        get { return mGradientBottom; }
        set { mGradientBottom = value; }
    }

    public Color effectColor
    {
        get { return mEffectColor; }
        set { mEffectColor = value; }
    }

    /// <summary>Resizes the widget to the printed text: the longest line by the line count (at most maxLineCount).</summary>
    void ProcessText()
    {
        string[] lLines = s_Markup.Replace(mText, "").Split('\n');
        int lLineCount = lLines.Length;
        if (mMaxLineCount > 0 && lLineCount > mMaxLineCount)
        {
            lLineCount = mMaxLineCount;
        }
        int lLongest = 0;
        for (int i = 0; i < lLineCount; i++)
        {
            lLongest = Mathf.Max(lLongest, lLines[i].Length);
        }
        width = Mathf.RoundToInt(lLongest * mFontSize * kCharacterWidth);
        height = lLineCount * mFontSize;
    }
}
