namespace EvneDor.HugoTrollRace2.StoreItems {
    public class CoinBagUpgrade : EvneDor.HugoTrollRace2.StoreItems.GenericUpgrade {
        public CoinBagUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.StoreItems.CoinBagUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
