/*
 * Request to store part of a named document. InnerKey holds an array of string keys and Content an
 * array of values, alongside the Timestamp and DataStructureVersion that SetDocument also sends.
 * No constructor is declared, so it relies on the implicit parameterless one.
 */
namespace EvneDor.CloudDocument.Core {
    public class SetPartialDocument : FuzzNetRequest {
        public string Name;
        public long Timestamp;
        public string[] InnerKey;
        public object[] Content;
        public int DataStructureVersion;

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.CloudDocument.Core.SetPartialDocument";
            json["Name"] = this.Name;
            json["Timestamp"] = this.Timestamp;
            json["InnerKey"] = this.InnerKey;
            json["Content"] = this.Content;
            json["DataStructureVersion"] = this.DataStructureVersion;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            this.Timestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "Timestamp");
            // Each array is fetched as a List<object>, made into an object array by SafelyToArray,
            // and then converted by EvneDorTools.ConvertArray to the field's element type: string
            // for InnerKey and object for Content.
            this.InnerKey = EvneDorTools.ConvertArray<string>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>>(json, "InnerKey")));
            this.Content = EvneDorTools.ConvertArray<object>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>>(json, "Content")));
            this.DataStructureVersion = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "DataStructureVersion");
            base.Deserialise(json);
        }
    }
}
