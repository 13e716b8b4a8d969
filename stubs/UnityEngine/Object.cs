// Stand-in for the Unity engine: Object (null on destruction, Destroy, Instantiate, Find), HideFlags and attributes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { NotEditable = 8, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int lastId;
        int id = ++lastId;
        string m_name = "";
        internal bool destroyed, dying;

        public string name
        {
            get { var c = this as Component; return c != null && c.go != null ? c.go.name : m_name; }
            set { var c = this as Component; if (c != null && c.go != null) c.go.name = value; else m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && IsNull(this); }
        public override int GetHashCode() { return id; }

        public static void Destroy(Object obj) { Player.Destroy(obj, false); }
        public static void DestroyImmediate(Object obj) { Player.Destroy(obj, true); }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType(typeof(T));
            return all.Length > 0 ? (T)all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Player.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.comps) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            var result = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(result);
            return result;
        }

        internal Object CloneShallow()
        {
            var o = (Object)MemberwiseClone();
            o.id = ++lastId;
            o.destroyed = o.dying = false;
            return o;
        }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var comp = original as Component;
            var go = comp != null ? comp.go : original as GameObject;
            if (go == null)
            {
                // Only the top-level object and any array fields are copied here, so lists and
                // other reference fields stay shared with the original, whereas Unity's
                // Instantiate deep-copies every serialized field.
                var copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                for (Type t = copy.GetType(); t != null; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = f.GetValue(copy) as Array;
                        if (a != null) f.SetValue(copy, a.Clone());
                    }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var clone = GameObject.CloneTree(go, map);
            clone.name = go.name + "(Clone)";
            clone.transform.position = go.transform.position;
            clone.transform.rotation = go.transform.rotation;
            foreach (var pair in map)
            {
                var k = pair.Value as Component;
                if (k == null) continue;
                for (Type t = k.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(k) as Object;
                        Object mapped;
                        if (!ReferenceEquals(v, null) && map.TryGetValue(v, out mapped)) f.SetValue(k, mapped);
                    }
            }
            Player.ActiveChanged(clone);
            return comp != null ? map[comp] : clone;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0 }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
