using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ArcadeDrawers.Visuals
{
    /// <summary>
    /// Builds the in-world drawer model from the game's own prefabs and materials, plus
    /// hand-built meshes emitted from a MeshBuilder.
    /// </summary>
    internal static class ModelKit
    {
        // Everything the kit creates is tracked so a rebuilt drawer can release it; Unity
        // does not free meshes, materials and textures that are no longer referenced.
        private static readonly List<Object> Created = new List<Object>();

        /// <summary>
        /// Returns the same object so creation and tracking read as one expression; a Track'd
        /// object stays listed until ReleaseCreated, even if it was destroyed elsewhere.
        /// </summary>
        internal static T Track<T>(T obj) where T : Object
        {
            Created.Add(obj);
            return obj;
        }

        /// <summary>
        /// Destroys everything tracked so far and empties the list, so a second call does nothing;
        /// entries already destroyed compare equal to null and are skipped.
        /// </summary>
        internal static void ReleaseCreated()
        {
            foreach (var obj in Created)
            {
                if (obj != null)
                {
                    Object.Destroy(obj);
                }
            }
            Created.Clear();
        }

        /// <summary>
        /// A visual copy of a game prefab, stripped of behaviours, physics, particles, lights
        /// and sound, and of its colliders unless they are kept.
        /// </summary>
        internal static GameObject CopyVisual(ZNetScene scene, string prefabName,
            Transform parent, bool keepColliders)
        {
            var prefab = scene.GetPrefab(prefabName);
            if (prefab == null)
            {
                ArcadeDrawersPlugin.Log.LogWarning($"Prefab '{prefabName}' not found for a drawer model.");
                return null;
            }

            return CopyVisual(prefab, parent, keepColliders);
        }

        internal static GameObject CopyVisual(GameObject prefab, Transform parent, bool keepColliders)
        {
            // Instantiated with worldPositionStays false, so the prefab's local position, rotation
            // and scale carry over under parent unchanged.
            var copy = Object.Instantiate(prefab, parent, false);
            copy.name = prefab.name;

            // Only the new wear level is kept; the worn and broken models are removed.
            var wear = copy.GetComponent<WearNTear>();
            if (wear != null)
            {
                // If m_worn or m_broken is the same object as m_new, it is kept, so the visible
                // model never ends up removed.
                var extraLevels = new[] { wear.m_worn, wear.m_broken };
                foreach (var level in extraLevels)
                {
                    if (level != null && level != wear.m_new)
                    {
                        Object.DestroyImmediate(level);
                    }
                }
            }

            // Behaviours go first, immediately, so no game script on the copy runs Awake-time
            // logic or reacts to the removals that follow; the list is walked in reverse so
            // children go before their parents.
            foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true).Reverse())
            {
                Object.DestroyImmediate(behaviour);
            }

            // Materialised with ToList because the loop destroys components and whole GameObjects
            // while walking.
            foreach (var p in copy.GetComponentsInChildren<Component>(true).Reverse().ToList())
            {
                // A destroyed child's components still appear in the list but compare equal to
                // null, so they are skipped.
                if (p == null || p is Transform)
                {
                    continue;
                }
                // Matched by type name, so the check compiles without referencing the modules that
                // define these types.
                switch (p.GetType().Name)
                {
                    case "ParticleSystem":
                    case "ParticleSystemRenderer":
                        // A particle object is removed whole unless it is the root or also carries
                        // a mesh; in that case the particle component itself stays.
                        if (p.gameObject != copy && p.GetComponent<MeshFilter>() == null)
                        {
                            Object.DestroyImmediate(p.gameObject);
                        }
                        continue;
                    case "Light":
                    case "AudioSource":
                    case "LensFlare":
                        Object.DestroyImmediate(p);
                        continue;
                }
            }

            // Rigidbodies always go, even when colliders are kept, so a kept collider stays static
            // and never simulates.
            foreach (var rb in copy.GetComponentsInChildren<Rigidbody>(true))
            {
                Object.DestroyImmediate(rb);
            }
            if (!keepColliders)
            {
                foreach (var col in copy.GetComponentsInChildren<Collider>(true))
                {
                    Object.DestroyImmediate(col);
                }
            }

            // Snow and wet overlay materials are stripped; a renderer left with none is
            // removed with its GameObject.
            foreach (var renderer in copy.GetComponentsInChildren<Renderer>(true))
            {
                // A renderer below a GameObject dropped earlier in this loop is already gone.
                if (renderer == null)
                {
                    continue;
                }
                var kept = renderer.sharedMaterials
                    .Where(m => m != null && !IsOverlay(m))
                    .ToArray();

                // A renderer whose materials are all overlays or null would draw nothing, so its
                // whole GameObject is dropped, children included; on the root only the renderer goes.
                if (kept.Length == 0)
                {
                    Object.DestroyImmediate(renderer.gameObject != copy ? renderer.gameObject : (Object)renderer);
                }
                else if (kept.Length != renderer.sharedMaterials.Length)
                {
                    // Assigned only when something was filtered out, so an untouched renderer
                    // keeps its original array.
                    renderer.sharedMaterials = kept;
                }
            }

            return copy;
        }

        /// <summary>
        /// Scales a copy to a height, capped so its widest side stays within maxWidth.
        /// Returns the model's bounds in our space, measured from the renderers.
        /// </summary>
        internal static Bounds FitHeight(GameObject visual, Transform space, float height, float maxWidth)
        {
            var bounds = LocalBounds(visual.transform, space);
            // A flat or empty model, under 0.001 units tall, is left unscaled instead of dividing
            // by near zero.
            if (bounds.size.y > 0.001f)
            {
                var scale = height / bounds.size.y;
                // Example: bounds 2 tall and 3 wide, target height 1 and maxWidth 1: scale 0.5
                // gives width 1.5, so scale becomes 0.5 × 1/1.5 ≈ 0.333.
                var width = Mathf.Max(bounds.size.x, bounds.size.z) * scale;
                if (width > maxWidth)
                {
                    scale *= maxWidth / width;
                }
                // Multiplies the existing scale, so calling this twice compounds the scaling.
                visual.transform.localScale *= scale;
            }
            // Measured again after scaling instead of scaling the old box, because the result also
            // picks up the copy's position.
            return LocalBounds(visual.transform, space);
        }

        /// <summary>
        /// The bounds of every renderer under root, expressed in the space's coordinates.
        /// </summary>
        internal static Bounds LocalBounds(Transform root, Transform space)
        {
            var toSpace = space.worldToLocalMatrix;
            // Stays a zero-size box at the origin when no rendered mesh is found; callers cannot
            // tell that apart from a real point-sized model.
            var result = new Bounds();
            var first = true;

            // Only mesh filters that are rendered count.
            foreach (var filter in root.GetComponentsInChildren<MeshFilter>(true))
            {
                if (filter.sharedMesh == null || filter.GetComponent<Renderer>() == null)
                {
                    continue;
                }

                // Combines mesh space to world space to target space, so nested scales and
                // rotations are all applied.
                var matrix = toSpace * filter.transform.localToWorldMatrix;
                var mb = filter.sharedMesh.bounds;
                // All eight corners, so the transformed box is fully enclosed.
                for (var i = 0; i < 8; i++)
                {
                    // Bits 0, 1 and 2 of i choose the minus or plus side on x, y and z, so i = 0
                    // to 7 covers every corner once.
                    var corner = mb.center + Vector3.Scale(mb.extents,
                        new Vector3((i & 1) != 0 ? 1 : -1, (i & 2) != 0 ? 1 : -1, (i & 4) != 0 ? 1 : -1));
                    var p = matrix.MultiplyPoint3x4(corner);
                    if (first)
                    {
                        // Seeded from the first corner and not from new Bounds(), which would
                        // always include the origin.
                        result = new Bounds(p, Vector3.zero);
                        first = false;
                    }
                    else
                    {
                        result.Encapsulate(p);
                    }
                }
            }
            return result;
        }

        // ------------------------------------------------------------------- hand-built parts

        internal static GameObject Emit(Transform parent, string name, MeshBuilder builder, Material material)
        {
            return Emit(parent, name, builder, material, Vector3.zero, Quaternion.identity);
        }

        /// <summary>Builds one submesh object under parent and returns it, or null if empty.</summary>
        internal static GameObject Emit(Transform parent, string name, MeshBuilder builder, Material material,
            Vector3 position, Quaternion rotation)
        {
            // An empty builder creates no object and no mesh, so callers must accept a null
            // return.
            if (builder.IsEmpty)
            {
                return null;
            }

            // The mesh is tracked because an emitted mesh is never freed by destroying the
            // GameObject that uses it.
            var mesh = Track(builder.Build(name));
            var go = new GameObject(name);
            // Takes the parent's layer so raycasts and culling treat the part like the rest of the
            // model.
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.transform.localRotation = rotation;

            var filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;

            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            return go;
        }

        internal static void AddBoxCollider(Transform parent, Vector3 center, Vector3 size, Quaternion rotation)
        {
            // Each collider gets its own child so it can rotate apart from the parent; these
            // objects are not tracked and go away with their parent.
            var go = new GameObject("model_collider");
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = center;
            go.transform.localRotation = rotation;
            var col = go.AddComponent<BoxCollider>();
            col.size = size;
        }

        // ------------------------------------------------------------------------ materials

        /// <summary>
        /// The dark wood of the game's beams and poles, falling back to plain wood beams.
        /// </summary>
        internal static Material DarkWood(ZNetScene scene)
        {
            return FindMaterial(scene, "darkwood_beam", "darkwood_pole", "wood_beam");
        }

        internal static Material Metal(Material template, string name)
        {
            return Metal(template, name, new Color(0.32f, 0.32f, 0.34f), 0.75f, 0.45f);
        }

        /// <summary>
        /// A metal material cloned from a game material, tinted and given metallic and
        /// gloss values where the shader has them.
        /// </summary>
        internal static Material Metal(Material template, string name, Color color,
            float metallic, float gloss)
        {
            // Cloning keeps the game's shader and textures while leaving the shared original
            // untouched.
            var material = Track(new Material(template) { name = name });
            SetColorIfPresent(material, "_Color", color);
            SetFloatIfPresent(material, "_Metallic", metallic);
            SetFloatIfPresent(material, "_Glossiness", gloss);
            return material;
        }

        /// <summary>
        /// A painted material that also emits its tint, for parts that glow.
        /// </summary>
        internal static Material Glow(Material template, string name, Color color, float intensity)
        {
            var material = Painted(template, name, color);
            if (material.HasProperty("_EmissionColor"))
            {
                material.EnableKeyword("_EMISSION");
                // Marked realtime emissive so the glow can feed realtime global illumination and
                // not only the material's own colour.
                material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                material.SetColor("_EmissionColor", color * intensity);
                if (material.HasProperty("_EmissionMap"))
                {
                    // A white emission map makes the emission colour show evenly instead of being
                    // masked by some existing texture.
                    material.SetTexture("_EmissionMap", Texture2D.whiteTexture);
                }
            }
            return material;
        }

        /// <summary>
        /// A cloned material tinted by its albedo colour only, so the shared game material
        /// stays untouched.
        /// </summary>
        internal static Material Tinted(Material template, string name, Color color)
        {
            var material = Track(new Material(template) { name = name });
            SetColorIfPresent(material, "_Color", color);
            return material;
        }

        /// <summary>
        /// A cloned material given a flat tint: its main texture is replaced with white and
        /// its normal map removed.
        /// </summary>
        internal static Material Painted(Material template, string name, Color color)
        {
            var material = Track(new Material(template) { name = name });
            SetColorIfPresent(material, "_Color", color);
            if (material.HasProperty("_MainTex"))
            {
                // White times _Color gives a flat colour; a null _MainTex would render black on
                // many shaders.
                material.SetTexture("_MainTex", Texture2D.whiteTexture);
            }
            if (material.HasProperty("_BumpMap"))
            {
                // Without a normal map the surface reads as smooth paint, with no carved wood or
                // stone grain showing through.
                material.SetTexture("_BumpMap", null);
            }
            return material;
        }

        /// <summary>
        /// The first material in the given prefabs that is neither snow nor wetness,
        /// preferring ones that use the Custom/Piece shader.
        /// </summary>
        internal static Material FindMaterial(ZNetScene scene, params string[] prefabs)
        {
            // First pass: building-piece shader only; second pass: any.
            var preferPiecesOnly = new[] { true, false };
            foreach (var matchPieceShader in preferPiecesOnly)
            {
                foreach (var name in prefabs)
                {
                    // Prefabs are searched in the order given within each pass, so earlier names win.
                    var prefab = scene.GetPrefab(name);
                    if (prefab == null)
                    {
                        continue;
                    }
                    foreach (var renderer in prefab.GetComponentsInChildren<MeshRenderer>(true))
                    {
                        foreach (var material in renderer.sharedMaterials)
                        {
                            if (material == null || IsOverlay(material))
                            {
                                continue;
                            }
                            // Null-conditional: a material with no shader never passes the first pass.
                            if (matchPieceShader && material.shader?.name != "Custom/Piece")
                            {
                                continue;
                            }
                            // This returns the shared game material itself, not a copy; change it only
                            // through Metal, Tinted, Painted or Glow.
                            return material;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The first material whose name contains namePart, searching prefabs in the order
        /// given and preferring names without "alpha". Its main texture is set to repeat.
        /// </summary>
        internal static Material FindMaterialNamed(ZNetScene scene, string namePart, params string[] prefabs)
        {
            var preferPlain = new[] { true, false };
            foreach (var plainOnly in preferPlain)
            {
                foreach (var name in prefabs)
                {
                    var prefab = scene.GetPrefab(name);
                    if (prefab == null)
                    {
                        continue;
                    }
                    foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
                    {
                        foreach (var material in renderer.sharedMaterials)
                        {
                            if (material == null || IsOverlay(material))
                            {
                                continue;
                            }
                            // The match ignores case, so "Wood" also matches "wood".
                            if (material.name.IndexOf(namePart, System.StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                continue;
                            }
                            if (plainOnly && material.name.IndexOf("alpha", System.StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                continue;
                            }
                            if (material.HasProperty("_MainTex") && material.mainTexture != null)
                            {
                                // This changes the shared texture for every game object that uses
                                // it, not only the drawer.
                                material.mainTexture.wrapMode = TextureWrapMode.Repeat;
                            }
                            return material;
                        }
                    }
                }
            }
            ArcadeDrawersPlugin.Log.LogWarning(
                $"No '{namePart}' material found in {string.Join(", ", prefabs)}.");
            return null;
        }

        private static bool IsOverlay(Material material)
        {
            var name = material.name.ToLowerInvariant();
            var shader = material.shader != null ? material.shader.name.ToLowerInvariant() : string.Empty;
            // Snow is recognised by material or shader name, wetness by material name only.
            return name.Contains("snow") || shader.Contains("snow")
                   || name.Contains("wet");
        }

        private static void SetColorIfPresent(Material material, string property, Color value)
        {
            if (material.HasProperty(property))
            {
                material.SetColor(property, value);
            }
        }

        private static void SetFloatIfPresent(Material material, string property, float value)
        {
            if (material.HasProperty(property))
            {
                material.SetFloat(property, value);
            }
        }
    }
}
