/*
 * The first and last control points of a spline (null when it has none).
 */
using System.Collections.Generic;

public static class CurvySpline_GetLastControlPoint
{
	public static CurvySplineSegment GetLastControlPoint(this CurvySpline pSpline)
	{
		List<CurvySplineSegment> lControlPoints = pSpline.ControlPoints;
		return lControlPoints.Count > 0 ? lControlPoints[lControlPoints.Count - 1] : null;
	}

	public static CurvySplineSegment GetFirstControlPoint(this CurvySpline pSpline)
	{
		List<CurvySplineSegment> lControlPoints = pSpline.ControlPoints;
		return lControlPoints.Count > 0 ? lControlPoints[0] : null;
	}
}
