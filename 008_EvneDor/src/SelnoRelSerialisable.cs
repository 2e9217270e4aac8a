using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


// -----------------------
//    SelnoRelSerialisable
// -----------------------

namespace EvneDor
{
	public abstract class SelnoRelSerialisable
	{
		// This is what any derived class implements first.
		// This is a middleware between a derived from SelnoRelSerialisable class and the actual class's structure
		// provides an easy way to change the structure of the class when using intuitive or optimized notation in the communication with SelnoRel
		protected abstract void SerialiseMembers(Dictionary<string, System.Object> json);
		
		// Deserialises the passed element into a class that's of type SelnoRelSerialisable
		// Override base.Deserialise when inheriting from SelnoRelSerialisable to ensure that any script execution order is properly handled
		public abstract void Deserialise(Dictionary<string, System.Object> json);

		protected void ParseJSONValueElement(StringBuilder output, System.Object value)
		{
			if (value == null)
			{
				output.Append("null");
			}
			else if (value is string)
			{
				string str = value.ToString()
					.Replace("\\", "\\\\")
					.Replace("\"", "\\\"")
					.Replace("\n", "\\n")
					.Replace("\r", "\\r")
					.Replace("\t", "\\t");

				output.Append("\"" + str + "\"");
			}
			else if (value is bool)
			{
				output.Append((bool)value ? "true" : "false");
			}
			else if (value is float)
			{
				output.Append(((double)(float)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			else if (value is System.Collections.IList)
			{
				output.Append("[");
				var array = ((System.Collections.IList)value).Cast<System.Object>().ToArray();
				for (int i = 0; i < array.Length; i++)
				{
					if (i > 0)
					{
						output.Append(",");
					}
					ParseJSONValueElement(output, array[i]);
				}
				output.Append("]");
			}
			else if (value is EvneDorSerialisable)
			{
				// use the FullSerializer bridge here
				output.Append(SelnoRelFullSerialiserBridge.Serialise(value));
			}
			else if (value is SelnoRelSerialisable)
			{
				output.Append(((SelnoRelSerialisable)value).Serialise());
			}
			else if (value is Dictionary<string, object>)
			{
				var dictionary = (Dictionary<string, object>)value;
				output.Append("{");
				for (int i = 0; i < dictionary.Count; i++)
				{
					if (i > 0)
					{
						output.Append(",");
					}

					output.Append("\"" + dictionary.Keys.ToArray()[i] + "\" : ");
					ParseJSONValueElement(output, dictionary.Values.ToArray()[i]);
				}
				output.Append("}");
			}
			else
			{
				output.Append(System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		public string Serialise()
		{
			Dictionary<string, System.Object> map = new Dictionary<string, System.Object>();

			// Populate the map based on self
			SerialiseMembers (map);

			StringBuilder JSONSerializedData = new StringBuilder("{");
			string[] keys = map.Keys.ToArray();
			System.Object[] values = map.Values.ToArray();

			// Iterate over every entry in the map
			for(int i = 0; i < map.Count; i++)
			{
				// Append the data on a new line, making sure to use intuitive JSON notation
				JSONSerializedData.Append((i > 0 ? ",\r\n" : "") + "\"" + keys[i] + "\": ");
				ParseJSONValueElement(JSONSerializedData, values[i]);
			}

			JSONSerializedData.Append("}");
			return JSONSerializedData.ToString ();
		}
	}
}
