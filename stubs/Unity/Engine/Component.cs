// A stand-in for Unity's Component, written for this project (not Unity's code), from how the project calls it.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string t) => m_GameObject.tag == t;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        // Called once it is on its object (a collider takes its shape from the object's mesh).
        internal virtual void OnAdded() { }

        // Destroy(component) removes it from its object.
        internal override void DestroyNow()
        {
            if (m_Destroyed || this is Transform) return;
            if (this is Behaviour b) StandIn.Host.Disable(b);
            if (this is MonoBehaviour mb) StandIn.Host.Destroyed(mb);
            m_GameObject.m_Components.Remove(this);
            m_Destroyed = true;
        }
    }
}
