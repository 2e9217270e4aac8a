/*
 * Cost package with no fields of its own, so only the base cost members and this class name are
 * written.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class FacebookPackage : EvneDor.Store.Core.StoreCostPackage {
        public FacebookPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.FacebookPackage";
        }

        /// <summary>
        /// There is nothing extra to read, so the call is passed straight to the base.
        /// </summary>
        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
