/*
 * Serializable per-prize display data: a localisation key, an atlas sprite name and a model
 * prefab.
 */
using UnityEngine;

namespace MysteryBox
{
    [System.Serializable]
    public class PrizeUIData
    {
        [UILocalisation("MysteryBox_")]
        public string localisedName;

        public string atlasSprite;

        [Tooltip("Prefab instantiated into scene")]
        public GameObject rewardModelPrefab;
    }
}
