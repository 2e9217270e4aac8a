// Stand-in for NGUI's UIBasicSprite: the common base of sprites and textures, keeping how the
// image is flipped and how much of it is filled.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
        Both,
    }

    [SerializeField] protected Flip mFlip = Flip.Nothing;
    [Range(0f, 1f)] [SerializeField] protected float mFillAmount = 1f;

    public Flip flip
    {
        get { return mFlip; }
        set { mFlip = value; }
    }

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}
