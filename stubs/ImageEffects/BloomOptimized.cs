// Stand-in for the standard assets' optimised bloom camera effect: keeps its settings and draws
// nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BloomOptimized : MonoBehaviour
    {
        public float threshold;
        public float intensity;
    }
}
