/*
 * DailyEventBulletin subclass with no members of its own; the base's $classname value is replaced
 * with DailyEventItemDiscount after the base writes, and reading is wholly delegated.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins {
    public class DailyEventItemDiscount : EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventItemDiscount() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemDiscount";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
