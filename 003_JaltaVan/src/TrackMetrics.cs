/*
 * Fills a string dictionary with where a position lies on the track: its local z, the theme and
 * the lane-item layer. It also adds a JSON string holding the local position, the driving speed,
 * and the lane-item and base-mesh layer names. TrackPositionJSON writes a lane position as six
 * key/value pairs into a JSONBuilder.
 */
using UnityEngine;
using System.Collections.Generic;
using ResourceMan;

public class TrackMetrics
{
    public static void AddTrackData(Dictionary<string, string> pDict, Vector3 pPosition, float pDrivingVelocity, TrackBuilder pTrackBuilder)
    {
        TrackNode trackNode;
        float trackNodeNormalizedPos;

        // The nearest node is found from the z coordinate alone.
        pTrackBuilder.FindClosestNodeFast(pPosition.z, out trackNode, out trackNodeNormalizedPos);
        Vector3 trackPosition = trackNode.transform.InverseTransformPoint(pPosition);
        TrackNodeLayerMgr laneItemLayerMgr = trackNode.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);

        // The local z is truncated toward zero, so 12.7 becomes "12" and -3.7 becomes "-3".
        // Dictionary.Add throws on a key that is already present, so pDict must not yet hold
        // trackZ, theme, LaneItem or trackData.
        pDict.Add("trackZ", ((int)trackPosition.z).ToString());
        pDict.Add("theme", trackNode.themeContext.ToString());

        AddLayerInfo(pDict, trackNode, TrackNode.LayerMgrId.LaneItem, true);

        // Add more complex road data
        Dictionary<string, string> roadDict = new Dictionary<string, string> ();
        roadDict.Add("trackXYZ", trackPosition.ToString());
        // Formatted to one decimal place, so 12.34 becomes "12.3".
        roadDict.Add("drivingVelocity", pDrivingVelocity.ToString("f1"));
        AddLayerInfo(roadDict, trackNode, TrackNode.LayerMgrId.LaneItem, true);
        AddLayerInfo(roadDict, trackNode, TrackNode.LayerMgrId.BaseMesh, true);
        pDict.Add("trackData", MiniJSON.Json.Serialize(roadDict));
    }

    public static void AddLayerInfo(Dictionary<string, string> pDict, TrackNode pNode, TrackNode.LayerMgrId pLayer, bool pIncludeConfig)
    {
        TrackNodeLayerMgr layerMgr = pNode.GetLayerMgr(pLayer);
        if(layerMgr.layerMeta != null)
        {
            string layerName = ResourceMan.ResMan.PrettyAssetName(layerMgr.layerPath);
            if(pIncludeConfig)
            {
                // The name becomes the pretty asset name, a colon and the chosen configuration's
                // name; a layer without metadata gets "None".
                layerName += ":" + layerMgr.layerMeta.layerPrefab.GetConfiguration(layerMgr.layerConfigIdx).name;
            }
            pDict.Add(pLayer.ToString(), layerName);
        }
        else
        {
            pDict.Add(pLayer.ToString(), "None");
        }
    }

    public class TrackPositionJSON
    {
        public string layer;
        public string config;
        public string track;

        public string lane;
        public float laneTf;
        public Vector3 laneOffset;

        public static void CreateJSON(JSONBuilder pBuilder, string pLayer, string pConfig, string pTrack, string pLane, float pLaneTf, Vector3 pLaneOffset)
        {
            pBuilder.AppendValue("layer", pLayer);
            pBuilder.AppendValue("config", pConfig);
            pBuilder.AppendValue("track", pTrack);

            pBuilder.AppendValue("lane", pLane);
            pBuilder.AppendValue("laneTf", pLaneTf);
            pBuilder.AppendValue("laneOffset", pLaneOffset);
        }

        /// <summary>
        /// Writes this object's fields in the same order as the static overload.
        /// </summary>
        public void CreateJSON(JSONBuilder pBuilder)
        {
            CreateJSON(pBuilder, layer, config, track, lane, laneTf, laneOffset);
        }
    }

}
