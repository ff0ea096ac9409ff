namespace ArcadeDrawers
{
    internal sealed class LayoutDef
    {
        internal int Index;
        internal int Rows;
        internal int Columns;
        internal string Suffix;

        /// <summary>
        /// Single gives 1, Double 2 and Quad 4 compartments.
        /// </summary>
        internal int Slots { get { return Rows * Columns; } }

        internal string DisplayName(TierDef tier)
        {
            // A single compartment shows the plain tier name; others add a suffix with the slot
            // count.
            return Slots == 1 ? tier.Name : tier.Name + " " + Loc.T("CompartmentsSuffix", Slots);
        }

        internal static readonly LayoutDef Single = new LayoutDef { Index = 0, Rows = 1, Columns = 1, Suffix = "x1" };
        internal static readonly LayoutDef Double = new LayoutDef { Index = 1, Rows = 2, Columns = 1, Suffix = "x2" };
        internal static readonly LayoutDef Quad = new LayoutDef { Index = 2, Rows = 2, Columns = 2, Suffix = "x4" };

        /// <summary>
        /// Each layout's Index matches its position in this array.
        /// </summary>
        internal static readonly LayoutDef[] All = { Single, Double, Quad };
    }
}
