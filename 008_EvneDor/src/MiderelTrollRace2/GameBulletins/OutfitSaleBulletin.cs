/*
 * Global bulletin with no fields of its own: it only sets its $classname after the base members
 * are written and leaves all reading to the base class.
 */
namespace EvneDor.MiderelTrollRace2.GameBulletins {
    public class OutfitSaleBulletin : EvneDor.Bulletin.Core.GlobalBulletin {
        public OutfitSaleBulletin() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.GameBulletins.OutfitSaleBulletin";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
