/*
 * Upgrade with an inherited Level and no fields of its own; unlike ScoreMultiplierBooster, it goes
 * through GenericUpgrade.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class ScoreMultiplierUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public ScoreMultiplierUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This runs after the base call, so this name is the one recorded.
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
