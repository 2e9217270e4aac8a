using System;
using System.Collections.Generic;

using UnityEngine;

using EvneDor;
using EvneDor.MiniJSON;
using FullSerializer;

/* Ugly hack: we need to point full-serialiser at ourselves for
 * serialisation and deserialisation. Problem: This includes selnorel-client.
 * Unfortunately selnorel-client needs to use the bridge, but the file is
 * included as a C# file in selnorel-client. This means the reference problem
 * is circular with no easy way to break. Solution: expose some of the
 * functionality from this bridge at arms length from selnorel-client, and the
 * file can be incldued and used without needing the rest of selnorel-client.
 */

namespace EvneDor {
public static class SelnoRelFullSerialiserBridge {
	
	private static readonly fsSerializer _serializer = new fsSerializer();
	
	public static string Serialise(object value) {
		return Serialise(value.GetType(), value);
	}
	
	public static string Serialise(Type type, object value) {
		string serialized = null;
		fsData data = null;
		
		_serializer.TrySerialize(type, value, out data).AssertSuccessWithoutWarnings();
		
		serialized = fsJsonPrinter.CompressedJson(data);
		if (serialized != null)
			serialized = serialized.Replace("$type", "$classname");
		
		return serialized;
	}

	public static object[] Deserialise(Type type, List<object> input)
	{
		List<object> rtn = new List<object>();

		if (input == null)
			return null;

		for (int i = 0; i < input.Count; i++)
		{
			Dictionary<string, object> inputDictionary = input[i] as Dictionary<string, object>;
			rtn.Add(SelnoRelFullSerialiserBridge.Deserialise(type, inputDictionary));
		}

		return rtn.ToArray();
	}

	public static object Deserialise(Type type, Dictionary<string, object> miniJSONObject) {		
		string serialized = null;
		if (miniJSONObject == null)
			return null;

		serialized = Json.Serialize(miniJSONObject);

		return Deserialise(type, serialized);
	}

	public static object Deserialise(Type type, string serializedState) {
		object result = null;
		
		serializedState = serializedState.Replace("$classname", "$type");

		// step 1: parse the JSON data
		fsData data = fsJsonParser.Parse(serializedState);

		// step 2: deserialize the data
		try
		{
			_serializer.TryDeserialize(data, type, ref result).AssertSuccessWithoutWarnings();
		}
		catch (Exception ex)
		{
			result = null;
			if (Application.platform == RuntimePlatform.OSXEditor ||
			    Application.platform == RuntimePlatform.WindowsEditor)
			{
				Debug.LogWarning("SelnoRel Server Error: " + ex.Message);
			}
		}
		
		return result;
	}
}
}
