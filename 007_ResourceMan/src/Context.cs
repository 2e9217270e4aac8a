/*
 * Holds an ordered list of theme names, split from a dot-separated string, plus that list joined
 * back with dots and the joined string's hash. Two contexts are equal when their joined strings
 * match, with the hash used as a quick first check. Unity serializes only the list and the joined
 * string, so OnAfterDeserialize rebuilds the hash that Equals and GetHashCode depend on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ResourceMan
{
	[Serializable]
	public class Context : ISerializationCallbackReceiver
	{
		[SerializeField]
		private List<string> themeOrder = new List<string>();
		[SerializeField]
		private string toString = "";
		/// <summary>
		/// Not serialized, so it must be rebuilt after every Init and every deserialization;
		/// otherwise equality compares a stale hash.
		/// </summary>
		private int toStringHash;

		public Context(string pThemeOrder)
		{
			string[] themes = pThemeOrder.Split('.');
			Init(themes);
		}

		//can't be negative
		public int count
		{
			get
			{
				return themeOrder != null ? themeOrder.Count : 0;
			}
		}

		public string this[int pIndex]
		{
			get
			{
				return themeOrder[pIndex];
			}
		}

		void Init(IEnumerable<string> pThemeOrder)
		{
			themeOrder = new List<string>(pThemeOrder);
			toString = ThemeOrderToString(themeOrder);

			CreateHashes();
		}

		public void OnAfterDeserialize()
		{
			CreateHashes();
		}

		public void OnBeforeSerialize()
		{
		}

		void CreateHashes()
		{
			toStringHash = toString.GetHashCode();
		}

		public static string ThemeOrderToString(List<string> pThemeOrder)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < pThemeOrder.Count; i++)
			{
				// A name that differs from its trimmed form throws, so " gold" is rejected, while
				// ["base","gold"] joins to "base.gold".
				if (pThemeOrder[i].Trim() != pThemeOrder[i])
				{
					throw new Exception("leading or trailing Whitespace found in theme name - this is likely to be a mistake and will break comparisons between Context objects");
				}

				if (i > 0)
				{
					sb.Append(".");
				}
				sb.Append(pThemeOrder[i]);
			}

			return sb.ToString();
		}

		public override string ToString()
		{
			return toString;
		}

		public override bool Equals(System.Object obj)
		{
			// If parameter is null return false.
			if (obj == null)
			{
				return false;
			}

			// If parameter cannot be cast to Context return false.
			Context s = obj as Context;
			if ((object)s == null)
			{
				return false;
			}

			// The hash comparison rejects most mismatches cheaply, and the string comparison
			// settles hash collisions.
			return toStringHash == s.toStringHash && toString == s.toString;
		}

		public bool Equals(Context s)
		{
			// If parameter is null return false:
			if ((object)s == null)
			{
				return false;
			}

			// Return true if the fields match:
			return toStringHash == s.toStringHash && toString == s.toString;
		}

		public override int GetHashCode()
		{
			return toStringHash;
		}

		public static bool IsNullOrEmpty(Context pContext)
		{
			return pContext == null || pContext.count == 0;
		}
	}
}
