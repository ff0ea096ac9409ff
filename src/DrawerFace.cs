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
            // The sprite is 4x4 pixels at 4 pixels per unit, so it is exactly 1x1 unit. Its
            // localScale is therefore its size in local units, and it is shared by every plate and
            // bar.
            if (_white != null) return _white;
            var Texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            Texture.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
            Texture.Apply();
            // The pivot (0, 0.5) sits on the left edge at mid height. A bar scaled in x grows from
            // that fixed edge, so scale 0.5 fills half the bar and never moves its start.
            _white = Sprite.Create(Texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0f, 0.5f), 4f);
            return _white;
        }
    }

    /// <summary>The number font with a clean outline.</summary>
    private static Material Outlined(TMP_FontAsset Font)
    {
        if (Font == null || Font.material == null) return null;
        // One outlined material is cached for all drawer counts. It is rebuilt only when a
        // different font asset is passed in.
        if (_outlined == null || _outlinedFor != Font)
        {
            _outlinedFor = Font;
            _outlined = new Material(Font.material) { name = "arcade_count_outlined" };
            _outlined.EnableKeyword(ShaderUtilities.Keyword_Outline);
            // The properties are set only when present, because a font's shader may lack an
            // outline or dilate property.
            SetIfPresent(_outlined, ShaderUtilities.ID_OutlineWidth, 0.28f);
            SetIfPresent(_outlined, ShaderUtilities.ID_FaceDilate, 0.15f);
            if (_outlined.HasProperty(ShaderUtilities.ID_OutlineColor))
                _outlined.SetColor(ShaderUtilities.ID_OutlineColor,
                    new Color(0.05f, 0.03f, 0.02f, 1f));
        }
        return _outlined;
    }

    private static void SetIfPresent(Material Material, int Property, float Value)
    {
        if (Material.HasProperty(Property)) Material.SetFloat(Property, Value);
    }

    internal static DrawerFace Create(Transform Anchor, Vector2 Cell, float Scale)
    {
        var F = new DrawerFace();
        int Layer = Anchor.gameObject.layer;
        F._root = new GameObject("front") { layer = Layer };
        F._root.transform.SetParent(Anchor, false);

        var T = F._root.transform;
        // The door's front points local-minus-z.
        Quaternion Turn = Quaternion.Euler(0, 180, 0);

        float W = Cell.x, H = Cell.y;
        // The config value is divided by 100 and by the drawer's scale, so the offset stays the
        // same in world space. For example, 2 at scale 0.5 gives 0.02 / 0.5 = 0.04 local. Scale is
        // floored at 0.1 so it never divides by zero.
        float Off = ModConfig.FrontDistance.Value / 100f / Mathf.Max(Scale, 0.1f);
        // There are three depth layers. Label and bar back sit at Back (4 mm behind Front, but at
        // least 0.002). Icon sits at Front. Count and bar fill sit at Top (2 mm ahead). Together
        // with the sorting orders, this keeps the layers from flickering into each other.
        float Back = Mathf.Max(0.002f, Off - 0.004f);
        float Front = Off;
        float Top = Off + 0.002f;

        // The item icon
        F._iconSize = Mathf.Min(W, H) * ModConfig.PictureSize.Value;
        F._icon = Child(T, "icon", Layer, new Vector3(0f, H * ModConfig.PictureY.Value, Front), Turn)
            .AddComponent<SpriteRenderer>();
        F._icon.sortingOrder = 1;
        float Light = ModConfig.PictureBrightness.Value;
        F._icon.color = new Color(Light, Light, Light, 1f);
        F._icon.enabled = false;

        // The dark label plate behind the count
        float LabelWidth = W * ModConfig.LabelWidth.Value;
        float LabelHeight = H * ModConfig.LabelHeight.Value;
        float LabelY = H * ModConfig.LabelY.Value;
        // The x position is half the width because the sprite's pivot is its left edge. After the
        // 180-degree turn, the plate spans -W/2 to +W/2, centred on the door.
        F._label = Rect(T, "label", Layer, new Vector3(LabelWidth * 0.5f, LabelY, Back), Turn,
            new Color(0.06f, 0.045f, 0.035f, ModConfig.LabelOpacity.Value), 0);
        F._label.transform.localScale = new Vector3(LabelWidth, LabelHeight, 1f);
        F._label.enabled = false;

        // The count, outlined, on top of the label
        GameObject CountObject = Child(T, "count", Layer, new Vector3(0f, LabelY, Top), Turn);
        // The font is assigned while the object is inactive. The text component's activation then
        // runs with this font rather than a default one.
        CountObject.SetActive(false);
        TextMeshPro CountText = CountObject.AddComponent<TextMeshPro>();
        TMP_FontAsset Font = Fonts.Numbers;
        if (Font != null) CountText.font = Font;
        CountObject.SetActive(true);
        if (Font != null)
        {
            Material Shared = Outlined(Font);
            // A shared material means every count draws with the one cached outline material
            // instead of a per-text copy.
            if (Shared != null) CountText.fontSharedMaterial = Shared;
        }
        // The text box is 92% of the label width, to leave a margin. Auto sizing shrinks long
        // counts to fit, down to 0.05.
        CountText.rectTransform.sizeDelta = new Vector2(LabelWidth * 0.92f,
            LabelHeight * ModConfig.NumberSize.Value);
        CountText.enableAutoSizing = true;
        CountText.fontSizeMin = 0.05f;
        CountText.fontSizeMax = 6f;
        CountText.alignment = TextAlignmentOptions.Center;
        CountText.fontStyle = FontStyles.Bold;
        CountText.color = Palette.CountText;
        CountText.textWrappingMode = TextWrappingModes.NoWrap;
        CountText.text = string.Empty;
        // Draw order from back to front: label 0, icon and bar back 1, bar fill 2, count 3.
        CountText.renderer.sortingOrder = 3;
        F._count = CountText;

        // The fill bar
        F._barWidth = LabelWidth;
        // The height is floored at 0.008 so the bar stays visible at small BarHeight values.
        F._barHeight = Mathf.Max(0.008f, H * ModConfig.BarHeight.Value);
        float BarY = H * ModConfig.BarY.Value;
        F._barBack = Rect(T, "bar_back", Layer, new Vector3(F._barWidth * 0.5f, BarY, Back),
            Turn, Palette.BarBack, 1);
        F._barBack.transform.localScale = new Vector3(F._barWidth, F._barHeight, 1f);
        F._barFill = Rect(T, "bar_fill", Layer, new Vector3(F._barWidth * 0.5f, BarY, Top),
            Turn, Palette.BarFill, 2);
        // Everything starts hidden until Show receives an item.
        F._barBack.enabled = false;
        F._barFill.enabled = false;
        return F;
    }

    internal void Destroy()
    {
        // Destroying the root also removes every child renderer and the count text.
        if (_root != null) UnityEngine.Object.Destroy(_root);
        _root = null;
    }

    /// <summary>Updates the front of one drawer. A null item hides everything;
    /// otherwise the icon (dimmed when empty), label, count and bar are shown.</summary>
    internal void Show(ItemDrop Drop, int Count, int Capacity)
    {
        // The static flag means a failure is logged only once for all drawer fronts together.
        // Later failures are silent.
        try
        {
            if (Drop == null)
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
            Sprite Icon = Drop.m_itemData.GetIcon();
            // The icon is rescaled only when the sprite changes. For example, an icon size of 0.5
            // and sprite bounds of 1.28 give a scale of 0.5 / 1.28 ≈ 0.39.
            if (_icon.sprite != Icon)
            {
                _icon.sprite = Icon;
                // A missing icon counts as size 1. The floor of 0.0001 avoids dividing by zero on
                // a degenerate sprite.
                float Native = Icon != null
                    ? Mathf.Max(Icon.bounds.size.x, Icon.bounds.size.y) : 1f;
                _icon.transform.localScale = Vector3.one * (_iconSize / Mathf.Max(Native, 0.0001f));
            }
            float Bright = ModConfig.PictureBrightness.Value;
            // An empty drawer keeps its item's icon at 35% alpha.
            _icon.color = Count > 0
                ? new Color(Bright, Bright, Bright, 1f)
                : new Color(Bright, Bright, Bright, 0.35f);
            _icon.enabled = Icon != null;

            // An opacity of 0 hides the plate entirely.
            _label.enabled = ModConfig.LabelOpacity.Value > 0f;
            _count.text = ItemInfo.ShortCount(Count);

            bool ShowBar = ModConfig.ShowBar.Value;
            // Capacity 0 gives an empty bar. For example, 750 / 1000 gives 0.75, so the fill is
            // 0.75 of the bar width. Counts above capacity clamp to 1 and use the full colour.
            float Fraction = Capacity > 0 ? Mathf.Clamp01((float)Count / Capacity) : 0f;
            _barBack.enabled = ShowBar;
            // At 0 the fill would be zero width, so it is simply disabled.
            _barFill.enabled = ShowBar && Fraction > 0f;
            _barFill.color = Fraction >= 1f ? Palette.BarFull : Palette.BarFill;
            _barFill.transform.localScale = new Vector3(_barWidth * Fraction, _barHeight, 1f);
        }
        catch (Exception Ex)
        {
            if (!_loggedError)
            {
                _loggedError = true;
                ArcadeDrawersPlugin.Log.LogError($"Drawer front for '{(Drop != null ? Drop.name : "?")}' x{Count}"
                                                + $" failed: {Ex}");
            }
        }
    }

    private static GameObject Child(Transform Parent, string Name, int Layer, Vector3 Position,
        Quaternion Rotation)
    {
        var Object = new GameObject(Name);
        Object.layer = Layer;
        Object.transform.SetParent(Parent, false);
        Object.transform.localPosition = Position;
        Object.transform.localRotation = Rotation;
        return Object;
    }

    private static SpriteRenderer Rect(Transform Parent, string Name, int Layer, Vector3 Position,
        Quaternion Rotation, Color Color, int Order)
    {
        var Renderer = Child(Parent, Name, Layer, Position, Rotation).AddComponent<SpriteRenderer>();
        Renderer.sprite = White;
        Renderer.color = Color;
        Renderer.sortingOrder = Order;
        return Renderer;
    }
}
