/*
 * Moves this object along a chain of connected track reference splines at speed units per second.
 * Update advances a spline-and-distance pair through WalkSpline, then sets the transform to the
 * position and orientation at that distance; setting reset jumps back to the start pair once.
 * WalkSpline crosses into a connected spline at either end and stops at an unconnected end,
 * returning the distance it could not travel.
 */
using UnityEngine;

public partial class TrackSplineWalker : MonoBehaviour
{
	public float speed;

	public TrackRefSpline startSpline;
	public float startDist;
	public bool reset;

	public TrackRefSpline currentSpline;
	public float currentDist;

	public void Update()
	{
		var moveAmount = Time.deltaTime * speed;
		if (reset)
		{
			reset = false;
			currentSpline = startSpline;
			currentDist = startDist;
		}

		if (currentSpline == null)
			return;

		// The leftover distance from the walk is ignored, so the walker simply halts at an
		// unconnected end.
		WalkSpline(currentSpline, currentDist, moveAmount, out currentSpline, out currentDist);

		var tf = currentSpline.DistanceToTF(currentDist);
		transform.position = currentSpline.InterpolateFast(tf);
		transform.rotation = currentSpline.GetOrientationFast(tf);
	}

	/// <summary>
	/// A negative deltaDistance walks backwards; it returns 0 when the whole move fits, otherwise
	/// the signed distance left over past the end.
	/// </summary>
	public static float WalkSpline(TrackRefSpline spline, float currentCurveDistance, float deltaDistance, out TrackRefSpline currentSpline, out float newCurveDistance)
	{
		currentSpline = spline;

		if (!currentSpline.IsInitialized)
			currentSpline.RefreshImmediately();

		int protectionCounter = 0;

		newCurveDistance = currentCurveDistance + deltaDistance;
		if (deltaDistance > 0)
		{
			// walk forwards
			while (newCurveDistance > currentSpline.Length)
			{
				// After more than 100 hops this logs and stops, leaving newCurveDistance possibly
				// past the spline's end.
				if (protectionCounter++ > 100)
				{
					Debug.LogError("[TrackBuilder] While loop breakout walking spline", spline.gameObject);
					break;
				}

				var cp = CurvySpline_GetLastControlPoint.GetLastControlPoint(currentSpline);
				var cc = cp.ConnectionAny;
				if (cc == null)
				{
					// With length 100, start 90 and delta 25, the distance clamps to 100 and 25 −
					// 10 = 15 is returned.
					newCurveDistance = (float)currentSpline.Length;
					return deltaDistance - ((float)currentSpline.Length - currentCurveDistance);
				}
				else
				{
					var counterCp = cc.GetCounterpart(cp);
					if (!counterCp.Spline.IsInitialized)
						counterCp.Spline.RefreshImmediately();
					newCurveDistance = newCurveDistance - currentSpline.Length;
					deltaDistance -= (float)currentSpline.Length;
					currentSpline = (TrackRefSpline)counterCp.Spline;
				}

			}
		}
		else
		{
			// walk backwards
			while (newCurveDistance < 0)
			{
				if (protectionCounter++ > 100)
				{
					Debug.LogError("[TrackBuilder] While look breakout walking spline", spline.gameObject);
					break;
				}

				var cp = CurvySpline_GetLastControlPoint.GetFirstControlPoint(currentSpline);
				var cc = cp.ConnectionAny;
				if (cc == null)
				{
					// curve ends
					newCurveDistance = 0.0f;
					// With start 10 and delta −25, the distance clamps to 0 and −15 is returned.
					return deltaDistance + currentCurveDistance;
				}
				else
				{
					var counterCp = cc.GetCounterpart(cp);
					if (!counterCp.Spline.IsInitialized)
						counterCp.Spline.RefreshImmediately();

					// The walk enters the previous spline at its connected point, so that point's
					// distance along the spline is added back.
					float counterTF = counterCp.LocalFToTF(0);
					currentSpline = (TrackRefSpline)counterCp.Spline;
					float counterDist = currentSpline.GetCachedFromTrack().TFToDistance(counterTF);

					newCurveDistance = newCurveDistance + counterDist;
					deltaDistance += counterDist;
				}
			}
		}

		return 0;
	}

}
