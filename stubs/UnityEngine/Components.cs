// Stand-in for the Unity engine: GameObject, Component, Transform, Behaviour, MonoBehaviour and the render components (nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool active = true, asset;
        readonly Transform tr;

        public GameObject(string name) : this(name, false) { }

        GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            tr = new Transform { go = this };
            comps.Add(tr);
            if (!asset) Player.objects.Add(this);
        }

        // A prefab loaded from a bundle: outside the scene, never messaged; Instantiate puts a copy in the scene.
        internal static GameObject CreatePrefab(string name) { return new GameObject(name, true); }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !asset && !destroyed && (tr.parentT == null || tr.parentT.go.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Player.ActiveChanged(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = AddRaw(typeof(T));
            Player.Refresh(c);
            return (T)c;
        }

        Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            for (Type t = type; t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(string) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && !f.IsNotSerialized && f.GetValue(c) == null)
                        f.SetValue(c, "");
            return c;
        }

        public T GetComponent<T>()
        {
            var c = GetComponent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { active = src.active, layer = src.layer };
            map[src] = g;
            map[src.tr] = g.tr;
            g.tr.localPosition = src.tr.localPosition;
            g.tr.localRotation = src.tr.localRotation;
            g.tr.localScale = src.tr.localScale;
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var k = (Component)c.CloneShallow();
                k.go = g;
                k.awoken = k.started = k.on = false;
                g.comps.Add(k);
                map[c] = k;
            }
            foreach (var child in src.tr.children)
                CloneTree(child.go, map).tr.SetParent(g.tr, false);
            return g;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, on;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentT)
            {
                var c = t.go.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp = Vector3.zero, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(b.x != 0 ? a.x / b.x : a.x, b.y != 0 ? a.y / b.y : a.y, b.z != 0 ? a.z / b.z : a.z); }

        Vector3 ToWorld(Vector3 p) { p = lr * Mul(ls, p) + lp; return parentT == null ? p : parentT.ToWorld(p); }
        Vector3 ToLocal(Vector3 p) { if (parentT != null) p = parentT.ToLocal(p); return Div(Quaternion.Inverse(lr) * (p - lp), ls); }
        Vector3 LossyScale() { return parentT == null ? ls : Mul(parentT.LossyScale(), ls); }

        public Vector3 position
        {
            get { return parentT == null ? lp : parentT.ToWorld(lp); }
            set { lp = parentT == null ? value : parentT.ToLocal(value); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? lr : parentT.rotation * lr; }
            set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(lp, lr, ls);
                return parentT == null ? m : parentT.localToWorldMatrix * m;
            }
        }

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == parentT) return;
            Vector3 wp = position, ws = LossyScale();
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p == null ? ws : Div(ws, p.LossyScale());
            }
            if (was != go.activeInHierarchy) Player.ActiveChanged(go);
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set { if (m_enabled == value) return; m_enabled = value; Player.Refresh(this); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Console.WriteLine("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Player.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Player.invokes.Add(new Player.Invocation { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });
        }
    }

    public enum CameraClearFlags { SolidColor = 2, Depth = 3 }

    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
        public CameraClearFlags clearFlags { get; set; }
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        /// <summary>
        /// Unlike Unity, this has no getter in this stub. The setter stores pixels as fractions of
        /// the Screen size.
        /// </summary>
        public Rect pixelRect
        {
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
    }

    public class Renderer : Component
    {
        Material mat;
        bool own;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;

        // Reading material gives this renderer its own copy of the shared one, as Unity does.
        public Material material
        {
            get { if (mat != null && !own) { mat = new Material(mat); own = true; } return mat; }
            set { mat = value; own = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// These are plain properties here, so the array that is set is the one returned. Unity's
        /// Mesh getters return copies.
        /// </summary>
        public Vector3[] vertices { get; set; }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        public void Clear() { vertices = normals = null; uv = null; triangles = null; }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This always returns a new shader in this stub, whereas Unity returns null when no shader
        /// has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props;

        /// <summary>
        /// The shader is ignored, and the material only keeps a table of the properties that have
        /// been set.
        /// </summary>
        public Material(Shader shader) { props = new Dictionary<string, object>(); }
        public Material(Material source)
        {
            name = source.name + " (Instance)";
            props = new Dictionary<string, object>(source.props);
        }

        public Texture mainTexture { get { object t; return props.TryGetValue("_MainTex", out t) ? (Texture)t : null; } set { props["_MainTex"] = value; } }
        public void SetFloat(string name, float value) { props[name] = value; }
        public void SetColor(string name, Color value) { props[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { props[name + "_ST.offset"] = value; }
        public void SetTextureScale(string name, Vector2 value) { props[name + "_ST.scale"] = value; }
    }
}
