// The stand-in's own host API for the UI (not a Unity API), written for this project: what the screen shows and
// the clicks the event system would deliver.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static class HostUi
    {
        /// <summary>
        /// Visible content in hierarchy order (roots in creation order, children in sibling order), active objects and
        /// enabled components only: interactable Buttons as "[label]" (their texts are not listed again), Sliders as
        /// "&lt;slider VALUE&gt;", other non-empty TMP_Texts as their text without rich-text tags.
        /// </summary>
        public static List<string> ScreenLines()
        {
            var lines = new List<string>();
            foreach (GameObject root in Roots()) Walk(root.transform, false, lines, null);
            return lines;
        }

        /// <summary>The enabled Sliders on active objects, in the same order as ScreenLines.</summary>
        public static IReadOnlyList<Slider> Sliders()
        {
            var sliders = new List<Slider>();
            foreach (GameObject root in Roots()) Walk(root.transform, false, null, sliders);
            return sliders;
        }

        /// <summary>
        /// The nth (from 1) active, interactable Button whose label contains the text (ordinal, any case), in the order of
        /// ScreenLines; null if none. A full-screen graphic that takes raycasts (a modal's shade) hides the buttons drawn
        /// before it from the pointer.
        /// </summary>
        public static Button FindButton(string labelContains, int nth = 1)
        {
            var found = new List<Button>();
            foreach (GameObject root in Roots()) Find(root.transform, labelContains ?? "", found);
            return nth >= 1 && found.Count >= nth ? found[nth - 1] : null;
        }

        /// <summary>
        /// Clicks the button FindButton gives, as the event system would: onClick runs, and an exception from a listener
        /// is logged, not thrown. False when there is no such button.
        /// </summary>
        public static bool Click(string labelContains, int nth = 1)
        {
            Button b = FindButton(labelContains, nth);
            if (b == null) return false;
            try { b.onClick.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        static List<GameObject> Roots()
        {
            // A copy, since a click may create or destroy roots.
            var roots = new List<GameObject>();
            foreach (GameObject go in Host.Roots) if (go != null && go.activeSelf) roots.Add(go);
            return roots;
        }

        static bool IsShownButton(Button b) { return b != null && b.enabled && b.IsInteractable(); }

        static void Walk(Transform t, bool inButton, List<string> lines, List<Slider> sliders)
        {
            GameObject go = t.gameObject;
            if (!go.activeSelf) return;
            Button button = go.GetComponent<Button>();
            if (IsShownButton(button))
            {
                lines?.Add("[" + Label(button) + "]");
                inButton = true;
            }
            Slider slider = go.GetComponent<Slider>();
            if (slider != null && slider.enabled)
            {
                lines?.Add("<slider " + slider.value.ToString("0.##", CultureInfo.InvariantCulture) + ">");
                sliders?.Add(slider);
            }
            if (!inButton && lines != null)
            {
                string text = Text(go);
                if (text.Length > 0) lines.Add(text);
            }
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), inButton, lines, sliders);
        }

        static void Find(Transform t, string labelContains, List<Button> found)
        {
            if (!t.gameObject.activeSelf) return;
            if (CoversScreen(t)) found.Clear();
            Button b = t.GetComponent<Button>();
            if (IsShownButton(b) && Label(b).IndexOf(labelContains, StringComparison.OrdinalIgnoreCase) >= 0) found.Add(b);
            for (int i = 0; i < t.childCount; i++) Find(t.GetChild(i), labelContains, found);
        }

        /// <summary>An enabled raycast-target Graphic stretched over the whole screen (it and every parent fill their parent).</summary>
        static bool CoversScreen(Transform t)
        {
            Graphic g = t.GetComponent<Graphic>();
            if (g == null || !g.enabled || !g.raycastTarget || t.GetComponent<Button>() != null) return false;
            for (; t != null; t = t.parent)
            {
                var rt = t as RectTransform;
                if (rt == null || t.GetComponent<Canvas>() != null) return rt != null;
                if (rt.anchorMin != Vector2.zero || rt.anchorMax != Vector2.one || rt.offsetMin != Vector2.zero || rt.offsetMax != Vector2.zero) return false;
            }
            return false;
        }

        /// <summary>The shown text of an enabled TMP_Text on the object, or "".</summary>
        static string Text(GameObject go)
        {
            TMP_Text text = go.GetComponent<TMP_Text>();
            if (text == null || !text.enabled) return "";
            return text.richText ? TextTags.Strip(text.text) : text.text;
        }

        /// <summary>The texts of the active TMP_Texts on the button and under it, joined with a space.</summary>
        static string Label(Button button)
        {
            var parts = new List<string>();
            Collect(button.transform, parts);
            return string.Join(" ", parts);
        }

        static void Collect(Transform t, List<string> parts)
        {
            if (!t.gameObject.activeSelf) return;
            string text = Text(t.gameObject);
            if (text.Length > 0) parts.Add(text);
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), parts);
        }
    }
}
