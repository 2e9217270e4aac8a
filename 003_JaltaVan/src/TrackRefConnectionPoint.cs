/*
 * A connection endpoint on a track reference, holding its alignment control point and one control
 * point per lane. ConnectTo links an output to an input both ways and connects each alignment and
 * lane control point pair. Disconnect always runs from the output side, so calling it on an input
 * forwards to its partner. AreConnectionsSymetrical compares lane spacing between two endpoints.
 * The Find methods gather splines reached from its control points, limited to the owning track
 * only when that owner is an instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TrackRefConnectionPoint : MonoBehaviour
{
    public int connectionId;
    public TrackConnectionDirection direction;
    public CurvySplineSegment alignmentSplineCP;

    [HideInInspector]
    public TrackRefConnectionPoint other;
    public TrackRefBase owner;

    public List<CurvySplineSegment> laneCPs = new List<CurvySplineSegment>();

    public void Setup(TrackRefBase owner, TrackConnectionDirection dir, int connectionId)
    {
        this.owner = owner;
        direction = dir;
        this.connectionId = connectionId;
        this.UpdateName();
    }

    public void UpdateName()
    {
        // For example, an output with connectionId 2 is named "Output 2".
        name = (direction == TrackConnectionDirection.Input ? "Input" : "Output") + " " + connectionId;
    }

    #region Convenience Methods
    public int laneCount
    { get { return laneCPs.Count; } }

    public TrackRefSpline GetLane(int index)
    {
        // Returns null for an empty lane slot; an index out of range still throws.
        if (laneCPs[index] == null)
            return null;

        return (TrackRefSpline)laneCPs[index].Spline;
    }

    public TrackRefSpline GetAlignment()
    {
        if (alignmentSplineCP == null)
            return null;

        return (TrackRefSpline)alignmentSplineCP.Spline;
    }
    #endregion Convenience Methods

    #region Connection Management
    public void FindConnectedLaneSplines(ref List<TrackRefSpline> foundSplines, bool restrictToThisTrack)
    {
        foreach (CurvySplineSegment segment in laneCPs)
        {
            // Every lane control point must be non-null here, since each is cast and used
            // directly.
            TrackRefSpline s = (TrackRefSpline)segment.Spline;
            s.FindAllConnectedSplines(ref foundSplines, RestrictToOwnerArgument(restrictToThisTrack));
        }
    }

    TrackRefBase RestrictToOwnerArgument(bool restrictToThisTrack)
    {
        // The restriction applies only when the owner is an instance. Otherwise null is passed and
        // the search is unlimited.
        return restrictToThisTrack && owner.trackRefType == TrackRefBase.TrackRefType.Instance ?
            owner :
            null;
    }

    public void FindConnectedAlignmentSplines(ref List<TrackRefSpline> foundSplines, bool restrictToThisTrack)
    {
        TrackRefSpline s = (TrackRefSpline)alignmentSplineCP.Spline;
        s.FindAllConnectedSplines(ref foundSplines, RestrictToOwnerArgument(restrictToThisTrack));
    }

    static public bool AreConnectionsSymetrical(TrackRefConnectionPoint output, TrackRefConnectionPoint input)
    {
        // A match needs an output, an input and equal lane counts.
        if (output.direction != TrackConnectionDirection.Output ||
            input.direction != TrackConnectionDirection.Input ||
            output.laneCPs.Count != input.laneCPs.Count)
            return false;

        // Compares the gap between each pair of neighbouring lanes, not absolute positions, so the
        // ends may sit anywhere. For example, outputs 3 apart and inputs 3.004 apart pass; 3.01
        // apart fails. Zero or one lane always passes.
        if (output.laneCPs.Count > 0)
        {
            Vector3 o = output.laneCPs[0].transform.position;
            Vector3 i = input.laneCPs[0].transform.position;

            for (int t = 1; t < output.laneCPs.Count; t++)
            {
                Vector3 nO = output.laneCPs[t].transform.position;
                Vector3 nI = input.laneCPs[t].transform.position;

                Vector3 oD = nO - o;
                Vector3 iD = nI - i;

                if (!Approximately(oD.magnitude, iD.magnitude, 0.005f))
                    return false;

                o = nO;
                i = nI;
            }
        }

        return true;
    }

    static public bool Approximately(float a, float b, float margin)
    {
        // The comparison is strict, so a difference exactly equal to the margin fails.
        return a < b ? b - a < margin : a - b < margin;
    }

    public void ConnectTo(TrackRefConnectionPoint input, CurvyConnection.SyncMode syncMode, CurvyConnection.HeadingMode headingMode)
    {
        // Both ends are freed first so each endpoint has at most one partner.
        if (other != null)
            Disconnect();

        if (input.other != null)
            input.Disconnect();

        other = input;
        input.other = this;
		
        alignmentSplineCP.ConnectTo(other.alignmentSplineCP, headingMode, syncMode);

        // Lane i connects to the partner's lane i, so the partner needs at least as many lanes or
        // indexing throws.
        for (int i = 0; i < laneCPs.Count; i++)
            laneCPs[i].ConnectTo(other.laneCPs[i], headingMode, syncMode);


    }

    public bool HasConnection()
    {
        return other != null;
    }

    public void Disconnect()
    {
		if(other == null)
			return;
		
        // Only the output side breaks the control point connections, and it clears both back-links
        // together.
        if (direction == TrackConnectionDirection.Output)
        {
            if(alignmentSplineCP.Connection != null) alignmentSplineCP.Connection.Disconnect();
            for (int i = 0; i < laneCPs.Count; i++)
            {
                if (laneCPs[i].Connection != null) laneCPs[i].Connection.Disconnect();
            }

            other.other = null;
            other = null;
        }
        else
        {
            // Inputs forward to their output partner, which clears the links on both sides.
            other.Disconnect();
        }
    }

    public void OrientEndCPsToCurve()
    {
        // Inputs take the orientation at the spline's start (t 0); outputs take it at the end (t
        // 1).
        float t = direction == TrackConnectionDirection.Input ? 0 : 1;

        if (alignmentSplineCP != null)
            alignmentSplineCP.transform.rotation = alignmentSplineCP.Spline.GetOrientationFast(t);

        for (int i = 0; i < laneCPs.Count; i++)
        {
            if (laneCPs[i] != null)
                laneCPs[i].transform.rotation = laneCPs[i].Spline.GetOrientationFast(t);
        }
    }
    #endregion Connection Management
}
