/*
 * Upgrade carrying only the Level it inherits from GenericUpgrade, and it writes its own name into
 * "$classname".
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class InvincibilityUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public InvincibilityUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This line follows the base call, so it overwrites the "$classname" written by
            // GenericUpgrade.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.InvincibilityUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
