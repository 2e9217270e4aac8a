/*
 * Holds a named document with a long Timestamp and a string-keyed Content dictionary, and converts
 * it to and from the dictionary form the serialiser uses. The conflict errors and
 * GetDocumentResponse in this namespace embed it as their Document field.
 */
namespace EvneDor.CloudDocument.Core {
    public class CloudDocument : EvneDorSerialisable {
        public string Name;
        public long Timestamp;
        public System.Collections.Generic.Dictionary<string, object> Content;

        public CloudDocument() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.CloudDocument.Core.CloudDocument";
            json["Name"] = this.Name;
            json["Timestamp"] = this.Timestamp;
            json["Content"] = this.Content;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            this.Timestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "Timestamp");
            // Content is fetched as a raw dictionary and passed through
            // EvneDorTools.ConvertDictionary instead of being stored directly.
            this.Content = EvneDorTools.ConvertDictionary(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, object>>(json, "Content"));
            base.Deserialise(json);
        }
    }
}
