// Stand-in for the Curved World global controller: keeps the bend and fog settings the game sets
// (nothing is drawn, so nothing is bent); `get` is the enabled controller.
using UnityEngine;

namespace VacuumShaders.CurvedWorld
{
    public class CurvedWorld_GlobalController : MonoBehaviour
    {
        private static CurvedWorld_GlobalController s_Get;

        /// <summary>The most recently enabled controller.</summary>
        public static CurvedWorld_GlobalController get
        {
            get { return s_Get; }
        }

        public bool bIsDisabled;

        public float _V_CW_X_Bend_Size_GLOBAL;
        public float _V_CW_Y_Bend_Size_GLOBAL;
        public float _V_CW_Camera_Bend_Offset_GLOBAL;
        public float _V_CW_Y_Camera_Bend_Offset_GLOBAL;

        public bool enableFog;
        public Color _V_CW_Fog_Color_GLOBAL;
        public float _V_CW_Fog_Density_GLOBAL;
        public float _V_CW_Fog_Start_GLOBAL;
        public float _V_CW_Fog_End_GLOBAL;

        /// <summary>Where a world point is drawn once bent; without rendering it stays where it is.</summary>
        public Vector3 GetBendPoint(Vector3 worldPoint)
        {
            return worldPoint;
        }

        private void OnEnable()
        {
            s_Get = this;
        }

        private void OnDisable()
        {
            if (s_Get == this)
            {
                s_Get = null;
            }
        }
    }
}
