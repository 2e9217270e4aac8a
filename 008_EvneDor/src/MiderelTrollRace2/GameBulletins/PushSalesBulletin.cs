/*
 * Subclass of SalesBulletin with no fields: the base writes TimeWindow, OldCosts, RewardItem and
 * its own $classname, and this override then replaces $classname with PushSalesBulletin.
 */
namespace EvneDor.MiderelTrollRace2.GameBulletins {
    public class PushSalesBulletin : EvneDor.MiderelTrollRace2.GameBulletins.SalesBulletin {
        public PushSalesBulletin() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.GameBulletins.PushSalesBulletin";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
