// Stand-in for the engine's physics queries: sphere and capsule casts swept analytically (by
// conservative advancement on the exact distance) against the enabled colliders of active
// objects on the layers in the mask, and the layer names (Host.Engine.Layers).
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask lMask;
            lMask.m_Mask = intVal;
            return lMask;
        }

        public static int NameToLayer(string layerName)
        {
            int lLayer;
            return Engine.Layers.TryGetValue(layerName, out lLayer) ? lLayer : -1;
        }
    }

    public static class Physics
    {
        const int kMaxSteps = 200;
        const float kContact = 1e-4f;

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool lFound = false;
            foreach (RaycastHit lHit in Cast(origin, origin, radius, direction, maxDistance, layerMask))
            {
                // A single cast does not report colliders the sphere already overlaps.
                if (lHit.collider != null && lHit.distance > 0f && (!lFound || lHit.distance < hitInfo.distance))
                {
                    hitInfo = lHit;
                    lFound = true;
                }
            }
            return lFound;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, origin, radius, direction, maxDistance, layerMask).ToArray();
        }

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layermask)
        {
            return Cast(point1, point2, radius, direction, maxDistance, layermask).ToArray();
        }

        /// <summary>Sweeps the capsule p1-p2 (a sphere when they meet) along the direction; colliders it
        /// overlaps at the start are hit at distance 0 with a zero point, as the engine reports them.</summary>
        static List<RaycastHit> Cast(Vector3 lPoint1, Vector3 lPoint2, float lRadius, Vector3 lDirection, float lMaxDistance, int lLayerMask)
        {
            List<RaycastHit> lHits = new List<RaycastHit>();
            Vector3 lStep = lDirection.normalized;
            foreach (Object lObject in Engine.ActiveObjects(typeof(Collider)))
            {
                Collider lCollider = (Collider)lObject;
                if (!lCollider.enabled || ((1 << lCollider.gameObject.layer) & lLayerMask) == 0)
                {
                    continue;
                }
                float lTravelled = 0f;
                for (int i = 0; i < kMaxSteps && lTravelled <= lMaxDistance; i++)
                {
                    Vector3 lClosest;
                    float lGap = SegmentDistance(lCollider, lPoint1 + lStep * lTravelled, lPoint2 + lStep * lTravelled, out lClosest) - lRadius;
                    if (lGap <= kContact)
                    {
                        bool lStartOverlap = i == 0 && lGap <= 0f;
                        lHits.Add(new RaycastHit
                        {
                            collider = lCollider,
                            distance = lStartOverlap ? 0f : lTravelled,
                            point = lStartOverlap ? Vector3.zero : lClosest,
                        });
                        break;
                    }
                    if (float.IsInfinity(lGap))
                    {
                        break;
                    }
                    lTravelled += lGap;
                }
            }
            return lHits;
        }

        /// <summary>Distance from the segment to the collider; the distance along a segment to a convex
        /// shape is convex, so a ternary search finds its least value.</summary>
        static float SegmentDistance(Collider lCollider, Vector3 lA, Vector3 lB, out Vector3 lClosest)
        {
            if ((lB - lA).sqrMagnitude < 1e-12f)
            {
                return lCollider.Distance(lA, out lClosest);
            }
            float lLow = 0f, lHigh = 1f;
            for (int i = 0; i < 40; i++)
            {
                float lM1 = lLow + (lHigh - lLow) / 3f, lM2 = lHigh - (lHigh - lLow) / 3f;
                Vector3 lIgnored;
                if (lCollider.Distance(Vector3.Lerp(lA, lB, lM1), out lIgnored) <= lCollider.Distance(Vector3.Lerp(lA, lB, lM2), out lIgnored))
                {
                    lHigh = lM2;
                }
                else
                {
                    lLow = lM1;
                }
            }
            return lCollider.Distance(Vector3.Lerp(lA, lB, (lLow + lHigh) * 0.5f), out lClosest);
        }
    }
}
