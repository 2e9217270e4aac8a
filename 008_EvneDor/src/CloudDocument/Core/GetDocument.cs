/*
 * Request for a document by Name, tagged with a DataStructureVersion. Serialisation writes the
 * FuzzNetRequest base fields first, and deserialisation reads its own fields before deferring to
 * the base.
 */
namespace EvneDor.CloudDocument.Core {
    public class GetDocument : FuzzNetRequest {
        public string Name;
        public int DataStructureVersion;

        public GetDocument() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.CloudDocument.Core.GetDocument";
            json["Name"] = this.Name;
            json["DataStructureVersion"] = this.DataStructureVersion;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            // The number is read as long and narrowed to int, so the json value must fit in int
            // range to come back unchanged.
            this.DataStructureVersion = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "DataStructureVersion");
            base.Deserialise(json);
        }
    }
}
