namespace EvneDor.HugoTrollRace2.StoreItems {
    public class RocketUpgrade : EvneDor.HugoTrollRace2.StoreItems.GenericUpgrade {
        public RocketUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.StoreItems.RocketUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
