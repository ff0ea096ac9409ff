/*
 * Builds a world-space drawer front under an anchor and updates it from an item, count and
 * capacity. Create adds a "front" root with child sprites for icon, label plate and bar, plus a
 * TextMeshPro count, sizes them from the cell and config values, and leaves the sprites hidden.
 * Show then picks the sprite, alpha, text and bar length, and Destroy removes the whole root. The
 * white sprite, the outlined material and the error-logged flag are static, so every face shares
 * them.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ArcadeDrawers;

/// <summary>
/// Front of a drawer, drawn in world space onto the closed door: the item
/// icon, a dark label plate with the outlined count, and a fill bar.
/// A drawer without an item shows nothing.
/// </summary>
internal sealed class DrawerFace
{
    private static Sprite _white;
    private static Material _outlined;
    /// <summary>
    /// Font that _outlined was built from; asking for another font rebuilds and replaces the single
    /// cached material.
    /// </summary>
    private static TMP_FontAsset _outlinedFor;
    /// <summary>
    /// Shared by all faces, so after the first logged failure later ones are silent.
    /// </summary>
    private static bool _loggedError;

    private GameObject _root;
    private SpriteRenderer _icon;
    private TextMeshPro _count;
    private SpriteRenderer _label;
    private SpriteRenderer _barBack;
    private SpriteRenderer _barFill;
    /// <summary>
    /// Target edge length for the icon; Show divides it by the sprite's own size to get the scale.
    /// </summary>
    private float _iconSize;
    /// <summary>
    /// Full bar length; the fill's x scale is this times the filled fraction.
    /// </summary>
    private float _barWidth;
    private float _barHeight;

    private static Sprite White
    {
        get
        {
            if (_white != null) return _white;
            var texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            texture.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
            texture.Apply();
            // 4 pixels at 4 pixels per unit makes a 1x1 unit sprite, so localScale equals size.
            // The pivot sits at the middle of the left edge. With the 180° turn, a rect placed at
            // x = width/2 reaches back to -width/2 and is centred, and a shorter fill grows from
            // that same edge.
            _white = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0f, 0.5f), 4f);
            return _white;
        }
    }

    /// <summary>The number font with a clean outline.</summary>
    private static Material Outlined(TMP_FontAsset font)
    {
        // Returns null with no usable material; the caller then keeps the text's default material.
        if (font == null || font.material == null) return null;
        if (_outlined == null || _outlinedFor != font)
        {
            _outlinedFor = font;
            // A copy, so the outline settings do not change other text drawn with this font.
            _outlined = new Material(font.material) { name = "arcade_count_outlined" };
            _outlined.EnableKeyword(ShaderUtilities.Keyword_Outline);
            SetIfPresent(_outlined, ShaderUtilities.ID_OutlineWidth, 0.28f);
            SetIfPresent(_outlined, ShaderUtilities.ID_FaceDilate, 0.15f);
            if (_outlined.HasProperty(ShaderUtilities.ID_OutlineColor))
                _outlined.SetColor(ShaderUtilities.ID_OutlineColor,
                    new Color(0.05f, 0.03f, 0.02f, 1f));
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
        // The door's front points local-minus-z.
        Quaternion turn = Quaternion.Euler(0, 180, 0);

        float width = cell.x, height = cell.y;
        // FrontDistance is in hundredths and is divided by the anchor scale (at least 0.1) to keep
        // the world distance constant: 5 at scale 0.5 gives 0.1 local units.
        float offset = ModConfig.FrontDistance.Value / 100f / Mathf.Max(scale, 0.1f);
        // Depth layers: plates sit 0.004 behind the icon (at least 0.002 from the door), and the
        // count and fill sit 0.002 ahead. With offset 0.1 that is 0.096, 0.1 and 0.102.
        float back = Mathf.Max(0.002f, offset - 0.004f);
        float front = offset;
        float top = offset + 0.002f;

        // The item icon
        face._iconSize = Mathf.Min(width, height) * ModConfig.PictureSize.Value;
        face._icon = Child(root, "icon", layer, new Vector3(0f, height * ModConfig.PictureY.Value, front), turn)
            .AddComponent<SpriteRenderer>();
        face._icon.sortingOrder = 1;
        float light = ModConfig.PictureBrightness.Value;
        face._icon.color = new Color(light, light, light, 1f);
        face._icon.enabled = false;

        // The dark label plate behind the count
        float labelWidth = width * ModConfig.LabelWidth.Value;
        float labelHeight = height * ModConfig.LabelHeight.Value;
        float labelY = height * ModConfig.LabelY.Value;
        face._label = Rect(root, "label", layer, new Vector3(labelWidth * 0.5f, labelY, back), turn,
            new Color(0.06f, 0.045f, 0.035f, ModConfig.LabelOpacity.Value), 0);
        face._label.transform.localScale = new Vector3(labelWidth, labelHeight, 1f);
        face._label.enabled = false;

        // The count, outlined, on top of the label
        GameObject countObject = Child(root, "count", layer, new Vector3(0f, labelY, top), turn);
        // The object stays inactive while the TextMeshPro is added and given its font, and is only
        // then switched on.
        countObject.SetActive(false);
        TextMeshPro countText = countObject.AddComponent<TextMeshPro>();
        TMP_FontAsset font = Fonts.Numbers;
        if (font != null) countText.font = font;
        countObject.SetActive(true);
        if (font != null)
        {
            Material shared = Outlined(font);
            if (shared != null) countText.fontSharedMaterial = shared;
        }
        countText.rectTransform.sizeDelta = new Vector2(labelWidth * 0.92f,
            labelHeight * ModConfig.NumberSize.Value);
        // Auto-sizing fits the text between 0.05 and 6 into a box of 92% of the label width by
        // NumberSize of the label height.
        countText.enableAutoSizing = true;
        countText.fontSizeMin = 0.05f;
        countText.fontSizeMax = 6f;
        countText.alignment = TextAlignmentOptions.Center;
        countText.fontStyle = FontStyles.Bold;
        countText.color = Palette.CountText;
        countText.textWrappingMode = TextWrappingModes.NoWrap;
        countText.text = string.Empty;
        // Sorting orders run label 0, icon and bar back 1, fill 2, count 3.
        countText.renderer.sortingOrder = 3;
        face._count = countText;

        // The fill bar
        face._barWidth = labelWidth;
        // Kept at least 0.008 so a tiny BarHeight still leaves a visible bar.
        face._barHeight = Mathf.Max(0.008f, height * ModConfig.BarHeight.Value);
        float barY = height * ModConfig.BarY.Value;
        face._barBack = Rect(root, "bar_back", layer, new Vector3(face._barWidth * 0.5f, barY, back),
            turn, Palette.BarBack, 1);
        face._barBack.transform.localScale = new Vector3(face._barWidth, face._barHeight, 1f);
        face._barFill = Rect(root, "bar_fill", layer, new Vector3(face._barWidth * 0.5f, barY, top),
            turn, Palette.BarFill, 2);
        face._barBack.enabled = false;
        face._barFill.enabled = false;
        return face;
    }

    internal void Destroy()
    {
        // Destroying the root also removes all child renderers. Nulling it makes a second call do
        // nothing.
        if (_root != null) UnityEngine.Object.Destroy(_root);
        _root = null;
    }

    /// <summary>Updates the front of one drawer. A null item hides everything;
    /// otherwise the icon (dimmed when empty), label, count and bar are shown.</summary>
    internal void Show(ItemDrop drop, int count, int capacity)
    {
        // Any failure leaves the face as it was. Only the first failure across all faces is
        // logged.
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
            // Different items have different art: rescale so every drawer's
            // item shows the SAME size - the size is tied to the door, not to
            // how big each icon happens to be.
            Sprite icon = drop.m_itemData.GetIcon();
            // Scale is recomputed only when the sprite changes. With an icon size of 0.6 and a
            // sprite 1.2 units on its larger side, the scale is 0.5. A null sprite uses 1 and is
            // hidden below.
            if (_icon.sprite != icon)
            {
                _icon.sprite = icon;
                float native = icon != null
                    ? Mathf.Max(icon.bounds.size.x, icon.bounds.size.y) : 1f;
                _icon.transform.localScale = Vector3.one * (_iconSize / Mathf.Max(native, 0.0001f));
            }
            float bright = ModConfig.PictureBrightness.Value;
            // A count of zero or less dims the icon to 35% alpha.
            _icon.color = count > 0
                ? new Color(bright, bright, bright, 1f)
                : new Color(bright, bright, bright, 0.35f);
            _icon.enabled = icon != null;

            // An opacity of 0 hides the plate, but the count text still shows.
            _label.enabled = ModConfig.LabelOpacity.Value > 0f;
            _count.text = ItemInfo.ShortCount(count);

            bool showBar = ModConfig.ShowBar.Value;
            // With capacity 0 the fraction is 0. Count 30 of 120 gives 0.25 of the bar length.
            // Counts above capacity clamp to 1 and switch to the full colour.
            float fraction = capacity > 0 ? Mathf.Clamp01((float)count / capacity) : 0f;
            _barBack.enabled = showBar;
            // The back can show alone; the fill is hidden when nothing is stored.
            _barFill.enabled = showBar && fraction > 0f;
            _barFill.color = fraction >= 1f ? Palette.BarFull : Palette.BarFill;
            _barFill.transform.localScale = new Vector3(_barWidth * fraction, _barHeight, 1f);
        }
        catch (Exception ex)
        {
            if (!_loggedError)
            {
                _loggedError = true;
                ArcadeDrawersPlugin.Log.LogError($"Drawer front for '{(drop != null ? drop.name : "?")}' x{count}"
                                                + $" failed: {ex}");
            }
        }
    }

    /// <summary>
    /// Parents without keeping the world pose, so position and rotation are local to the front
    /// root.
    /// </summary>
    private static GameObject Child(Transform parent, string name, int layer, Vector3 position,
        Quaternion rotation)
    {
        var go = new GameObject(name);
        go.layer = layer;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        go.transform.localRotation = rotation;
        return go;
    }

    /// <summary>
    /// A coloured plate built from the shared white sprite; its size comes from localScale, which
    /// the callers set.
    /// </summary>
    private static SpriteRenderer Rect(Transform parent, string name, int layer, Vector3 position,
        Quaternion rotation, Color color, int order)
    {
        var renderer = Child(parent, name, layer, position, rotation).AddComponent<SpriteRenderer>();
        renderer.sprite = White;
        renderer.color = color;
        renderer.sortingOrder = order;
        return renderer;
    }
}
