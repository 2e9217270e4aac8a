/*
 * The baked spline made by CurvyBakedFactory: the control points and an approximation table
 * (positions, tangents, up vectors, running distances) taken at even TF steps, answering queries
 * the same way as the spline it was taken from. TF spreads evenly over the segments, as on the spline.
 */
using UnityEngine;

namespace Curvy
{
	/// <summary>
	/// Stores the arrays it is given without copying them, so later changes to them by the caller
	/// show up in every query.
	/// </summary>
	public class CurvyBaked : ICurvyBaked
	{
		/// <summary>
		/// Each golden-section step shrinks the bracket to 0.618 of its width. After 24 steps about
		/// 0.618^24 ≈ 1e-5 of the starting two-sample width remains.
		/// </summary>
		const int kNearestPointIterations = 24;
		/// <summary>
		/// This is the golden ratio conjugate, (sqrt(5) - 1) / 2.
		/// </summary>
		const float kGoldenRatio = 0.618034f;
		const float kControlPointGizmoSize = 0.25f;
		const float kVectorGizmoSize = 1f;

		private Vector3[] m_ControlPoints;
		private bool m_Closed;
		/// <summary>
		/// Passed to the curve evaluation. A value of zero means there is no curve to refine
		/// against.
		/// </summary>
		private int m_SegmentCount;

		private Vector3[] m_Positions;
		private Vector3[] m_Tangents;
		private Vector3[] m_Ups;
		/// <summary>
		/// Holds the running chord length up to each sample, and index 0 stays 0. For positions
		/// (0,0,0), (3,4,0) and (3,4,12) the entries are 0, 5 and 17, and m_Length is 17.
		/// </summary>
		private float[] m_Distances;
		private float m_Length;

		public bool ShowControlPoints { get; set; }
		public bool ShowApproximation { get; set; }
		public bool ShowOrientation { get; set; }
		public bool ShowTangents { get; set; }

		/// <summary>Takes the table as sampled at TF = i / (samples - 1); running distances are measured here.</summary>
		public CurvyBaked(Vector3[] pControlPoints, bool pClosed, Vector3[] pPositions, Vector3[] pTangents, Vector3[] pUps)
		{
			m_ControlPoints = pControlPoints;
			m_Closed = pClosed;
			m_SegmentCount = CurvyUtility.SegmentCount(pControlPoints.Length, pClosed);
			m_Positions = pPositions;
			m_Tangents = pTangents;
			m_Ups = pUps;

			m_Distances = new float[pPositions.Length];
			for (int i = 1; i < pPositions.Length; i++)
			{
				m_Distances[i] = m_Distances[i - 1] + (pPositions[i] - pPositions[i - 1]).magnitude;
			}
			// An empty table gives a length of 0 and an empty distance array.
			m_Length = pPositions.Length > 0 ? m_Distances[pPositions.Length - 1] : 0f;

			// All four gizmo layers start switched on.
			ShowControlPoints = ShowApproximation = ShowOrientation = ShowTangents = true;
		}

		public float Length
		{
			get { return m_Length; }
		}

		#region Interpolation
		/// <summary>
		/// Evaluates from the control points rather than reading the sampled table. Pass the first
		/// sample, or zero for an empty table, as the final argument.
		/// </summary>
		public Vector3 Interpolate(float tf)
		{
			return CurvyUtility.Interpolate(m_ControlPoints, m_SegmentCount, m_Closed, tf, m_Positions.Length > 0 ? m_Positions[0] : Vector3.zero);
		}

		public Vector3 InterpolateFast(float tf)
		{
			return CurvyUtility.SampleTable(m_Positions, tf, m_Closed, Vector3.zero, false);
		}

		public Vector3 GetTangentFast(float tf)
		{
			return CurvyUtility.SampleTable(m_Tangents, tf, m_Closed, Vector3.forward, true);
		}

		public Quaternion GetOrientationFast(float tf)
		{
			// Guards the empty table, which has no tangent or up vector to build a rotation from.
			if (m_Positions.Length == 0)
				return Quaternion.identity;
			return Quaternion.LookRotation(CurvyUtility.SampleTable(m_Tangents, tf, m_Closed, Vector3.forward, false), CurvyUtility.SampleTable(m_Ups, tf, m_Closed, Vector3.up, false));
		}

		#endregion

		#region Conversion
		public float TFToDistance(float tf)
		{
			return CurvyUtility.TFToDistance(m_Distances, m_Positions.Length, tf, m_Closed);
		}

		/// <summary>
		/// Maps a distance through the running-distance table and the total length, passing
		/// m_Closed along.
		/// </summary>
		public float DistanceToTF(float distance)
		{
			return CurvyUtility.DistanceToTF(m_Distances, m_Length, distance, m_Closed);
		}
		#endregion

		#region Nearest point
		/// <summary>The nearest point to p on the polyline through the table, and its TF.</summary>
		public Vector3 GetNearestPointOnApproximation(Vector3 p, out float tf)
		{
			tf = 0f;
			int lSamples = m_Positions.Length;
			if (lSamples == 0)
				return Vector3.zero;

			Vector3 lBest = m_Positions[0];
			float lBestSq = (p - lBest).sqrMagnitude;
			// Projects p onto each polyline piece with t clamped to [0, 1]. A zero-length piece
			// uses its start point.
			for (int i = 0; i < lSamples - 1; i++)
			{
				Vector3 a = m_Positions[i];
				Vector3 ab = m_Positions[i + 1] - a;
				float lLengthSq = ab.sqrMagnitude;
				float t = lLengthSq > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / lLengthSq) : 0f;
				Vector3 lPoint = a + ab * t;
				float lDistSq = (p - lPoint).sqrMagnitude;
				// The strict comparison keeps the earlier piece on ties. If the first sample
				// itself is nearest, tf stays 0.
				if (lDistSq < lBestSq)
				{
					lBestSq = lDistSq;
					lBest = lPoint;
					// For example, with 11 samples and the best point halfway along piece 3, tf is
					// (3 + 0.5) / 10 = 0.35.
					tf = (i + t) / (lSamples - 1);
				}
			}
			return lBest;
		}

		/// <summary>TF of the nearest point to p on the Catmull-Rom curve itself: found on the table, then narrowed on the curve.</summary>
		public float GetNearestPointTFCatmulRom(Vector3 p)
		{
			float lApproxTF;
			GetNearestPointOnApproximation(p, out lApproxTF);
			// With no segments there is no curve to search, so the table answer stands.
			if (m_SegmentCount == 0)
				return lApproxTF;

			// Brackets the search one sample step on either side of the table's answer.
			float lStep = 1f / (m_Positions.Length - 1);
			float a = lApproxTF - lStep;
			float b = lApproxTF + lStep;
			// Open splines keep the bracket inside [0, 1]. Closed ones may pass the ends, and
			// ClampTF is applied to the result.
			if (!m_Closed)
			{
				a = Mathf.Max(0f, a);
				b = Mathf.Min(1f, b);
			}

			// golden section search for the smallest distance to p
			float c = b - kGoldenRatio * (b - a);
			float d = a + kGoldenRatio * (b - a);
			float lDistC = (Interpolate(c) - p).sqrMagnitude;
			float lDistD = (Interpolate(d) - p).sqrMagnitude;
			for (int i = 0; i < kNearestPointIterations; i++)
			{
				// Keeps the side whose interior point is nearer to p and reuses the surviving
				// point's distance, so each iteration costs one Interpolate.
				if (lDistC < lDistD)
				{
					b = d;
					d = c;
					lDistD = lDistC;
					c = b - kGoldenRatio * (b - a);
					lDistC = (Interpolate(c) - p).sqrMagnitude;
				}
				else
				{
					a = c;
					c = d;
					lDistC = lDistD;
					d = a + kGoldenRatio * (b - a);
					lDistD = (Interpolate(d) - p).sqrMagnitude;
				}
			}

			float lTF = CurvyUtility.ClampTF((a + b) * 0.5f, m_Closed);
			// Keeps whichever of the two TFs lies nearer to p on the curve, so the search never
			// returns a worse answer than the table.
			if ((Interpolate(lTF) - p).sqrMagnitude > (Interpolate(lApproxTF) - p).sqrMagnitude)
				return lApproxTF;
			return lTF;
		}
		#endregion

		/// <summary>Bounds of the table's points moved by matrix.</summary>
		public Bounds GetBounds(Matrix4x4 matrix)
		{
			if (m_Positions.Length == 0)
				return new Bounds();
			// Starts from a zero-size box at the first transformed point, so the origin is not
			// pulled into the bounds.
			Bounds lBounds = new Bounds(matrix.MultiplyPoint(m_Positions[0]), Vector3.zero);
			for (int i = 1; i < m_Positions.Length; i++)
			{
				lBounds.Encapsulate(matrix.MultiplyPoint(m_Positions[i]));
			}
			return lBounds;
		}

		public void DrawGizmos(bool selected, Color color)
		{
			// Unselected splines are drawn at half their alpha.
			if (!selected)
				color.a *= 0.5f;
			Gizmos.color = color;

			if (ShowApproximation)
			{
				for (int i = 1; i < m_Positions.Length; i++)
					Gizmos.DrawLine(m_Positions[i - 1], m_Positions[i]);
			}
			if (ShowControlPoints)
			{
				for (int i = 0; i < m_ControlPoints.Length; i++)
					Gizmos.DrawWireSphere(m_ControlPoints[i], kControlPointGizmoSize);
			}
			if (ShowTangents)
			{
				// Tangent and up lines are drawn at every sample with the stored vector's length,
				// which is 1 for the factory's normalised vectors.
				for (int i = 0; i < m_Positions.Length; i++)
					Gizmos.DrawLine(m_Positions[i], m_Positions[i] + m_Tangents[i] * kVectorGizmoSize);
			}
			if (ShowOrientation)
			{
				for (int i = 0; i < m_Positions.Length; i++)
					Gizmos.DrawLine(m_Positions[i], m_Positions[i] + m_Ups[i] * kVectorGizmoSize);
			}
		}
	}
}
