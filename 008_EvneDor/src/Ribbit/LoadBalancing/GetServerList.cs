/*
 * Request with no fields of its own; it is sent as the base request members plus this class name.
 */
namespace EvneDor.Ribbit.LoadBalancing {
    public class GetServerList : FuzzNetRequest {
        public GetServerList() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This name replaces the base's "$classname" because it comes after the base call.
            json["$classname"] = @"EvneDor.Ribbit.LoadBalancing.GetServerList";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
