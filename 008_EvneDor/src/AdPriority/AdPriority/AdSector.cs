/*
 * Holds one named ad sector, with its provider names and an AdSectorMetaData, and moves it to and
 * from a JSON-style dictionary. SerialiseMembers lets the base write first and then adds this
 * type's keys. Deserialise reads this type's keys first and then calls the base.
 */
using EvneDor.MiniJSON;
using System.Collections.Generic;
using FuzzyFullInspector;

namespace EvneDor.AdPriority.AdPriority{
    public class AdSector : SelnoRelObject{
        public string Name;
        public string[] _providers; 
        public AdSectorMetaData metaData;
    	

        public AdSector()
            : base(){
    
        }

        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This key is written after the base call, so this type's name replaces any
            // "$classname" the base set.
            json["$classname"] = @"EvneDor.AdPriority.AdPriority.AdSector";
            json["Name"] = Name;
            json["_providers"] = _providers;
            json["metaData"] = metaData;
    	}

        public override void Deserialise(Dictionary<string,object> json){

            Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            _providers = EvneDorTools.ConvertArray<string>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json,"_providers")));
            // The cast throws if ConvertObject returns a non-null object of another type; a null
            // result passes through as a null metaData.
            metaData = (AdSectorMetaData)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json,"metaData"));

             base.Deserialise(json);
        }


        
    }
}
