namespace EvneDor.HugoTrollRace2.DailyEventBulletins {
    public class DailyEventTemporaryItem : EvneDor.HugoTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventTemporaryItem() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.DailyEventBulletins.DailyEventTemporaryItem";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
