// Stand-in for the Jotunn build-tab library (Jotunn.Managers.PieceManager): hands out hammer tab numbers for
// new piece categories. Not the real library; it only numbers the names, past the game's own categories.
using System;
using System.Collections.Generic;

namespace Jotunn.Managers
{
    public class PieceManager
    {
        private static PieceManager _instance;

        private readonly Dictionary<string, Piece.PieceCategory> _categories = new Dictionary<string, Piece.PieceCategory>();

        public static PieceManager Instance => _instance ??= new PieceManager();

        // The same name always gets the same number; each new name the next one after the game's categories.
        public Piece.PieceCategory AddPieceCategory(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A piece category needs a name.", nameof(name));
            }
            if (!_categories.TryGetValue(name, out Piece.PieceCategory category))
            {
                category = (Piece.PieceCategory)((int)Piece.PieceCategory.Max + _categories.Count);
                _categories.Add(name, category);
            }
            return category;
        }
    }
}
