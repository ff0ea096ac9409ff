using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace ArcadeDrawers.Visuals
{
    /// <summary>
    /// Renders a prefab's meshes into a sprite for use as its menu icon.
    /// </summary>
    /// <remarks>
    /// The visible mesh renderers of the prefab are copied into a studio
    /// object far above the world, placed on a layer nobody else uses, so a
    /// throwaway camera and light can isolate exactly those pieces. The prefab
    /// itself is never touched. On any failure null is returned and the
    /// caller keeps the previous icon.
    /// </remarks>
    internal static class IconRenderer
    {
        private const int Size = 128;
        private const float FieldOfView = 30f;
        private static readonly Vector3 StudioPosition = new Vector3(0f, 5000f, 0f);

        /// <summary>Returns the icon, or null when it could not be rendered.</summary>
        internal static Sprite Render(GameObject prefab)
        {
            // Dedicated servers have no graphics device and must never touch
            // the camera path.
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return null;
            // Layers 8 to 31 are the user layers; an unnamed one is taken as unused so the studio
            // pieces can be isolated from everything else. If all are named, no icon is made.
            int layer = FreeLayer();
            if (layer < 0) return null;

            GameObject studio = null;
            GameObject camObject = null;
            GameObject lightObject = null;
            RenderTexture target = null;
            Texture2D texture = null;
            // Saved before anything changes so the finally block can restore whichever render
            // target was active, even when rendering throws.
            RenderTexture previous = RenderTexture.active;
            try
            {
                // Clone the pieces under their own object so the studio has its
                // own position and layer, without touching the prefab itself.
                studio = new GameObject("ArcadeDrawers_IconStudio");
                studio.transform.position = StudioPosition;
                // Maps world space into the prefab's own space, so each piece keeps its pose
                // relative to the prefab root wherever the prefab sits.
                Matrix4x4 toStudio = prefab.transform.worldToLocalMatrix;
                foreach (MeshRenderer source in prefab.GetComponentsInChildren<MeshRenderer>(true))
                {
                    MeshFilter mesh = source.GetComponent<MeshFilter>();
                    if (mesh == null || mesh.sharedMesh == null || !source.enabled
                        || IsHidden(source.transform, prefab.transform)
                        // watermask is the transparent occlusion proxy; it has no job in an icon
                        || source.name == "watermask") continue;
                    // Composite of the part's world transform and the inverse root transform.
                    // Column 3 is the translation; rotation and lossyScale are read back from the
                    // same matrix, which loses shear from non-uniform parent scale.
                    Matrix4x4 m = toStudio * source.transform.localToWorldMatrix;
                    GameObject piece = new GameObject(source.name);
                    // Must match the camera and light culling masks, or the piece is never drawn
                    // or lit.
                    piece.layer = layer;
                    piece.transform.SetParent(studio.transform, false);
                    piece.transform.localPosition = m.GetColumn(3);
                    piece.transform.localRotation = m.rotation;
                    piece.transform.localScale = m.lossyScale;
                    piece.AddComponent<MeshFilter>().sharedMesh = mesh.sharedMesh;
                    piece.AddComponent<MeshRenderer>().sharedMaterials = source.sharedMaterials;
                }

                Renderer[] renderers = studio.GetComponentsInChildren<Renderer>();
                // Nothing visible survived the filters, so there are no bounds to frame.
                if (renderers.Length == 0) return null;
                // Starts from the first renderer's bounds rather than a default Bounds, which
                // would always enclose the origin and skew the framing.
                Bounds bounds = renderers[0].bounds;
                foreach (Renderer renderer in renderers.Skip(1)) bounds.Encapsulate(renderer.bounds);

                // MSAA here so the edges of the icon are smoothed.
                target = new RenderTexture(Size, Size, 24, RenderTextureFormat.ARGB32) { antiAliasing = 4 };
                camObject = new GameObject("ArcadeDrawers_IconCamera");
                Camera cam = camObject.AddComponent<Camera>();
                // Disabled so it draws only through the explicit Render call, never during the
                // normal frame loop.
                cam.enabled = false;
                cam.clearFlags = CameraClearFlags.SolidColor;
                // Zero alpha keeps the background transparent, which the pixel count below relies
                // on.
                cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
                cam.cullingMask = 1 << layer;
                cam.fieldOfView = FieldOfView;
                cam.targetTexture = target;
                Vector3 dir = Quaternion.Euler(20f, 205f, 0f) * Vector3.forward;
                // Distance at which a sphere of radius extents.magnitude fits the vertical view: r
                // / sin(fov/2). With radius 1 and a 30 degree field of view that is 1 / sin 15° ≈
                // 3.86.
                float distance = bounds.extents.magnitude / Mathf.Sin(Mathf.Deg2Rad * FieldOfView * 0.5f);
                cam.transform.position = bounds.center - dir * distance;
                cam.transform.rotation = Quaternion.LookRotation(dir);
                // The clip planes leave a margin of two radii around the sphere; near is floored
                // at 0.05 so it stays positive when the object is small.
                cam.nearClipPlane = Mathf.Max(0.05f, distance - bounds.extents.magnitude * 2f);
                cam.farClipPlane = distance + bounds.extents.magnitude * 2f;

                lightObject = new GameObject("ArcadeDrawers_IconLight");
                Light key = lightObject.AddComponent<Light>();
                key.type = LightType.Directional;
                key.intensity = 1.3f;
                // Lights only the studio layer, so the world at the studio's height stays
                // unaffected.
                key.cullingMask = 1 << layer;
                key.transform.rotation = Quaternion.Euler(35f, 160f, 0f);

                cam.Render();
                // ReadPixels copies from the active render target, so the target must be set
                // first.
                RenderTexture.active = target;
                texture = new Texture2D(Size, Size, TextureFormat.ARGB32, false) { name = prefab.name + "_icon" };
                texture.ReadPixels(new Rect(0f, 0f, Size, Size), 0, 0);
                texture.Apply();

                // An empty render must never ship as a blank icon. Only clearly
                // visible pixels count, so faint specks don't pass as a real render.
                if (texture.GetPixels32().Count(p => p.a > 16) <= 327)
                {
                    ArcadeDrawersPlugin.Log.LogWarning(
                        "Icon for '" + prefab.name + "' came out empty: keeping the previous icon.");
                    Object.Destroy(texture);
                    return null;
                }
                return Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f));
            }
            catch (System.Exception ex)
            {
                ArcadeDrawersPlugin.Log.LogWarning(
                    "Icon for '" + prefab.name + "' not rendered: " + ex.Message);
                return null;
            }
            finally
            {
                RenderTexture.active = previous;
                if (target != null)
                {
                    target.Release();
                    // Release frees the GPU memory; DestroyImmediate also removes the object at
                    // once, because this may run outside play-mode frame timing.
                    Object.DestroyImmediate(target);
                }
                if (studio != null) Object.DestroyImmediate(studio);
                if (camObject != null) Object.DestroyImmediate(camObject);
                if (lightObject != null) Object.DestroyImmediate(lightObject);
            }
        }

        private static bool IsHidden(Transform part, Transform root)
        {
            // Stops at the root, so the prefab's own active flag is ignored; only inactive objects
            // between the part and the root hide it.
            for (Transform t = part; t != null && t != root; t = t.parent)
                if (!t.gameObject.activeSelf) return true;
            return false;
        }

        private static int FreeLayer()
        {
            for (int i = 31; i >= 8; i--)
                if (string.IsNullOrEmpty(LayerMask.LayerToName(i))) return i;
            return -1;
        }
    }
}
