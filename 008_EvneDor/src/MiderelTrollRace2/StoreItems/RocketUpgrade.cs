/*
 * Upgrade that differs from GenericUpgrade only in its class name; Level is inherited and handled
 * by the base methods.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class RocketUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public RocketUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This overwrites the "$classname" the base wrote, because it runs after
            // base.SerialiseMembers.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.RocketUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
