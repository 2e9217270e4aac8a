/*
 * Animates the curved-world bend for two planes, each through its own queue of targets that are
 * reached over travelled distance. Callers enqueue bends and delays, feed travelled meters through
 * AddDistance, and read the interpolated state with GetBendState. When autoApply is on, Update
 * writes both states to HugoCurvedWorldController. Awake must run before any other call, because
 * it creates the two per-plane animators.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TrackCurveAnimator : MonoBehaviour
{
    /// <summary>
    /// The enum values index bendAnimators: xz is 0 and yz is 1.
    /// </summary>
    public enum BendPlane { xz, yz }

    [Serializable]
    public struct BendState
    {
        public float bend;
        public float zOffset;

        public BendState(float pBend, float pZOffset)
        {
            bend = pBend;
            zOffset = pZOffset;
        }

        public static BendState Copy(BendState pSource)
        {
            return new BendState
            {
                bend = pSource.bend,
                zOffset = pSource.zOffset
            };
        }

        /// <summary>
        /// Mathf.Lerp clamps t, so values outside 0 to 1 give the nearer endpoint.
        /// </summary>
        public static BendState Lerp(BendState pStart, BendState pEnd, float t)
        {
            return new BendState
            {
                bend = Mathf.Lerp(pStart.bend, pEnd.bend, t),
                zOffset = Mathf.Lerp(pStart.zOffset, pEnd.zOffset, t)
            };
        }

        public override string ToString()
        {
            return string.Format("{{BendState bend:{0} zOffset:{1}}}", bend, zOffset);
        }
    }

    /// <summary>
    /// distance is the number of meters of travel over which the state moves from the previous
    /// state to target.
    /// </summary>
    [Serializable]
    public class TransitionData
    {
        public float distance;
        public BendState target;
    }

    /// <summary>
    /// The front queue entry is the target currently being approached from start, and
    /// distanceRemaining counts down toward it. The queue never drops below one entry; it initially
    /// holds a zero bend reached at distance 0.
    /// </summary>
    [Serializable]
    public class BendAnimator
    {
        private const float kMaxDrawDistance = 120f;
        private float distanceRemaining;
        [SerializeField()]
        private BendState start = new BendState();
        [SerializeField]
        private List<TransitionData> queue = new List<TransitionData>()
        {
            new TransitionData
            {
                distance = 0f,
                target = new BendState(0f,0f)
            }
        };
        private float drawDistance = kMaxDrawDistance;

        public TransitionData PeekFront()
        {
            return queue[0];
        }

        public TransitionData PeekBack()
        {
            return queue[queue.Count - 1];
        }

        public void EnqueueBend(float pBend)
        {
            // Uses exact float equality, so only an identical bend is dropped.
            if (PeekBack().target.bend == pBend)
            {
                // Don't enqueue up the same state.
                return;
            }
            // Same-direction bends, including any involving zero, ease to the new value over 120
            // m. A sign change such as 2 followed by -3 first eases back to 0, unless the last
            // zOffset already reaches drawDistance. It then jumps to -3 with a zOffset of 120 and
            // eases the zOffset to 0 over 120 m.
            if (PeekBack().target.bend * pBend >= 0)
            {
                // If track is same direction (or no bend set):
                queue.Add(new TransitionData
                {
                    distance = BendAnimator.kMaxDrawDistance,
                    target = new BendState(pBend, 0f)
                });
                return;
            }


            if (PeekBack().target.zOffset < drawDistance)
            {
                queue.Add(new TransitionData
                {
                    distance = BendAnimator.kMaxDrawDistance,
                    target = new BendState(0f, 0f)
                });
            }
            queue.Add(new TransitionData
            {
                distance = 0f,
                target = new BendState(pBend, BendAnimator.kMaxDrawDistance)
            });
            queue.Add(new TransitionData
            {
                distance = BendAnimator.kMaxDrawDistance,
                target = new BendState(pBend, 0f)
            });
        }

        /// <summary>
        /// Holds the last queued target for pMeters more of travel.
        /// </summary>
        public void EnqueueDelay(float pMeters)
        {
            queue.Add(new TransitionData
            {
                distance = pMeters,
                target = PeekBack().target
            });
        }

        /// <summary>
        /// Clears the queue and snaps to the new bend at once; start and the single target are
        /// equal.
        /// </summary>
        public void SetBend(float pBend)
        {
            queue.Clear();
            start = new BendState(pBend, 0f);
            queue.Add(new TransitionData
            {
                distance = 0f,
                target = start
            });
            distanceRemaining = 0f;
        }

        /// <summary>
        /// t is the travelled fraction. With a front distance of 120 and 30 m remaining, t is 0.75,
        /// three quarters of the way from start to target. A distance of 0 means the target applies
        /// immediately.
        /// </summary>
        public BendState CalculateCurrentState()
        {
            float t;
            if (PeekFront().distance > 0f)
            {
                t = 1.0f - Mathf.Clamp01(distanceRemaining / PeekFront().distance);
            }
            else
            {
                t = 1f;
            }
            return BendState.Lerp(start, PeekFront().target, t);
        }

        public void AddDistance(float pMeters, float pDrawDistance)
        {
            distanceRemaining -= pMeters;
            drawDistance = pDrawDistance;
            // When more distance remains than pDrawDistance and the current zOffset lies beyond
            // it, the remainder is cut so the transition completes within pDrawDistance more
            // meters.
            if (distanceRemaining > pDrawDistance)
            {
                if (CalculateCurrentState().zOffset > pDrawDistance)
                {
                    distanceRemaining = pDrawDistance;
                }
            }
            // Each reached front becomes the new start, and entries with distance 0 are consumed
            // in the same call, so jumps apply at once. Overshoot is discarded: with 5 m remaining
            // and 8 m added, the remainder becomes 0 and the next entry starts at its full
            // distance. The last entry stays and holds the final state.
            while (distanceRemaining <= 0)
            {
                distanceRemaining = 0f;
                if (queue.Count > 1)
                {
                    start = CalculateCurrentState();
                    queue.RemoveAt(0);
                    distanceRemaining = PeekFront().distance;
                }
                else
                {
                    break;
                }
            }
        }
    }

    [SerializeField]
    public bool autoApply = false;

    [SerializeField()] [HeaderAttribute("~ Debug Internals ~")]
    BendAnimator[] bendAnimators;

    /// <summary>
    /// Replaces any serialized animators with fresh ones that hold the default zero-bend queue.
    /// </summary>
    void Awake()
    {
        bendAnimators = new BendAnimator[2];
        bendAnimators[0] = new BendAnimator();
        bendAnimators[1] = new BendAnimator();
    }

    /// <summary>
    /// Any plane other than xz writes the Y globals.
    /// </summary>
    public void Apply(BendState pState, BendPlane pPlane)
    {
        if (pPlane == BendPlane.xz)
        {
            HugoCurvedWorldController.get._V_CW_X_Bend_Size_GLOBAL = pState.bend;
            HugoCurvedWorldController.get._V_CW_X_Camera_Bend_Offset_GLOBAL = pState.zOffset;
        }
        else
        {
            HugoCurvedWorldController.get._V_CW_Y_Bend_Size_GLOBAL = pState.bend;
            HugoCurvedWorldController.get._V_CW_Y_Camera_Bend_Offset_GLOBAL = pState.zOffset;
        }
    }

    /// <summary>
    /// Both planes advance by the same distance.
    /// </summary>
    public void AddDistance(float pMeterDelta, float pMaxDrawDistance)
    {
        bendAnimators[0].AddDistance(pMeterDelta, pMaxDrawDistance);
        bendAnimators[1].AddDistance(pMeterDelta, pMaxDrawDistance);

    }

    public void EnqueueBend(BendPlane pPlane, float pBend)
    {
        bendAnimators[(int)pPlane].EnqueueBend(pBend);
    }

    public void EnqueueDelay(BendPlane pPlane, float pDistance)
    {
        bendAnimators[(int)pPlane].EnqueueDelay(pDistance);
    }

    public void SetBend(BendPlane pPlane, float pBend)
    {
        bendAnimators[(int)pPlane].SetBend(pBend);
    }

    public BendState GetBendState(BendPlane pPlane)
    {
        return bendAnimators[(int)pPlane].CalculateCurrentState();
    }

    void Update()
    {
        // CameraController's LateUpdate runs later in the frame and overwrites these same globals
        // while it has a current behaviour.
        if (autoApply)
        {
            Apply(bendAnimators[0].CalculateCurrentState(), BendPlane.xz);
            Apply(bendAnimators[1].CalculateCurrentState(), BendPlane.yz);
        }
    }
}
