// Stand-in for the Curvy splines library's orientation modes: how a spline finds its up vector.
public enum CurvyOrientation
{
	/// <summary>Up vector carried along the curve from the first control point's up</summary>
	Tangent,
	/// <summary>Up vector interpolated between the control points' rotations</summary>
	ControlPoints
}
