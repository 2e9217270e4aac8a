/*
 * Parses a server dictionary into a hunt's name, start time and ordered prize identifiers, which
 * the Hunt constructor turns into weeks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeeklyHunt
{
    public class HuntServerData
    {
        public string Name;
        public long StartDateUTC;
        public string[] Prizes;

        public HuntServerData() { } //Wierdly can't use default params in serialized Class.

        public static HuntServerData CreateFromJson(object lJson)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)lJson;

            HuntServerData hServerData = new HuntServerData();
            if(dict.ContainsKey("Name"))
                hServerData.Name = (string)dict["Name"];
            // Name is optional, but StartDateUTC and Prizes must be present; the (long) cast
            // unboxes, so the stored number must be a long.
            hServerData.StartDateUTC = (long)dict["StartDateUTC"];

            List<object> prizes = (List<object>)dict["Prizes"];
            hServerData.Prizes = new string[prizes.Count];
            for(int i = 0; i < prizes.Count; i++)
            {
                hServerData.Prizes[i] = (string)prizes[i];
            }

            return hServerData;
        }
    }
}
