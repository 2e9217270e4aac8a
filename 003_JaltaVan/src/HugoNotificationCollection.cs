/*
 * Keeps at most one notification per day offset, in insertion order. TryAdd returns true in every
 * case, whether it adds, replaces or discards; GetArray returns a new array copied from the list.
 */
using System.Collections.Generic;

public class HugoNotificationCollection
{
    private List<HugoNotificationData> m_Data = new List<HugoNotificationData>();
	
	public HugoNotificationData this[int lIndex]
	{
		get { return this.m_Data[lIndex]; }
	}

	public int Count
	{
		get { return this.m_Data.Count; }
	}
	
	public HugoNotificationData[] GetArray()
	{
		return this.m_Data.ToArray();
	}
	
	public bool TryAdd(HugoNotificationData lData) 
	{
		// If this timestamp already exists, do some checkery.
		for (int find = 0; find < this.m_Data.Count; ++find)
		{
			// A matching offset is replaced only by a strictly higher priority: with existing
			// priority 3 and new priority 3, the old entry stays.
			if( this.m_Data[find].dayOffset == lData.dayOffset )
			{
				// Keep whichever has the higher priority value.
				if( this.m_Data[find].priority < lData.priority ) {
					this.m_Data[find] = lData;
					return true;
				}
				
				return true;
			}
		}
		
		this.m_Data.Add(lData);
		return true;
	}

}

public class HugoNotificationData
{
    public int priority;
    public string message;
    public int dayOffset;
}
