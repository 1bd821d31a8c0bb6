/*
 * Three overlay screens built on UIScreen, each drawing its whole layout in Build. ConfirmDialog
 * shows a question with Yes and No; Setup stores the text and the Yes action that Build reads, so
 * Setup must run before the dialog is built. CreditsScreen shows localized default credits plus an
 * optional "credits" text file from Resources. DaySummaryScreen lists the day's and the profile's
 * totals and offers the main menu or the next day; Enter also starts the next day when no modal is
 * open.
 */
using System;
using RenewKnife.Core;
using RenewKnife.Game.Audio;
using RenewKnife.Game.Flow;
using UnityEngine;
using UnityEngine.UI;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// Универсальный диалог подтверждения: вопрос + «Да / Нет». «Да» закрывает диалог и вызывает onYes,
    /// «Нет» просто закрывает. Сообщение и реакция задаются через Setup().
    /// </summary>
    public sealed class ConfirmDialog : UIScreen
    {
        string m_Text;
        Action m_OnYes;

        /// <summary>Задать сообщение и действие «Да».</summary>
        public void Setup(string text, Action onYes)
        {
            m_Text = text;
            // The action is kept until Yes is pressed; No closes the dialog without running or
            // clearing it.
            m_OnYes = onYes;
        }

        protected override void Build()
        {
            UIKit.FullScreenShade(transform, 0.6f);

            var panel = UIKit.Card(transform, "Confirm", 36, 18f);
            UIKit.Place(panel, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(760f, 0f));
            // Only the height fits the content; the width stays at the 760 set by Place.
            UIKit.FitContent(panel.gameObject, fitWidth: false);

            // Null text shows an empty label rather than failing.
            UIKit.Label(panel, m_Text ?? "", 28f, UIKit.Ink, TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Normal);

            var row = UIKit.Row(panel, 14f, TextAnchor.MiddleRight, justify: false, height: 70f);
            UIKit.Size(UIKit.Button(row, Loc.Get("ui.common.no"), () => Root.CloseModal(this),
                ButtonStyle.Secondary, 26f), 240f, 64f);
            UIKit.Size(UIKit.Button(row, Loc.Get("ui.common.yes"), () =>
            {
                // The action is cleared before closing so a repeated Yes cannot run it twice. It
                // is invoked after CloseModal, so it runs with this dialog already closed.
                var yes = m_OnYes;
                m_OnYes = null;
                Root.CloseModal(this);
                if (yes != null) yes();
            }, ButtonStyle.Primary, 26f), 240f, 64f);
        }
    }

    /// <summary>
    /// Титры: текст по умолчанию, к которому добавляется файл из Resources ("credits"), если он есть.
    /// </summary>
    public sealed class CreditsScreen : UIScreen
    {
        protected override void Build()
        {
            UIKit.FullScreenShade(transform, 0.6f);

            var panel = UIKit.Card(transform, "Credits", 40, 16f);
            UIKit.Place(panel, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1100f, 860f));

            UIKit.Size(UIKit.Label(panel, Loc.Get("ui.credits.title"), 44f, UIKit.Ink, TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Bold), height: 64f);
            UIKit.Divider(panel, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);

            var content = UIKit.ScrollView(panel, out var scroll);
            UIKit.Size(scroll, height: 100f, flexGrow: 1f);

            string text = Loc.Get("ui.credits.default");
            TextAsset file = null;
            // A failed load is treated the same as a missing file, leaving only the default text.
            try { file = Resources.Load<TextAsset>("credits"); } catch (Exception) { file = null; }
            // The asset section and its heading are added only when the file has text.
            if (file != null && !string.IsNullOrEmpty(file.text))
                text = text + "\n\n<b>" + Loc.Get("ui.credits.assets") + "</b>\n" + file.text;

            var label = UIKit.Label(content, text, 24f, UIKit.Ink, TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Normal);
            // Rich text must be enabled for the bold heading tags and any markup in the file.
            label.richText = true;

            var row = UIKit.Row(panel, 14f, TextAnchor.MiddleRight, justify: false, height: 70f);
            UIKit.Size(UIKit.Button(row, Loc.Get("ui.common.back"), () => Root.CloseModal(this),
                ButtonStyle.Primary, 26f), 300f, 66f);
        }
    }

    /// <summary>
    /// Итог рабочего дня: статистика за день, затем «В меню» или «Начать следующий день».
    /// Enter/Numpad Enter = «Начать следующий день» (если не открыт модальный экран).
    /// </summary>
    public sealed class DaySummaryScreen : UIScreen
    {
        protected override void Build()
        {
            var director = Director;
            var profile = Profile;
            // Without a director or profile the screen stays empty.
            if (director == null || profile == null) return;

            var day = profile.Day;
            // With no day record, the title shows day 1.
            int dayNumber = day != null ? day.DayNumber : 1;

            // Затемнение под экраном перехватывает клики.
            UIKit.FullScreenShade(transform, 0.55f).raycastTarget = true;

            var panel = UIKit.Card(transform, "Summary", 40, 14f);
            UIKit.Place(panel, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(820f, 0f));
            UIKit.FitContent(panel.gameObject, fitWidth: false);

            UIKit.Label(panel, Loc.Format("ui.summary.title", dayNumber.ToString()), 46f, UIKit.Ink, TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Bold);

            string reason;
            // Any reason other than cuts or early ending, including time running out, uses the
            // time message.
            switch (director.LastDayEndReason)
            {
                case DayEndReason.Cuts: reason = "ui.summary.reason.cuts"; break;
                case DayEndReason.Early: reason = "ui.summary.reason.early"; break;
                default: reason = "ui.summary.reason.time"; break;
            }
            UIKit.Label(panel, Loc.Get(reason), 26f, UIKit.InkMuted, TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Italic);

            UIKit.Divider(panel, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);
            Stat(panel, Loc.Get("ui.summary.sold"), director.SoldToday.ToString());
            Stat(panel, Loc.Get("ui.summary.earned"), UIFormat.Money(director.EarnedToday));
            Stat(panel, Loc.Get("ui.summary.spent"), UIFormat.Money(director.SpentToday));
            // Cuts count as 0 when there is no day record.
            Stat(panel, Loc.Get("ui.summary.cuts"), (day != null ? day.Cuts : 0).ToString());
            UIKit.Divider(panel, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);
            Stat(panel, Loc.Get("ui.summary.money"), UIFormat.Money(profile.Money));
            Stat(panel, Loc.Get("ui.summary.reputation"), profile.Reputation.ToString());
            Stat(panel, Loc.Get("ui.summary.total"), profile.KnivesSold.ToString());

            // The pending-knives hint appears only when the inventory has items.
            if (profile.Inventory != null && profile.Inventory.Count > 0)
                UIKit.Label(panel, Loc.Format("ui.summary.waiting", profile.Inventory.Count.ToString()), 23f, UIKit.InkMuted, TMPro.TextAlignmentOptions.TopLeft, TMPro.FontStyles.Italic);

            UIKit.Spacer(panel, 8f);
            var buttons = UIKit.Row(panel, 14f, TextAnchor.MiddleRight, justify: false, height: 70f);
            UIKit.Size(UIKit.Button(buttons, Loc.Get("ui.summary.menu"),
                () => director.ReturnToMainMenu(), ButtonStyle.Secondary, 26f), 280f, 66f);
            UIKit.Size(UIKit.Button(buttons, Loc.Get("ui.summary.next"),
                () => director.NextDay(), ButtonStyle.Primary, 26f), 320f, 66f);
        }

        /// <summary>
        /// One stat row: a 520-wide left-aligned label and a 200-wide right-aligned bold value, so
        /// values line up in a column.
        /// </summary>
        static void Stat(RectTransform parent, string label, string value)
        {
            var row = UIKit.Row(parent, 10f, TextAnchor.MiddleLeft, justify: false, height: 38f);
            UIKit.Size(UIKit.Label(row, label, 26f, UIKit.Ink, TMPro.TextAlignmentOptions.MidlineLeft, TMPro.FontStyles.Normal), 520f, 36f);
            UIKit.Size(UIKit.Label(row, value, 26f, UIKit.Ink, TMPro.TextAlignmentOptions.MidlineRight, TMPro.FontStyles.Bold), 200f, 36f);
        }

        void Update()
        {
            // The shortcut stays off on the first shown frame, while a modal such as a confirm
            // dialog is open, and outside the DaySummary phase.
            if (JustShown || Root.IsModalOpen || Director == null || Director.Phase != Flow.GamePhase.DaySummary) return;
            var k = UnityEngine.InputSystem.Keyboard.current;
            // Keyboard.current is null when no keyboard is present, so the shortcut is skipped.
            if (k == null) return;
            if (k.enterKey.wasPressedThisFrame || k.numpadEnterKey.wasPressedThisFrame)
            { Game.Audio.GameAudio.PlayOneShot("ui_click", 1f); Director.NextDay(); }
        }
    }
}
