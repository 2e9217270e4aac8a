/*
 * Turns MiniJSON output (nested string-keyed dictionaries, object arrays, boxed longs and doubles)
 * into typed SelnoRel objects. ConvertObject handles one value: a dictionary whose "$classname"
 * SelnoRelObjectCreator recognises becomes a new object filled by its own Deserialise.
 * ConvertDictionary walks a tree in place, swapping in what converts, trying the FullSerializer
 * bridge for unknown classnames and recursing otherwise. ConvertArray builds a typed array and
 * coerces JSON numbers to the requested element type.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EvneDor.MiniJSON;
using EvneDor.AdPriority.AdPriority;
using EvneDor.Analytics.Events;
using EvneDor.Bulletin.Core;
using EvneDor.CallToAction.CallToAction;
using EvneDor.CloudDocument.Core;
using EvneDor.Facebook.Friends;
using EvneDor.Facebook.SignIn;
using EvneDor.GenericConfiguration.Core;
using EvneDor.GeoIP.GeoLocation;
using EvneDor.MiderelTrollRace2.Challenge;
using EvneDor.MiderelTrollRace2.DailyChallenge;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using EvneDor.MiderelTrollRace2.EventChallengeLeaderboards;
using EvneDor.MiderelTrollRace2.FriendChallenge;
using EvneDor.MiderelTrollRace2.FriendChase;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.GhostHack;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.MiderelTrollRace2.MysteryBox;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Leaderboards.Ranked;
using EvneDor.Leaderboards.Standard;
using EvneDor.Localisation.Core;
using EvneDor.NonSocialNetwork.SignIn;
using EvneDor.PushNotifications.Scheduled;
using EvneDor.Ribbit.LoadBalancing;
using EvneDor.Session.Simple;
using EvneDor.SimpleIAP.SimpleVerification;
using EvneDor.StaticDataAPI.Core;
using EvneDor.Store.Cache;
using EvneDor.Store.Client;
using EvneDor.Store.Core;
using EvneDor.Store.FlashSales;
using EvneDor.Store.RewardCode;
using EvneDor.UserAccount.Common;

namespace EvneDor
{
	public static class EvneDorTools
	{
		public static Dictionary<string, object> ConvertDictionary(Dictionary<string, object> inputDictionary)
		{
			// Keys and values are copied first because the loop writes back into inputDictionary,
			// and changing a Dictionary while enumerating its Keys or Values can invalidate the
			// enumerator; both lists come out in the same order, so index i pairs them.
			List<string> keys = new List<string>(inputDictionary.Keys);
			List<object> values = new List<object>(inputDictionary.Values);

			for (int i = 0; i < keys.Count; i++)
			{
				//Try to convert a selnorel object
				object fnObj = ConvertObject(values[i]);
				// Non-null means SelnoRelObjectCreator knew the classname; the built object
				// replaces the raw dictionary under the same key.
				if (fnObj != null)
				{
					inputDictionary[keys[i]] = fnObj;
				}
				else
				{
					//Recursively parse server object validity
					if (values[i] is Dictionary<string, object>)
					{
						Dictionary<string, object> tempDictionary = values[i] as Dictionary<string, object>;

						//Starting or further up the tree
						if (tempDictionary.ContainsKey("$classname"))
						{
							//Try convert full-serialised object
							fnObj = SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDorSerialisable), Json.Serialize(values[i]));
							// The bridge catches FullSerializer failures and returns null, so null
							// here means descend into the dictionary instead of replacing it.
							if (fnObj != null)
							{
								inputDictionary[keys[i]] = fnObj;
							}
							else
							{
								//Recurse deeper
								ConvertDictionary(tempDictionary);
							}
						}
						else
						{
							//Recurse deeper
							ConvertDictionary(tempDictionary);
						}
					}
				}
			}
		
			// Nested dictionaries are changed through the same reference held in values[i], so
			// nothing is written back after recursing and the caller's instance is returned.
			// Example: {"a":{"b":{"$classname":"EvneDor.VoidResponse"}}} keeps its two outer
			// dictionaries and only the value under "b" becomes a VoidResponse.
			return inputDictionary;
		}

		public static object ConvertObject(object inputDictionary)
		{
			object newObj = null;
			
			// Anything that is not a dictionary, including null, longs and strings, yields null so
			// callers keep the original value.
			if (inputDictionary is Dictionary<string, object>)
			{
				Dictionary<string, object> inputDict = (Dictionary<string, object>)inputDictionary;
				
				if (inputDict.ContainsKey("$classname"))
				{
					newObj = SelnoRelObjectCreator.CreateObject((string)inputDict["$classname"]);
				}
				
				if (newObj == null)
				{
					//This can be ok for manual dictionaries
					if (inputDict.ContainsKey("$classname"))
					{
						if (Application.platform == RuntimePlatform.OSXEditor ||
						    Application.platform == RuntimePlatform.WindowsEditor)
						{
							// The warning appears only in the editor; on devices an unknown
							// classname silently yields null.
							Debug.LogWarning("SelnoRel Server Error: " + (string)inputDict["$classname"] + " is not a valid return type.");
						}
					}
				}
				else
				{
					((SelnoRelObject)newObj).Deserialise(inputDict);
				}
			}
			
			return newObj;
		}
		
		public static TYPE[] ConvertArray<TYPE>(object[] array)
		{
			if (array == null)
				return null;
			
			// Example: {5L, 2.5} with TYPE float gives {5f, 2.5f}; with TYPE int the long becomes
			// 5, while unboxing the double as int throws and leaves 0.
			TYPE[] rtn = new TYPE[array.Length];
			
			for (int i = 0; i < array.Length; i++)
			{
				//Attempt to convert selnorel object
				object obj = ConvertObject(array[i]);
				if (obj == null)
				{
					//Attempt flexible numeric casting from json long
					if (array[i] is System.Int64)
					{
						if (typeof(TYPE) == typeof(int))
						{
							// MiniJSON parses whole numbers as long, so each branch unboxes the
							// long first and then converts it to the requested type.
							rtn[i] = (TYPE)(object)(int)((Int64)array[i]);
						}
						else if (typeof(TYPE) == typeof(System.Single))
						{
							rtn[i] = (TYPE)(object)(float)((Int64)array[i]);
						}
						else if (typeof(TYPE) == typeof(System.Double))
						{
							rtn[i] = (TYPE)(object)(double)((Int64)array[i]);
						}
						else if (typeof(TYPE) == typeof(System.Int64))
						{
							rtn[i] = (TYPE)(object)(Int64)array[i];
						}
						else
						{
							throw new Exception("[SelnoRel] Casting from long to anything other than int, float, double or long is not allowed.");
						}
					}
					else
					{
						//Fall back to generic conversion
						try
						{
							if (array[i] is System.Double && typeof(TYPE) == typeof(System.Single))
							{
								rtn[i] = (TYPE)(object)(float)((Double)array[i]);
							}
							else
							{
								rtn[i] = (TYPE)array[i];
							}
						}
						catch (InvalidCastException)
						{
							rtn[i] = default(TYPE);
						}
					}
				}
				else
				{
					rtn[i] = (TYPE)obj;
				}
			}
			
			return rtn;
		}
	}
}
