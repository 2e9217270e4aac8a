/*
 * Request carrying a list of string identifiers, written under Identifiers and read back into a
 * string array before the base class reads its members.
 */
namespace EvneDor.MiderelTrollRace2.FriendInteraction {
    public class CollectFriendRaceCount : FuzzNetRequest {
        public string[] Identifiers;

        public CollectFriendRaceCount() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.FriendInteraction.CollectFriendRaceCount";
            json["Identifiers"] = this.Identifiers;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // The list arrives as List<object>; it is copied to an object array and each element
            // converted to string through EvneDorTools.ConvertArray.
            this.Identifiers = EvneDorTools.ConvertArray<string>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>>(json, "Identifiers")));
            base.Deserialise(json);
        }
    }
}
