using System;
using UnityEngine;

namespace EventTimelines {
	public class EventTimeline 
	{
		private UnityEngine.WrapMode m_WrapMode;
		private EventData[] m_Events;
		private float m_ClampedTime;
		private float m_Length;
		private float m_TotalTime;
		private bool m_FirstUpdate;
	
		public EventTimeline(EventData[] lEvents, UnityEngine.WrapMode lWrapMode, float lTotalTime)
		{
			m_WrapMode = lWrapMode;
			m_Length = lTotalTime;

			// Copy and Sort event list
			m_Events = new EventData[lEvents.Length];
			m_FirstUpdate = true;
			Array.Copy(lEvents, m_Events, lEvents.Length);
			Array.Sort(m_Events, Comparer);
		}

		public WrapMode WrapMode
		{
			get { return m_WrapMode; }
		}
	
		public float TotalTime
		{
			get { return m_TotalTime; }
		}
		
		public float Length
		{
			get { return m_Length; }
		}
		
		public void UpdateTime(float lNewTime)
		{
			if (m_FirstUpdate)
			{
				SetTime(lNewTime);
				m_FirstUpdate = false;
			}
			else
			{
				switch (m_WrapMode)
				{
				case UnityEngine.WrapMode.Default:
				case UnityEngine.WrapMode.Once:
				case UnityEngine.WrapMode.ClampForever:
					AddTimeClamped(Mathf.Clamp(lNewTime - m_ClampedTime, -m_ClampedTime, m_Length - m_ClampedTime));
					m_TotalTime = lNewTime;
					break;

				case UnityEngine.WrapMode.Loop:
					float targetDelta = lNewTime - m_TotalTime;
					if (targetDelta > 0)
					{
						// Normally, once m_ClampedTime is at or over the end, this function will have already executed a SetClampedToStart
						while (true)
						{
							// Either we're going to add the targetDelta, or just the amount remaining to the end
							float delta = targetDelta;
							if (targetDelta + m_ClampedTime > m_Length)
							{
								delta = m_Length - m_ClampedTime;
							}
							AddTimeClamped(delta);
							m_TotalTime += delta;
							targetDelta -= delta;

							// Check to see if we need to loop the time around
							if (m_ClampedTime >= m_Length)
							{
								SetClampedToStart();
								continue;
							}

							if (targetDelta <= 0)
							{
								break;
							}
						}

					}
					else if (targetDelta < 0)
					{
						// Normally, once m_ClampedTime is at or under 0, this function will have already executed a SetClampedToEnd
						while (true)
						{
							// Either we're going to add the targetDelta, or just the amount remaining to the start
							float delta = targetDelta;
							if (targetDelta + m_ClampedTime < 0)
							{
								delta = -m_ClampedTime;
							}
							AddTimeClamped(delta);
							m_TotalTime += delta;
							targetDelta -= delta;

							// Check to see if we need to loop the time around
							if (m_ClampedTime <= 0)
							{
								SetClampedToEnd();
							}

							if (targetDelta >= 0)
							{
								break;
							}
						}
					}
					break;

				case UnityEngine.WrapMode.PingPong:
					break;
				}
			}
		}

		private void AddTimeClamped(float lTimeDelta)
		{
			if (Mathf.Approximately(lTimeDelta, 0))
			{
				return;
			}

			// Raise any events that need to be raised
			float newTime = Mathf.Clamp(m_ClampedTime + lTimeDelta, 0, m_Length);
			if (newTime > m_ClampedTime)	// Walk the events in the forward direction
			{
				for (int i = 0; i < m_Events.Length; ++i)
				{
					if (m_Events[i].m_Time > newTime)
					{
						break;
					}
					else if (m_Events[i].m_Time >= m_ClampedTime)
					{
						m_Events[i].m_Event.Invoke();
					}
				}
			}
			else						// Walk the events in the reverse direction
			{
				for (int i = m_Events.Length; --i >= 0; )
				{
					if (m_Events[i].m_Time < newTime)
					{
						break;
					}
					else if (m_Events[i].m_Time <= m_ClampedTime)
					{
						m_Events[i].m_Event.Invoke();
					}
				}
			}

			// Save the new time now that we've done the Event callbacks
			m_ClampedTime = newTime;
		}
		
		private int Comparer(EventData lFirst, EventData lSecond)
		{
			return lFirst.m_Time.CompareTo(lSecond.m_Time);
		}

		public void Reset()
		{
			m_FirstUpdate = true;
		}
		
		public void SetTime(float lNewTime)
		{
			m_TotalTime = lNewTime;
			switch (m_WrapMode)
			{
			case UnityEngine.WrapMode.Default:
			case UnityEngine.WrapMode.Once:
			case UnityEngine.WrapMode.ClampForever:
				m_ClampedTime = Mathf.Clamp(m_TotalTime, 0, m_Length);
				break;

			case UnityEngine.WrapMode.Loop:
				if (lNewTime > 0)
				{
					m_ClampedTime = lNewTime % m_Length;
				}
				else
				{
					m_ClampedTime = m_Length + (lNewTime % m_Length);
				}
				break;
			}
		}

		private void SetClampedToStart()
		{
			m_ClampedTime = 0;
		}

		private void SetClampedToEnd()
		{
			m_ClampedTime = m_Length;
		}
	}
}
