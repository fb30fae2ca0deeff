// Stand-in for the Unity engine: JsonUtility, handed on to System.Text.Json with Unity's rules (fields only:
// public ones and [SerializeField] non-public ones; enums as numbers; null strings, arrays, lists and nested
// [Serializable] objects written as "", [] and default objects; malformed text throws ArgumentException).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

#pragma warning disable SYSLIB0050 // the [Serializable] / [NonSerialized] flags are what Unity reads

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions compact = MakeOptions(false), pretty = MakeOptions(true);
        static readonly ConcurrentDictionary<Type, bool> selfNesting = new ConcurrentDictionary<Type, bool>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        /// <summary>Empty or null text gives default(T); anything that is not a JSON object throws ArgumentException.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            if (json.TrimStart()[0] != '{') throw new ArgumentException("JSON must represent an object type.");
            try { return JsonSerializer.Deserialize<T>(json, compact); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            catch (NotSupportedException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            catch (InvalidOperationException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static JsonSerializerOptions MakeOptions(bool indented)
        {
            var o = new JsonSerializerOptions
            {
                WriteIndented = indented,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
            };
            o.Converters.Add(new LenientInt());
            o.Converters.Add(new LenientLong());
            return o;
        }

        /// <summary>Replaces the properties STJ found with the fields Unity would serialize, base class fields first.</summary>
        static void FieldsOnly(JsonTypeInfo ti)
        {
            if (ti.Kind != JsonTypeInfoKind.Object) return;
            ti.Properties.Clear();
            var chain = new List<Type>();
            for (var t = ti.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            var names = new HashSet<string>();
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f) || !names.Add(f.Name)) continue;
                    var field = f;
                    var p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = obj => OrDefault(field.GetValue(obj), field.FieldType);
                    p.Set = (obj, value) => field.SetValue(obj, value);
                    ti.Properties.Add(p);
                }
            }
            if (ti.CreateObject == null && !ti.Type.IsValueType && !ti.Type.IsAbstract)
            {
                var type = ti.Type;
                try { ti.CreateObject = () => NewInstance(type); } // e.g. only a non-public constructor
                catch (InvalidOperationException) { }               // STJ builds it through a constructor with parameters
            }
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, true);
        }

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (IsList(t)) return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsInterface || t.IsAbstract || t.IsPointer || t.Assembly == typeof(object).Assembly) return false;
            if (t.IsValueType && t.Assembly == typeof(JsonUtility).Assembly) return true; // Vector3, Color, ...
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>Unity writes no nulls: "" for a string, [] for an array or list, a default object for a class.</summary>
        static object OrDefault(object value, Type t)
        {
            if (value != null) return value;
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            // A class that reaches itself through its fields is written as null here, while
            // Unity's serializer builds such nested defaults down to its depth limit of ten
            // levels.
            if (!t.IsValueType && !NestsItself(t)) return NewInstance(t);
            return null;
        }

        static object NewInstance(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, nonPublic: true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>True when a class reaches itself through its class-typed fields (a default could never end).</summary>
        static bool NestsItself(Type t) => selfNesting.GetOrAdd(t, k => Reaches(k, k, new HashSet<Type>()));

        static bool Reaches(Type from, Type target, HashSet<Type> seen)
        {
            if (!seen.Add(from)) return false;
            for (var k = from; k != null && k != typeof(object); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    if (ft.IsValueType || ft.IsArray || IsList(ft) || ft == typeof(string) || !IsSerializedField(f)) continue;
                    if (ft == target || Reaches(ft, target, seen)) return true;
                }
            return false;
        }

        /// <summary>Reads an int also from a number written with a fraction or exponent; null reads as 0.</summary>
        sealed class LenientInt : JsonConverter<int>
        {
            public override bool HandleNull => true;
            public override int Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                if (r.TokenType == JsonTokenType.Null) return 0;
                if (r.TokenType != JsonTokenType.Number) throw new JsonException("expected a number");
                if (r.TryGetInt32(out int v)) return v;
                double d = r.GetDouble();
                return d >= int.MaxValue ? int.MaxValue : d <= int.MinValue ? int.MinValue : (int)d;
            }
            public override void Write(Utf8JsonWriter w, int value, JsonSerializerOptions o) => w.WriteNumberValue(value);
        }

        sealed class LenientLong : JsonConverter<long>
        {
            public override bool HandleNull => true;
            public override long Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                if (r.TokenType == JsonTokenType.Null) return 0;
                if (r.TokenType != JsonTokenType.Number) throw new JsonException("expected a number");
                if (r.TryGetInt64(out long v)) return v;
                double d = r.GetDouble();
                return d >= long.MaxValue ? long.MaxValue : d <= long.MinValue ? long.MinValue : (long)d;
            }
            public override void Write(Utf8JsonWriter w, long value, JsonSerializerOptions o) => w.WriteNumberValue(value);
        }
    }
}
