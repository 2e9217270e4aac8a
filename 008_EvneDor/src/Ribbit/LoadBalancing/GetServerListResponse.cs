/*
 * Response that carries an array of server strings and a long dateTime, written as they are and
 * rebuilt from a dictionary when read.
 */
namespace EvneDor.Ribbit.LoadBalancing {
    public class GetServerListResponse : SelnoRelResponse {
        public string[] serverList;
        public long dateTime;

        public GetServerListResponse() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            json["$classname"] = @"EvneDor.Ribbit.LoadBalancing.GetServerListResponse";
            // The string array itself is put in the dictionary, not a list copy.
            json["serverList"] = this.serverList;
            json["dateTime"] = this.dateTime;
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            // The entry is fetched as a List<object>, turned into an object array, then converted
            // element by element to string[] by EvneDorTools.ConvertArray.
            this.serverList = EvneDorTools.ConvertArray<string>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<System.Collections.Generic.List<object>>(json, "serverList")));
            // dateTime is kept as a long with no narrowing, so it needs no range handling here.
            this.dateTime = SafeDeserialisation.GetValueOrDefault<long>(json, "dateTime");
            base.Deserialise(json);
        }
    }
}
