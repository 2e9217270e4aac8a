/*
 * Holds a singleton component type with no members of its own.
 */
using UnityEngine;

public class CoinController : SingletonMonoBehaviour<CoinController>
{
}
