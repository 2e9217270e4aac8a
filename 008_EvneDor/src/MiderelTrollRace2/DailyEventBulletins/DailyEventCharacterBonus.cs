/*
 * Subclass of DailyEventBulletin with no fields: the base writes DailyEventBulletin as $classname
 * first, then this override replaces it with DailyEventCharacterBonus, and deserialising is left
 * to the base.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins {
    public class DailyEventCharacterBonus : EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventCharacterBonus() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventCharacterBonus";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
