namespace EvneDor.HugoTrollRace2.StoreItems {
    public class ScoreMultiplierUpgrade : EvneDor.HugoTrollRace2.StoreItems.GenericUpgrade {
        public ScoreMultiplierUpgrade() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.StoreItems.ScoreMultiplierUpgrade";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
