using UnityEngine;

public struct ClosestSplineResult
{
	public TrackRefSpline spline;
	public float tf;
	public float distanceSqToSpline;

	public bool HasResult()
	{
		return spline != null;
	}
}

public class TrackRefSpline : SplineTBase<TrackRefBase>
{
	public TrackRefSpline() : base()
	{

	}

	public static TrackRefSpline Create()
	{
		GameObject go = new GameObject("TrackRefSpline", typeof(TrackRefSpline));
		var s = go.GetComponent<TrackRefSpline>();
		s.Closed = false;
		s.Orientation = CurvyOrientation.ControlPoints;
		s.Granularity = 3;
		return s;
	}

	public static TrackRefSpline CreateDefault()
	{
		var s = Create();
		s.Add(new Vector3(0.0f, 0.0f, 0), new Vector3(0, 0, 10));
		return s;
	}

	/// <summary>
	/// Creates and instantiates a new spline with the supplied settings. Please use this method to avoid overhead
	/// </summary>
	/// <param name="takeOptionsFrom">The spline to copy default settings from.</param>
	/// <returns>A new, instantiated spline with the supplied settings.</returns>
	public static TrackRefSpline Create(CurvySpline takeOptionsFrom)
	{
		var s = Create();
		if (takeOptionsFrom)
			CurvySpline_CopyProperties.CopyPropertiesFrom(s, takeOptionsFrom, true);
		return s;
	}

	/// <summary>
	/// Creates and instantiates a new spline with the supplied settings. Please use this method to avoid overhead
	/// </summary>
	/// <param name="takeOptionsFrom">The spline to copy default settings from.</param>
	/// <returns>A new, instantiated spline with the supplied settings.</returns>
	public static TrackRefSpline Create(TrackRefSpline takeOptionsFrom)
	{
		if (takeOptionsFrom)
		{
			var s = TrackRefSpline.Create((CurvySpline)takeOptionsFrom);
			return s;
		}
		else
		{
			return TrackRefSpline.Create();
		}
	}

	public ICurvyBaked GetCachedFromTrack()
	{
		if (this.owner && this.owner.owner && this.owner.owner.HasInstance())
		{
			return this.owner.owner.GetCachedSpline(this);
		}
		return null;
	}


	public TrackRefBase GetTrackReference()
	{
		return this.owner;
	}

	public TrackBase GetTrackInstance()
	{
		if(owner)
		{
			return owner.owner;
		}

		return null;
	}
}
