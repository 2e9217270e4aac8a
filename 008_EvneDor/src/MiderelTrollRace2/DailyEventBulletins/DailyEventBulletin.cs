/*
 * Global bulletin with no fields of its own. The DailyEvent bulletin types subclass it, and each
 * replaces this $classname with its own after calling this method.
 */
namespace EvneDor.MiderelTrollRace2.DailyEventBulletins {
    public class DailyEventBulletin : EvneDor.Bulletin.Core.GlobalBulletin {
        public DailyEventBulletin() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
