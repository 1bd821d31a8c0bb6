using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// The UI's builder kit: the workshop palette (parchment cards with ink, wood panels with
    /// light text, brass accents), three sprites drawn in code, and the builders every screen
    /// uses. Everything is a GameObject with a RectTransform, parented without keeping world
    /// position; sizes go through LayoutElement so the layout groups can arrange them.
    /// </summary>
    public static class UIKit
    {
        // --- Palette ---

        /// <summary>Text on parchment.</summary>
        public static readonly Color Ink = new Color32(0x2B, 0x21, 0x18, 0xFF);
        public static readonly Color InkMuted = new Color32(0x6B, 0x5A, 0x48, 0xFF);
        public static readonly Color InkGood = new Color32(0x2F, 0x6B, 0x2A, 0xFF);
        public static readonly Color InkBad = new Color32(0x8E, 0x2C, 0x4A, 0xFF);

        public static readonly Color Brass = new Color32(0xC8, 0x9B, 0x3C, 0xFF);
        public static readonly Color BrassDark = new Color32(0x8C, 0x64, 0x1E, 0xFF);
        public static readonly Color BrassLight = new Color32(0xF0, 0xCF, 0x7E, 0xFF);

        public static readonly Color Wood = new Color32(0x4A, 0x31, 0x22, 0xF2);
        /// <summary>Translucent, so the bench shows through toasts and title bars.</summary>
        public static readonly Color WoodDark = new Color32(0x2A, 0x1B, 0x12, 0xE6);
        public static readonly Color ParchmentDark = new Color32(0xE2, 0xD2, 0xB0, 0xFF);
        private static readonly Color Parchment = new Color32(0xF3, 0xE9, 0xD2, 0xF8);

        /// <summary>Text on wood.</summary>
        public static readonly Color TextLight = new Color32(0xF4, 0xEC, 0xDC, 0xFF);
        public static readonly Color TextMuted = new Color32(0xBF, 0xAE, 0x94, 0xFF);

        public static readonly Color Good = new Color32(0x5C, 0xA8, 0x4A, 0xFF);
        public static readonly Color Bad = new Color32(0xC2, 0x45, 0x36, 0xFF);
        public static readonly Color ToastWarn = new Color32(0xFF, 0xB0, 0x8A, 0xFF);

        public static readonly Color Skin = new Color32(0xE8, 0xC1, 0x9E, 0xFF);
        public static readonly Color SkinHurt = new Color32(0xB8, 0x4A, 0x42, 0xFF);

        // --- Sprites ---

        private static Sprite s_Rounded;
        private static Sprite s_Circle;
        private static Sprite s_Frame;

        /// <summary>A rounded rectangle, 9-sliced so it stretches to any size.</summary>
        public static Sprite Rounded
        {
            get { if (s_Rounded == null) s_Rounded = MakeSprite(32, 10f, 0f, 12f); return s_Rounded; }
        }

        /// <summary>A filled disc.</summary>
        public static Sprite Circle
        {
            get { if (s_Circle == null) s_Circle = MakeSprite(32, 16f, 0f, 0f); return s_Circle; }
        }

        /// <summary>The outline of a rounded rectangle, hollow inside, 9-sliced.</summary>
        public static Sprite Frame
        {
            get { if (s_Frame == null) s_Frame = MakeSprite(32, 8f, 3f, 10f); return s_Frame; }
        }

        /// <summary>
        /// White pixels inside a rounded square of corner radius <paramref name="radius"/>; with
        /// <paramref name="ring"/> above 0 only a band that wide along the outline is filled.
        /// Edges are softened over one pixel.
        /// </summary>
        private static Sprite MakeSprite(int size, float radius, float ring, float border)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            Color32[] px = new Color32[size * size];
            float half = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Signed distance to the rounded square's outline, negative inside.
                    float qx = Mathf.Abs(x + 0.5f - half) - (half - radius);
                    float qy = Mathf.Abs(y + 0.5f - half) - (half - radius);
                    float outside = new Vector2(Mathf.Max(qx, 0f), Mathf.Max(qy, 0f)).magnitude;
                    float d = outside + Mathf.Min(Mathf.Max(qx, qy), 0f) - radius;
                    float a = Mathf.Clamp01(0.5f - d);
                    if (ring > 0f) a *= Mathf.Clamp01(d + ring + 0.5f);
                    px[y * size + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(a * 255f));
                }
            tex.SetPixels32(px);
            tex.Apply(false, false);
            return Sprite.Create(tex, new UnityEngine.Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(border, border, border, border));
        }

        // --- Rects and placement ---

        /// <summary>A new empty UI object under <paramref name="parent"/>.</summary>
        public static RectTransform Rect(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent, false);
            return rt;
        }

        /// <summary>Fills the parent, inset by the given margins.</summary>
        public static void Stretch(RectTransform rt, float left = 0, float top = 0, float right = 0, float bottom = 0)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(left, bottom);
            rt.offsetMax = new Vector2(-right, -top);
        }

        /// <summary>
        /// Pins the rect at one point of its parent: the anchor is also the pivot, so a top-centre
        /// rect placed at y -20 with height 56 ends at -76.
        /// </summary>
        public static void Place(RectTransform rt, Vector2 anchor, Vector2 position, Vector2 size)
        {
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = position;
            rt.sizeDelta = size;
        }

        /// <summary>
        /// Preferred and flexible size for the layout; -1 leaves a value as it is. flexGrow grows
        /// along the parent's layout (height in a vertical stack, width otherwise); flexHeight is
        /// always the flexible height.
        /// </summary>
        public static void Size(Component target, float width = -1, float height = -1, float flexGrow = -1, float flexHeight = -1)
        {
            GameObject go = target.gameObject;
            LayoutElement le = go.GetComponent<LayoutElement>();
            if (le == null) le = go.AddComponent<LayoutElement>();
            if (width >= 0f) le.preferredWidth = width;
            if (height >= 0f) le.preferredHeight = height;
            if (flexGrow >= 0f)
            {
                bool vertical = go.transform.parent != null && go.transform.parent.GetComponent<VerticalLayoutGroup>() != null;
                if (vertical) le.flexibleHeight = flexGrow;
                else le.flexibleWidth = flexGrow;
            }
            if (flexHeight >= 0f) le.flexibleHeight = flexHeight;
        }

        // --- Panels ---

        /// <summary>A coloured image; <paramref name="rounded"/> gives it rounded corners, else it is a flat block.</summary>
        public static Image Panel(Transform parent, string name, Color color, bool rounded)
        {
            RectTransform rt = Rect(name, parent);
            Image img = rt.gameObject.AddComponent<Image>();
            if (rounded)
            {
                img.sprite = Rounded;
                img.type = Image.Type.Sliced;
            }
            img.color = color;
            return img;
        }

        /// <summary>A parchment card whose children stack downwards; text on it uses the Ink colours.</summary>
        public static RectTransform Card(Transform parent, string name, int padding, float spacing)
        {
            Image img = Panel(parent, name, Parchment, true);
            VLayout(img.gameObject, padding, spacing, TextAnchor.UpperLeft);
            return img.rectTransform;
        }

        /// <summary>A wood panel whose children stack downwards; text on it uses TextLight and BrassLight.</summary>
        public static RectTransform WoodPanel(Transform parent, string name, int padding, float spacing)
        {
            Image img = Panel(parent, name, Wood, true);
            VLayout(img.gameObject, padding, spacing, TextAnchor.UpperLeft);
            return img.rectTransform;
        }

        /// <summary>A dark veil over the whole parent, taking the clicks meant for what lies under it.</summary>
        public static Image FullScreenShade(Transform parent, float alpha)
        {
            Image img = Panel(parent, "Shade", new Color(0f, 0f, 0f, alpha), false);
            Stretch(img.rectTransform);
            return img;
        }

        // --- Layout ---

        /// <summary>A child that lays its children out left to right; <paramref name="justify"/> spreads them over the width, a height of -1 leaves the height to the content.</summary>
        public static RectTransform Row(Transform parent, float spacing, TextAnchor align, bool justify, float height)
        {
            RectTransform rt = Rect("Row", parent);
            HLayout(rt.gameObject, 0, spacing, align, justify);
            if (height >= 0f) Size(rt, -1f, height);
            return rt;
        }

        /// <summary>A child that stacks its children downwards.</summary>
        public static RectTransform Column(Transform parent, float spacing, TextAnchor align)
        {
            RectTransform rt = Rect("Column", parent);
            VLayout(rt.gameObject, 0, spacing, align);
            return rt;
        }

        /// <summary>Lays the children out left to right at their preferred sizes; <paramref name="expand"/> shares out the spare width.</summary>
        public static void HLayout(GameObject go, int padding, float spacing, TextAnchor align, bool expand = false)
        {
            HorizontalLayoutGroup h = go.AddComponent<HorizontalLayoutGroup>();
            h.padding = new RectOffset(padding, padding, padding, padding);
            h.spacing = spacing;
            h.childAlignment = align;
            h.childControlWidth = true;
            h.childControlHeight = true;
            h.childForceExpandWidth = expand;
            h.childForceExpandHeight = false;
        }

        /// <summary>Stacks the children downwards, each as wide as the stack.</summary>
        public static void VLayout(GameObject go, int padding, float spacing, TextAnchor align)
        {
            VerticalLayoutGroup v = go.AddComponent<VerticalLayoutGroup>();
            v.padding = new RectOffset(padding, padding, padding, padding);
            v.spacing = spacing;
            v.childAlignment = align;
            v.childControlWidth = true;
            v.childControlHeight = true;
            v.childForceExpandWidth = true;
            v.childForceExpandHeight = false;
        }

        /// <summary>Makes the rect as large as its content wants, in the chosen directions.</summary>
        public static void FitContent(GameObject go, bool fitWidth, bool fitHeight = true)
        {
            ContentSizeFitter f = go.GetComponent<ContentSizeFitter>();
            if (f == null) f = go.AddComponent<ContentSizeFitter>();
            f.horizontalFit = fitWidth ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;
            f.verticalFit = fitHeight ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;
        }

        /// <summary>A horizontal rule across the stack.</summary>
        public static void Divider(Transform parent, Color color, float thickness = 2)
        {
            Image line = Panel(parent, "Divider", color, false);
            line.raycastTarget = false;
            Size(line, -1f, thickness);
        }

        /// <summary>An empty gap in a stack.</summary>
        public static void Spacer(Transform parent, float size)
        {
            Size(Rect("Spacer", parent), -1f, size);
        }

        /// <summary>Destroys every child. They are hidden first, since Destroy only lands at the end of the frame.</summary>
        public static void ClearChildren(Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                GameObject child = t.GetChild(i).gameObject;
                child.SetActive(false);
                Object.Destroy(child);
            }
        }

        // --- Text and controls ---

        public static TMP_Text Label(Transform parent, string text, float size, Color color,
            TextAlignmentOptions align = TextAlignmentOptions.TopLeft, FontStyles style = FontStyles.Normal)
        {
            RectTransform rt = Rect("Label", parent);
            TextMeshProUGUI t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.alignment = align;
            t.fontStyle = style;
            t.raycastTarget = false;
            return t;
        }

        /// <summary>A button with a centred bold label, coloured by its style.</summary>
        public static Button Button(Transform parent, string text, UnityAction onClick, ButtonStyle style, float fontSize)
        {
            RectTransform rt = Rect("Button", parent);
            Image bg = rt.gameObject.AddComponent<Image>();
            bg.sprite = Rounded;
            bg.type = Image.Type.Sliced;
            Button b = rt.gameObject.AddComponent<Button>();
            b.targetGraphic = bg;
            if (onClick != null) b.onClick.AddListener(onClick);
            TMP_Text label = Label(rt, text, fontSize, Ink, TextAlignmentOptions.Center, FontStyles.Bold);
            Stretch(label.rectTransform, 12f, 4f, 12f, 4f);
            SetStyle(b, style);
            return b;
        }

        /// <summary>The button's label, or null when it has none.</summary>
        public static TMP_Text ButtonLabel(Button button)
        {
            return button.GetComponentInChildren<TMP_Text>();
        }

        public static void SetButtonText(Button button, string text)
        {
            TMP_Text label = ButtonLabel(button);
            if (label != null) label.text = text;
        }

        /// <summary>Recolours a button and its label for the style.</summary>
        public static void SetStyle(Button button, ButtonStyle style)
        {
            Color bg, fg;
            switch (style)
            {
                case ButtonStyle.Secondary: bg = ParchmentDark; fg = Ink; break;
                case ButtonStyle.Ghost: bg = WithAlpha(WoodDark, 0.55f); fg = TextLight; break;
                case ButtonStyle.Danger: bg = Bad; fg = TextLight; break;
                case ButtonStyle.Selected: bg = BrassLight; fg = Ink; break;
                default: bg = Brass; fg = Ink; break;
            }
            Image img = button.targetGraphic as Image;
            if (img != null) img.color = bg;
            TMP_Text label = ButtonLabel(button);
            if (label != null) label.color = fg;
        }

        /// <summary>A horizontal slider set to <paramref name="value"/>; <paramref name="onChange"/> hears only later changes.</summary>
        public static Slider Slider(Transform parent, float min, float max, float value, UnityAction<float> onChange, bool wholeNumbers)
        {
            RectTransform rt = Rect("Slider", parent);
            Image track = Panel(rt, "Track", ParchmentDark, true);
            Stretch(track.rectTransform, 0f, 14f, 0f, 14f);

            RectTransform fillArea = Rect("FillArea", rt);
            Stretch(fillArea, 0f, 14f, 0f, 14f);
            Image fill = Panel(fillArea, "Fill", Brass, true);
            fill.raycastTarget = false;
            Stretch(fill.rectTransform);

            RectTransform handleArea = Rect("HandleArea", rt);
            Stretch(handleArea, 12f, 0f, 12f, 0f);
            RectTransform handle = Rect("Handle", handleArea);
            handle.sizeDelta = new Vector2(24f, 0f);
            Image knob = handle.gameObject.AddComponent<Image>();
            knob.sprite = Circle;
            knob.color = BrassDark;

            Slider s = rt.gameObject.AddComponent<Slider>();
            s.fillRect = fill.rectTransform;
            s.handleRect = handle;
            s.targetGraphic = knob;
            s.direction = UnityEngine.UI.Slider.Direction.LeftToRight;
            s.minValue = min;
            s.maxValue = max;
            s.wholeNumbers = wholeNumbers;
            s.value = value;
            if (onChange != null) s.onValueChanged.AddListener(onChange);
            return s;
        }

        /// <summary>A vertical scroll area; returns the content rect, which grows with what is put in it.</summary>
        public static RectTransform ScrollView(Transform parent, out ScrollRect scroll)
        {
            RectTransform rt = Rect("Scroll", parent);
            // A clear image gives the wheel and drags something to land on.
            Image hit = rt.gameObject.AddComponent<Image>();
            hit.color = new Color(0f, 0f, 0f, 0f);

            RectTransform viewport = Rect("Viewport", rt);
            Stretch(viewport);
            viewport.gameObject.AddComponent<RectMask2D>();

            RectTransform content = Rect("Content", viewport);
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.offsetMin = Vector2.zero;
            content.offsetMax = Vector2.zero;
            VLayout(content.gameObject, 0, 8f, TextAnchor.UpperLeft);
            FitContent(content.gameObject, false, true);

            scroll = rt.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.content = content;
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.scrollSensitivity = 30f;
            return content;
        }

        // --- Colours ---

        public static Color WithAlpha(Color c, float alpha)
        {
            c.a = alpha;
            return c;
        }

        /// <summary>"RRGGBB", without the '#', for TextMesh Pro colour tags.</summary>
        public static string Hex(Color c)
        {
            Color32 c32 = c;
            return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
        }
    }
}
