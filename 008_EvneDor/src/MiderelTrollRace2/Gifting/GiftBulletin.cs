/*
 * User bulletin that also records who sent the gift. The sender is written under Sender after the
 * base members and is rebuilt from its nested dictionary before the base class reads the rest.
 */
namespace EvneDor.MiderelTrollRace2.Gifting {
    public class GiftBulletin : EvneDor.Bulletin.Core.UserBulletin {
        public EvneDor.UserAccount.Common.BasicSocialUserInformation Sender;

        public GiftBulletin() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.Gifting.GiftBulletin";
            json["Sender"] = this.Sender;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // The nested dictionary is turned into an object by EvneDorTools.ConvertObject and
            // then cast to BasicSocialUserInformation.
            this.Sender = (EvneDor.UserAccount.Common.BasicSocialUserInformation)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.Dictionary<string, object>>(json, "Sender"));
            base.Deserialise(json);
        }
    }
}
