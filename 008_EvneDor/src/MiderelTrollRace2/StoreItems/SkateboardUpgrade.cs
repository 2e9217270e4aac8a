/*
 * Upgrade that serialises GenericUpgrade's Level under its own class name and adds nothing else.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class SkateboardUpgrade : EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade {
        public SkateboardUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.SkateboardUpgrade";
        }

        /// <summary>
        /// This only delegates; Level and the base reward members are read by the base methods.
        /// </summary>
        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
