// Stand-in for the Camera Filter Pack's RGB tint filter: keeps its colour settings and draws
// nothing. The game adds it to the camera by type name.
using UnityEngine;

public class CameraFilterPack_Color_RGB : MonoBehaviour
{
    public static Color ChangeColorRGB;

    public Color ColorRGB;
}
