/*
 * Makes baked splines (ICurvyBaked): samples a Curvy spline, optionally moved by a matrix, or a plain
 * list of points (with optional rotations for their up vectors), at a number of points per segment.
 */
using UnityEngine;

public static class CurvyBakedFactory
{
	/// <summary>Bakes the spline where it is. pGranularity is points per segment; 0 or less takes the spline's own.</summary>
	public static ICurvyBaked Create(CurvySpline pSpline, int pGranularity)
	{
		return Create(pSpline, Matrix4x4.identity, pGranularity);
	}

	/// <summary>Bakes the spline moved by pMatrix. pGranularity is points per segment; 0 or less takes the spline's own.</summary>
	public static ICurvyBaked Create(CurvySpline pSpline, Matrix4x4 pMatrix, int pGranularity)
	{
		if (!pSpline.IsInitialized)
			pSpline.RefreshImmediately();

		int lCount = pSpline.ControlPoints.Count;
		Vector3[] lControlPoints = new Vector3[lCount];
		for (int i = 0; i < lCount; i++)
		{
			lControlPoints[i] = pMatrix.MultiplyPoint(pSpline.ControlPoints[i].Position);
		}

		int lGranularity = pGranularity > 0 ? pGranularity : Mathf.Max(1, pSpline.Granularity);
		int lSamples = SampleCount(lCount, pSpline.Count, lGranularity);
		Vector3[] lPositions = new Vector3[lSamples];
		Vector3[] lTangents = new Vector3[lSamples];
		Vector3[] lUps = new Vector3[lSamples];
		for (int i = 0; i < lSamples; i++)
		{
			float lTF = lSamples > 1 ? i / (float)(lSamples - 1) : 0f;
			lPositions[i] = pMatrix.MultiplyPoint(pSpline.Interpolate(lTF));
			lTangents[i] = pMatrix.MultiplyVector(pSpline.GetTangent(lTF)).normalized;
			lUps[i] = pMatrix.MultiplyVector(pSpline.GetOrientationUpFast(lTF)).normalized;
		}

		return new CurvyBaked(lControlPoints, pSpline.Closed, lPositions, lTangents, lUps);
	}

	/// <summary>Bakes an open Catmull-Rom spline through the points. With rotations, the up vectors blend
	/// between the points' rotations; without, world up is carried along the curve.</summary>
	public static ICurvyBaked Create(Vector3[] pPoints, Quaternion[] pRotations, int pGranularity)
	{
		int lGranularity = Mathf.Max(1, pGranularity);
		int lSegmentCount = CurvyUtility.SegmentCount(pPoints.Length, false);
		int lSamples = SampleCount(pPoints.Length, lSegmentCount, lGranularity);
		Vector3[] lPositions = new Vector3[lSamples];
		Vector3[] lTangents = new Vector3[lSamples];
		Vector3[] lUps = new Vector3[lSamples];

		if (lSegmentCount == 0)
		{
			if (lSamples == 1)
			{
				Quaternion lRotation = pRotations != null ? pRotations[0] : Quaternion.identity;
				lPositions[0] = pPoints[0];
				lTangents[0] = lRotation * Vector3.forward;
				lUps[0] = lRotation * Vector3.up;
			}
			return new CurvyBaked((Vector3[])pPoints.Clone(), false, lPositions, lTangents, lUps);
		}

		for (int i = 0; i < lSamples; i++)
		{
			int lSegment = Mathf.Min(i / lGranularity, lSegmentCount - 1);
			float lLocalF = i / (float)lGranularity - lSegment;
			lPositions[i] = CurvyUtility.CatmulRomSegment(pPoints, false, lSegment, lLocalF);
			lTangents[i] = CurvyUtility.CatmulRomSegmentTangent(pPoints, false, lSegment, lLocalF).normalized;
			if (pRotations != null)
				lUps[i] = Vector3.Lerp(pRotations[lSegment] * Vector3.up, pRotations[lSegment + 1] * Vector3.up, lLocalF).normalized;
		}

		// where points sit on each other the curve stops: take the direction towards the neighbouring samples
		for (int i = 0; i < lSamples; i++)
		{
			if (lTangents[i].sqrMagnitude > 0f)
				continue;
			Vector3 lChord = i + 1 < lSamples ? lPositions[i + 1] - lPositions[i] : Vector3.zero;
			if (lChord.sqrMagnitude == 0f && i > 0)
				lChord = lTangents[i - 1];
			lTangents[i] = lChord.normalized;
		}

		if (pRotations == null)
		{
			// carry world up along the curve, keeping it square to the tangent
			Vector3 lUp = Vector3.up;
			for (int i = 0; i < lSamples; i++)
			{
				Vector3 lSquared = lUp - Vector3.Dot(lUp, lTangents[i]) * lTangents[i];
				if (lSquared.sqrMagnitude > 1E-8f)
					lUp = lSquared.normalized;
				lUps[i] = lUp;
			}
		}

		return new CurvyBaked((Vector3[])pPoints.Clone(), false, lPositions, lTangents, lUps);
	}

	static int SampleCount(int pControlPointCount, int pSegmentCount, int pGranularity)
	{
		if (pControlPointCount == 0)
			return 0;
		return pSegmentCount * pGranularity + 1;
	}
}
