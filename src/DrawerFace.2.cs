using System;
using System.Linq;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;

namespace ArcadeDrawers;

/// <summary>The picture + label + count in a drawer compartment. Built once per drawer
/// compartment; updated incrementally afterwards.</summary>
internal sealed class DrawerFace
{
    private static Sprite _white;
    private static Material _outlined;
    private static TMP_FontAsset _outlinedFor;
    private static bool _loggedError;

    private GameObject _root;
    private SpriteRenderer _icon;
    private TextMeshPro _count;
    private SpriteRenderer _label;
    private SpriteRenderer _barBack;
    private SpriteRenderer _barFill;
    private float _iconSize;
    private float _barWidth;
    private float _barHeight;

    private static Sprite White
    {
        get
        {
            if (_white == null)
            {
                // A 4x4 white texture tinted per renderer; pivot at the left-middle so scaling x
                // grows the bar rightward from its left edge, which is why bars are placed at half
                // their width.
                var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                tex.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
                tex.Apply();
                // 4 pixels per unit makes the sprite exactly 1x1 unit, so localScale equals the
                // world size in parent units.
                _white = Sprite.Create(tex, new Rect(0f, 0f, 4f, 4f), new Vector2(0f, 0.5f), 4f);
            }
            return _white;
        }
    }

    private static Material Outlined(TMP_FontAsset font)
    {
        if (font == null || font.material == null) return null;
        // One outlined material is cached per font; a different font rebuilds it, replacing the
        // previous one.
        if (_outlined == null || _outlinedFor != font)
        {
            _outlinedFor = font;
            _outlined = new Material(font.material) { name = "arcade_count_outlined" };
            _outlined.EnableKeyword(ShaderUtilities.Keyword_Outline);
            // Properties are set only if the font's shader has them, so shaders without outline
            // support do not throw.
            SetIfPresent(_outlined, ShaderUtilities.ID_OutlineWidth, 0.28f);
            SetIfPresent(_outlined, ShaderUtilities.ID_FaceDilate, 0.15f);
            if (_outlined.HasProperty(ShaderUtilities.ID_OutlineColor))
                _outlined.SetColor(ShaderUtilities.ID_OutlineColor, new Color(0.05f, 0.03f, 0.02f, 1f));
        }
        return _outlined;
    }

    private static void SetIfPresent(Material material, int property, float value)
    {
        if (material.HasProperty(property)) material.SetFloat(property, value);
    }

    internal static DrawerFace Create(Transform anchor, Vector2 cell, float scale)
    {
        var face = new DrawerFace();
        int layer = anchor.gameObject.layer;
        face._root = new GameObject("front") { layer = layer };
        face._root.transform.SetParent(anchor, false);
        var root = face._root.transform;
        Quaternion facing = Quaternion.Euler(0f, 180f, 0f); // toward the front panel, local -z

        // The front distance is divided by the world scale the anchor chain will multiply in.
        float w = cell.x, h = cell.y;
        // Distance is configured in hundredths; e.g. 2 with scale 0.5 gives 0.02 / 0.5 = 0.04
        // local units. Scale is floored at 0.1 to avoid dividing by zero.
        float s = ModConfig.FrontDistance.Value / 100f / Mathf.Max(scale, 0.1f);
        // Label and bar background sit behind the plate, count and bar fill in front of it; iconZ
        // never drops below 0.002.
        float iconZ = Mathf.Max(0.002f, s - 0.004f), plateZ = s, overlayZ = s + 0.002f;

        // Picture
        face._iconSize = Mathf.Min(w, h) * ModConfig.PictureSize.Value;
        var iconGo = Child(root, "icon", layer, new Vector3(0f, h * ModConfig.PictureY.Value, plateZ), facing);
        face._icon = iconGo.AddComponent<SpriteRenderer>();
        face._icon.sortingOrder = 1;
        float bright = ModConfig.PictureBrightness.Value;
        face._icon.color = new Color(bright, bright, bright, 1f);
        face._icon.enabled = false;

        // Label background
        float pw = w * ModConfig.LabelWidth.Value, ph = h * ModConfig.LabelHeight.Value, lz = h * ModConfig.LabelY.Value;
        face._label = Rect(root, "label", layer, new Vector3(pw * 0.5f, lz, iconZ), facing,
            new Color(0.06f, 0.045f, 0.035f, ModConfig.LabelOpacity.Value), 0);
        face._label.transform.localScale = new Vector3(pw, ph, 1f);
        face._label.enabled = false;

        // Count, sitting on the plate. Inactive while the font is assigned.
        var countGo = Child(root, "count", layer, new Vector3(0f, lz, overlayZ), facing);
        // The object stays inactive while the TextMeshPro is added and its font set, then is
        // activated.
        countGo.SetActive(false);
        var count = countGo.AddComponent<TextMeshPro>();
        var fonts = Fonts.Numbers;
        if (fonts != null) count.font = fonts;
        countGo.SetActive(true);
        if (fonts != null)
        {
            // The outlined material is only applied when a font was found; otherwise the default
            // material stays.
            var mat = Outlined(fonts);
            if (mat != null) count.fontSharedMaterial = mat;
        }
        count.rectTransform.sizeDelta = new Vector2(pw * 0.92f, ph * ModConfig.NumberSize.Value);
        count.enableAutoSizing = true;
        count.fontSizeMin = 0.05f;
        count.fontSizeMax = 6f;
        count.alignment = TextAlignmentOptions.Center;
        count.fontStyle = FontStyles.Bold;
        count.color = Palette.CountText;
        count.textWrappingMode = TextWrappingModes.NoWrap;
        count.text = string.Empty;
        count.renderer.sortingOrder = 3;
        face._count = count;

        // Stock bar along the bottom edge
        face._barWidth = pw;
        // Bar height is floored at 0.008 so a tiny cell still shows a visible bar.
        face._barHeight = Mathf.Max(0.008f, h * ModConfig.BarHeight.Value);
        float barZ = h * ModConfig.BarY.Value;
        face._barBack = Rect(root, "bar_back", layer, new Vector3(face._barWidth * 0.5f, barZ, iconZ), facing, Palette.BarBack, 1);
        face._barBack.transform.localScale = new Vector3(face._barWidth, face._barHeight, 1f);
        // The fill reuses the background's centre; its width is set per update in Show, starting
        // unscaled.
        face._barFill = Rect(root, "bar_fill", layer, new Vector3(face._barWidth * 0.5f, barZ, overlayZ), facing, Palette.BarFill, 2);
        face._barBack.enabled = false;
        face._barFill.enabled = false;
        return face;
    }

    /// <summary>
    /// Destroying the root removes every child renderer; calling twice is harmless because the root
    /// is cleared.
    /// </summary>
    internal void Destroy()
    {
        if (_root != null) UnityEngine.Object.Destroy(_root);
        _root = null;
    }

    /// <summary>Show a drawer compartment: its drop (null = hidden), its count and its
    /// stock fill against the compartment's capacity.</summary>
    internal void Show(ItemDrop drop, int count, int capacity)
    {
        try
        {
            if (drop == null)
            {
                _icon.enabled = false;
                _label.enabled = false;
                _count.text = string.Empty;
                _barBack.enabled = false;
                _barFill.enabled = false;
                return;
            }

            var sprite = drop.m_itemData.GetIcon();
            // Rescale only when the sprite changes; the largest sprite side is fitted to
            // _iconSize, with 1 used for a missing sprite.
            if (_icon.sprite != sprite)
            {
                _icon.sprite = sprite;
                float s = sprite != null ? Mathf.Max(sprite.bounds.size.x, sprite.bounds.size.y) : 1f;
                _icon.transform.localScale = Vector3.one * (_iconSize / Mathf.Max(s, 0.0001f));
            }
            float b = ModConfig.PictureBrightness.Value;
            // An empty compartment that still has a type keeps the picture at 35% opacity.
            _icon.color = count > 0 ? new Color(b, b, b, 1f) : new Color(b, b, b, 0.35f);
            _icon.enabled = sprite != null;

            _label.enabled = ModConfig.LabelOpacity.Value > 0f;
            _count.text = ItemInfo.ShortCount(count);

            bool bar = ModConfig.ShowBar.Value;
            // Capacity 0 or less gives an empty bar; e.g. 30 of 40 gives 0.75 and a fill 0.75 of
            // the bar width.
            float fraction = capacity > 0 ? Mathf.Clamp01(count / (float)capacity) : 0f;
            _barBack.enabled = bar;
            _barFill.enabled = bar && fraction > 0f;
            // A full compartment switches to the full colour.
            _barFill.color = fraction >= 1f ? Palette.BarFull : Palette.BarFill;
            _barFill.transform.localScale = new Vector3(_barWidth * fraction, _barHeight, 1f);
        }
        catch (Exception ex)
        {
            // Only the first failure across all faces is logged, so a broken item does not flood
            // the log every update.
            if (_loggedError) return;
            _loggedError = true;
            ArcadeDrawersPlugin.Log.LogError($"Drawer front for '{(drop != null ? drop.name : "?")}' x{count} failed: {ex}");
        }
    }

    private static GameObject Child(Transform parent, string name, int layer, Vector3 position, Quaternion rotation)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        go.transform.localRotation = rotation;
        return go;
    }

    private static SpriteRenderer Rect(Transform parent, string name, int layer, Vector3 position, Quaternion rotation, Color color, int order)
    {
        var r = Child(parent, name, layer, position, rotation).AddComponent<SpriteRenderer>();
        r.sprite = White;
        r.color = color;
        r.sortingOrder = order;
        return r;
    }
}
