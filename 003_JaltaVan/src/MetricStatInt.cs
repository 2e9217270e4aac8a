/*
 * Keeps a named integer that starts at zero and is changed by Increment and Decrement. Metric adds
 * it to a dictionary under its name, and Add throws on a duplicate key.
 */
using UnityEngine;
using System.Collections.Generic;

public class MetricStatInt
{
	private int m_Value = 0;
	private string m_Name = null;
	
	#region Public Interface
	public MetricStatInt(string lName)
	{
		m_Name = lName;
        Reset();
	}

    public void Reset()
    {
        m_Value = 0;
    }

	public void Increment(int lValue)
	{
		m_Value += lValue;
	}
	
	public void Decrement(int lValue)
	{
		m_Value -= lValue;
	}
	
	public void Metric(Dictionary<string, string> lMetric)
	{
		lMetric.Add(m_Name, m_Value.ToString());
	}
	#endregion
}
