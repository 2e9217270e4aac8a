/*
 * Marks a revive tile inside the results screen; ScoreEndFlow collects these components when it
 * is shown.
 */
using UnityEngine;

public class SaveMeTile : MonoBehaviour
{
}
