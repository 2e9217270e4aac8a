/*
 * Keeps a named float total, starting from zero, and adds it to a metric dictionary.
 */
using System.Collections.Generic;

public class MetricStatFloat
{
	private float m_Value;
	private string m_Name;
	
	public MetricStatFloat(string lName)
	{
		m_Name = lName;
		Reset();
	}
	
	public void Reset()
	{
		m_Value = 0f;
	}
	
	public void Increment(float lValue)
	{
		m_Value += lValue;
	}
	
	public void Decrement(float lValue)
	{
		m_Value -= lValue;
	}
	
	public void Metric(Dictionary<string, string> lMetric)
	{
		// The cast truncates toward zero, so 2.9 becomes "2"; Add throws if the name is already a
		// key.
		lMetric.Add(m_Name, ((int)m_Value).ToString());
	}
}
