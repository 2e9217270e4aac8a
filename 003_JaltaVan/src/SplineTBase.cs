using System;
using System.Collections.Generic;
using UnityEngine;

public class SplineTBase<TOwner> : CurvySpline where TOwner : UnityEngine.Object
{
	[HideInInspector]
	public TOwner owner;		// * Reference to the Track the Lane shape belongs to

	public void FindAllConnectedSplines<TSpline> (ref List<TSpline> uniqueSet, TOwner restrictToOwner) where TSpline : SplineTBase<TOwner>
	{
		if(this is TSpline)
		{
			// * Check if the TSpline is already in the list
			if (uniqueSet.Contains(this as TSpline))
			{
				// This spline is already the unique set! break the recursion here!
				return; 
			}
			
			if (restrictToOwner == null || owner == restrictToOwner)
			{
				uniqueSet.Add(this as TSpline);
			}
		}
		
		for (int i = 0; i < Transform.childCount; i++)
		{
			CurvySplineSegment s = Transform.GetChild(i).GetComponent<CurvySplineSegment>(); 
			CurvySplineSegment other = null;
			if (s.Connection != null)
				other = s.Connection.GetCounterpart(s);
			
			int j = -1;
			while(true)
			{
				if(other != null && other.Spline is TSpline)
				{
					TSpline c = other.Spline as TSpline;
					
					if (restrictToOwner == null || c.owner == restrictToOwner)
						c.FindAllConnectedSplines(ref uniqueSet, restrictToOwner);
				}

				if (++j < s.ConnectedBy.Count)
				{
					other = s.ConnectedBy[j];
				}
				else
				{
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns a list containing this spline and all connected splines
	/// </summary>
	/// <param name="restrictToOwner">This extendsion methods works only for splines with the <code>owner</code> field is set to this value, null for no restriction</param>
	public List<T> FindAllConnectedSplines<T>(TOwner restrictToOwner) where T : SplineTBase<TOwner> 
	{
		List<T> s = new List<T>();
		this.FindAllConnectedSplines(ref s, restrictToOwner);
		return s;
	}
}
