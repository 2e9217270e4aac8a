namespace EvneDor.HugoTrollRace2.StoreItems {
    public class DoubleJumpUpgrade : EvneDor.HugoTrollRace2.StoreItems.GenericUpgrade {
        public DoubleJumpUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.StoreItems.DoubleJumpUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
