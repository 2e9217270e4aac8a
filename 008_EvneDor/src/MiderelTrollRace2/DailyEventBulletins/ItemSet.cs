/*
 * Serialisable object with no fields: it writes only its $classname after the base members and
 * leaves all reading to the base class.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins {
    public class ItemSet : SelnoRelObject {
        public ItemSet() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyEventBulletins.ItemSet";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
