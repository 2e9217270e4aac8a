// The engine stand-in's prefabs: a .prefab file under Resources/ is JSON for an object tree
// ({"name", "active", "tag", "layer", "position", "rotation" (Euler angles), "scale",
// "components": [{"m_Script": class, saved fields...}], "children": [...]}), read into a
// GameObject that stays outside the scene, as a prefab asset does, until Instantiate copies it.
// A reference written as null is saved empty: the host's reference rule leaves it so.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Host
{
    internal static class Prefabs
    {
        public static GameObject Read(string lJson, string lName)
        {
            List<KeyValuePair<Component, JsonElement>> lComponents = new List<KeyValuePair<Component, JsonElement>>();
            using (JsonDocument lDocument = JsonDocument.Parse(lJson))
            {
                GameObject lRoot = null;
                Engine.BeginBuild();
                try
                {
                    lRoot = Create(lDocument.RootElement, null, lName, lComponents);
                    lRoot.m_IsAsset = true;
                    Engine.RemoveRoot(lRoot);
                    Func<string, Type, Object> lResolve = (lPath, lType) => Find(lRoot, lPath, lType);
                    foreach (KeyValuePair<Component, JsonElement> lEntry in lComponents)
                    {
                        Serializer.ReadObject(lEntry.Key, lEntry.Value, lResolve);
                        foreach (JsonProperty lProperty in lEntry.Value.EnumerateObject())
                        {
                            if (lProperty.Value.ValueKind == JsonValueKind.Null)
                            {
                                SceneReferences.SavedEmpty(lEntry.Key, lProperty.Name);
                            }
                        }
                    }
                }
                finally
                {
                    Engine.EndBuild(lRoot);
                }
                SceneReferences.FillAsset(lRoot);
                return lRoot;
            }
        }

        static GameObject Create(JsonElement lElement, Transform lParent, string lName, List<KeyValuePair<Component, JsonElement>> lComponents)
        {
            JsonElement lValue;
            GameObject lObject = new GameObject(lElement.TryGetProperty("name", out lValue) ? lValue.GetString() : lName);
            if (lParent != null)
            {
                lObject.transform.SetParentRaw(lParent);
            }
            if (lElement.TryGetProperty("active", out lValue))
            {
                lObject.m_ActiveSelf = lValue.GetBoolean();
            }
            if (lElement.TryGetProperty("tag", out lValue))
            {
                lObject.tag = lValue.GetString();
            }
            if (lElement.TryGetProperty("layer", out lValue))
            {
                lObject.layer = lValue.GetInt32();
            }
            if (lElement.TryGetProperty("position", out lValue))
            {
                lObject.transform.localPosition = JsonUtility.FromJson<Vector3>(lValue.GetRawText());
            }
            if (lElement.TryGetProperty("rotation", out lValue))
            {
                lObject.transform.localRotation = Quaternion.Euler(JsonUtility.FromJson<Vector3>(lValue.GetRawText()));
            }
            if (lElement.TryGetProperty("scale", out lValue))
            {
                lObject.transform.localScale = JsonUtility.FromJson<Vector3>(lValue.GetRawText());
            }
            if (lElement.TryGetProperty("components", out lValue))
            {
                foreach (JsonElement lComponent in lValue.EnumerateArray())
                {
                    Type lType = Resources.FindType(lComponent.GetProperty("m_Script").GetString());
                    lComponents.Add(new KeyValuePair<Component, JsonElement>(lObject.GetComponent(lType) ?? lObject.AddComponent(lType), lComponent));
                }
            }
            if (lElement.TryGetProperty("children", out lValue))
            {
                foreach (JsonElement lChild in lValue.EnumerateArray())
                {
                    Create(lChild, lObject.transform, "GameObject", lComponents);
                }
            }
            return lObject;
        }

        /// <summary>An object of the tree by its path below the root ("" for the root itself).</summary>
        static Object Find(GameObject lRoot, string lPath, Type lType)
        {
            Transform lTransform = lPath.Length == 0 ? lRoot.transform : lRoot.transform.Find(lPath);
            return lTransform == null ? null : AsType(lTransform.gameObject, lType);
        }

        /// <summary>The asset as the type a field asks for: a component of a prefab, or itself.</summary>
        public static Object AsType(Object lAsset, Type lType)
        {
            GameObject lObject = lAsset as GameObject;
            if (lObject != null && typeof(Component).IsAssignableFrom(lType))
            {
                return lObject.GetComponent(lType);
            }
            return lType.IsInstanceOfType(lAsset) ? lAsset : null;
        }
    }
}
