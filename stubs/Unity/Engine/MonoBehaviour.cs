// A stand-in for Unity's Behaviour and MonoBehaviour, written for this project (not Unity's code), from how the project calls them.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour mb) Host.Refresh(mb); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by Host.
        internal bool m_Awoken, m_Started, m_On;
        internal int m_Order;
    }
}
