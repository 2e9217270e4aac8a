/*
 * Copies a spline's settings (not its control points) onto another spline.
 */
public static class CurvySpline_CopyProperties
{
	/// <summary>Takes the curve settings of pSource; pIncludeGizmos also takes when the editor draws it.</summary>
	public static void CopyPropertiesFrom(this CurvySpline pTarget, CurvySpline pSource, bool pIncludeGizmos)
	{
		pTarget.Closed = pSource.Closed;
		pTarget.Orientation = pSource.Orientation;
		pTarget.Granularity = pSource.Granularity;
		pTarget.AutoRefresh = pSource.AutoRefresh;
		if (pIncludeGizmos)
			pTarget.ShowGizmos = pSource.ShowGizmos;
	}
}
