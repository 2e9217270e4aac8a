/*
 * Fill rules for laying a mesh of a fixed length along a spline of another length: how many copies
 * are laid and how much each is stretched.
 */
using UnityEngine;

public static class DeformToSpline
{
	public enum Mode
	{
		/// <summary>Repeat the mesh as often as fits, stretching the copies to fill the length exactly</summary>
		RepeatAndScale,
		/// <summary>Lay the mesh once at its own size</summary>
		OnceNoScale,
		/// <summary>Lay the mesh once, stretched to fill the length</summary>
		ScaleToFill
	}

	public static void CalculateScaleAndIterations(Mode pMode, float pLength, float pUnitLength, out float pScale, out int pIterations)
	{
		switch (pMode)
		{
			case Mode.RepeatAndScale:
				pIterations = Mathf.Max(1, Mathf.RoundToInt(pLength / pUnitLength));
				pScale = pLength / (pIterations * pUnitLength);
				break;

			case Mode.ScaleToFill:
				pIterations = 1;
				pScale = pLength / pUnitLength;
				break;

			default:
				pIterations = 1;
				pScale = 1f;
				break;
		}
	}
}
