// Stand-in for NGUI's UISlider: keeps its value, clamped to 0..1. Nothing is drawn.
using UnityEngine;

public class UISlider : MonoBehaviour
{
    [Range(0f, 1f)] [SerializeField] float rawValue = 1f;

    public float value
    {
        get { return rawValue; }
        set { rawValue = Mathf.Clamp01(value); }
    }
}
