/*
 * Object type with no fields of its own; its dictionary form holds only the base members and this
 * class name.
 */
namespace EvneDor.PushNotifications.Scheduled {
    public class ScheduledNotification : SelnoRelObject {
        public ScheduledNotification() {}

        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json) {
            base.SerialiseMembers(json);
            // This overwrites any "$classname" left by base.SerialiseMembers.
            json["$classname"] = @"EvneDor.PushNotifications.Scheduled.ScheduledNotification";
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json) {
            base.Deserialise(json);
        }
    }
}
