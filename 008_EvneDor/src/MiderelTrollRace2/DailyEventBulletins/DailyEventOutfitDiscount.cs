/*
 * DailyEventBulletin subclass without fields; serialising runs the base first and then overwrites
 * $classname with DailyEventOutfitDiscount, and deserialising is left to the base class.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins {
    public class DailyEventOutfitDiscount : EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventOutfitDiscount() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventOutfitDiscount";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
