/*
 * The offset-curve half of TrackSplineWalker: walkers that weave about their spline (lane walkers,
 * boss walkers) read their sideways and vertical offset from two curves of the distance travelled,
 * and turn to follow the slope of those curves in the direction they travel.
 */
using UnityEngine;

public partial class TrackSplineWalker
{
	const float kCurveSlopeStep = 0.1f;

	/// <summary>
	/// Offset (x from pCurveX, y from pCurveY) at pDistance, and the rotation that turns a walker
	/// travelling forwards (or backwards, by pForwards) to follow the curves there. The slope is
	/// measured over a short step that stays within 0..pMaxDistance where it can.
	/// </summary>
	public static void GetCurvePosRot(AnimationCurve pCurveX, AnimationCurve pCurveY, float pDistance, float pMaxDistance, bool pForwards, out Vector2 pPos, out Quaternion pRot)
	{
		pPos = new Vector2(pCurveX.Evaluate(pDistance), pCurveY.Evaluate(pDistance));

		float from = pDistance;
		float to = pDistance + kCurveSlopeStep;
		if (pMaxDistance > 0f && to > pMaxDistance)
		{
			to = pDistance;
			from = pDistance - kCurveSlopeStep;
		}

		float slopeX = (pCurveX.Evaluate(to) - pCurveX.Evaluate(from)) / kCurveSlopeStep;
		float slopeY = (pCurveY.Evaluate(to) - pCurveY.Evaluate(from)) / kCurveSlopeStep;

		// travelling backwards the walker faces -z, so its own frame sees the slope mirrored
		float direction = pForwards ? 1f : -1f;
		pRot = Quaternion.LookRotation(new Vector3(direction * slopeX, direction * slopeY, 1f));
	}
}
