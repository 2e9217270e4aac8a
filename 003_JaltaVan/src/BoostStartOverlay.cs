/*
 * Declares an empty screen type that adds nothing to UIScreen.
 */
using UnityEngine;

public class BoostStartOverlay : UIScreen 
{

}
