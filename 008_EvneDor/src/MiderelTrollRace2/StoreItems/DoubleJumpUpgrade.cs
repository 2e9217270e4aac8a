/*
 * Upgrade that keeps only GenericUpgrade's Level and records its own class name, so it can be told
 * apart from the other upgrades.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class DoubleJumpUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public DoubleJumpUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // The base call writes "GenericUpgrade" here first, and this assignment replaces it.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.DoubleJumpUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
