/*
 * Describes the compartment layouts a drawer can have: a grid of rows by columns, a suffix, and a
 * display name built from a tier name. Three fixed layouts, single, double and quad, are listed in
 * All, each with an Index equal to its position there.
 */
namespace ArcadeDrawers
{
    internal sealed class LayoutDef
    {
        internal int Index;
        internal int Rows;
        internal int Columns;
        internal string Suffix;
        internal int Slots => Rows * Columns;

        /// <summary>
        /// A one-slot layout uses the tier name alone; otherwise the localized compartments suffix
        /// is added with the slot count, 4 for Quad's 2 by 2.
        /// </summary>
        internal string DisplayName(TierDef tier) =>
            Slots == 1 ? tier.Name : tier.Name + " " + Loc.T("CompartmentsSuffix", Slots);

        internal static readonly LayoutDef Single = new LayoutDef { Index = 0, Rows = 1, Columns = 1, Suffix = "x1" };
        internal static readonly LayoutDef Double = new LayoutDef { Index = 1, Rows = 2, Columns = 1, Suffix = "x2" };
        internal static readonly LayoutDef Quad = new LayoutDef { Index = 2, Rows = 2, Columns = 2, Suffix = "x4" };
        internal static readonly LayoutDef[] All = { Single, Double, Quad };
    }
}
