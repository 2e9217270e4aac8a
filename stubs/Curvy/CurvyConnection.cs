// Stand-in for the Curvy splines library's connection: links a control point (the owner) to one of another spline (the other), so walkers can cross from one spline to the next.
public class CurvyConnection
{
	/// <summary>How a connection bends the heading of splines running through it</summary>
	public enum HeadingMode
	{
		/// <summary>No smoothing across the connection: each spline keeps its own shape</summary>
		Sharp
	}

	/// <summary>What the connection keeps in step between the two control points</summary>
	public enum SyncMode
	{
		/// <summary>Nothing is synchronised: the two control points move freely</summary>
		NoSync
	}

	private CurvySplineSegment m_Owner;
	private CurvySplineSegment m_Other;

	internal CurvyConnection(CurvySplineSegment pOwner, CurvySplineSegment pOther)
	{
		m_Owner = pOwner;
		m_Other = pOther;
	}

	/// <summary>The control point the owner is connected to</summary>
	public CurvySplineSegment Other
	{
		get { return m_Other; }
	}

	/// <summary>The control point at the other end of the connection from cp, or null if cp is not part of it</summary>
	public CurvySplineSegment GetCounterpart(CurvySplineSegment cp)
	{
		if (cp == m_Owner)
			return m_Other;
		if (cp == m_Other)
			return m_Owner;
		return null;
	}

	/// <summary>Removes the connection from both control points</summary>
	public void Disconnect()
	{
		if (m_Owner != null)
			m_Owner.DisconnectOwnConnection();
	}
}
