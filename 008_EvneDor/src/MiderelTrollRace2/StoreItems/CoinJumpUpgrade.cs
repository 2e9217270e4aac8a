/*
 * Upgrade type that differs from GenericUpgrade only in the class name it records; Level is
 * written and read by the base.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class CoinJumpUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public CoinJumpUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.CoinJumpUpgrade";
        }

        /// <summary>
        /// This only delegates, and GenericUpgrade.Deserialise fills Level.
        /// </summary>
        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
