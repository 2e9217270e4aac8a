using UnityEngine;
using EvneDor.MiniJSON;

namespace EvneDor
{
	/// <summary>
	/// An object that can be serialised by the Selnorel client.
	/// </summary>
	public class EvneDorSerialisable : SelnoRelObject
	{
		public EvneDorSerialisable() : base()
		{
		}
	}
}
