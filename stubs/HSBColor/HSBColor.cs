// Stand-in for the community HSBColor script: a colour as hue, saturation, brightness and alpha
// (each 0..1), converted to and from RGB, with a lerp that takes the hue the short way round.
using UnityEngine;

public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    private HSBColor(float h, float s, float b, float a)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public HSBColor(Color col)
    {
        float lMax = Mathf.Max(col.r, Mathf.Max(col.g, col.b));
        float lMin = Mathf.Min(col.r, Mathf.Min(col.g, col.b));
        float lDelta = lMax - lMin;

        h = 0.0f;
        if (lDelta > 0.0f)
        {
            if (lMax == col.r)
            {
                h = (col.g - col.b) / lDelta;
            }
            else if (lMax == col.g)
            {
                h = 2.0f + (col.b - col.r) / lDelta;
            }
            else
            {
                h = 4.0f + (col.r - col.g) / lDelta;
            }
            h = Mathf.Repeat(h / 6.0f, 1.0f);
        }
        s = lMax > 0.0f ? lDelta / lMax : 0.0f;
        b = lMax;
        a = col.a;
    }

    public static Color ToColor(HSBColor hsbColor)
    {
        float lBrightness = hsbColor.b;
        if (hsbColor.s <= 0.0f)
        {
            return new Color(lBrightness, lBrightness, lBrightness, hsbColor.a);
        }

        float lHue = Mathf.Repeat(hsbColor.h, 1.0f) * 6.0f;
        int lSector = Mathf.FloorToInt(lHue);
        float lFraction = lHue - lSector;
        float lP = lBrightness * (1.0f - hsbColor.s);
        float lQ = lBrightness * (1.0f - hsbColor.s * lFraction);
        float lT = lBrightness * (1.0f - hsbColor.s * (1.0f - lFraction));

        switch (lSector % 6)
        {
            case 0:
                return new Color(lBrightness, lT, lP, hsbColor.a);
            case 1:
                return new Color(lQ, lBrightness, lP, hsbColor.a);
            case 2:
                return new Color(lP, lBrightness, lT, hsbColor.a);
            case 3:
                return new Color(lP, lQ, lBrightness, hsbColor.a);
            case 4:
                return new Color(lT, lP, lBrightness, hsbColor.a);
            default:
                return new Color(lBrightness, lP, lQ, hsbColor.a);
        }
    }

    /// <summary>Blends two colours. The hue turns the short way round the colour wheel; a black
    /// end keeps the other end's hue and saturation, and a grey end keeps the other end's hue.</summary>
    public static HSBColor Lerp(HSBColor a, HSBColor b, float t)
    {
        t = Mathf.Clamp01(t);
        float lHue;
        float lSaturation;

        if (a.b <= 0.0f)
        {
            lHue = b.h;
            lSaturation = b.s;
        }
        else if (b.b <= 0.0f)
        {
            lHue = a.h;
            lSaturation = a.s;
        }
        else
        {
            if (a.s <= 0.0f)
            {
                lHue = b.h;
            }
            else if (b.s <= 0.0f)
            {
                lHue = a.h;
            }
            else
            {
                float lTurn = Mathf.Repeat(b.h - a.h + 0.5f, 1.0f) - 0.5f;
                lHue = Mathf.Repeat(a.h + lTurn * t, 1.0f);
            }
            lSaturation = Mathf.Lerp(a.s, b.s, t);
        }

        return new HSBColor(lHue, lSaturation, Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
    }
}
