/*
 * A baked spline: a sampled copy of a Curvy spline (or of a list of points), optionally moved into
 * another space, answering the same position, orientation and TF<->distance queries as the spline.
 */
using UnityEngine;

namespace Curvy
{
	public interface ICurvyBaked
	{
		float Length { get; }

		bool ShowControlPoints { get; set; }
		bool ShowApproximation { get; set; }
		bool ShowOrientation { get; set; }
		bool ShowTangents { get; set; }

		Vector3 Interpolate(float tf);
		Vector3 InterpolateFast(float tf);
		Vector3 GetTangentFast(float tf);
		Quaternion GetOrientationFast(float tf);

		float DistanceToTF(float distance);
		float TFToDistance(float tf);

		Vector3 GetNearestPointOnApproximation(Vector3 p, out float tf);
		float GetNearestPointTFCatmulRom(Vector3 p);

		Bounds GetBounds(Matrix4x4 matrix);

		void DrawGizmos(bool selected, Color color);
	}
}
