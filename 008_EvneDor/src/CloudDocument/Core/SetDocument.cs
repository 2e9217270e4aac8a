/*
 * Request to store a whole document: a Name, a Timestamp, serialisable Content and a
 * DataStructureVersion. Its fields are written after the FuzzNetRequest base and read back before
 * it.
 */
namespace EvneDor.CloudDocument.Core {
    public class SetDocument : FuzzNetRequest {
        public string Name;
        public long Timestamp;
        /// <summary>
        /// Typed as EvneDorSerialisable here, unlike the plain dictionary that
        /// CloudDocument.Content holds.
        /// </summary>
        public EvneDor.EvneDorSerialisable Content;
        public int DataStructureVersion;

        public SetDocument() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.CloudDocument.Core.SetDocument";
            json["Name"] = this.Name;
            json["Timestamp"] = this.Timestamp;
            json["Content"] = this.Content;
            json["DataStructureVersion"] = this.DataStructureVersion;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            this.Timestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "Timestamp");
            // Content is rebuilt from its nested dictionary through SelnoRelFullSerialiserBridge,
            // which is given the EvneDorSerialisable base type, and the result is cast to that
            // type.
            this.Content = (EvneDor.EvneDorSerialisable)EvneDor.SelnoRelFullSerialiserBridge.Deserialise(typeof(EvneDor.EvneDorSerialisable), SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, object>>(json, "Content"));
            this.DataStructureVersion = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "DataStructureVersion");
            base.Deserialise(json);
        }
    }
}
