using EvneDor.MiniJSON;
using System.Collections.Generic;
using FuzzyFullInspector;

namespace EvneDor.AdPriority.AdPriority{
    public class AdSectorMetaData : SelnoRelObject{
        public string sectorType;
        public int impressionsCap;
        public int impressionsCooldown;
        public int gracePeriod;
        public string deviceBlacklist;
        public string minVersion;
        public string versionBlacklist;
        public string additionalMisc;
    	

        public AdSectorMetaData()
            : base(){
    
        }

        protected override void SerialiseMembers(Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.AdPriority.AdPriority.AdSectorMetaData";
            json["sectorType"] = sectorType;
            json["impressionsCap"] = impressionsCap;
            json["impressionsCooldown"] = impressionsCooldown;
            json["gracePeriod"] = gracePeriod;
            json["deviceBlacklist"] = deviceBlacklist;
            json["minVersion"] = minVersion;
            json["versionBlacklist"] = versionBlacklist;
            json["additionalMisc"] = additionalMisc;
    	}

        public override void Deserialise(Dictionary<string,object> json){

            sectorType = SafeDeserialisation.GetValueOrDefault<string>(json, "sectorType");
            impressionsCap = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "impressionsCap");
            impressionsCooldown = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "impressionsCooldown");
            gracePeriod = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "gracePeriod");
            deviceBlacklist = SafeDeserialisation.GetValueOrDefault<string>(json, "deviceBlacklist");
            minVersion = SafeDeserialisation.GetValueOrDefault<string>(json, "minVersion");
            versionBlacklist = SafeDeserialisation.GetValueOrDefault<string>(json, "versionBlacklist");
            additionalMisc = SafeDeserialisation.GetValueOrDefault<string>(json, "additionalMisc");

             base.Deserialise(json);
        }

        /// <summary>
        /// Parse the string from additionalMisc that contains the PluginTags as a JSON object to split out the individual
        /// plugin tags. PluginTags are a way to customise how cli plugins behave for the current sector. For example,
        /// it allows modifying parameters for how the UnityAdsPlugin displays the ad. A plugin tag is a json string, typically
        /// something like "{ \"Timeout\": 5 }". This method splits this into a dictionary from the plugin key e.g. "UnityAdsPlugin" to
        /// the plugin tag json data.
        /// </summary>
        /// <returns>The plugin tag.</returns>
        public Dictionary<string,string> ParsePluginTags(){
            if (string.IsNullOrEmpty(additionalMisc)) {
                return new Dictionary<string, string>();
            } else {
                var miscObj = Json.Deserialize(additionalMisc) as Dictionary<string, object>;
                if (miscObj != null) {
                    if (miscObj.ContainsKey("PluginTags")) {
                        var tagsObj = miscObj["PluginTags"] as Dictionary<string, object>;
                        var tagList = new Dictionary<string, string>();
                        foreach (var item in tagsObj) {
                            tagList.Add(item.Key, item.Value as string);
                        }

                        return tagList;
                    }
                }
                return null;
            }
        }

        public string ParsePluginTag(string pluginName){
            var tags = ParsePluginTags();
            if (tags != null && tags.ContainsKey(pluginName))
                return tags[pluginName];
            else
                return null;
        }
    }
}
