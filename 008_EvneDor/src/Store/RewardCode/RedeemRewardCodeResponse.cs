/*
 * Holds the store items granted by redeeming a reward code, stored in JSON as a list under
 * "RewardItems".
 */
using System.Collections.Generic;
using EvneDor.Store.Core;
using UnityEngine;

namespace EvneDor.Store.RewardCode
{
    public class RedeemRewardCodeResponse : SelnoRelResponse
    {
        public StoreItem[] RewardItems;
        public RedeemRewardCodeResponse()
        {

        }

        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers (json);

            json[ "$classname" ] = "EvneDor.Store.RewardCode.RedeemRewardCodeResponse";
            json[ "RewardItems" ] = RewardItems;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // The raw list goes to the serialiser bridge as StoreItem data, and the object[] it
            // returns is then converted into a typed StoreItem array.
            var convertedItems =  (object[])SelnoRelFullSerialiserBridge.Deserialise(typeof(StoreItem), json.GetValueOrDefault<List<object>>("RewardItems"));
            RewardItems = EvneDorTools.ConvertArray<StoreItem>(convertedItems);

            base.Deserialise (json);
        }
    }
}
