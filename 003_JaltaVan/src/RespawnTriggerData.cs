/*
 * Creates a GameObject named "Respawn" carrying this trigger and presets the component's own layer
 * and tag fields.
 */
using UnityEngine;

public class RespawnTriggerData : TriggerObjectData {

    public static RespawnTriggerData CreateRespawnZone() {
        var resp = new GameObject("Respawn").AddComponent<RespawnTriggerData>();
        resp.layer = 17;
        resp.tag = "Respawn";
        return resp;
    }
}
