/*
 * Request carrying a document Name and DataStructureVersion, the same two fields as GetDocument,
 * under its own $classname. Its members are written after the FuzzNetRequest base and read back
 * before it.
 */
namespace EvneDor.CloudDocument.Core {
    public class GetTimestamp : FuzzNetRequest {
        public string Name;
        public int DataStructureVersion;

        public GetTimestamp() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.CloudDocument.Core.GetTimestamp";
            json["Name"] = this.Name;
            json["DataStructureVersion"] = this.DataStructureVersion;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            // Read as long and then cast to int, the same as DataStructureVersion in the other
            // requests.
            this.DataStructureVersion = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "DataStructureVersion");
            base.Deserialise(json);
        }
    }
}
