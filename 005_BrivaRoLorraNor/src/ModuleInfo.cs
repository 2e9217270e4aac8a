/*
 * Serializable editor type name plus data string; older saves used "TypeName".
 */
using System;
using UnityEngine.Serialization;

namespace BrivaRo.LorraNor
{
    [Serializable]
    public class ModuleInfo
    {
        [FormerlySerializedAs("TypeName")]
        public string EditorTypeName;
        public string Data;
    }
}
