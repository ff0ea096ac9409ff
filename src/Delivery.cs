namespace ArcadeDrawers
{
    /// <summary>
    /// Where items handed out by the drawer are sent.
    /// </summary>
    internal enum Delivery
    {
        /// <summary>
        /// Goes into the receiving player's inventory.
        /// </summary>
        Inventory,

        /// <summary>
        /// Goes back to where it came from.
        /// </summary>
        Return,

        /// <summary>
        /// Dropped at the drawer.
        /// </summary>
        DropHere,

        /// <summary>
        /// Destroyed.
        /// </summary>
        Discard,
    }
}
