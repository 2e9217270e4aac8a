/*
 * HUD entry for one pickup; setting progress also writes the value into the progress sprite's fill
 * amount.
 */
using UnityEngine;

public class PickupBar : MonoBehaviour
{
    [SerializeField]
    UISprite progressBar;
    float _progress;

    public float progress
    {
        get{ return _progress; }
        set{ _progress = value; progressBar.fillAmount = _progress; }
    }

    public UISprite icon;
    public UILabel quantity;
    public TweenPosition tweenPosition;
    public TweenAlpha tweenAlpha;
}
