// Stand-in for the Curvy splines library's maths helpers: Catmull-Rom position and tangent over control points, TF to segment, and a rotation from forward and up vectors.
using UnityEngine;

public static class CurvyUtility
{
	/// <summary>Uniform Catmull-Rom between P0 and P1, with T0 and T1 the points before and after.</summary>
	public static Vector3 CatmulRom(Vector3 T0, Vector3 P0, Vector3 P1, Vector3 T1, float f)
	{
		float f2 = f * f;
		float f3 = f2 * f;
		return 0.5f * ((2f * P0)
			+ (P1 - T0) * f
			+ (2f * T0 - 5f * P0 + 4f * P1 - T1) * f2
			+ (3f * P0 - T0 - 3f * P1 + T1) * f3);
	}

	/// <summary>Derivative of CatmulRom by f (not normalized).</summary>
	public static Vector3 CatmulRomTangent(Vector3 T0, Vector3 P0, Vector3 P1, Vector3 T1, float f)
	{
		return 0.5f * ((P1 - T0)
			+ (2f * T0 - 5f * P0 + 4f * P1 - T1) * (2f * f)
			+ (3f * P0 - T0 - 3f * P1 + T1) * (3f * f * f));
	}

	/// <summary>Number of segments a spline of that many control points has.</summary>
	public static int SegmentCount(int pControlPointCount, bool pClosed)
	{
		if (pControlPointCount < 2)
			return 0;
		return pClosed ? pControlPointCount : pControlPointCount - 1;
	}

	/// <summary>Position on a segment of a Catmull-Rom spline through the points (open ends are extended straight).</summary>
	public static Vector3 CatmulRomSegment(Vector3[] pPoints, bool pClosed, int pSegment, float f)
	{
		Vector3 lT0, lP0, lP1, lT1;
		GetSegmentPoints(pPoints, pClosed, pSegment, out lT0, out lP0, out lP1, out lT1);
		return CatmulRom(lT0, lP0, lP1, lT1, f);
	}

	/// <summary>Tangent (not normalized) on a segment of a Catmull-Rom spline through the points.</summary>
	public static Vector3 CatmulRomSegmentTangent(Vector3[] pPoints, bool pClosed, int pSegment, float f)
	{
		Vector3 lT0, lP0, lP1, lT1;
		GetSegmentPoints(pPoints, pClosed, pSegment, out lT0, out lP0, out lP1, out lT1);
		return CatmulRomTangent(lT0, lP0, lP1, lT1, f);
	}

	static void GetSegmentPoints(Vector3[] pPoints, bool pClosed, int pSegment, out Vector3 T0, out Vector3 P0, out Vector3 P1, out Vector3 T1)
	{
		int lCount = pPoints.Length;
		P0 = pPoints[pSegment % lCount];
		P1 = pPoints[(pSegment + 1) % lCount];
		if (pClosed)
		{
			T0 = pPoints[(pSegment - 1 + lCount) % lCount];
			T1 = pPoints[(pSegment + 2) % lCount];
		}
		else
		{
			// mirrored end handles keep the curve straight and evenly paced towards the ends
			T0 = pSegment > 0 ? pPoints[pSegment - 1] : 2f * P0 - P1;
			T1 = pSegment + 2 < lCount ? pPoints[pSegment + 2] : 2f * P1 - P0;
		}
	}

	/// <summary>Splits a TF (0..1 over the whole spline, each segment an equal share) into segment and local F.</summary>
	public static void TFToSegment(float tf, int pSegmentCount, bool pClosed, out int pSegment, out float pLocalF)
	{
		tf = ClampTF(tf, pClosed);
		float lScaled = tf * pSegmentCount;
		pSegment = Mathf.FloorToInt(lScaled);
		if (pSegment >= pSegmentCount)
		{
			pSegment = pSegmentCount - 1;
			pLocalF = 1f;
		}
		else
		{
			pLocalF = lScaled - pSegment;
		}
	}

	/// <summary>Open splines clamp TF to 0..1; closed ones wrap around.</summary>
	public static float ClampTF(float tf, bool pClosed)
	{
		if (tf >= 0f && tf <= 1f)
			return tf;
		return pClosed ? Mathf.Repeat(tf, 1f) : Mathf.Clamp01(tf);
	}


	/// <summary>
	/// Table index and fraction towards the next entry for TF, in a sample table of that many
	/// entries; false if the table is empty.
	/// </summary>
	public static bool TFToSample(float tf, int pSamples, bool pClosed, out int pIndex, out float pFrac)
	{
		pIndex = 0;
		pFrac = 0f;
		if (pSamples == 0)
			return false;
		if (pSamples == 1)
			return true;
		float lScaled = ClampTF(tf, pClosed) * (pSamples - 1);
		pIndex = Mathf.FloorToInt(lScaled);
		if (pIndex >= pSamples - 1)
			pIndex = pSamples - 1;
		else
			pFrac = lScaled - pIndex;
		return true;
	}

	/// <summary>Distance from the start at TF, from a table of distances at even TF steps.</summary>
	public static float TFToDistance(float[] pDistances, int pSamples, float tf, bool pClosed)
	{
		int lIndex;
		float lFrac;
		if (!TFToSample(tf, pSamples, pClosed, out lIndex, out lFrac))
			return 0f;
		if (lFrac == 0f)
			return pDistances[lIndex];
		return Mathf.Lerp(pDistances[lIndex], pDistances[lIndex + 1], lFrac);
	}

	/// <summary>TF at a distance from the start, from a table of distances at even TF steps.</summary>
	public static float DistanceToTF(float[] pDistances, float pLength, float distance, bool pClosed)
	{
		int lSamples = pDistances.Length;
		if (lSamples < 2 || pLength <= 0f)
			return 0f;
		if (distance < 0f || distance > pLength)
			distance = pClosed ? Mathf.Repeat(distance, pLength) : Mathf.Clamp(distance, 0f, pLength);

		// last entry not beyond the distance
		int lLow = 0;
		int lHigh = lSamples - 1;
		while (lHigh - lLow > 1)
		{
			int lMid = (lLow + lHigh) / 2;
			if (pDistances[lMid] <= distance)
				lLow = lMid;
			else
				lHigh = lMid;
		}
		float lStep = pDistances[lHigh] - pDistances[lLow];
		float lFrac = lStep > 0f ? (distance - pDistances[lLow]) / lStep : 0f;
		return Mathf.Clamp01((lLow + lFrac) / (lSamples - 1));
	}

	/// <summary>
	/// A sample table's value at TF, lerped between the two nearest samples and, for directions,
	/// normalised when between them; the fallback for an empty table.
	/// </summary>
	public static Vector3 SampleTable(Vector3[] pTable, float tf, bool pClosed, Vector3 pEmpty, bool pDirection)
	{
		int lIndex;
		float lFrac;
		if (!TFToSample(tf, pTable.Length, pClosed, out lIndex, out lFrac))
			return pEmpty;
		if (lFrac == 0f)
			return pTable[lIndex];
		Vector3 lValue = Vector3.Lerp(pTable[lIndex], pTable[lIndex + 1], lFrac);
		return pDirection ? lValue.normalized : lValue;
	}

	/// <summary>Exact position on the Catmull-Rom curve through the points at TF; the fallback when it has no segment.</summary>
	public static Vector3 Interpolate(Vector3[] pControlPoints, int pSegmentCount, bool pClosed, float tf, Vector3 pNoSegment)
	{
		if (pSegmentCount == 0)
			return pNoSegment;
		int lSegment;
		float lLocalF;
		TFToSegment(tf, pSegmentCount, pClosed, out lSegment, out lLocalF);
		return CatmulRomSegment(pControlPoints, pClosed, lSegment, lLocalF);
	}
}
