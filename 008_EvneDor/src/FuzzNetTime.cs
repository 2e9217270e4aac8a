using System;
using UnityEngine;

namespace EvneDor
{
	public class FuzzNetTime
	{
		/// <summary>
		/// The key for the cached server time delta 
		/// </summary>
		const string CACHED_DELTA_KEY = "ServerTimeCachedDelta";
		
		/// <summary>
		/// The server delta offset in milliseconds, used to calibrate local time with the
		/// server.  Defaults to 0 which assumes local time is accurate.  Once the
		/// calibration service has determined the time it will update the value here.  It is
		/// possible that a cached value is available in which case that will be retrieved and
		/// used from the beginning.
		/// </summary>
		private static long _serverDeltaMillis;
		
		/// <summary>
		/// Has the cached delta been retrieved from the device yet
		/// </summary>
		private static bool _needsCacheRetrieval = true;
		
		/// <summary>
		/// Standard epoch seconds value for UTC 00:00:00.000
		/// </summary>
		private static DateTime _epochZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		
		public static long ServerDeltaMillis
		{
			get
			{
				if (_needsCacheRetrieval)
				{
					_needsCacheRetrieval = false;
					//Check for a delta in the player preferences
					if (PlayerPrefs.HasKey(CACHED_DELTA_KEY))
					{
						//Retrieve the cached delta
						_serverDeltaMillis = long.Parse( PlayerPrefs.GetString( CACHED_DELTA_KEY ) );
					}
					else
					{
						_serverDeltaMillis = 0;
					}
				}
				
				return _serverDeltaMillis;
			}
			set
			{
				//Save to player preferences only if the value is different
				if (value != _serverDeltaMillis)
				{
					PlayerPrefs.SetString( CACHED_DELTA_KEY, value.ToString() );
					PlayerPrefs.Save();
				}
				
				//Update existing value
				_serverDeltaMillis = value;
			}
		}
		
		/// <summary>
		/// Updates the internal local time -> server time offset without having to make a web request.
		/// </summary>
		/// <param name="serverTime">UTC Epoch timestamp in milliseconds.</param>
		public static void SynchroniseWithServerTime(long serverTime)
		{
			ServerDeltaMillis = (serverTime - _localUtcMillis);
		}
		
		/// <summary>
		/// This is the internal method of determining UTC local time in number of epoch
		/// milliseconds.  The value is generated from the system date/time (may not be
		/// reliable).
		/// </summary>
		private static long _localUtcMillis
		{
			get
			{
				return (long) DateTime.UtcNow.Subtract(_epochZero).TotalMilliseconds;
			}
		}
		
		/// <summary>
		/// This is used instead of System.DateTime.UtcNow to ensure that we always return a
		/// value as close to the actual time as possible
		/// </summary>
		/// <value>The UTC corrected now.</value>
		public static DateTime UtcNow
		{
			get
			{
				long epochZeroTicks = _epochZero.Ticks;
				return new DateTime((_localUtcMillis + ServerDeltaMillis) * 10000 + epochZeroTicks, DateTimeKind.Utc);
			}
		}
		
		/// <summary>Converts provided epoch time stamp in milliseconds to a <c>System.DateTime</c></summary>
		public static DateTime EpochToDateTime( long pEpoch, bool includeServerOffset = true)
		{
			DateTime returnTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			returnTime = returnTime.AddMilliseconds( ( includeServerOffset ? ServerDeltaMillis : 0 ) + pEpoch);
			
			return returnTime;
		}
		
		/// <summary>Converts provided <c>System.DateTime</c> to an epoch time stamp in milliseconds</summary>
		public static long DateTimeToEpoch( DateTime pTime, bool includeServerOffset = false)
		{
			long epochTime = (long) pTime.Subtract (_epochZero).TotalMilliseconds;
			if (!includeServerOffset)
				epochTime -= ServerDeltaMillis;
			
			return epochTime;
		}
	}
}
