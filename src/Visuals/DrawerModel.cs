/*
 * Builds the geometry of a drawer cabinet one unit wide and tall and half a unit deep, under a
 * given model transform. Build picks materials from the tier flags, fills five mesh builders
 * (carcass, front frame, drawer faces, handles and trim), lays out a rows-by-columns grid of faces
 * with a child object per face, and hands each builder to ModelKit.Emit with its material. One
 * tier helper adds trim after the grid and before emission; the wood helper also writes pins into
 * the handle builder, so it must run before that builder is emitted.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ArcadeDrawers.Visuals
{
    // Generated geometry for a drawer cabinet: a carcass, a front frame and a grid of
    // drawer faces, with trim that depends on the tier.
    internal static class DrawerModel
    {
        internal const float Width  = 1f;
        internal const float Height = 1f;
        internal const float Depth  = 0.5f;

        /// <summary>
        /// The z of the cabinet's front plane, 0.25; face, handle and trim depths are offsets from
        /// it.
        /// </summary>
        internal const float Front = Depth / 2f;

        /// <summary>
        /// Center is in model space with z left at 0, Size is the cell's full width and height
        /// before the face inset, and Face is the child transform created for that cell.
        /// </summary>
        internal sealed class Cell
        {
            public Vector3   Center;
            public Vector2   Size;
            public Transform Face;
        }

        // Builds the meshes under `model` and returns one cell per drawer face, row by row
        // from the top left.
        internal static List<Cell> Build(ZNetScene scene, Transform model, TierDef tier, LayoutDef layout)
        {
            Material wood   = ModelKit.DarkWood(scene);
            // Uses the first of these materials that is found, or falls back to the dark wood.
            Material pine   = ModelKit.FindMaterial(scene, new[] { "wood_pole", "wood_beam", "wood_floor" }) ?? wood;
            string   prefix = "arcade_" + tier.Key;

            Material carcass;
            Material panel;
            Material fittings;
            Material gold;

            // Marble is tested before IronFittings, so a tier with both flags gets the marble
            // look.
            if (tier.Marble)
            {
                Material rock = ModelKit.FindMaterial(scene, new[] { "Rock_3", "Rock_4", "rock4_forest", "Rock_7" });
                // Tints rock when one is found; otherwise paints the dark wood a near-black.
                carcass = rock != null
                    ? ModelKit.Tinted(rock, prefix + "_marble", new Color(0.18f, 0.18f, 0.21f))
                    : ModelKit.Painted(wood, prefix + "_marble", new Color(0.11f, 0.11f, 0.13f));
                panel    = wood;
                fittings = ModelKit.Metal(wood, prefix + "_gold", new Color(0.88f, 0.68f, 0.26f),
                    metallic: 0.85f, gloss: 0.6f);
                // Trim and handles share one material in both branches.
                gold     = fittings;
            }
            else
            {
                carcass  = wood;
                panel    = tier.IronFittings
                    ? ModelKit.Tinted(pine, prefix + "_panel", new Color(0.8f, 0.72f, 0.64f))
                    : pine;
                fittings = ModelKit.Metal(wood, prefix + "_iron",
                    tier.IronFittings ? new Color(0.28f, 0.28f, 0.31f) : new Color(0.2f, 0.2f, 0.22f),
                    metallic: 0.75f, gloss: 0.35f);
                gold = fittings;
            }

            var body = new MeshBuilder(); // the carcass
            var frame    = new MeshBuilder(); // front posts, rails and dividers
            var faces    = new MeshBuilder(); // one drawer face per cell
            var brass    = new MeshBuilder(); // handles, which take fittings
            var trim     = new MeshBuilder(); // tier accents, which take gold

            const float SideDepth = 0.44f;  // depth of the side walls and rails
            const float SideZ     = -0.01f; // their centre, a little behind the middle

            // Carcass: back panel, side walls, top and bottom rails, then the slabs below and above.
            body.Box(new Vector3(0f,             0.5f,   -0.23f), new Vector3(Width, Height, 0.04f));
            body.Box(new Vector3(-0.5f + 0.025f, 0.5f,   SideZ),  new Vector3(0.05f, Height, SideDepth));
            body.Box(new Vector3(0.5f  - 0.025f, 0.5f,   SideZ),  new Vector3(0.05f, Height, SideDepth));
            body.Box(new Vector3(0f,             0.975f, SideZ),  new Vector3(0.9f, 0.05f, SideDepth));
            body.Box(new Vector3(0f,             0.025f, SideZ),  new Vector3(0.9f, 0.05f, SideDepth));
            // The slabs are 0.04 wider than the cabinet and run from z -0.25 to 0.27, standing
            // just proud of the front plane.
            body.Box(new Vector3(0f,             -0.015f, 0.01f), new Vector3(Width + 0.04f, 0.04f, 0.52f));
            body.Box(new Vector3(0f,             1.015f,  0.01f), new Vector3(Width + 0.04f, 0.04f, 0.52f));

            // Front frame: two posts and two rails.
            float frameZ = 0.225f;
            // The posts span 0.42 to 0.50 from the centre and the rails 0.92 to 1.0 and 0 to 0.08,
            // leaving a 0.84 by 0.84 opening that innerW and innerH below match.
            frame.Box(new Vector3(-0.46f, 0.5f, frameZ), new Vector3(0.08f, Height, 0.07f));
            frame.Box(new Vector3(0.46f,  0.5f, frameZ), new Vector3(0.08f, Height, 0.07f));
            frame.Box(new Vector3(0f, 0.96f, frameZ), new Vector3(0.84f, 0.08f, 0.07f));
            frame.Box(new Vector3(0f, 0.04f, frameZ), new Vector3(0.84f, 0.08f, 0.07f));

            // Dividers between two rows or two columns.
            float innerW = 0.84f * Width;
            float innerH = 0.84f * Height;
            // pull is both the divider thickness and the gap between neighbouring cells.
            float pull   = 0.05f;

            // A single centred divider is drawn only for exactly two rows or two columns; other
            // counts keep the gaps but get no divider box.
            if (layout.Rows == 2)
                frame.Box(new Vector3(0f, 0.5f, frameZ), new Vector3(innerW, pull, 0.055f));
            if (layout.Columns == 2)
                frame.Box(new Vector3(0f, 0.5f, frameZ), new Vector3(pull, innerH, 0.055f));

            int columns  = layout.Columns;
            int rows     = layout.Rows;
            // With 2 columns, cellW = (0.84 - 0.05) / 2 = 0.395; with 1 row, cellH = 0.84.
            float cellW  = (innerW - (columns - 1) * pull) / columns;
            float cellH  = (innerH - (rows    - 1) * pull) / rows;
            var   cells  = new List<Cell>();

            for (int row = 0; row < rows; row++)
            for (int col = 0; col < columns; col++) {
                // For 2 columns, col 0 gives -0.42 + 0.1975 = -0.2225 and col 1 gives 0.2225, so
                // the inner edges sit at ±0.025, flush with the 0.05 divider.
                float x = -innerW / 2f + cellW / 2f + col * (cellW + pull);
                // rows - 1 - row puts row 0 at the top; with 2 rows, row 0 lands at y = -0.42 +
                // 0.1975 + 0.445 + 0.5 = 0.7225.
                float y = -innerH / 2f + cellH / 2f + (rows - 1 - row) * (cellH + pull) + 0.5f * Height;

                // The face slab is inset 0.007 on each side, then a raised panel and a thin
                // horizontal line are layered in front of it.
                faces.Box(new Vector3(x, y, Front - 0.045f), new Vector3(cellW - 0.014f, cellH - 0.014f, 0.032f));
                faces.Box(new Vector3(x, y, Front - 0.03f),  new Vector3(cellW * 0.88f, cellH * 0.84f, 0.012f));
                faces.Box(new Vector3(x, y, Front - 0.026f), new Vector3(cellW * 0.84f, 0.008f, 0.006f));

                // Handle below the middle of the face: plate, boss, stem and ring.
                float handle = y - cellH * 0.38f;
                brass.Box(new Vector3(x, handle, Front - 0.024f), new Vector3(0.046f, 0.046f, 0.006f));
                brass.Box(new Vector3(x, handle, Front - 0.021f), new Vector3(0.032f, 0.032f, 0.006f));
                brass.Box(new Vector3(x, handle, Front - 0.013f), new Vector3(0.018f, 0.024f, 0.018f));
                // The ring hangs 0.022 below the handle, in front of the stem.
                brass.Ring(new Vector3(x, handle - 0.022f, Front - 0.01f), ringDia: 0.02f, outerDia: 0.034f, length: 0.01f, sides: 14);

                // Each holder is named by its index in the list and takes the model's layer.
                var holder = new GameObject("face" + cells.Count) { layer = model.gameObject.layer };
                holder.transform.SetParent(model, false);
                // At Front - 0.027, the holder sits just ahead of the face slab's front surface at
                // 0.221.
                holder.transform.localPosition = new Vector3(x, y, Front - 0.027f);

                cells.Add(new Cell { Center = new Vector3(x, y, 0f), Size = new Vector2(cellW, cellH), Face = holder.transform });
            }

            if (tier.Marble) AddMarbleAccents(trim, innerW, innerH);
            else if (tier.IronFittings) AddIronReinforcements(trim);
            else AddWoodAccents(trim, brass);

            // The frame is emitted with the carcass material, so the two match in every tier.
            ModelKit.Emit(model, "carcass",  body,    carcass);
            ModelKit.Emit(model, "frame",    frame,   carcass);
            ModelKit.Emit(model, "panels",   faces,   panel);
            ModelKit.Emit(model, "fittings", brass,   fittings);
            ModelKit.Emit(model, "trim",     trim,    gold);

            return cells;
        }

        // Wood tier: a small square stud with a metal pin at each corner of the front.
        private static void AddWoodAccents(MeshBuilder trim, MeshBuilder fittings)
        {
            // These corners fall on the front posts and rails; the pins go into the handle builder
            // so they take the fittings material rather than the trim one.
            float[] sides = { -0.45f, 0.45f };
            float[] rails = { 0.06f, 0.94f };

            foreach (float x in sides)
            foreach (float y in rails) {
                trim.Box(new Vector3(x, y, Front + 0.002f), new Vector3(0.06f, 0.06f, 0.006f));
                fittings.Box(new Vector3(x, y, Front + 0.007f), Vector3.one * 0.018f);
            }
        }

        // Iron tier: a flat band round the front, corner plates with rivets, and a strap
        // along each side of the carcass.
        private static void AddIronReinforcements(MeshBuilder iron)
        {
            float z = Front + 0.003f;

            // Flat bands lie over the posts and rails, slightly in front of the front plane.
            iron.Box(new Vector3(-0.46f, 0.5f, z),       new Vector3(0.045f, 0.98f, 0.008f));
            iron.Box(new Vector3( 0.46f, 0.5f, z),       new Vector3(0.045f, 0.98f, 0.008f));
            iron.Box(new Vector3(0f, 0.96f, z), new Vector3(0.88f, 0.045f, 0.008f));
            iron.Box(new Vector3(0f, 0.04f, z), new Vector3(0.88f, 0.045f, 0.008f));

            float[] sides = { -0.44f, 0.44f };
            float[] rails = { 0.06f, 0.94f };
            // At each corner, a 0.09 square plate is laid with a small cube standing in front of
            // it as a rivet.
            foreach (float x in sides) foreach (float y in rails) {
                iron.Box(new Vector3(x, y, z + 0.004f), new Vector3(0.09f, 0.09f, 0.006f));
                iron.Box(new Vector3(x, y, z + 0.01f),  Vector3.one * 0.022f);
            }

            // The side straps sit just outside the side walls at mid-height and run almost the
            // full depth.
            iron.Box(new Vector3(-0.5f - 0.001f, 0.5f, 0.01f), new Vector3(0.008f, 0.05f, 0.48f));
            iron.Box(new Vector3( 0.5f + 0.001f, 0.5f, 0.01f), new Vector3(0.008f, 0.05f, 0.48f));
        }

        // Marble tier: a gold band round the opening, gold strips along the top and bottom
        // slabs, and gold plates at the four corners.
        private static void AddMarbleAccents(MeshBuilder gold, float innerW, float innerH)
        {
            float z    = Front + 0.004f;
            // band is the width of each strip round the opening.
            float band = 0.016f;

            gold.Box(new Vector3(0f,                  0.955f, z), new Vector3(innerW + 0.04f, band, 0.008f));
            gold.Box(new Vector3(0f,                  0.045f, z), new Vector3(innerW + 0.04f, band, 0.008f));
            // The vertical strips sit at ±(0.84 + 0.02) / 2 = ±0.43, just inside the posts.
            gold.Box(new Vector3(-(innerW + 0.02f) / 2f, 0.5f, z), new Vector3(band, innerH + 0.04f, 0.008f));
            gold.Box(new Vector3( (innerW + 0.02f) / 2f, 0.5f, z), new Vector3(band, innerH + 0.04f, 0.008f));

            // These strips run along the front edges of the top and bottom slabs, 0.05 wider than
            // the cabinet.
            gold.Box(new Vector3(0f, 1.015f,  Front + 0.012f), new Vector3(Width + 0.05f, 0.014f, 0.012f));
            gold.Box(new Vector3(0f, -0.015f, Front + 0.012f), new Vector3(Width + 0.05f, 0.014f, 0.012f));

            float[] ex = { -0.46f, 0.46f };
            float[] ey = { 0.04f, 0.96f };
            foreach (float x in ex)
            foreach (float y in ey) {
                // A plate with a thicker raised square on it is placed at each of the four frame
                // corners.
                gold.Box(new Vector3(x, y, z + 0.004f), new Vector3(0.065f, 0.065f, 0.008f));
                gold.Box(new Vector3(x, y, z + 0.01f),  new Vector3(0.035f, 0.035f, 0.012f));
            }
        }
    }
}
