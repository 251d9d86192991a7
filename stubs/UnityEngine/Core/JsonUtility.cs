// Stand-in for Unity's UnityEngine.JsonUtility: Unity's field rules (public or [SerializeField] fields,
// not [NonSerialized]; no properties; nested classes only when [Serializable]; no dictionaries), with the
// reading and writing handed to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsArray || t.IsEnum) return "{}";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (type.IsPrimitive || type == typeof(string) || type.IsArray || type.IsEnum)
                throw new ArgumentException("JSON must represent an object type.");
            try
            {
                return JsonConvert.DeserializeObject(json, type, s_settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
        }

        /// <summary>Lists only the fields Unity's serializer writes.</summary>
        sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                if (typeof(IDictionary).IsAssignableFrom(objectType) && !objectType.IsArray) return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerializedField(f)) members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.Ignored = false;
                return p;
            }

            static bool IsSerializedField(FieldInfo f)
            {
                if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral) return false;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
                // An auto-property's backing field is always left out in this stub, even with
                // [field: SerializeField], unlike Unity, which writes such a field under its
                // backing-field name.
                if (f.Name.EndsWith(">k__BackingField", StringComparison.Ordinal)) return false;
                return IsSerializableType(f.FieldType, true);
            }

            static bool IsSerializableType(Type t, bool allowCollection)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
                if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
                if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
                if (t.IsGenericType && !t.IsValueType) return (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(IEnumerable).IsAssignableFrom(t);
                if (t.Assembly == typeof(Object).Assembly && t.IsValueType) return true;
                if (typeof(IEnumerable).IsAssignableFrom(t)) return false;
                return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract;
            }
        }
    }
}
