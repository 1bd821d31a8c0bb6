// Stand-in for Unity's UnityEngine.EventSystems and the Input System's UI module, written for this project from its
// callers; not Unity's code. No pointer is routed to UI objects here: the host clicks buttons through HostUi.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public abstract class BaseInputModule : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        // The first enabled EventSystem is current, as in Unity; Host.Reset forgets them all.
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        static EventSystem() { Host.Resetting += () => s_Systems.Clear(); }

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set
            {
                int i = s_Systems.IndexOf(value);
                if (i > 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); }
            }
        }

        protected virtual void OnEnable() { s_Systems.Add(this); }
        protected virtual void OnDisable() { s_Systems.Remove(this); }
        protected virtual void OnDestroy() { s_Systems.Remove(this); }

        /// <summary>No layout is computed, so no screen point lies over a UI object: always false.</summary>
        public bool IsPointerOverGameObject() { return false; }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule
    {
        /// <summary>The default UI bindings; nothing to bind here.</summary>
        public void AssignDefaultActions() { }
    }
}
