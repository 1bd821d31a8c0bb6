// The stand-in's frame loop (its own API, not Unity's), written for this project: it does what Unity's player
// loop does for the project's behaviours — lifecycle calls, Update/LateUpdate, Invoke, coroutines, deferred Destroy, time.
using System;
using System.Collections;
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
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static int s_Order;

        sealed class PendingInvoke { public MonoBehaviour Mb; public string Name; public float Due; }
        static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();

        public static event Action Resetting;
        public static IReadOnlyList<GameObject> Roots => s_Roots;
        public static bool QuitRequested { get; set; }

        // One frame: input, Start, Update, Invoke, coroutines, LateUpdate, deferred destroys, then time advances.
        public static void RunFrame()
        {
            Time.BeginFrame();
            HostInput.Latch();
            var snapshot = s_Behaviours.ToArray();
            foreach (var mb in snapshot)
                if (mb.m_On && !mb.m_Started && !mb.m_Destroyed) { mb.m_Started = true; Call(mb, "Start"); }
            foreach (var mb in snapshot)
                if (mb.m_On && mb.m_Started && !mb.m_Destroyed) Call(mb, "Update");
            RunInvokes();
            RunCoroutines();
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
            s_Destroys.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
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
        internal static int RootIndex(GameObject go) => s_Roots.IndexOf(go);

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
            if (!active) StopCoroutines(mb);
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
            StopCoroutines(mb);
            s_Invokes.RemoveAll(i => i.Mb == mb);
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
            try
            {
                var result = m.Invoke(mb, null);
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // --- Invoke (scaled time)
        internal static void AddInvoke(MonoBehaviour mb, string name, float time)
            => s_Invokes.Add(new PendingInvoke { Mb = mb, Name = name, Due = Time.time + time });
        internal static void CancelInvoke(MonoBehaviour mb, string name)
            => s_Invokes.RemoveAll(i => i.Mb == mb && (name == null || i.Name == name));
        internal static bool IsInvoking(MonoBehaviour mb, string name)
            => s_Invokes.Exists(i => i.Mb == mb && (name == null || i.Name == name));

        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (inv.Due > Time.time || !s_Invokes.Remove(inv)) continue;
                if (inv.Mb.m_Destroyed || !inv.Mb.gameObject.activeInHierarchy) continue;
                Call(inv.Mb, inv.Name);
            }
        }

        // --- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = mb };
            co.m_Stack.Add(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in s_Coroutines) if (co.m_Owner == mb) co.m_Done = true;
        }

        static void RunCoroutines()
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
                if (co.m_Wait is WaitForSeconds && Time.time < co.m_Until) continue;
                if (co.m_Wait is Coroutine other && !other.m_Done) continue;
                Step(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // Runs the coroutine until it yields something to wait on, or ends.
        static void Step(Coroutine co)
        {
            co.m_Wait = null;
            while (!co.m_Done && co.m_Stack.Count > 0)
            {
                var top = co.m_Stack[co.m_Stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.m_Done = true; break; }
                if (!more) { co.m_Stack.RemoveAt(co.m_Stack.Count - 1); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Add(nested); continue; }
                co.m_Wait = y;
                if (y is WaitForSeconds w) co.m_Until = Time.time + w.m_Seconds;
                return;
            }
            co.m_Done = true;
        }
    }
}
