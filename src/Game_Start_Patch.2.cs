using HarmonyLib;

namespace ArcadeDrawers
{
    /// <summary>
    /// Adds the mod's components to the Game object and renders the icons.
    /// </summary>
    [HarmonyPatch(typeof(Game), "Start")]
    internal static class Game_Start_Patch
    {
        private static void Postfix(Game __instance)
        {
            // Added in Postfix so the components exist on every new Game object.
            __instance.gameObject.AddComponent<DrawerPickup>();
            __instance.gameObject.AddComponent<ModNetwork>();
            __instance.gameObject.AddComponent<ConfigSync>();

            // Rendered here, after Start, when the scene can render icons.
            DrawerPrefabs.RenderIcons();
        }
    }
}
