// The stand-in's frame loop (its own API, not Unity's), written for this project: it does what Unity's player
// loop does for the project's behaviours — lifecycle calls, Update/LateUpdate, deferred Destroy, time.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Host
    {
        public const float FrameStep = 1f / 60f;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_Destroys = new List<Object>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static int s_Order;

        public static event Action Resetting;
        public static IReadOnlyList<GameObject> Roots => s_Roots;
        public static bool QuitRequested { get; set; }

        // One frame: input, Start, Update, LateUpdate, deferred destroys, then time advances.
        public static void RunFrame()
        {
            // The frame sends only Start, Update and LateUpdate, while Unity's player loop also
            // sends FixedUpdate.
            Time.BeginFrame();
            HostInput.Latch();
            var snapshot = s_Behaviours.ToArray();
            foreach (var mb in snapshot)
                if (mb.m_On && !mb.m_Started && !mb.m_Destroyed) { mb.m_Started = true; Call(mb, "Start"); }
            foreach (var mb in snapshot)
                if (mb.m_On && mb.m_Started && !mb.m_Destroyed) Call(mb, "Update");
            foreach (var mb in snapshot)
                if (mb.m_On && mb.m_Started && !mb.m_Destroyed) Call(mb, "LateUpdate");
            RunDestroys();
            Time.EndFrame();
        }

        public static void RunFor(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameStep - 1e-4));
            for (int i = 0; i < frames; i++) RunFrame();
        }

        // Destroys every object at once and clears the stand-in's static state, as a new scene would.
        public static void Reset()
        {
            foreach (var go in s_Roots.ToArray()) if (!go.m_Destroyed) go.DestroyNow();
            s_Objects.Clear(); s_Roots.Clear(); s_Behaviours.Clear();
            s_Destroys.Clear();
            QuitRequested = false;
            Time.Reset();
            Screen.Reset();
            Cursor.Reset();
            HostInput.Reset();
            PlayerPrefs.Reload();
            Resetting?.Invoke();
        }

        // As the player quits: OnApplicationQuit on every behaviour, then the prefs are saved.
        public static void Quit()
        {
            // Behaviours get no OnDisable or OnDestroy here at quit, unlike Unity, which destroys
            // the scene's objects as the player quits.
            foreach (var mb in s_Behaviours.ToArray()) if (!mb.m_Destroyed) Call(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // --- objects
        internal static void Register(GameObject go) { s_Objects.Add(go); s_Roots.Add(go); }
        internal static void Unregister(GameObject go) { s_Objects.Remove(go); s_Roots.Remove(go); }
        internal static IEnumerable<GameObject> AllObjects() => s_Objects.ToArray();
        internal static void SetRoot(GameObject go, bool isRoot)
        {
            s_Roots.Remove(go);
            if (isRoot) s_Roots.Add(go);
        }

        internal static void ScheduleDestroy(Object obj) => s_Destroys.Add(obj);

        static void RunDestroys()
        {
            var due = s_Destroys.ToArray();
            s_Destroys.Clear();
            foreach (var obj in due) if (!obj.m_Destroyed) obj.DestroyNow();
        }

        // --- lifecycle
        internal static void Added(MonoBehaviour mb)
        {
            mb.m_Order = ++s_Order;
            s_Behaviours.Add(mb);
            Refresh(mb);
        }

        // Awake when the object is first active; OnEnable/OnDisable when "enabled and active" changes.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.m_Awoken) { mb.m_Awoken = true; Call(mb, "Awake"); if (mb.m_Destroyed) return; active = mb.gameObject.activeInHierarchy; }
            bool on = active && mb.enabled;
            if (on == mb.m_On) return;
            mb.m_On = on;
            Call(mb, on ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(Transform t)
        {
            foreach (var c in t.gameObject.m_Components.ToArray()) if (c is MonoBehaviour mb) Refresh(mb);
            for (int i = 0; i < t.childCount; i++) RefreshTree(t.GetChild(i));
        }

        internal static void Disable(Behaviour b)
        {
            if (b is MonoBehaviour mb && mb.m_On) { mb.m_On = false; Call(mb, "OnDisable"); }
        }

        internal static void Destroyed(MonoBehaviour mb)
        {
            s_Behaviours.Remove(mb);
            if (mb.m_Awoken) Call(mb, "OnDestroy");
        }

        static MethodInfo Method(Type type, string name)
        {
            if (!s_Methods.TryGetValue(type, out var byName)) s_Methods[type] = byName = new Dictionary<string, MethodInfo>();
            if (byName.TryGetValue(name, out var m)) return m;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
            return byName[name] = m;
        }

        // Calls a message method by name; an exception is printed and the frame goes on, as in Unity.
        static void Call(MonoBehaviour mb, string name)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            // A Start declared to return IEnumerator is invoked, but its iterator is dropped, so
            // its body never runs; Unity runs such a Start as a coroutine.
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
