/*
 * Remembers the local placement of a spline and its control points, and puts it back: after the track
 * holding the spline has been moved, Restore resets anything that shifted and rebuilds the spline's curve
 * where it now stands (track splines do not refresh by themselves once placed).
 */
using System.Collections.Generic;
using UnityEngine;

public class CurvySplineLocalCache
{
	struct LocalPose
	{
		public Transform transform;
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Vector3 localScale;

		public LocalPose(Transform pTransform)
		{
			transform = pTransform;
			localPosition = pTransform.localPosition;
			localRotation = pTransform.localRotation;
			localScale = pTransform.localScale;
		}

		public void Apply()
		{
			transform.localPosition = localPosition;
			transform.localRotation = localRotation;
			transform.localScale = localScale;
		}
	}

	private LocalPose m_SplinePose;
	private List<LocalPose> m_ControlPointPoses = new List<LocalPose>();

	public void Capture(CurvySpline pSpline)
	{
		if (!pSpline.IsInitialized)
			pSpline.RefreshImmediately();

		m_SplinePose = new LocalPose(pSpline.transform);
		m_ControlPointPoses.Clear();
		List<CurvySplineSegment> lControlPoints = pSpline.ControlPoints;
		for (int i = 0; i < lControlPoints.Count; i++)
		{
			m_ControlPointPoses.Add(new LocalPose(lControlPoints[i].transform));
		}
	}

	public void Restore(CurvySpline pSpline)
	{
		if (m_SplinePose.transform == pSpline.transform)
			m_SplinePose.Apply();

		for (int i = 0; i < m_ControlPointPoses.Count; i++)
		{
			if (m_ControlPointPoses[i].transform != null)
				m_ControlPointPoses[i].Apply();
		}

		pSpline.RefreshImmediately();
	}
}
