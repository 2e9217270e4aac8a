/*
 * Error type that carries a message: serialising writes the base members, this type's $classname
 * and the message, and deserialising reads message first and then lets the base class read the
 * rest.
 */
namespace EvneDor.Leaderboards.Ranked {
    public class RankedLeaderboardNotReady : FuzzNetError {
        public RankedLeaderboardNotReady() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Leaderboards.Ranked.RankedLeaderboardNotReady";
            json["message"] = this.message;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            this.message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }
}
