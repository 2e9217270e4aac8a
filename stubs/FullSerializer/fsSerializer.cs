// Stand-in for the FullSerializer library: objects to JSON and back by reflection, naming the
// class in "$type" where a value's class differs from the declared one. Hands on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer
{
    public sealed class fsData
    {
        internal readonly JToken m_Token;

        internal fsData(JToken token)
        {
            m_Token = token;
        }
    }

    public struct fsResult
    {
        internal Exception m_Error;

        /// <summary>
        /// This throws only when an error was caught. FullSerializer's results can also hold
        /// warnings that make this throw, but the stub records none.
        /// </summary>
        public fsResult AssertSuccessWithoutWarnings()
        {
            if (m_Error != null)
            {
                throw new Exception("FullSerializer: " + m_Error.Message, m_Error);
            }
            return this;
        }
    }

    public static class fsJsonParser
    {
        public static fsData Parse(string input)
        {
            return new fsData(JToken.Parse(input));
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data)
        {
            return data.m_Token.ToString(Formatting.None);
        }
    }

    public class fsSerializer
    {
        /// <summary>Names classes by their full name alone, and finds them in any loaded assembly.</summary>
        class TypeNames : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName)
            {
                foreach (System.Reflection.Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type lType = lAssembly.GetType(typeName);
                    if (lType != null)
                    {
                        return lType;
                    }
                }
                throw new JsonSerializationException("Unknown type " + typeName);
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }
        }

        /// <summary>Reads untyped values as plain dictionaries, lists and numbers.</summary>
        class PlainValues : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(object);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ToPlain(JToken.Load(reader));
            }

            static object ToPlain(JToken lToken)
            {
                switch (lToken.Type)
                {
                    case JTokenType.Object:
                        Dictionary<string, object> lObject = new Dictionary<string, object>();
                        foreach (JProperty lProperty in ((JObject)lToken).Properties())
                        {
                            lObject[lProperty.Name] = ToPlain(lProperty.Value);
                        }
                        return lObject;
                    case JTokenType.Array:
                        List<object> lArray = new List<object>();
                        foreach (JToken lItem in (JArray)lToken)
                        {
                            lArray.Add(ToPlain(lItem));
                        }
                        return lArray;
                    default:
                        return ((JValue)lToken).Value;
                }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        readonly JsonSerializer m_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new TypeNames(),
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
            Converters = { new PlainValues() },
        });

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            data = null;
            try
            {
                // storageType is ignored, so the root never gets "$type" even where the instance's
                // class differs from storageType, as FullSerializer would name it; Auto handling
                // names classes only below the root.
                data = new fsData(JToken.FromObject(instance, m_Serializer));
                return new fsResult();
            }
            catch (Exception lException)
            {
                return new fsResult { m_Error = lException };
            }
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            try
            {
                // Any object already in result is replaced rather than filled in as FullSerializer
                // does, and on failure result keeps its old value.
                result = data.m_Token.ToObject(storageType, m_Serializer);
                return new fsResult();
            }
            catch (Exception lException)
            {
                return new fsResult { m_Error = lException };
            }
        }
    }
}
