/*
 * Empty DailyEventBulletin subclass; after the base writes its members, $classname is replaced
 * with DailyEventTemporaryItem, and Deserialise hands the dictionary on to the base unchanged.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins {
    public class DailyEventTemporaryItem : EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventTemporaryItem() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventTemporaryItem";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
