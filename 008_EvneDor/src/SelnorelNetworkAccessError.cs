/*
 * Adds nothing to FuzzNetError, so it serialises under SelnoRelError.
 */
using UnityEngine;

namespace EvneDor 
{
	public class SelnorelNetworkAccessError : FuzzNetError
	{
		public SelnorelNetworkAccessError() : base()
		{
		}
	}
}
