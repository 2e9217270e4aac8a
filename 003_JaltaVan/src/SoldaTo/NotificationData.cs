/*
 * One local notification: its id, how many minutes from scheduling it is shown, its text, title
 * and sound. It is saved as JSON so scheduled notifications can be cleared after a restart.
 */
using System.Collections.Generic;
using MiniJSON;

namespace SoldaTo
{
    [System.Serializable]
    public class NotificationData
    {
        public int id;
        public int delayMinutes;
        public string message;
        public string title;
        public string sound;

        public NotificationData()
        {
        }

        public NotificationData(int pId, int pDelayMinutes, string pMessage, string pTitle, string pSound)
        {
            id = pId;
            delayMinutes = pDelayMinutes;
            message = pMessage;
            title = pTitle;
            sound = pSound;
        }

        /// <summary>
        /// Writes all five fields under the same keys that FromJSON reads back, so a ToJSON string
        /// round-trips through FromJSON.
        /// </summary>
        public string ToJSON()
        {
            Dictionary<string, object> lJson = new Dictionary<string, object>();
            lJson["id"] = id;
            lJson["delayMinutes"] = delayMinutes;
            lJson["message"] = message;
            lJson["title"] = title;
            lJson["sound"] = sound;
            return Json.Serialize(lJson);
        }

        public void FromJSON(string pJson)
        {
            Dictionary<string, object> lJson = Json.Deserialize(pJson) as Dictionary<string, object>;
            // Text that does not parse to a JSON object leaves every field as it was, with nothing
            // reset.
            if (lJson == null)
            {
                return;
            }
            object lValue;
            // Convert.ToInt32 accepts whichever numeric type the parser produced. A missing or
            // null key gives 0, so {"id":7} yields id 7 and delayMinutes 0.
            id = lJson.TryGetValue("id", out lValue) && lValue != null ? System.Convert.ToInt32(lValue) : 0;
            delayMinutes = lJson.TryGetValue("delayMinutes", out lValue) && lValue != null ? System.Convert.ToInt32(lValue) : 0;
            // The as-cast turns a missing key or a non-string value, such as a number, into null
            // rather than throwing.
            message = lJson.TryGetValue("message", out lValue) ? lValue as string : null;
            title = lJson.TryGetValue("title", out lValue) ? lValue as string : null;
            sound = lJson.TryGetValue("sound", out lValue) ? lValue as string : null;
        }
    }
}
