/*
 * Attribute that attaches an event path string to the code element it marks, readable through
 * EventPath.
 */
using System;

namespace JaltaVan
{
	public class USequencerEventAttribute : System.Attribute
	{
		private string eventPath;
		
		public USequencerEventAttribute( string myEventPath )
		{
			this.eventPath = myEventPath;
		}
		
		public string EventPath
		{
			get { return this.eventPath; }
		}
	}
}
