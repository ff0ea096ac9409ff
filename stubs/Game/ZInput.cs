// Stand-in for the game's input layer (ZInput): named buttons and keys. Not the real game. Keys answer from
// UnityEngine.Input (held with StandIn.HoldKey); buttons are the names the host holds with PressButton.
// As with keys, a button counts as down in the frame it is pressed and in the next frame step.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZInput
{
    private static readonly HashSet<string> s_held = new HashSet<string>();
    private static readonly Dictionary<string, int> s_downFrame = new Dictionary<string, int>();
    private static readonly Dictionary<string, int> s_upFrame = new Dictionary<string, int>();

    // Host: the player presses a button (e.g. "Use", "Inventory").
    public static void PressButton(string name)
    {
        if (s_held.Add(name)) s_downFrame[name] = Time.frameCount;
    }

    public static void ReleaseAllButtons()
    {
        s_held.Clear();
        s_downFrame.Clear();
        s_upFrame.Clear();
    }

    private static bool ThisFrame(Dictionary<string, int> frames, string name) =>
        frames.TryGetValue(name, out int frame) && Time.frameCount <= frame + 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name) => s_held.Contains(name) && ThisFrame(s_downFrame, name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonUp(string name) => !s_held.Contains(name) && ThisFrame(s_upFrame, name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButton(string name) => s_held.Contains(name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyUp(KeyCode key, bool logWarning = true) => Input.GetKeyUp(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
}
