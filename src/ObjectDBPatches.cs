/*
 * Calls DrawerPrefabs.TryFinalize after ObjectDB.Awake finishes and again after
 * ObjectDB.CopyOtherDB finishes.
 */
using HarmonyLib;

namespace ArcadeDrawers
{
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_Patch
    {
        private static void Postfix()
        {
            DrawerPrefabs.TryFinalize();
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB_Patch
    {
        private static void Postfix()
        {
            DrawerPrefabs.TryFinalize();
        }
    }
}
