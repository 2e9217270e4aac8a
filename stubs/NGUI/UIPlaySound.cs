// Stand-in for NGUI's UIPlaySound: the clip a button plays when clicked; it keeps the clip and
// plays nothing, as the engine stand-in has no audio output.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;
}
