using UnityEngine;
using System;

namespace EvneDor 
{
	public class SelnoRelRequest : SelnoRelObject {
		#region Members

		private Action<SelnoRelRequest> _selnorelRequestCompleteCallback;
		public SelnoRelResponse selnorelResponse = null;
		public SelnoRelError selnorelError = null;
	
		#endregion

		#region Properties

		public Action<SelnoRelRequest> selnorelRequestCompleteCallback
		{
			get { return _selnorelRequestCompleteCallback; }
			set { _selnorelRequestCompleteCallback = value; }
		}
	
		#endregion
	}
}
