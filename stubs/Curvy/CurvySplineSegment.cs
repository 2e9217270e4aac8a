// Stand-in for the Curvy splines library's control point: a child object of its spline whose transform gives a point (and by its rotation an up vector) of the curve; it also holds connections.
using System.Collections.Generic;
using UnityEngine;

public class CurvySplineSegment : MonoBehaviour
{
	[SerializeField] private CurvySplineSegment m_ConnectedTo;
	[SerializeField] private List<CurvySplineSegment> m_ConnectedBy = new List<CurvySplineSegment>();

	private CurvyConnection m_Connection;
	private CurvySpline m_Spline;

	/// <summary>The spline this control point belongs to (its parent)</summary>
	public CurvySpline Spline
	{
		get
		{
			Transform lParent = transform.parent;
			if (m_Spline == null || m_Spline.transform != lParent)
				m_Spline = lParent != null ? lParent.GetComponent<CurvySpline>() : null;
			return m_Spline;
		}
	}

	/// <summary>World position of the control point</summary>
	public Vector3 Position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	/// <summary>The connection this control point made to another one, or null</summary>
	public CurvyConnection Connection
	{
		get
		{
			if (m_ConnectedTo == null)
			{
				m_Connection = null;
				return null;
			}
			if (m_Connection == null || m_Connection.Other != m_ConnectedTo)
				m_Connection = new CurvyConnection(this, m_ConnectedTo);
			return m_Connection;
		}
	}

	/// <summary>The control points whose connections lead to this one</summary>
	public List<CurvySplineSegment> ConnectedBy
	{
		get { return m_ConnectedBy; }
	}

	/// <summary>This control point's own connection, or else the first connection leading to it</summary>
	public CurvyConnection ConnectionAny
	{
		get
		{
			CurvyConnection lConnection = Connection;
			if (lConnection != null)
				return lConnection;
			for (int i = 0; i < m_ConnectedBy.Count; i++)
			{
				if (m_ConnectedBy[i] != null)
				{
					lConnection = m_ConnectedBy[i].Connection;
					if (lConnection != null && lConnection.Other == this)
						return lConnection;
				}
			}
			return null;
		}
	}

	/// <summary>Connects this control point to target (replacing any connection this one made before).
	/// Sharp heading and no sync leave both splines' shapes and control points as they are.</summary>
	public void ConnectTo(CurvySplineSegment target, CurvyConnection.HeadingMode heading, CurvyConnection.SyncMode sync)
	{
		DisconnectOwnConnection();
		m_ConnectedTo = target;
		if (!target.m_ConnectedBy.Contains(this))
			target.m_ConnectedBy.Add(this);
	}

	internal void DisconnectOwnConnection()
	{
		if (m_ConnectedTo != null)
			m_ConnectedTo.m_ConnectedBy.Remove(this);
		m_ConnectedTo = null;
		m_Connection = null;
	}

	/// <summary>TF on the spline of a local F (0..1) on the segment starting at this control point</summary>
	public float LocalFToTF(float localF)
	{
		return Spline.SegmentToTF(this, localF);
	}

	void OnDestroy()
	{
		DisconnectOwnConnection();
		for (int i = 0; i < m_ConnectedBy.Count; i++)
		{
			if (m_ConnectedBy[i] != null && m_ConnectedBy[i].m_ConnectedTo == this)
			{
				m_ConnectedBy[i].m_ConnectedTo = null;
				m_ConnectedBy[i].m_Connection = null;
			}
		}
		m_ConnectedBy.Clear();
	}
}
