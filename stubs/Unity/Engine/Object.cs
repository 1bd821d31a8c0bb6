// A stand-in for Unity's Object, written for this project (not Unity's code), from how the project calls it.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        readonly int m_Id = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value; }

        static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
        public override int GetHashCode() => m_Id;
        public override string ToString() => m_Name + " (" + GetType().Name + ")";

        // Destroyed at the end of the frame.
        public static void Destroy(Object obj) { if (!IsNull(obj)) Host.ScheduleDestroy(obj); }
        /// <summary>
        /// Does nothing in this stub, while Unity keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow() { m_Destroyed = true; }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            var all = FindAll<T>();
            return all.Count > 0 ? all[0] : null;
        }

        // Every live T on an active object, in creation order.
        internal static List<T> FindAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Host.AllObjects())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (go is T g) { found.Add(g); continue; }
                foreach (var c in go.m_Components)
                    if (c is T t && !c.m_Destroyed) found.Add(t);
            }
            return found;
        }
    }
}
