/*
 * Draws a small flat hand icon from rounded UI images and switches it between an uncut look and a
 * cut look. The constructor lays out a palm, four fingers and a thumb inside a 34×42 root, then
 * adds a bandage strip and a drop that show only in the cut state. SetCut recolours every hand
 * part and toggles those two overlays. It does nothing when the requested state matches the
 * current one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// Маленькая плоская иконка руки: у НЕРЕЗАНОЙ руки контур цвета кожи, у ПОРЕЗАННОЙ —
    /// заметно багровый, с белым бинтом и каплей.
    /// </summary>
    public sealed class HandIcon
    {
        /// <summary>Корень иконки — потребитель позиционирует его сам (anchors/offset/size).</summary>
        public RectTransform Root;

        /// <summary>
        /// Palm, four fingers and thumb in that order; only these are recoloured, the bandage and
        /// drop keep their own colours.
        /// </summary>
        private readonly Image[] m_Parts;
        private readonly Image m_Bandage;    // белая полоска бинта
        private readonly Image m_Drop;        // капля в нижнем углу пореза
        private bool m_Cut;

        public HandIcon(Transform parent)
        {
            Root = UIKit.Rect("Hand", parent);
            UIKit.Size(Root, 34f, 42f);

            m_Parts = new Image[6];
            // Ладонь, четыре пальца и большой палец — из закруглённого спрайта.
            m_Parts[0] = Part("Palm", new Vector2(6f, 0f), new Vector2(24f, 22f), UIKit.Rounded);
            // Fingers start at y 18, overlapping the palm's top 4 units (palm spans 0–22), so they
            // join it without a gap; the tallest, F2, reaches 38 of the 42-unit height.
            m_Parts[1] = Part("F1", new Vector2(7f, 18f), new Vector2(5f, 16f), UIKit.Rounded);
            m_Parts[2] = Part("F2", new Vector2(13f, 18f), new Vector2(5f, 20f), UIKit.Rounded);
            m_Parts[3] = Part("F3", new Vector2(19f, 18f), new Vector2(5f, 19f), UIKit.Rounded);
            m_Parts[4] = Part("F4", new Vector2(25f, 18f), new Vector2(5f, 14f), UIKit.Rounded);
            m_Parts[5] = Part("Thumb", new Vector2(0f, 6f), new Vector2(9f, 6f), UIKit.Rounded);

            // Created after the hand parts, so as later siblings the bandage and drop draw on top
            // of the palm.
            m_Bandage = Part("Bandage", new Vector2(5f, 8f), new Vector2(26f, 8f), UIKit.Rounded);
            m_Bandage.color = new Color32(0xF6, 0xF1, 0xE4, 0xFF);
            m_Drop = Part("Drop", new Vector2(24f, 4f), new Vector2(6f, 6f), UIKit.Circle);
            m_Drop.color = new Color32(0xA8, 0x2E, 0x22, 0xFF);

            // SetCut returns early when the state is unchanged, so the field is preset to the
            // opposite value; otherwise the bandage and drop would stay enabled on a fresh uncut
            // hand.
            m_Cut = true;          // SetCut(false) гарантированно применится
            SetCut(false);
        }

        private Image Part(string name, Vector2 pos, Vector2 size, Sprite sprite)
        {
            RectTransform r = UIKit.Rect(name, Root);
            // Anchors and pivot at the bottom-left corner make pos an offset from the root's
            // bottom-left, in the same units as the 34×42 size.
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.zero; r.pivot = Vector2.zero;
            r.anchoredPosition = pos; r.sizeDelta = size;
            Image img = r.gameObject.AddComponent<Image>();
            img.sprite = sprite;
            img.type = Image.Type.Sliced;
            img.color = UIKit.Skin;
            // Подсказка НЕ кликабельна
            img.raycastTarget = false;
            return img;
        }

        public void SetCut(bool cut)
        {
            // Repeated calls with the same value cost nothing, which lets callers set the state
            // every frame.
            if (cut == m_Cut) return;
            m_Cut = cut;
            Color c = cut ? UIKit.SkinHurt : UIKit.Skin;
            for (int i = 0; i < m_Parts.Length; i++) m_Parts[i].color = c;
            m_Bandage.enabled = cut;
            m_Drop.enabled = cut;
        }
    }
}
