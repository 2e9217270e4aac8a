/*
 * Plain serialisable object with no fields of its own; it tags the output with its $classname and
 * leaves every other key to the base class.
 */
namespace EvneDor.MiderelTrollRace2.FriendChallenge {
    public class FriendChallenge : SelnoRelObject {
        public FriendChallenge() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.FriendChallenge.FriendChallenge";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
