using RenewKnife.Core;
using TMPro;
using UnityEngine;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// The main menu over the quiet bench: Continue (only with a save), New game (asks first
    /// when it would overwrite a save), Settings, Credits and Quit.
    /// </summary>
    public sealed class MainMenuScreen : UIScreen
    {
        protected override void Build()
        {
            var director = Director;
            if (director == null) return;

            var panel = UIKit.Card(transform, "Menu", 44, 14f);
            UIKit.Place(panel, new Vector2(0f, 0.5f), new Vector2(120f, 0f), new Vector2(640f, 0f));
            UIKit.FitContent(panel.gameObject, fitWidth: false);

            UIKit.Label(panel, Loc.Get("ui.title"), 56f, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            UIKit.Label(panel, Loc.Get("ui.menu.subtitle"), 26f, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Italic);
            UIKit.Divider(panel, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);

            // With a save, Continue is the first choice and New game steps back to Secondary.
            bool hasSave = director.HasSave;
            if (hasSave) MenuButton(panel, Loc.Get("ui.menu.continue"), OnContinue, ButtonStyle.Primary);
            MenuButton(panel, Loc.Get("ui.menu.newgame"), OnNewGame, hasSave ? ButtonStyle.Secondary : ButtonStyle.Primary);
            MenuButton(panel, Loc.Get("ui.menu.settings"), () => Root.OpenSettings(), ButtonStyle.Secondary);
            MenuButton(panel, Loc.Get("ui.menu.credits"), () => Root.OpenCredits(), ButtonStyle.Secondary);
            MenuButton(panel, Loc.Get("ui.menu.quit"), Application.Quit, ButtonStyle.Secondary);

            var footer = UIKit.Label(transform, Loc.Get("ui.menu.footer"), 22f, UIKit.TextMuted, TextAlignmentOptions.Center, FontStyles.Normal);
            UIKit.Place(footer.rectTransform, new Vector2(0.5f, 0f), new Vector2(0f, 24f), new Vector2(1200f, 36f));
        }

        static void MenuButton(RectTransform panel, string text, UnityEngine.Events.UnityAction onClick, ButtonStyle style)
        {
            UIKit.Size(UIKit.Button(panel, text, onClick, style, 28f), -1f, 72f);
        }

        void OnContinue()
        {
            // A save that cannot be read leaves the menu as it is, with the reason in a toast.
            if (!Director.ContinueGame()) Root.ShowToast(Loc.Get("ui.menu.loadfailed"), 4f, true);
        }

        void OnNewGame()
        {
            var director = Director;
            if (director.HasSave) Root.Confirm(Loc.Get("ui.menu.overwrite"), director.NewGame);
            else director.NewGame();
        }

        /// <summary>There is nothing to pause in the menu, so Esc is taken here.</summary>
        public override bool HandleEscape() { return true; }
    }
}
