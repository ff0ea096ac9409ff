// Stand-in for the game's Chat window. Not the real game; the lines it shows are kept in `Lines` for the host to read.
using System.Collections.Generic;
using UnityEngine;

public class Chat : MonoBehaviour
{
    public static Chat instance;

    public readonly List<string> Lines = new List<string>();

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void AddString(string text) => Lines.Add(text);
}
