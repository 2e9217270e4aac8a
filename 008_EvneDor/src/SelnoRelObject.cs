using UnityEngine;
using System;
using System.Collections.Generic;

namespace EvneDor 
{
	public class SelnoRelObject : SelnoRelSerialisable {
	
		public SelnoRelObject() {
		}

		///<summary>
		/// Convert to Json.
		///</summary>
		protected override void SerialiseMembers (Dictionary<string, object> json)
		{
		}
	
		///<summary>
		/// Convert from Json.
		///</summary>
		public override void Deserialise (Dictionary<string, object> json)
		{
		}
	}
}
