/*
 * Scrolls a material's main texture, and optionally its bump map, by moving both texture offsets
 * at a constant speed every frame. Awake resolves the material once, then Update accumulates the
 * offset and writes it.
 */
using UnityEngine;

public class AnimateUVs : MonoBehaviour {

    [Tooltip("Optional. If not provided it will find one from any Renderer on this gameobject")]
    public Material targetMaterial;

    public Vector2 speed = new Vector2(0.0f, 0.0f);
    private Vector2 _offset = new Vector2(0, 0);
    public bool hasBumpMap = true;

    void Awake()
    {
        if (targetMaterial == null)
        {
            // Renderer.material gives this renderer its own material instance, so the scrolling
            // does not change other objects that share the asset.
            targetMaterial = GetComponent<Renderer>().material;
        }
    }

    void Update()
    {
        _offset += Time.deltaTime * speed;
        // Each axis is pulled back by one whole tile once it passes ±1, e.g. 1.03 becomes 0.03,
        // which keeps the value bounded.
        if (_offset.x > 1)
        {
            _offset.x -= 1;
        }

        if (_offset.x < -1)
        {
            _offset.x += 1;
        }

        if (_offset.y > 1)
        {
            _offset.y -= 1;
        }

        if (_offset.y < -1)
        {
            _offset.y += 1;
        }

        targetMaterial.SetTextureOffset("_MainTex", _offset);

        if (hasBumpMap)
        {
            targetMaterial.SetTextureOffset("_BumpMap", _offset);
        }
    }
}
