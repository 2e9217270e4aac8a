/*
 * A response with no payload of its own. It only tags the JSON with its class name and leaves all
 * reading to the base response.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvneDor
{
    public class VoidResponse: SelnoRelResponse
    {
		public VoidResponse()
		{

		}

        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );

            json[ "$classname" ] = "EvneDor.VoidResponse";
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            base.Deserialise( json );
        }
    }
}
