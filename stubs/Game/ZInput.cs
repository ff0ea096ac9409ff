// Stand-in for the game's input layer (ZInput): named buttons and keys. Not the real game. Keys answer from
// UnityEngine.Input (held with StandIn.HoldKey); buttons are the names the host holds with PressButton.
// As with keys, a button counts as down in the frame it is pressed and in the next frame step. The host lets go of
// buttons only all at once, between runs (ReleaseAllButtons), so no button is ever seen going up.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZInput
{
    // The held buttons, each with the frame it was pressed in.
    private static readonly Dictionary<string, int> s_pressedFrame = new Dictionary<string, int>();

    // Host: the player presses a button (e.g. "Use", "Inventory").
    public static void PressButton(string name) => s_pressedFrame.TryAdd(name, Time.frameCount);

    public static void ReleaseAllButtons() => s_pressedFrame.Clear();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name) => s_pressedFrame.TryGetValue(name, out int frame) && Time.frameCount <= frame + 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonUp(string name) => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButton(string name) => s_pressedFrame.ContainsKey(name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyUp(KeyCode key, bool logWarning = true) => Input.GetKeyUp(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
}
