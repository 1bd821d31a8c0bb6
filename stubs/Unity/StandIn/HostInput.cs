// The stand-in's input feed (its own API, not Unity's), written for this project: the host sets the mouse and keys
// here; RunFrame latches the state into Mouse.current and Keyboard.current at the start of the frame.
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine.StandIn
{
    public static class HostInput
    {
        static Vector2 s_Mouse = new Vector2(960f, 540f);
        static readonly bool[] s_Buttons = new bool[3];
        static float s_Scroll;
        static readonly HashSet<Key> s_Keys = new HashSet<Key>();

        public static void SetMouse(Vector2 screenPos) => s_Mouse = screenPos;
        public static void SetMouseButton(int button /*0 left, 1 right, 2 middle*/, bool down) => s_Buttons[button] = down;
        public static void Scroll(float notches) => s_Scroll += notches;
        public static void SetKey(Key key, bool down) { if (down) s_Keys.Add(key); else s_Keys.Remove(key); }

        internal static void Latch()
        {
            var m = Mouse.current;
            var before = m.position.m_Value;
            m.position.m_Value = s_Mouse;
            m.delta.m_Value = s_Mouse - before;
            m.scroll.m_Value = new Vector2(0f, s_Scroll * 120f);
            s_Scroll = 0f;
            m.leftButton.Latch(s_Buttons[0]);
            m.rightButton.Latch(s_Buttons[1]);
            m.middleButton.Latch(s_Buttons[2]);
            var k = Keyboard.current;
            foreach (var key in s_Keys) _ = k[key];
            foreach (var key in new List<InputSystem.Controls.KeyControl>(k.allKeys)) key.Latch(s_Keys.Contains(key.keyCode));
        }

        internal static void Reset()
        {
            s_Mouse = new Vector2(Screen.width * .5f, Screen.height * .5f);
            System.Array.Clear(s_Buttons);
            s_Scroll = 0f;
            s_Keys.Clear();
            var m = Mouse.current;
            m.position.m_Value = s_Mouse; m.delta.m_Value = Vector2.zero; m.scroll.m_Value = Vector2.zero;
            m.leftButton.m_Now = m.leftButton.m_Before = false;
            m.rightButton.m_Now = m.rightButton.m_Before = false;
            m.middleButton.m_Now = m.middleButton.m_Before = false;
            foreach (var key in Keyboard.current.allKeys) key.m_Now = key.m_Before = false;
        }
    }
}
