/*
 * Serialisable object with no fields; its SerialiseMembers adds only a $classname tag after the
 * base output, and Deserialise only calls the base.
 */
namespace EvneDor.MiderelTrollRace2.FriendChase {
    public class FriendChaseScore : SelnoRelObject {
        public FriendChaseScore() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
