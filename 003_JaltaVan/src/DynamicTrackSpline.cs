using UnityEngine;

public class DynamicTrackSpline : SplineTBase<DynamicTrack>
{
    // Factory methods

    /// <summary>
    /// Creates a new GameObject with a DynamicTrackSpline. No ControlPoints are added.
    /// </summary>
    public static DynamicTrackSpline Create()
    {
        GameObject go = new GameObject("DynamicTrackSpline", typeof(DynamicTrackSpline));
        DynamicTrackSpline spline = go.GetComponent<DynamicTrackSpline>();
        return spline;
    }

    /// <summary>
    /// Creates a new GameObject with a DynamicTrackSpline. It is open, has Orientation set to 'ControlPoints', and two default ControlPoints
    /// </summary>
    public static DynamicTrackSpline CreateDefault()
    {
        DynamicTrackSpline spline = Create();
        spline.Closed = false;
        spline.Orientation = CurvyOrientation.ControlPoints;

        spline.Add(new Vector3(0, 0, 0), new Vector3(0, 0, 10));

        return spline;
    }

    /// <summary>
    /// Creates a new GameObject with CurvySpline, taking most options from <paramref name="takeOptionsFrom"/>.
    /// No ControlPoints are added to the new spline
    /// </summary>
    public static DynamicTrackSpline Create(CurvySpline takeOptionsFrom)
    {
        DynamicTrackSpline spline = Create();
        if (takeOptionsFrom)
            spline.CopyPropertiesFrom(takeOptionsFrom, true);

        return spline;
    }

    /// <summary>
    /// Creates a new GameObject with CurvySpline, taking most options from <paramref name="takeOptionsFrom"/>.
    /// If <paramref name="takeOptionsFrom"/> is <see langword="null"/>, then this method acts like calling <see cref="Create()"/>.
    /// No ControlPoints are added to the new spline
    /// </summary>
    public static DynamicTrackSpline Create(DynamicTrackSpline takeOptionsFrom)
    {
        if (takeOptionsFrom)
        {
            DynamicTrackSpline spline = Create((CurvySpline)takeOptionsFrom);
			return spline;
        }
        else
            return Create();
    }

    // Init

    void Start()
    {

    }
}
