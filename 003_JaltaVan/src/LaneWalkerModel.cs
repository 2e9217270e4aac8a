/*
 * A model type for lane walker objects; it adds nothing to TrackObjectModel.
 */
using UnityEngine;

public class LaneWalkerModel : TrackObjectModel
{
}
