/*
 * Builds the altar model by adding boxes and beams to one MeshBuilder per material and then
 * emitting each builder as a named mesh under the given model transform. Every material is derived
 * from materials found in the scene, so Build needs a loaded ZNetScene. The collider fields are
 * separate from the geometry and have to be kept in step with it by hand.
 */
using UnityEngine;

namespace ArcadeDrawers.Visuals
{
    /// <summary>
    /// "Ledger of Ash": a marble altar with gold trim and glowing runes,
    /// an open ledger on top, a glowing light and a quill in an inkwell.
    /// </summary>
    internal static class LedgerModel
    {
        // Collider matching the altar's footprint and height.
        internal static readonly Vector3 ColliderCenter = new Vector3(0f, 0.58f, 0f);
        /// <summary>
        /// Read as a center and size, this spans y from -0.01 to 1.17, which just covers the quill
        /// tip at 0.98 + 0.18 = 1.16, the highest point built below.
        /// </summary>
        internal static readonly Vector3 ColliderSize = new Vector3(0.88f, 1.18f, 0.64f);

        internal static void Build(ZNetScene scene, Transform model)
        {
            Material wood = ModelKit.DarkWood(scene);
            // When none of the listed names gives a material, dark wood is used instead, so every
            // derived material below still has a non-null source.
            Material marble = ModelKit.FindMaterial(scene,
                "piece_blackmarble_2x1", "blackmarble_floor", "stone_wall_2x1", "piece_stone", "wood_pole") ?? wood;

            Material marbleM = ModelKit.Painted(marble, "acd_altar_marble", new Color(0.12f, 0.12f, 0.14f));
            Material gold = ModelKit.Metal(wood, "acd_altar_gold", new Color(0.88f, 0.72f, 0.28f), 0.88f, 0.65f);
            Material flame = ModelKit.Glow(marble, "acd_altar_runes", new Color(0.35f, 0.85f, 0.98f), 1.8f);
            Material leather = ModelKit.Painted(wood, "acd_altar_leather", new Color(0.26f, 0.15f, 0.08f));
            Material pages = ModelKit.Painted(marble, "acd_altar_paper", new Color(0.93f, 0.88f, 0.74f));
            Material ink = ModelKit.Painted(wood, "acd_altar_ink", new Color(0.10f, 0.09f, 0.08f));
            Material feather = ModelKit.Painted(marble, "acd_altar_feather", new Color(0.88f, 0.86f, 0.82f));
            Material ribbon = ModelKit.Painted(marble, "acd_altar_ribbon", new Color(0.82f, 0.16f, 0.12f));

            // Each builder feeds exactly one Emit call at the end, so geometry added to a builder
            // with no matching Emit would never appear.
            var marbleL = new MeshBuilder();
            var goldL = new MeshBuilder();
            var flameL = new MeshBuilder();
            var coverL = new MeshBuilder();
            var pagesL = new MeshBuilder();
            var inkL = new MeshBuilder();
            var featherL = new MeshBuilder();
            var ribbonL = new MeshBuilder();

            // --- Slab and base (marble) ---
            marbleL.Box(new Vector3(0f, 0.05f, 0f), new Vector3(0.9f, 0.1f, 0.66f));
            marbleL.Box(new Vector3(0f, 0.13f, 0f), new Vector3(0.8f, 0.06f, 0.56f));

            // --- Corner feet, the altar body and its four pillars ---
            float[] sx = { -0.38f, 0.38f };
            // The feet sit at ±0.38 by ±0.26, inside the half-extents 0.40 by 0.28 of the second
            // base step.
            float[] sz = { -0.26f, 0.26f };
            foreach (float xx in sx)
                foreach (float zz in sz)
                    goldL.Box(new Vector3(xx, 0.13f, zz), new Vector3(0.06f, 0.065f, 0.06f));
            // The body spans y 0.16 to 0.90 (0.53 ± 0.37), from the top of the base steps up to
            // just under the tabletop. The pillars below match that span, with gold bands at their
            // middle and top.
            marbleL.Box(new Vector3(0f, 0.53f, 0f), new Vector3(0.68f, 0.74f, 0.44f));
            float[] rx = { -0.32f, 0.32f };
            float[] rz = { -0.20f, 0.20f };
            foreach (float xx in rx)
                foreach (float zz in rz)
                {
                    marbleL.Box(new Vector3(xx, 0.53f, zz), new Vector3(0.08f, 0.74f, 0.08f));
                    goldL.Box(new Vector3(xx, 0.53f, zz), new Vector3(0.09f, 0.035f, 0.09f));
                    goldL.Box(new Vector3(xx, 0.88f, zz), new Vector3(0.09f, 0.04f, 0.09f));
                }

            // Front panel and its gold frame.
            marbleL.Box(new Vector3(0f, 0.53f, -0.222f), new Vector3(0.52f, 0.64f, 0.015f));
            // The panel sits at z -0.222, the frame at -0.228 and the runes at -0.233, each a
            // little further out than the body face at -0.22, so no two layers share a plane. The
            // frame bars at y 0.84 and 0.22 and x ±0.25 trace the panel's edges (0.53 ± 0.32,
            // ±0.26).
            goldL.Box(new Vector3(0f, 0.84f, -0.228f), new Vector3(0.52f, 0.025f, 0.012f));
            goldL.Box(new Vector3(0f, 0.22f, -0.228f), new Vector3(0.52f, 0.025f, 0.012f));
            goldL.Box(new Vector3(-0.25f, 0.53f, -0.228f), new Vector3(0.025f, 0.64f, 0.012f));
            goldL.Box(new Vector3(0.25f, 0.53f, -0.228f), new Vector3(0.025f, 0.64f, 0.012f));

            // A glowing rune in the middle of the front panel.
            float runeZ = -0.233f;
            // The central rune is a vertical stroke from y 0.34 to 0.72, with mirrored branches
            // that meet it at 0.72, 0.53 and 0.34.
            flameL.Beam(new Vector3(0f, 0.34f, runeZ), new Vector3(0f, 0.72f, runeZ), 0.014f, 0.006f, Vector3.up);
            flameL.Beam(new Vector3(-0.11f, 0.65f, runeZ), new Vector3(0f, 0.72f, runeZ), 0.012f, 0.005f, Vector3.up);
            flameL.Beam(new Vector3(0.11f, 0.65f, runeZ), new Vector3(0f, 0.72f, runeZ), 0.012f, 0.005f, Vector3.up);
            flameL.Beam(new Vector3(-0.11f, 0.53f, runeZ), new Vector3(0f, 0.53f, runeZ), 0.012f, 0.005f, Vector3.up);
            flameL.Beam(new Vector3(0.11f, 0.53f, runeZ), new Vector3(0f, 0.53f, runeZ), 0.012f, 0.005f, Vector3.up);
            flameL.Beam(new Vector3(-0.11f, 0.41f, runeZ), new Vector3(0f, 0.34f, runeZ), 0.012f, 0.005f, Vector3.up);
            flameL.Beam(new Vector3(0.11f, 0.41f, runeZ), new Vector3(0f, 0.34f, runeZ), 0.012f, 0.005f, Vector3.up);

            // Smaller runes to the left and right of the middle one.
            flameL.Beam(new Vector3(-0.17f, 0.38f, runeZ), new Vector3(-0.17f, 0.68f, runeZ), 0.010f, 0.004f, Vector3.up);
            // The left and right runes are mirror images, differing only in the sign of x.
            flameL.Beam(new Vector3(-0.17f, 0.68f, runeZ), new Vector3(-0.13f, 0.61f, runeZ), 0.010f, 0.004f, Vector3.up);
            flameL.Beam(new Vector3(-0.17f, 0.54f, runeZ), new Vector3(-0.13f, 0.47f, runeZ), 0.010f, 0.004f, Vector3.up);
            flameL.Beam(new Vector3(0.17f, 0.38f, runeZ), new Vector3(0.17f, 0.68f, runeZ), 0.010f, 0.004f, Vector3.up);
            flameL.Beam(new Vector3(0.17f, 0.68f, runeZ), new Vector3(0.13f, 0.61f, runeZ), 0.010f, 0.004f, Vector3.up);
            flameL.Beam(new Vector3(0.17f, 0.54f, runeZ), new Vector3(0.13f, 0.47f, runeZ), 0.010f, 0.004f, Vector3.up);

            // --- Tabletop ---
            marbleL.Box(new Vector3(0f, 0.915f, 0f), new Vector3(0.74f, 0.035f, 0.50f));
            // The upper, wider slab (0.84 by 0.58) overhangs the narrower one below it and the
            // body, forming the lip.
            marbleL.Box(new Vector3(0f, 0.955f, 0f), new Vector3(0.84f, 0.045f, 0.58f));
            // Four gold corner caps on the top lip.
            float[] px = { -0.40f, 0.40f };
            // The caps at ±0.40 by ±0.27 sit at the corners of the 0.84 by 0.58 lip.
            float[] pz = { -0.27f, 0.27f };
            foreach (float xx in px)
                foreach (float zz in pz)
                    goldL.Box(new Vector3(xx, 0.955f, zz), new Vector3(0.05f, 0.048f, 0.05f));

            // --- The ledger, lying at a slight angle ---
            // Local frame, tilted 20 degrees about the x axis.
            var tilt = Quaternion.Euler(20f, 0f, 0f);
            // Every ledger part takes these tilted axes and its offsets are built from them, so
            // the whole ledger leans as one piece. An offset along world axes would fall off the
            // tilted plane.
            Vector3 right = tilt * Vector3.right;
            Vector3 up = tilt * Vector3.up;
            Vector3 fwd = tilt * Vector3.forward;
            Vector3 bookC = new Vector3(0f, 1.01f, -0.02f);

            // Base board and a gold edge at its far side
            marbleL.Box(bookC, right, up, fwd, new Vector3(0.48f, 0.022f, 0.32f));
            // The board is 0.32 deep, so fwd * 0.155 puts the gold strip at its far edge.
            goldL.Box(bookC + fwd * 0.155f + up * 0.022f, right, up, fwd, new Vector3(0.48f, 0.035f, 0.018f));

            // Leather cover on top, smaller inset
            Vector3 pageC = bookC + up * 0.016f;
            // The cover (0.44 by 0.28) is 0.02 smaller on each side than the board (0.48 by 0.32).
            coverL.Box(pageC + up * 0.005f, right, up, fwd, new Vector3(0.44f, 0.010f, 0.28f));
            // A spine ridge down the middle of the open ledger.
            coverL.Box(pageC + up * 0.020f, right, up, fwd, new Vector3(0.02f, 0.024f, 0.28f));

            // Four gold corner caps
            goldL.Box(pageC + up * 0.008f + right * 0.200f + fwd * 0.130f, right, up, fwd, new Vector3(0.032f, 0.012f, 0.032f));
            // The caps at ±0.200 right and ±0.130 forward sit just inside the cover's half-extents
            // of 0.22 and 0.14.
            goldL.Box(pageC + up * 0.008f - right * 0.200f + fwd * 0.130f, right, up, fwd, new Vector3(0.032f, 0.012f, 0.032f));
            goldL.Box(pageC + up * 0.008f + right * 0.200f - fwd * 0.130f, right, up, fwd, new Vector3(0.032f, 0.012f, 0.032f));
            goldL.Box(pageC + up * 0.008f - right * 0.200f - fwd * 0.130f, right, up, fwd, new Vector3(0.032f, 0.012f, 0.032f));

            // Two pages, each written with short ink strokes.
            float[] pageDirs = { -1f, 1f };
            foreach (float side in pageDirs)
            {
                // With a 0.108 offset and a 0.19 width, each page runs 0.013 to 0.203 from the
                // middle, which leaves room for the 0.02-wide spine ridge.
                Vector3 pageOffset = right * (side * 0.108f);
                Vector3 pageCenter = pageC + pageOffset + up * 0.022f;
                // Page
                pagesL.Box(pageCenter, right, up, fwd, new Vector3(0.19f, 0.020f, 0.26f));
                // Ink strokes
                for (int i = 0; i < 8; i++)
                {
                    // For i from 0 to 7 the strokes sit at forward offsets -0.100 to 0.096, inside
                    // the page's half-depth of 0.13. The first stroke is shorter, at 0.090. The
                    // rest vary with the sine; for example i = 1 on the right page gives 0.135 +
                    // 0.018 * sin(2.6) ≈ 0.144. No stroke exceeds 0.153, which keeps it narrower
                    // than the 0.19 page.
                    float strokeOffset = -0.100f + i * 0.028f;
                    float length = i == 0 ? 0.090f : (0.135f + 0.018f * Mathf.Sin(i * 1.6f + side));
                    // The page is 0.020 thick, so up * 0.011 lifts the strokes just clear of its
                    // top face.
                    Vector3 stroke = pageCenter + up * 0.011f + fwd * strokeOffset - right * 0.018f;
                    inkL.Box(stroke, right, up, fwd, new Vector3(length, 0.0016f, 0.0042f));
                }
            }

            // A ribbon bookmark across the pages, hanging over the far edge.
            ribbonL.Beam(pageC + up * 0.024f - fwd * 0.100f, pageC + up * 0.015f + fwd * 0.180f, 0.020f, 0.003f, up);
            // This beam starts where the first one ends, at fwd 0.18, past the board's far edge at
            // 0.16. It then drops 0.14 below the page plane, so the ribbon hangs over the edge.
            ribbonL.Beam(pageC + up * 0.015f + fwd * 0.180f, pageC - up * 0.140f + fwd * 0.220f, 0.020f, 0.003f, fwd);

            // --- A glowing light on a gold stand at the left corner ---
            Vector3 lightBase = new Vector3(-0.28f, 0.98f, 0.16f);
            goldL.Box(lightBase + Vector3.up * 0.015f, new Vector3(0.08f, 0.025f, 0.08f)); // stand
            // The glow goes into the rune builder, so it shares the rune material and is emitted
            // as part of the runes mesh.
            flameL.Box(lightBase + Vector3.up * 0.070f, new Vector3(0.055f, 0.090f, 0.055f)); // glow

            // --- A quill standing in an inkwell at the right corner ---
            Vector3 inkwell = new Vector3(0.28f, 0.98f, 0.16f);
            inkL.Box(inkwell + Vector3.up * 0.025f, new Vector3(0.05f, 0.045f, 0.05f));
            goldL.Box(inkwell + Vector3.up * 0.048f, new Vector3(0.035f, 0.010f, 0.035f));
            Vector3 quillBase = inkwell + Vector3.up * 0.040f;
            Vector3 quillTip = inkwell + new Vector3(0.06f, 0.18f, 0.06f);
            // The first quarter of the quill, from base toward tip, uses the ink material as the
            // dipped shaft. The remaining three quarters are the feather.
            inkL.Beam(quillBase, quillBase + (quillTip - quillBase) * 0.25f, 0.006f, 0.006f, Vector3.up);
            featherL.Beam(quillBase + (quillTip - quillBase) * 0.25f, quillTip, 0.028f, 0.004f, Vector3.up);

            // The names passed here become the names of the emitted parts, one per builder, each
            // paired with the material made for it above.
            ModelKit.Emit(model, "altar_marble", marbleL, marbleM);
            ModelKit.Emit(model, "altar_gold", goldL, gold);
            ModelKit.Emit(model, "altar_runes", flameL, flame);
            ModelKit.Emit(model, "book_cover", coverL, leather);
            ModelKit.Emit(model, "book_pages", pagesL, pages);
            ModelKit.Emit(model, "book_ink", inkL, ink);
            ModelKit.Emit(model, "quill", featherL, feather);
            ModelKit.Emit(model, "ribbon", ribbonL, ribbon);
        }
    }
}
