/*
 * Request naming one friend by identifier; the value goes out under FriendIdentifier and is read
 * back before the base members.
 */
namespace EvneDor.MiderelTrollRace2.FriendInteraction {
    public class PokeFriend : FuzzNetRequest {
        public string FriendIdentifier;

        public PokeFriend() {}

        /// <summary>
        /// Lets callers set the identifier at construction; the parameterless constructor above
        /// leaves it null until set or deserialised.
        /// </summary>
        public PokeFriend(string friendIdentifier) {
            this.FriendIdentifier = friendIdentifier;
        }

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.FriendInteraction.PokeFriend";
            json["FriendIdentifier"] = this.FriendIdentifier;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.FriendIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "FriendIdentifier");
            base.Deserialise(json);
        }
    }
}
