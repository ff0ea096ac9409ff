// Stand-in for the game's MessageHud. Not the real game; the plug-in only uses its message kinds (what a player is
// shown is kept by Character.Message).
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}
