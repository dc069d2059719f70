// Stand-in for Leguar.TotalJSON: JSON and JArray over Newtonsoft.Json (public fields of plain classes, enums as numbers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NJ = Newtonsoft.Json.Linq;

namespace Leguar.TotalJSON
{
    /// <summary>A JSON object.</summary>
    public class JSON
    {
        internal readonly NJ.JObject obj;

        public JSON()
        {
            obj = new NJ.JObject();
        }

        internal JSON(NJ.JObject obj)
        {
            this.obj = obj;
        }

        /// <summary>
        /// Adds a value under a new key: null, a bool, number, string, enum (as its number), JSON, JArray,
        /// an array or list, or a plain object (its public fields).
        /// </summary>
        public void Add(string key, object value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (obj.ContainsKey(key)) throw new ArgumentException($"Key \"{key}\" already exists in this JSON object", nameof(key));
            obj.Add(key, TotalJsonSerialization.ToToken(value));
        }

        /// <summary>Compact JSON text.</summary>
        public string CreateString() => obj.ToString(Formatting.None);

        public static JSON ParseString(string jsonString)
        {
            var token = TotalJsonSerialization.Parse(jsonString);
            if (token is NJ.JObject o) return new JSON(o);
            throw new FormatException($"JSON text is not an object but {token.Type}");
        }

        /// <summary>A JSON object of the public fields of a plain object.</summary>
        public static JSON Serialize(object obj)
        {
            var token = TotalJsonSerialization.ToToken(obj);
            if (token is NJ.JObject o) return new JSON(o);
            throw new ArgumentException($"{obj?.GetType().ToString() ?? "null"} does not serialise to a JSON object", nameof(obj));
        }

        public int GetInt(string key)
        {
            var token = Get(key);
            if (token.Type != NJ.JTokenType.Integer) throw new InvalidCastException($"Value of key \"{key}\" is {token.Type}, not an integer");
            return checked((int)(long)token);
        }

        public float GetFloat(string key)
        {
            var token = Get(key);
            if (token.Type != NJ.JTokenType.Integer && token.Type != NJ.JTokenType.Float)
                throw new InvalidCastException($"Value of key \"{key}\" is {token.Type}, not a number");
            return (float)token;
        }

        public bool GetBool(string key)
        {
            var token = Get(key);
            if (token.Type != NJ.JTokenType.Boolean) throw new InvalidCastException($"Value of key \"{key}\" is {token.Type}, not a bool");
            return (bool)token;
        }

        public JArray GetJArray(string key)
        {
            var token = Get(key);
            if (token is NJ.JArray a) return new JArray(a);
            throw new InvalidCastException($"Value of key \"{key}\" is {token.Type}, not an array");
        }

        /// <summary>An object of type T filled from this JSON's keys by public field name.</summary>
        public T Deserialize<T>() => obj.ToObject<T>(TotalJsonSerialization.Serializer);

        NJ.JToken Get(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (!obj.TryGetValue(key, out var token)) throw new KeyNotFoundException($"Key \"{key}\" not found in JSON object");
            return token;
        }
    }

    /// <summary>A JSON array.</summary>
    public class JArray
    {
        internal readonly NJ.JArray arr;

        internal JArray(NJ.JArray arr)
        {
            this.arr = arr;
        }

        public string CreateString() => arr.ToString(Formatting.None);

        public static JArray ParseString(string jsonString)
        {
            var token = TotalJsonSerialization.Parse(jsonString);
            if (token is NJ.JArray a) return new JArray(a);
            throw new FormatException($"JSON text is not an array but {token.Type}");
        }

        /// <summary>A JSON array of an array or list: plain objects by their public fields, enums as numbers.</summary>
        public static JArray Serialize(object obj)
        {
            var token = TotalJsonSerialization.ToToken(obj);
            if (token is NJ.JArray a) return new JArray(a);
            throw new ArgumentException($"{obj?.GetType().ToString() ?? "null"} does not serialise to a JSON array", nameof(obj));
        }

        /// <summary>Every element must be an integer that fits an int.</summary>
        public int[] AsIntArray()
        {
            var result = new int[arr.Count];
            for (int i = 0; i < result.Length; i++)
            {
                var token = arr[i];
                if (token.Type != NJ.JTokenType.Integer) throw new InvalidCastException($"Element {i} is {token.Type}, not an integer");
                result[i] = checked((int)(long)token);
            }
            return result;
        }

        /// <summary>An array or list type T (or any type Newtonsoft reads from an array), elements by public fields.</summary>
        public T Deserialize<T>() => arr.ToObject<T>(TotalJsonSerialization.Serializer);
    }

    /// <summary>The Newtonsoft settings: public fields (and [SerializeField] ones), no properties, enums as numbers.</summary>
    static class TotalJsonSerialization
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldsContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Double,
            Converters = { new WrapperConverter() }
        });

        internal static NJ.JToken Parse(string text)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            using var reader = new JsonTextReader(new StringReader(text))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double
            };
            var token = NJ.JToken.ReadFrom(reader);
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.Comment) throw new FormatException("Unexpected text after the JSON value");
            }
            return token;
        }

        internal static NJ.JToken ToToken(object value)
        {
            switch (value)
            {
                case null: return NJ.JValue.CreateNull();
                case JSON j: return j.obj;
                case JArray a: return a.arr;
                case NJ.JToken t: return t;
                case Enum e: return new NJ.JValue(Convert.ToInt64(e));
                default: return NJ.JToken.FromObject(value, Serializer);
            }
        }

        sealed class FieldsContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                var members = new List<MemberInfo>();
                foreach (var t in chain)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || f.Name.Contains('<')) continue;
                        if (f.IsPublic || f.IsDefined(typeof(UnityEngine.SerializeField), true)) members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }

        /// <summary>JSON and JArray values inside serialised objects are written and read as their JSON.</summary>
        sealed class WrapperConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(JSON) || objectType == typeof(JArray);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                ToToken(value).WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var token = NJ.JToken.ReadFrom(reader);
                if (objectType == typeof(JSON))
                    return token is NJ.JObject o ? new JSON(o) : throw new JsonSerializationException($"Expected a JSON object, got {token.Type}");
                return token is NJ.JArray a ? new JArray(a) : throw new JsonSerializationException($"Expected a JSON array, got {token.Type}");
            }
        }
    }
}
