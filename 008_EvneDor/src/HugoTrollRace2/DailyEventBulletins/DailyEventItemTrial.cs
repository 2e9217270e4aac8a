namespace EvneDor.HugoTrollRace2.DailyEventBulletins {
    public class DailyEventItemTrial : EvneDor.HugoTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventItemTrial() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.DailyEventBulletins.DailyEventItemTrial";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
