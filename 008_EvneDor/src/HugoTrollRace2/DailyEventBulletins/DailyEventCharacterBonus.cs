namespace EvneDor.HugoTrollRace2.DailyEventBulletins {
    public class DailyEventCharacterBonus : EvneDor.HugoTrollRace2.DailyEventBulletins.DailyEventBulletin {
        public DailyEventCharacterBonus() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.HugoTrollRace2.DailyEventBulletins.DailyEventCharacterBonus";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
