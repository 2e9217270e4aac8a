/*
 * Serializable pair: a time and the UnityEvent raised at it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EventTimelines
{
	[System.Serializable]
	public class EventData
	{
		public float m_Time;
		public UnityEvent m_Event;
	}	

}
