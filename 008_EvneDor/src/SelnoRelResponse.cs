/*
 * Marks response types; adds nothing to SelnoRelObject's serialisation.
 */
using UnityEngine;

namespace EvneDor 
{
	public class SelnoRelResponse : SelnoRelObject {
		public SelnoRelResponse() : base() {}
	}
}
