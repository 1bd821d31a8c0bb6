// A stand-in for Unity's JsonUtility, written for this project from its callers; not Unity's code.
// Unity's rules: public fields and [SerializeField] non-public fields of [Serializable] classes and
// structs (and of the top-level object), List<T> and arrays of them, enums as numbers; properties,
// static, readonly, [NonSerialized] fields and dictionaries are skipped. After loading there are no
// nulls, fields missing from the text keep the constructor's values, unknown fields are ignored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

#pragma warning disable SYSLIB0050 // [Serializable] and [NonSerialized] are what Unity reads

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object tree = new Parser(json).ParseDocument();
            if (!(tree is Dictionary<string, object> map))
                throw new ArgumentException("JSON must represent an object type.");
            // A new instance is made for any type, including types derived from
            // UnityEngine.Object; Unity's FromJson throws for MonoBehaviour and ScriptableObject
            // types.
            object target = Create(type);
            Overwrite(map, target, type, 0);
            return target;
        }

        // ---- which fields ----

        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        private static List<FieldInfo> Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var list)) return list;
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                list = new List<FieldInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Auto-property backing fields are skipped even when marked [field:
                        // SerializeField]; Unity writes and reads those under their compiler-made
                        // names.
                        if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute), false)) continue;
                        if (!f.IsPublic && !HasSerializeField(f)) continue;
                        if (!IsSupported(f.FieldType)) continue;
                        list.Add(f);
                    }
                fieldCache[type] = list;
                return list;
            }
        }

        private static bool HasSerializeField(FieldInfo f)
        {
            foreach (object a in f.GetCustomAttributes(false))
                if (a.GetType().Name == "SerializeField") return true;
            return false;
        }

        private static bool IsSimple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        /// <summary>
        /// Generic types are rejected, so a field whose type is a [Serializable] generic class
        /// closed over concrete types is skipped; Unity serializes such fields.
        /// </summary>
        private static bool IsCustom(Type t)
            => !IsSimple(t) && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
               && (t.IsValueType || t.IsClass) && !t.IsGenericType && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(IEnumerable).IsAssignableFrom(t);

        private static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        private static bool IsSupported(Type t)
        {
            if (t == typeof(IntPtr) || t == typeof(UIntPtr)) return false;
            if (IsSimple(t) || IsCustom(t)) return true;
            Type e = ElementType(t);
            return e != null && (IsSimple(e) || IsCustom(e));
        }

        private static object Create(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- writing ----

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            if (obj == null) obj = Create(type);
            List<FieldInfo> fields = depth > 10 ? new List<FieldInfo>() : Fields(type);
            sb.Append('{');
            for (int i = 0; i < fields.Count; i++)
            {
                if (i > 0) sb.Append(',');
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
            }
            if (fields.Count > 0) NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            Type e = ElementType(type);
            if (e != null)
            {
                var items = (IList)value;
                sb.Append('[');
                int n = items == null ? 0 : items.Count;
                for (int i = 0; i < n; i++)
                {
                    if (i > 0) sb.Append(',');
                    NewLine(sb, pretty, depth + 1);
                    WriteValue(sb, items[i], e, pretty, depth + 1);
                }
                if (n > 0) NewLine(sb, pretty, depth);
                sb.Append(']');
            }
            else if (type == typeof(string)) WriteString(sb, (string)value ?? "");
            else if (type == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            else if (type == typeof(float)) sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double)) sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(char)) sb.Append((int)(char)value);
            else if (type.IsEnum) sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (type.IsPrimitive) sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else WriteObject(sb, value, type, pretty, depth);
        }

        private static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', depth * 4);
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---- reading: the parsed tree is put onto the object ----

        // A field missing from the text keeps its value, but a null one is filled in (Unity keeps no
        // nulls). The depth stops at 10 for types that hold their own kind, as Unity's does.
        private static void Overwrite(Dictionary<string, object> map, object target, Type type, int depth)
        {
            foreach (FieldInfo f in Fields(type))
            {
                object current = f.GetValue(target);
                if (map != null && map.TryGetValue(f.Name, out object node))
                    f.SetValue(target, Read(node, f.FieldType, current, depth + 1));
                else if (f.FieldType.IsValueType ? IsCustom(f.FieldType) : depth < 10)
                    f.SetValue(target, Read(Missing, f.FieldType, current, depth + 1));
            }
        }

        private static readonly object Missing = new object();

        private static object Read(object node, Type type, object current, int depth)
        {
            if (node == Missing && current != null && !IsCustom(type)) return current;
            Type e = ElementType(type);
            if (e != null)
            {
                var src = node as List<object> ?? new List<object>();
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (object item in src) list.Add(Read(item, e, null, depth));
                if (!type.IsArray) return list;
                Array arr = Array.CreateInstance(e, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            if (type == typeof(string)) return node as string ?? (node is Number n0 ? n0.Text : "");
            if (type == typeof(bool)) return node is bool b ? b : node is Number nb && nb.ToDouble() != 0;
            if (IsSimple(type))
            {
                double d = node is Number n ? n.ToDouble() : node is bool bb && bb ? 1 : 0;
                if (type == typeof(float)) return (float)d;
                if (type == typeof(double)) return d;
                if (node is Number ni && long.TryParse(ni.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                    return type.IsEnum ? Enum.ToObject(type, l) : System.Convert.ChangeType(l, type, CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d)) d = 0;
                long whole = (long)d;
                return type.IsEnum ? Enum.ToObject(type, whole) : System.Convert.ChangeType(whole, type, CultureInfo.InvariantCulture);
            }
            object target = current ?? Create(type);
            if (depth <= 10) Overwrite(node as Dictionary<string, object>, target, type, depth);
            return target;
        }

        private sealed class Number
        {
            public string Text;
            public double ToDouble()
            {
                switch (Text)
                {
                    case "NaN": return double.NaN;
                    case "Infinity": return double.PositiveInfinity;
                    case "-Infinity": return double.NegativeInfinity;
                }
                return double.Parse(Text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        // Objects become Dictionary<string, object>, arrays List<object>, strings string,
        // numbers Number, true/false bool, null null.
        private sealed class Parser
        {
            private readonly string s;
            private int i;

            public Parser(string text) { s = text; }

            public object ParseDocument()
            {
                object v = Value();
                Skip();
                if (i < s.Length) throw Error();
                return v;
            }

            private ArgumentException Error() => new ArgumentException("JSON parse error at " + i + ".");

            private void Skip()
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            }

            private object Value()
            {
                Skip();
                if (i >= s.Length) throw Error();
                char c = s[i];
                if (c == '{') return Obj();
                if (c == '[') return Arr();
                if (c == '"') return Str();
                if (Word("true")) return true;
                if (Word("false")) return false;
                if (Word("null")) return null;
                if (Word("NaN")) return new Number { Text = "NaN" };
                if (Word("Infinity")) return new Number { Text = "Infinity" };
                if (Word("-Infinity")) return new Number { Text = "-Infinity" };
                int start = i;
                while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
                if (i == start) throw Error();
                string text = s.Substring(start, i - start);
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) throw Error();
                return new Number { Text = text };
            }

            private bool Word(string w)
            {
                if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
                i += w.Length;
                return true;
            }

            private Dictionary<string, object> Obj()
            {
                var map = new Dictionary<string, object>();
                i++;
                Skip();
                if (i < s.Length && s[i] == '}') { i++; return map; }
                while (true)
                {
                    Skip();
                    if (i >= s.Length || s[i] != '"') throw Error();
                    string key = Str();
                    Skip();
                    if (i >= s.Length || s[i] != ':') throw Error();
                    i++;
                    map[key] = Value();
                    Skip();
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == '}') { i++; return map; }
                    throw Error();
                }
            }

            private List<object> Arr()
            {
                var list = new List<object>();
                i++;
                Skip();
                if (i < s.Length && s[i] == ']') { i++; return list; }
                while (true)
                {
                    list.Add(Value());
                    Skip();
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == ']') { i++; return list; }
                    throw Error();
                }
            }

            private string Str()
            {
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= s.Length) throw Error();
                    char c = s[i++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (i >= s.Length) throw Error();
                    char esc = s[i++];
                    switch (esc)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (i + 4 > s.Length) throw Error();
                            sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            i += 4;
                            break;
                        default: sb.Append(esc); break;
                    }
                }
            }
        }
    }
}
