/*
 * Cost package that adds a Tokens amount and writes and reads it by name alongside the base cost
 * members and its class name.
 */
namespace EvneDor.MiderelTrollRace2.StoreItems {
    public class TokenPackage : EvneDor.Store.Core.StoreCostPackage {
        public int Tokens;

        public TokenPackage() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.MiderelTrollRace2.StoreItems.TokenPackage";
            json["Tokens"] = this.Tokens;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // Tokens is read as a long and cast to int; a stored 2147483648 would become
            // -2147483648 under an unchecked cast.
            this.Tokens = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Tokens");
            base.Deserialise(json);
        }
    }
}
