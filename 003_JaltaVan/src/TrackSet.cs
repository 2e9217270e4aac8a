/*
 * Holds a list of track prefab entries and finds one by linear search on its prefab path;
 * validation fails unless at least one entry has instances above zero.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TrackSet : MonoBehaviour, ValidationUtility.IValidatable
{
  public List<TrackPrefabInfo> entries;

  public int FindIndexOfTrack(string pTrackPath)
  {
    for (int i = 0; i < entries.Count; i++)
    {
      if (entries[i].trackPrefabPath == pTrackPath)
      {
        return i;
      }
    }
    // No entry's path matched, so -1 is returned.
    return -1;
  }

  public void RunValidation()
  {
    for (int i = 0; i < entries.Count; i++)
    {
      if (entries[i].instances > 0)
      {
        return; // some track has instances > 0
      }
    }

    // if we get here, then all tracks have 0 instances
    throw new ValidationException("Expected Track Set:" + this.name + " to have tracks with some instances > 0 ", this, null);
  }
}
