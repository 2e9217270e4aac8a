/*
 * Empty subclass of DailyEventBulletin; because base.SerialiseMembers runs first, its $classname
 * is overwritten here with DailyEventFootballBonus, while every inherited member is read by the
 * base.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins {
    public class DailyEventFootballBonus : EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventFootballBonus() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventFootballBonus";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
