/*
 * Field-less subclass of DailyEventBulletin; SerialiseMembers lets the base write, then swaps
 * $classname to DailyEventItemTrial, and Deserialise only calls the base.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins {
    public class DailyEventItemTrial : EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventItemTrial() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemTrial";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
