// Stand-in for the Camera Filter Pack's arcade TV filter: a component that draws nothing. The game
// adds it to the camera by type name.
using UnityEngine;

public class CameraFilterPack_TV_ARCADE_2 : MonoBehaviour
{
}
