/*
 * An error type for an unknown reward code. Its only payload is the inherited message, which is
 * written and read under the "message" key alongside a class-name tag that identifies the type.
 */
using System.Collections.Generic;
using EvneDor.Store.Core;
using UnityEngine;

namespace EvneDor.Store.RewardCode
{
    public class NoSuchRewardCode : FuzzNetError
    {
        public NoSuchRewardCode()
        {

        }

        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers (json);

            json[ "$classname" ] = "EvneDor.Store.RewardCode.NoSuchRewardCode";
            json[ "message" ] = message;

            
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            message = json.GetValueOrDefault<string>("message");
            
            base.Deserialise (json);
        }
        


    }
}
