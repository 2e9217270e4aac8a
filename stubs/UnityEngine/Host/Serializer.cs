// The engine stand-in's serializer rules: which fields are saved (public or [SerializeField], not
// static, readonly or [NonSerialized]), the non-null defaults the engine gives them, deep copies
// for cloning, and reading JSON into them (JsonUtility, .asset files).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine.Host
{
    internal static class Serializer
    {
        /// <summary>
        /// Deeper nesting is cut off here: Copy gives null past this depth and FillDefaults stops.
        /// That is a lower limit than Unity's serializer, which goes ten levels deep and logs a
        /// warning, while this stub logs nothing.
        /// </summary>
        const int kMaxDepth = 7;

        public static IEnumerable<FieldInfo> Fields(Type lType)
        {
            Stack<Type> lTypes = new Stack<Type>();
            for (Type lSearch = lType; lSearch != null && lSearch != typeof(object); lSearch = lSearch.BaseType)
            {
                lTypes.Push(lSearch);
            }
            foreach (Type lSearch in lTypes)
            {
                foreach (FieldInfo lField in lSearch.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(lField))
                    {
                        yield return lField;
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo lField)
        {
            if (lField.IsInitOnly || lField.IsDefined(typeof(NonSerializedAttribute), false) || lField.IsLiteral)
            {
                return false;
            }
            if (!lField.IsPublic && !lField.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            return IsSerializable(lField.FieldType);
        }

        static bool IsSerializable(Type lType)
        {
            if (lType.IsArray)
            {
                return lType.GetArrayRank() == 1 && IsSerializableElement(lType.GetElementType());
            }
            if (IsList(lType))
            {
                return IsSerializableElement(lType.GetGenericArguments()[0]);
            }
            return IsSerializableElement(lType);
        }

        static bool IsSerializableElement(Type lType)
        {
            if (lType.IsPrimitive || lType.IsEnum || lType == typeof(string) || typeof(Object).IsAssignableFrom(lType))
            {
                return true;
            }
            if (lType.IsArray || IsList(lType) || lType.IsAbstract || lType.IsInterface || lType.IsGenericTypeDefinition)
            {
                return false;
            }
            return lType.Assembly == typeof(Object).Assembly || lType.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsList(Type lType)
        {
            return lType.IsGenericType && lType.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsPlainClass(Type lType)
        {
            return lType.IsClass && lType != typeof(string) && !lType.IsArray && !IsList(lType) && !typeof(Object).IsAssignableFrom(lType)
                && lType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>Gives null saved fields the values the engine's serializer would.</summary>
        public static void FillDefaults(object lTarget)
        {
            FillDefaults(lTarget, 0);
        }

        static void FillDefaults(object lTarget, int lDepth)
        {
            if (lDepth > kMaxDepth)
            {
                return;
            }
            foreach (FieldInfo lField in Fields(lTarget.GetType()))
            {
                if (lField.GetValue(lTarget) != null || lField.FieldType.IsValueType)
                {
                    continue;
                }
                Type lType = lField.FieldType;
                if (lType == typeof(string))
                {
                    lField.SetValue(lTarget, "");
                }
                else if (lType.IsArray)
                {
                    lField.SetValue(lTarget, Array.CreateInstance(lType.GetElementType(), 0));
                }
                else if (IsList(lType))
                {
                    lField.SetValue(lTarget, Activator.CreateInstance(lType));
                }
                else if (IsPlainClass(lType))
                {
                    object lValue = Activator.CreateInstance(lType, true);
                    lField.SetValue(lTarget, lValue);
                    if (!IsList(lType))
                    {
                        FillDefaults(lValue, lDepth + 1);
                    }
                }
            }
        }

        /// <summary>Copies the saved fields of one object into another of the same type.</summary>
        public static void CopyFields(object lSource, object lTarget, Func<Object, Object> lRemap)
        {
            ISerializationCallbackReceiver lReceiver = lSource as ISerializationCallbackReceiver;
            if (lReceiver != null)
            {
                lReceiver.OnBeforeSerialize();
            }
            foreach (FieldInfo lField in Fields(lSource.GetType()))
            {
                lField.SetValue(lTarget, Copy(lField.GetValue(lSource), lRemap, 0));
            }
            lReceiver = lTarget as ISerializationCallbackReceiver;
            if (lReceiver != null)
            {
                lReceiver.OnAfterDeserialize();
            }
        }

        static object Copy(object lValue, Func<Object, Object> lRemap, int lDepth)
        {
            if (lValue == null || lValue is string || lValue.GetType().IsPrimitive || lValue.GetType().IsEnum)
            {
                return lValue;
            }
            if (lValue is Object)
            {
                return lRemap((Object)lValue);
            }
            if (lDepth > kMaxDepth)
            {
                return null;
            }
            // The copy is made as the value's runtime type, so an instance of a derived class in a
            // field declared as its base class stays derived. Unity's serializer, without
            // [SerializeReference], saves and clones such a field as the declared type only.
            Type lType = lValue.GetType();
            if (lType.IsArray)
            {
                Array lSource = (Array)lValue;
                Array lCopy = Array.CreateInstance(lType.GetElementType(), lSource.Length);
                for (int i = 0; i < lSource.Length; i++)
                {
                    lCopy.SetValue(Copy(lSource.GetValue(i), lRemap, lDepth + 1), i);
                }
                return lCopy;
            }
            if (IsList(lType))
            {
                IList lCopy = (IList)Activator.CreateInstance(lType);
                foreach (object lItem in (IList)lValue)
                {
                    lCopy.Add(Copy(lItem, lRemap, lDepth + 1));
                }
                return lCopy;
            }
            if (lType.Assembly == typeof(Object).Assembly)
            {
                return lType.IsValueType ? lValue : CopyAll(lValue);
            }
            object lTarget = New(lType);
            foreach (FieldInfo lField in Fields(lType))
            {
                object lFieldValue = Copy(lField.GetValue(lValue), lRemap, lDepth + 1);
                if (lType.IsValueType)
                {
                    object lBoxed = lTarget;
                    lField.SetValue(lBoxed, lFieldValue);
                    lTarget = lBoxed;
                }
                else
                {
                    lField.SetValue(lTarget, lFieldValue);
                }
            }
            return lTarget;
        }

        /// <summary>A member-wise copy of an engine object such as a curve.</summary>
        static object CopyAll(object lValue)
        {
            MethodInfo lClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return lClone.Invoke(lValue, null);
        }

        // ---- JSON ----------------------------------------------------------------------------

        public static void ReadJson(object lTarget, string lJson)
        {
            using (JsonDocument lDocument = JsonDocument.Parse(lJson))
            {
                ReadObject(lTarget, lDocument.RootElement, null);
            }
        }

        /// <summary>Reads saved fields; a reference to an object is {"$asset": "path"} (loaded
        /// from Resources), {"$ref": "child/path"}, which the resolver finds, or {"$scene":
        /// "root/child/path"}, an object of the scene (see SceneReferences.Link); "$component":
        /// "Class" beside the path names the component of that object a field of a base type
        /// (Component, MonoBehaviour) holds.</summary>
        public static object ReadObject(object lTarget, JsonElement lElement, Func<string, Type, Object> lResolve)
        {
            foreach (FieldInfo lField in Fields(lTarget.GetType()))
            {
                JsonElement lValue;
                if (lElement.TryGetProperty(lField.Name, out lValue))
                {
                    lField.SetValue(lTarget, ReadValue(lField.FieldType, lValue, lField.GetValue(lTarget), lResolve));
                }
            }
            ISerializationCallbackReceiver lReceiver = lTarget as ISerializationCallbackReceiver;
            if (lReceiver != null)
            {
                lReceiver.OnAfterDeserialize();
            }
            return lTarget;
        }

        static object ReadValue(Type lType, JsonElement lElement, object lExisting, Func<string, Type, Object> lResolve)
        {
            if (lElement.ValueKind == JsonValueKind.Null)
            {
                return lType.IsValueType ? Activator.CreateInstance(lType) : null;
            }
            if (lType == typeof(string))
            {
                return lElement.GetString();
            }
            if (lType == typeof(bool))
            {
                return lElement.GetBoolean();
            }
            if (lType.IsEnum)
            {
                return Enum.ToObject(lType, lElement.GetInt64());
            }
            if (lType.IsPrimitive)
            {
                return Convert.ChangeType(lElement.GetDouble(), lType, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(lType))
            {
                JsonElement lPath;
                if (lElement.ValueKind == JsonValueKind.Object && lElement.TryGetProperty("$component", out lPath))
                {
                    lType = Resources.FindType(lPath.GetString());
                }
                if (lElement.ValueKind == JsonValueKind.Object && lElement.TryGetProperty("$asset", out lPath))
                {
                    return Prefabs.AsType(Resources.Load(lPath.GetString()), lType);
                }
                if (lElement.ValueKind == JsonValueKind.Object && lElement.TryGetProperty("$ref", out lPath) && lResolve != null)
                {
                    return lResolve(lPath.GetString(), lType);
                }
                if (lElement.ValueKind == JsonValueKind.Object && lElement.TryGetProperty("$scene", out lPath))
                {
                    return SceneReferences.Link(lPath.GetString(), lType);
                }
                return lExisting;
            }
            if (lType.IsArray || IsList(lType))
            {
                Type lElementType = lType.IsArray ? lType.GetElementType() : lType.GetGenericArguments()[0];
                IList lItems = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(lElementType));
                foreach (JsonElement lItem in lElement.EnumerateArray())
                {
                    lItems.Add(ReadValue(lElementType, lItem, null, lResolve));
                }
                if (!lType.IsArray)
                {
                    return lItems;
                }
                Array lArray = Array.CreateInstance(lElementType, lItems.Count);
                lItems.CopyTo(lArray, 0);
                return lArray;
            }
            object lTarget = lExisting;
            if (lTarget == null)
            {
                lTarget = New(lType);
                FillDefaults(lTarget);
            }
            return ReadObject(lTarget, lElement, lResolve);
        }

        /// <summary>A new saved object: by its parameterless constructor, or without any
        /// constructor when it has none, as the engine's serializer makes it.</summary>
        static object New(Type lType)
        {
            if (lType.IsValueType || lType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(lType, true);
            }
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(lType);
        }
    }
}
