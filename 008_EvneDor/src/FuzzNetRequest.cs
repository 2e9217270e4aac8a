/*
 * Base type for outgoing requests: each one carries a callback that takes the request itself, plus
 * public slots where a response or an error can be stored.
 */
using UnityEngine;
using System;

namespace EvneDor 
{
	public class FuzzNetRequest : SelnoRelObject {
		#region Members

		private Action<FuzzNetRequest> _selnorelRequestCompleteCallback;
		public SelnoRelResponse fuzznetResponse = null;
		public FuzzNetError fuzznetError = null;
	
		#endregion

		#region Properties

		public Action<FuzzNetRequest> fuzznetRequestCompleteCallback
		{
			get { return _selnorelRequestCompleteCallback; }
			set { _selnorelRequestCompleteCallback = value; }
		}
	
		#endregion
	}
}
