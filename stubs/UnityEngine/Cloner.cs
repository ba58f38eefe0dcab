// Stand-in for the Unity engine's Instantiate: copies the object tree and the serialized fields of every component,
// remapping references inside the copied tree to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal sealed class RefComparer : IEqualityComparer<object>
    {
        public static readonly RefComparer Instance = new RefComparer();
        public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
        public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
    }

    internal static class Cloner
    {
        static readonly object Skip = new object();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(RefComparer.Instance);

            GameObject srcGo = original as GameObject;
            if (srcGo == null && original is Component) srcGo = ((Component)original).gameObject;
            if (srcGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { EngineLoop.CallMessage(copy, "Awake"); EngineLoop.CallMessage(copy, "OnEnable"); }
                return copy;
            }

            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(srcGo, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);
            root.name = srcGo.name + "(Clone)";

            Transform src = srcGo.transform, rt = root.transform;
            if (pos.HasValue)
            {
                rt.SetParent(parent, false);
                rt.position = pos.Value;
                rt.rotation = rot.Value;
            }
            else if (parent != null && !worldStays) rt.SetParent(parent, false);
            else
            {
                rt.localPosition = src.position;
                rt.localRotation = src.rotation;
                if (parent != null) rt.SetParent(parent, true);
            }

            if (parent == null || !parent.gameObject.isAsset) EngineLoop.AddToScene(root);
            return original is GameObject ? (Object)root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject g = new GameObject(src.name, true, src.transform is RectTransform);
            g.tag = src.tag;
            g.layer = src.layer;
            g.SetActiveRaw(src.activeSelf);
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.CopyLocal(src.transform);
            if (src.transform is RectTransform) pairs.Add(new KeyValuePair<Component, Component>(src.transform, g.transform));
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = g;
                g.components.Add(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in src.transform.children)
            {
                if (child.destroyed) continue;
                GameObject cg = CloneTree(child.gameObject, map, pairs);
                cg.transform.parentTf = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        static bool IsEngineBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform);
        }

        static bool IsStubType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        /// <summary>True for the fields the engine serializes: public or [SerializeField], not static/readonly/[NonSerialized].</summary>
        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsSerializable || IsStubType(t);
        }

        static bool IsSerializableElement(Type t)
        {
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return false;
            return IsSerializableType(t);
        }

        /// <summary>Copies the fields of src into dst: for stand-in types all fields, for game types the serialized ones.</summary>
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            for (Type t = src.GetType(); !IsEngineBase(t); t = t.BaseType)
            {
                bool stub = IsStubType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (stub ? f.IsLiteral : !IsSerializedField(f)) continue;
                    object v = Copy(f.GetValue(src), map, depth + 1, stub);
                    if (v != Skip) f.SetValue(dst, v);
                }
            }
        }

        /// <summary>As the engine's serializer does, gives null serialized fields of game types empty lists and arrays,
        /// "" strings and new [Serializable] objects.</summary>
        internal static void FillNullFields(object o, int depth = 0)
        {
            for (Type t = o.GetType(); !IsEngineBase(t) && !IsStubType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f) || f.GetValue(o) != null) continue;
                    Type ft = f.FieldType;
                    object v = null;
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    else if (depth < 7 && ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        v = Activator.CreateInstance(ft);
                        FillNullFields(v, depth + 1);
                    }
                    if (v != null) f.SetValue(o, v);
                }
            }
        }

        static object Copy(object value, Dictionary<object, object> map, int depth, bool stub)
        {
            // A null field stays null in the clone. Unity's serializer has no null for strings,
            // arrays, lists or plain [Serializable] classes, so its clone gets "", an empty
            // collection or a new object there.
            if (value == null) return null;
            Object uo = value as Object;
            if (!ReferenceEquals(uo, null)) { object m; return map.TryGetValue(uo, out m) ? m : uo; }
            Type vt = value.GetType();
            // Any struct is returned whole, so a list, array or class object held inside a struct
            // field stays shared between original and clone and is not remapped. Unity's
            // serializer copies the contents of a [Serializable] struct.
            if (vt.IsPrimitive || vt.IsEnum || value is string || value is Delegate || vt.IsValueType) return value;
            if (depth > 10) return Skip;
            if (vt.IsArray)
            {
                Array a = (Array)value;
                Array na = Array.CreateInstance(vt.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e = Copy(a.GetValue(i), map, depth + 1, stub); na.SetValue(e == Skip ? null : e, i); }
                return na;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)value, nl = (IList)Activator.CreateInstance(vt);
                foreach (object e in l) { object c = Copy(e, map, depth + 1, stub); nl.Add(c == Skip ? null : c); }
                return nl;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return stub ? Activator.CreateInstance(vt, value) : Skip;
            if (!vt.IsSerializable && !IsStubType(vt)) return stub ? value : Skip;
            // The copy keeps the value's runtime type, so a derived object in a field of a
            // base-class type stays derived. Without [SerializeReference], Unity's serializer
            // writes it back as the field's declared type.
            object copy = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(vt, true) : FormatterServices.GetUninitializedObject(vt);
            CopyFields(value, copy, map, depth);
            return copy;
        }
    }
}
