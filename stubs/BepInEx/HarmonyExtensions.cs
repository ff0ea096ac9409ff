// Stand-in for a method of the loader's own Harmony fork (HarmonyX): Harmony.UnpatchSelf. Lib.Harmony has no such
// method, so this one-liner hands on to its UnpatchAll with this instance's id.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
