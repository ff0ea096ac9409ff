using System;
using System.Linq;
using System.Reflection;

namespace ArcadeDrawers
{
    // The hammer tab of the pieces through Jotunn.
    internal static class BuildCategory
    {
        internal const string JotunnGuid = "com.jotunn.jotunn";

        private static Piece.PieceCategory? _custom;
        private static string _customName;

        // No name from the config: the vanilla Furniture tab. A name: a tab
        // of its own (requires Jotunn). A missing Jotunn, or an error, and
        // the pieces are not dropped: they stay in Furniture.
        internal static Piece.PieceCategory Get()
        {
            string name = (ModConfig.HammerTab.Value ?? string.Empty).Trim();
            if (name.Length == 0)
            {
                return Piece.PieceCategory.Furniture;
            }
            // The result for a name is cached, so the tab is added at most once per distinct name;
            // a failed attempt is cached too and keeps Furniture until the name changes.
            if (_customName == name)
            {
                return _custom ?? Piece.PieceCategory.Furniture;
            }

            // Name is stored before the attempt, so an error or a missing Jotunn is not retried on
            // every call.
            _customName = name;
            _custom = null;
            try
            {
                // Jotunn is resolved by reflection, with no reference to the
                // assembly.
                Type pieceManagerType = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => a.GetName().Name == "Jotunn")
                    ?.GetType("Jotunn.Managers.PieceManager");
                object manager = pieceManagerType
                    ?.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
                MethodInfo add = pieceManagerType?.GetMethod("AddPieceCategory", new[] { typeof(string) });
                if (manager == null || add == null)
                {
                    ArcadeDrawersPlugin.Log.LogInfo(
                        "Jotunn is not installed: the drawers are in the Furniture tab of the hammer.");
                    return Piece.PieceCategory.Furniture;
                }
                // The returned value is a category number created at run time, beyond the vanilla
                // ones.
                _custom = (Piece.PieceCategory)add.Invoke(manager, new object[] { name });
                ArcadeDrawersPlugin.Log.LogInfo("Hammer tab '" + name
                    + "' added through Jotunn (category " + (int)_custom.Value + ").");
            }
            catch (Exception e)
            {
                ArcadeDrawersPlugin.Log.LogWarning("Could not add the hammer tab '" + name
                    + "' through Jotunn, using Furniture: " + e.GetBaseException().Message);
            }
            return _custom ?? Piece.PieceCategory.Furniture;
        }
    }
}
