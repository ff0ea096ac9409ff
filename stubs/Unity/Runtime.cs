// Stand-in for the Unity engine (UnityEngine): Time, Input, KeyCode, Debug, SystemInfo, LayerMask, Resources, and
// StandIn, the host's handle on the frame loop, keys and world. Not the real engine; just enough for the plug-in to run.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    // The host's controls: frames, keys, mouse, axes and a fresh world.
    public static class StandIn
    {
        // One frame: advances Time, runs pending Start, then Update on every live, enabled behaviour whose
        // GameObject is active in hierarchy. Keys pressed or released before the step count as down/up in it.
        public static void Step(float deltaTime = 0.02f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Lifecycle.StartAndUpdate();
            Input.s_Down.Clear();
            Input.s_Up.Clear();
        }

        public static void HoldKey(KeyCode key)
        {
            if (Input.s_Held.Add(key)) Input.s_Down.Add(key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            if (Input.s_Held.Remove(key)) Input.s_Up.Add(key);
        }

        public static Vector3 MousePosition { get => Input.s_MousePosition; set => Input.s_MousePosition = value; }

        // Stays at this value until set again.
        public static void SetAxis(string axisName, float value) => Input.s_Axes[axisName] = value;

        // Destroys every live object (OnDisable/OnDestroy run) and resets Time, keys, axes, mouse and the render target.
        public static void DestroyAll()
        {
            Lifecycle.DestroyAll();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Input.s_Held.Clear();
            Input.s_Down.Clear();
            Input.s_Up.Clear();
            Input.s_Axes.Clear();
            Input.s_MousePosition = Vector3.zero;
            RenderTexture.active = null;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static Vector3 s_MousePosition;

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static Vector3 mousePosition => s_MousePosition;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    // The renderer is not rebuilt, but a device is reported so the code paths that draw run.
    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Vulkan;
    }

    public struct LayerMask
    {
        private static readonly string[] s_Builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        public static string LayerToName(int layer) => layer >= 0 && layer < s_Builtin.Length ? s_Builtin[layer] : "";
    }

    public static class Resources
    {
        // Every live object of type T, active or not, in creation order.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.LiveObjects().OfType<T>().ToArray();
    }
}
