/*
 * Subclass of DailyEventBulletin adding nothing but its type tag: the base's $classname entry is
 * overwritten with DailyEventMysteryBoxBonus, and inherited members are read by the base.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins {
    public class DailyEventMysteryBoxBonus : EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventMysteryBoxBonus() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventMysteryBoxBonus";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
