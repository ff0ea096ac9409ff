// Stand-in for the game's Switch (the smelter's "add ore"/"add fuel" handles). Not the real game; the plug-in only
// names it as a parameter type of Smelter.OnAddFuel/OnAddOre.
using UnityEngine;

public class Switch : MonoBehaviour
{
}
