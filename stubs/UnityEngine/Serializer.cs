// Stand-in for the Unity engine: the serializer's rules for copying script fields and filling in defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // the [Serializable] and [NonSerialized] flags are what Unity's serializer reads
namespace UnityEngine
{
    internal static class Serializer
    {
        const int MaxDepth = 10;

        /// Public or [SerializeField] instance fields that are not [NonSerialized], static, const or readonly.
        static IEnumerable<FieldInfo> Fields(Type t, Type stop)
        {
            for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        /// A [Serializable] class of the scripts (not an engine object, delegate or system type).
        static bool IsScriptSerializable(Type t)
        {
            return t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static void CopyFields(object from, object to, Type stop, Func<object, object> map)
        {
            CopyFields(from, to, stop, map, 0);
        }

        static void CopyFields(object from, object to, Type stop, Func<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType(), stop)) f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }

        /// Engine objects map through `map`; arrays and lists get new containers; [Serializable] objects are deep-copied.
        static object Copy(object v, Func<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object) return map(v);
            Type t = v.GetType();
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                Array a = (Array)v;
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth), i);
                return n;
            }
            if (IsList(t))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) n.Add(Copy(e, map, depth));
                return n;
            }
            if (depth < MaxDepth && IsScriptSerializable(t))
            {
                object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, null, map, depth + 1);
                return n;
            }
            // A field of a type Unity does not serialize, such as a Dictionary, ends up holding
            // the same object as the source in this stub, while Unity's Instantiate leaves such a
            // field at whatever the clone's own initializers give.
            return v;
        }

        /// Null string, array and List fields become "", empty arrays and empty lists, also inside
        /// the [Serializable] objects the fields hold.
        internal static void ApplyDefaults(object o, Type stop, int depth)
        {
            foreach (FieldInfo f in Fields(o.GetType(), stop))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(o);
                if (v == null)
                {
                    // A null field of a [Serializable] script class stays null in this stub,
                    // unlike Unity, which fills it with a new instance.
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (IsList(ft)) f.SetValue(o, Activator.CreateInstance(ft));
                }
                else if (depth < MaxDepth && !(v is Object))
                {
                    if (IsScriptSerializable(v.GetType())) ApplyDefaults(v, null, depth + 1);
                    else if (v is IList && (v.GetType().IsArray || IsList(v.GetType())))
                        foreach (object e in (IList)v)
                            if (e != null && IsScriptSerializable(e.GetType())) ApplyDefaults(e, null, depth + 1);
                }
            }
        }
    }
}
