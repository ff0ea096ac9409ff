/*
 * When a game starts, adds the mod's three components to the Game object and renders the drawer
 * piece icons.
 */
using HarmonyLib;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(Game), "Start")]
    internal static class Game_Start_Patch
    {
        private static void Postfix(Game __instance)
        {
            __instance.gameObject.AddComponent<DrawerPickup>();
            __instance.gameObject.AddComponent<ModNetwork>();
            __instance.gameObject.AddComponent<ConfigSync>();
            DrawerPrefabs.RenderIcons();
        }
    }
}
