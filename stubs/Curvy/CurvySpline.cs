// Stand-in for the Curvy splines library's spline (1.x API): a Catmull-Rom curve through its child control points in world space, with an approximation table for length, TF<->distance, tangents and orientation.
using System.Collections.Generic;
using UnityEngine;

public class CurvySpline : MonoBehaviour
{
	/// <summary>When the editor draws the spline</summary>
	public enum GizmoVisibility
	{
		Always,
		Never
	}

	[SerializeField] private bool m_Closed;
	[SerializeField] private CurvyOrientation m_Orientation = CurvyOrientation.Tangent;
	[SerializeField] private int m_Granularity = 20;
	[SerializeField] private bool m_AutoRefresh = true;
	[SerializeField] private GizmoVisibility m_ShowGizmos = GizmoVisibility.Always;
	[SerializeField] private List<CurvySplineSegment> m_ControlPoints = new List<CurvySplineSegment>();

	/// <summary>Keeps the computed curve when the spline is disabled (otherwise it is dropped and rebuilt on enable)</summary>
	public bool skipDeinitialiseOnDisable;

	private Transform m_Transform;
	private bool m_Initialized;
	private bool m_Dirty;

	// control points as they were at the last refresh (world space)
	private Vector3[] m_CPPositions = new Vector3[0];
	private Quaternion[] m_CPRotations = new Quaternion[0];
	private int m_SegmentCount;
	private int m_ChildCount;
	private int m_SampleGranularity = 1;

	// approximation table: Granularity samples per segment, evenly spread in TF
	private Vector3[] m_Positions = new Vector3[0];
	private Vector3[] m_Tangents = new Vector3[0];
	private Vector3[] m_Ups = new Vector3[0];
	private float[] m_Distances = new float[0];
	private float m_Length;

	#region Settings
	public Transform Transform
	{
		get
		{
			if (m_Transform == null)
				m_Transform = transform;
			return m_Transform;
		}
	}

	public bool Closed
	{
		get { return m_Closed; }
		set
		{
			if (m_Closed != value)
			{
				m_Closed = value;
				m_Dirty = true;
			}
		}
	}

	public CurvyOrientation Orientation
	{
		get { return m_Orientation; }
		set
		{
			if (m_Orientation != value)
			{
				m_Orientation = value;
				m_Dirty = true;
			}
		}
	}

	/// <summary>Approximation points per segment (at least 1)</summary>
	public int Granularity
	{
		get { return m_Granularity; }
		set
		{
			int lValue = Mathf.Max(1, value);
			if (m_Granularity != lValue)
			{
				m_Granularity = lValue;
				m_Dirty = true;
			}
		}
	}

	/// <summary>Refresh by itself when a control point moves</summary>
	public bool AutoRefresh
	{
		get { return m_AutoRefresh; }
		set { m_AutoRefresh = value; }
	}

	public GizmoVisibility ShowGizmos
	{
		get { return m_ShowGizmos; }
		set { m_ShowGizmos = value; }
	}
	#endregion

	#region State
	public bool IsInitialized
	{
		get { return m_Initialized; }
	}

	/// <summary>The control points in order (the spline's children)</summary>
	public List<CurvySplineSegment> ControlPoints
	{
		get { return m_ControlPoints; }
	}

	/// <summary>Number of segments</summary>
	public int Count
	{
		get { return m_SegmentCount; }
	}

	/// <summary>Length of the spline as measured along its approximation</summary>
	public float Length
	{
		get { return m_Length; }
	}
	#endregion

	#region Building
	/// <summary>Adds control points at these world positions at the end of the spline, then refreshes it.</summary>
	public CurvySplineSegment[] Add(params Vector3[] controlPoints)
	{
		SyncControlPoints();
		CurvySplineSegment[] lAdded = new CurvySplineSegment[controlPoints.Length];
		for (int i = 0; i < controlPoints.Length; i++)
		{
			GameObject lObject = new GameObject("CP" + m_ControlPoints.Count.ToString("D4"));
			lObject.transform.SetParent(Transform, false);
			CurvySplineSegment lSegment = lObject.AddComponent<CurvySplineSegment>();
			lSegment.Position = controlPoints[i];
			m_ControlPoints.Add(lSegment);
			lAdded[i] = lSegment;
		}
		RefreshImmediately();
		return lAdded;
	}

	/// <summary>Rebuilds the curve from the control points now.</summary>
	public void RefreshImmediately()
	{
		SyncControlPoints();

		int lCount = m_ControlPoints.Count;
		m_CPPositions = new Vector3[lCount];
		m_CPRotations = new Quaternion[lCount];
		for (int i = 0; i < lCount; i++)
		{
			Transform lTransform = m_ControlPoints[i].transform;
			m_CPPositions[i] = lTransform.position;
			m_CPRotations[i] = lTransform.rotation;
		}
		m_ChildCount = Transform.childCount;
		m_SegmentCount = CurvyUtility.SegmentCount(lCount, m_Closed);
		m_SampleGranularity = Mathf.Max(1, m_Granularity);

		int lSamples = lCount == 0 ? 0 : m_SegmentCount * m_SampleGranularity + 1;
		m_Positions = new Vector3[lSamples];
		m_Tangents = new Vector3[lSamples];
		m_Ups = new Vector3[lSamples];
		m_Distances = new float[lSamples];
		m_Length = 0f;

		if (m_SegmentCount == 0)
		{
			if (lSamples == 1)
			{
				m_Positions[0] = m_CPPositions[0];
				m_Tangents[0] = m_CPRotations[0] * Vector3.forward;
				m_Ups[0] = m_CPRotations[0] * Vector3.up;
			}
		}
		else
		{
			for (int i = 0; i < lSamples; i++)
			{
				int lSegment;
				float lLocalF;
				SampleToSegment(i, out lSegment, out lLocalF);
				m_Positions[i] = CurvyUtility.CatmulRomSegment(m_CPPositions, m_Closed, lSegment, lLocalF);
				m_Tangents[i] = CurvyUtility.CatmulRomSegmentTangent(m_CPPositions, m_Closed, lSegment, lLocalF).normalized;
				if (i > 0)
					m_Distances[i] = m_Distances[i - 1] + (m_Positions[i] - m_Positions[i - 1]).magnitude;
			}
			FixZeroTangents();
			BuildUps();
			m_Length = m_Distances[lSamples - 1];
		}

		m_Initialized = true;
		m_Dirty = false;
	}

	void SampleToSegment(int pSample, out int pSegment, out float pLocalF)
	{
		pSegment = pSample / m_SampleGranularity;
		pLocalF = (pSample % m_SampleGranularity) / (float)m_SampleGranularity;
		if (pSegment >= m_SegmentCount)
		{
			pSegment = m_SegmentCount - 1;
			pLocalF = 1f;
		}
	}

	// where two control points sit on each other the curve stops: take the direction from the neighbouring samples
	void FixZeroTangents()
	{
		for (int i = 0; i < m_Tangents.Length; i++)
		{
			if (m_Tangents[i].sqrMagnitude > 0f)
				continue;
			Vector3 lChord = i + 1 < m_Positions.Length ? m_Positions[i + 1] - m_Positions[i] : Vector3.zero;
			if (lChord.sqrMagnitude == 0f && i > 0)
				lChord = m_Positions[i] - m_Positions[i - 1];
			if (lChord.sqrMagnitude == 0f && i > 0)
				lChord = m_Tangents[i - 1];
			m_Tangents[i] = lChord.normalized;
		}
	}

	void BuildUps()
	{
		if (m_Orientation == CurvyOrientation.ControlPoints)
		{
			int lCount = m_CPRotations.Length;
			for (int i = 0; i < m_Ups.Length; i++)
			{
				int lSegment;
				float lLocalF;
				SampleToSegment(i, out lSegment, out lLocalF);
				Vector3 lUpA = m_CPRotations[lSegment % lCount] * Vector3.up;
				Vector3 lUpB = m_CPRotations[(lSegment + 1) % lCount] * Vector3.up;
				m_Ups[i] = Vector3.Lerp(lUpA, lUpB, lLocalF).normalized;
			}
		}
		else
		{
			// carry the first control point's up along the curve, keeping it square to the tangent
			Vector3 lUp = m_CPRotations[0] * Vector3.up;
			for (int i = 0; i < m_Ups.Length; i++)
			{
				Vector3 lSquared = lUp - Vector3.Dot(lUp, m_Tangents[i]) * m_Tangents[i];
				if (lSquared.sqrMagnitude > 1E-8f)
					lUp = lSquared.normalized;
				m_Ups[i] = lUp;
			}
		}
	}

	void SyncControlPoints()
	{
		Transform lTransform = Transform;
		m_ControlPoints.Clear();
		for (int i = 0; i < lTransform.childCount; i++)
		{
			CurvySplineSegment lSegment = lTransform.GetChild(i).GetComponent<CurvySplineSegment>();
			if (lSegment != null)
				m_ControlPoints.Add(lSegment);
		}
	}

	bool HasControlPointsMoved()
	{
		Transform lTransform = Transform;
		if (lTransform.childCount != m_ChildCount || m_ControlPoints.Count != m_CPPositions.Length)
			return true;
		for (int i = 0; i < m_ControlPoints.Count; i++)
		{
			CurvySplineSegment lSegment = m_ControlPoints[i];
			if (lSegment == null || lSegment.transform.parent != lTransform)
				return true;
			Transform lCP = lSegment.transform;
			if (lCP.position != m_CPPositions[i] || lCP.rotation != m_CPRotations[i])
				return true;
		}
		return false;
	}
	#endregion

	#region Lifecycle
	void OnEnable()
	{
		if (!m_Initialized)
			RefreshImmediately();
	}

	void OnDisable()
	{
		if (!skipDeinitialiseOnDisable)
			m_Initialized = false;
	}

	void Update()
	{
		if (m_Dirty || (m_AutoRefresh && HasControlPointsMoved()))
			RefreshImmediately();
	}
	#endregion

	#region Interpolation
	/// <summary>Exact position on the curve at TF (world space)</summary>
	public Vector3 Interpolate(float tf)
	{
		return CurvyUtility.Interpolate(m_CPPositions, m_SegmentCount, m_Closed, tf, m_Positions.Length > 0 ? m_Positions[0] : Vector3.zero);
	}

	/// <summary>Position at TF read from the approximation table (world space)</summary>
	public Vector3 InterpolateFast(float tf)
	{
		return CurvyUtility.SampleTable(m_Positions, tf, m_Closed, Vector3.zero, false);
	}

	/// <summary>Exact normalized tangent at TF</summary>
	public Vector3 GetTangent(float tf)
	{
		if (m_SegmentCount == 0)
			return m_Tangents.Length > 0 ? m_Tangents[0] : Vector3.forward;
		int lSegment;
		float lLocalF;
		CurvyUtility.TFToSegment(tf, m_SegmentCount, m_Closed, out lSegment, out lLocalF);
		Vector3 lTangent = CurvyUtility.CatmulRomSegmentTangent(m_CPPositions, m_Closed, lSegment, lLocalF);
		return lTangent.sqrMagnitude > 0f ? lTangent.normalized : GetTangentFast(tf);
	}

	/// <summary>Normalized tangent at TF read from the approximation table</summary>
	public Vector3 GetTangentFast(float tf)
	{
		return CurvyUtility.SampleTable(m_Tangents, tf, m_Closed, Vector3.forward, true);
	}

	/// <summary>Up vector at TF by the spline's orientation mode, read from the approximation table</summary>
	public Vector3 GetOrientationUpFast(float tf)
	{
		return CurvyUtility.SampleTable(m_Ups, tf, m_Closed, Vector3.up, true);
	}

	/// <summary>Rotation looking along the tangent with its head along the up vector at TF</summary>
	public Quaternion GetOrientationFast(float tf)
	{
		return Quaternion.LookRotation(GetTangentFast(tf), GetOrientationUpFast(tf));
	}

	#endregion

	#region Conversion
	/// <summary>Distance along the spline from its start to TF</summary>
	public float TFToDistance(float tf)
	{
		return CurvyUtility.TFToDistance(m_Distances, m_Positions.Length, tf, m_Closed);
	}

	/// <summary>TF at a distance along the spline from its start</summary>
	public float DistanceToTF(float distance)
	{
		return CurvyUtility.DistanceToTF(m_Distances, m_Length, distance, m_Closed);
	}

	/// <summary>TF where the segment starting at this control point begins (1 for the end point of an open spline)</summary>
	public float SegmentToTF(CurvySplineSegment segment)
	{
		return SegmentToTF(segment, 0f);
	}

	/// <summary>TF of a local F (0..1) on the segment starting at this control point</summary>
	public float SegmentToTF(CurvySplineSegment segment, float localF)
	{
		int lIndex = m_ControlPoints.IndexOf(segment);
		if (lIndex < 0 || m_SegmentCount == 0)
			return 0f;
		if (lIndex >= m_SegmentCount)
			return 1f;
		return (lIndex + localF) / m_SegmentCount;
	}
	#endregion
}
