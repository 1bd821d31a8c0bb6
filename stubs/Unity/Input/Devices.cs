// A stand-in for Unity's Input System devices and controls, written for this project (not Unity's code), from how the
// project calls them. Their state is set by the host (UnityEngine.StandIn.HostInput) and latched at the start of each frame.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public abstract class InputControl
    {
        public string name { get; internal set; }
    }

    public abstract class InputControl<TValue> : InputControl
    {
        public abstract TValue ReadValue();
    }

    public class InputDevice : InputControl { }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control { name = "position" };
        public Vector2Control delta { get; } = new Vector2Control { name = "delta" };
        public ButtonControl press { get; } = new ButtonControl { name = "press" };
    }

    public class Mouse : Pointer
    {
        /// <summary>
        /// This is always the same instance and is never null; Unity's Mouse.current is null when
        /// no mouse is present, and Keyboard.current below differs from Unity in the same way.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        Mouse() { position.m_Value = new Vector2(960f, 540f); }
        public ButtonControl leftButton => press;
        public ButtonControl rightButton { get; } = new ButtonControl { name = "rightButton" };
        public ButtonControl middleButton { get; } = new ButtonControl { name = "middleButton" };
        public Vector2Control scroll { get; } = new Vector2Control { name = "scroll" };
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();
        readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        public KeyControl this[Key key]
        {
            get
            {
                if (!m_Keys.TryGetValue(key, out var k)) m_Keys[key] = k = new KeyControl(key);
                return k;
            }
        }
        internal IEnumerable<KeyControl> allKeys => m_Keys.Values;

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl numpad1Key => this[Key.Numpad1];
        public KeyControl numpad2Key => this[Key.Numpad2];
        public KeyControl numpad3Key => this[Key.Numpad3];
        public KeyControl numpad4Key => this[Key.Numpad4];
        public KeyControl numpad5Key => this[Key.Numpad5];
        public KeyControl numpad6Key => this[Key.Numpad6];
        public KeyControl numpad7Key => this[Key.Numpad7];
        public KeyControl numpad8Key => this[Key.Numpad8];
        public KeyControl numpad9Key => this[Key.Numpad9];
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        internal bool m_Now, m_Before;
        public bool isPressed => m_Now;
        public bool wasPressedThisFrame => m_Now && !m_Before;
        public override float ReadValue() => m_Now ? 1f : 0f;
        internal void Latch(bool down) { m_Before = m_Now; m_Now = down; }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; }
        /// <summary>
        /// The control is named with the enum spelling, such as "Space" or "LeftShift"; Unity names
        /// key controls in lower camel case, such as "space" and "leftShift".
        /// </summary>
        internal KeyControl(Key key) { keyCode = key; name = key.ToString(); }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 m_Value;
        public override Vector2 ReadValue() => m_Value;
    }
}
