/*
 * Base of a configuration component whose values come from a static data document on the
 * server, named after the derived class. UpdateStaticConfig (run at Start, as the global
 * configuration updates itself) asks the static data cache for the latest document (the cache
 * keeps the last one for offline use) and copies each of its entries into the public field of the
 * same name. The server's required version is "0" until a document says otherwise.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using EvneDor;
using EvneDor.StaticDataAPI.Core;
using EvneDor.StaticDataAPI.SelnoRelStaticDataCache;

public class FuzzNetStaticConfig<T> : MonoBehaviour where T : FuzzNetStaticConfig<T>
{
	public string requiredServerVersion = "0";

	private void Start()
	{
		UpdateStaticConfig();
	}

	public void UpdateStaticConfig()
	{
		SelnoRelStaticDataCache lCache = new SelnoRelStaticDataCache(GameController.Instance.fuzzNetter, typeof(T).Name);
		lCache.GetLatestStaticData(delegate(FuzzNetError lError, GetStaticDataResponse lStaticData)
		{
			if (lError != null)
			{
				Debug.LogWarning("[FuzzNetStaticConfig] Could not load static config " + typeof(T).Name + ": " + lError.message);
				return;
			}
			if (lStaticData != null && lStaticData.Data != null)
			{
				ApplyValues(lStaticData.Data);
			}
		});
	}

	private void ApplyValues(Dictionary<string, object> lValues)
	{
		foreach (FieldInfo lField in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object lValue;
			if (!lValues.TryGetValue(lField.Name, out lValue) || lValue == null)
			{
				continue;
			}
			try
			{
				if (lField.FieldType.IsEnum)
				{
					lField.SetValue(this, Enum.Parse(lField.FieldType, lValue.ToString()));
				}
				else if (lField.FieldType == typeof(string))
				{
					lField.SetValue(this, Convert.ToString(lValue, System.Globalization.CultureInfo.InvariantCulture));
				}
				else
				{
					lField.SetValue(this, Convert.ChangeType(lValue, lField.FieldType, System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			catch (Exception lException)
			{
				Debug.LogWarning("[FuzzNetStaticConfig] Could not read " + lField.Name + " from " + lValue + ": " + lException.Message);
			}
		}
	}
}
