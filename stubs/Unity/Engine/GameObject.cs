// A stand-in for Unity's GameObject, written for this project (not Unity's code), from how the project calls it.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        Transform m_Transform;
        bool m_ActiveSelf = true;

        public int layer { get; set; }
        /// <summary>
        /// Any string can be set as the tag here, while Unity throws when the tag is not defined in
        /// the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Host.Register(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
            => m_ActiveSelf && !m_Destroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Host.RefreshTree(m_Transform);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            c.OnAdded();
            if (c is MonoBehaviour mb) Host.Added(mb);
            return c;
        }

        // A Transform subclass (RectTransform) takes the Transform's place, keeping parent, children and local values.
        Transform ReplaceTransform(Type type)
        {
            if (type.IsInstanceOfType(m_Transform)) return m_Transform;
            var old = m_Transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this;
            t.TakeOver(old);
            m_Components[m_Components.IndexOf(old)] = t;
            m_Transform = t;
            old.m_Destroyed = true;
            return t;
        }

        public T GetComponent<T>() { foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) l.Add(t); return l.ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            for (int i = 0; i < m_Transform.childCount; i++)
            {
                var found = m_Transform.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(l, includeInactive);
            return l.ToArray();
        }
        void Collect<T>(List<T> into, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            into.AddRange(GetComponents<T>());
            for (int i = 0; i < m_Transform.childCount; i++)
                m_Transform.GetChild(i).gameObject.Collect(into, includeInactive);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = Primitives.Build(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            // Unity gives a Sphere a SphereCollider, a Cube a BoxCollider and a Cylinder a
            // CapsuleCollider; this stub gives every shape except Capsule a MeshCollider built on
            // its mesh.
            switch (type)
            {
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            return go;
        }

        // Destroys this object, its children and its components now (called at the frame's end by Host).
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            for (int i = m_Transform.childCount - 1; i >= 0; i--) m_Transform.GetChild(i).gameObject.DestroyNow();
            foreach (var c in m_Components.ToArray()) if (c is Behaviour b) Host.Disable(b);
            foreach (var c in m_Components.ToArray()) if (c is MonoBehaviour mb) Host.Destroyed(mb);
            foreach (var c in m_Components) c.m_Destroyed = true;
            m_Transform.DetachFromParent();
            m_Destroyed = true;
            Host.Unregister(this);
        }
    }
}
