using UnityEngine;

namespace EvneDor 
{
	public class SelnorelNetworkAccessError : SelnoRelError
	{
		public SelnorelNetworkAccessError() : base()
		{
		}
	}
}
