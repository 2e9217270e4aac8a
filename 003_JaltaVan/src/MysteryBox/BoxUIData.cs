/*
 * Serializable description of how a mystery box appears in the UI: sprite name, singular and
 * plural localised names, and a 3D model object.
 */
using System;
using UnityEngine;

namespace MysteryBox
{
    [Serializable]
    public class BoxUIData
    {
        public string   spriteName;
     
        [UILocalisation()] public string localisedNameSingular;
        [UILocalisation()] public string localisedNamePlural;
        
        [Tooltip("Exists in scene, turned on/off. Usually stored as a child of CutsceneManager")]
        public GameObject box3dModel;
    }
}
