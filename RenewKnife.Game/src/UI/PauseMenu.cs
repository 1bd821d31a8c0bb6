using RenewKnife.Core;
using TMPro;
using UnityEngine;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// The pause modal: Resume, Settings, and Save and exit to the menu. Opening it pauses the
    /// director and every way of closing it (Resume, Esc, a phase change) unpauses.
    /// </summary>
    public sealed class PauseMenu : UIScreen
    {
        protected override void Build()
        {
            var director = Director;
            if (director == null) return;

            UIKit.FullScreenShade(transform, 0.6f);

            var panel = UIKit.Card(transform, "Pause", 40, 16f);
            UIKit.Place(panel, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(640f, 0f));
            UIKit.FitContent(panel.gameObject, fitWidth: false);

            UIKit.Label(panel, Loc.Get("ui.pause.title"), 44f, UIKit.Ink, TextAlignmentOptions.TopLeft, FontStyles.Bold);
            UIKit.Label(panel, Loc.Get("ui.pause.saved"), 23f, UIKit.InkMuted, TextAlignmentOptions.TopLeft, FontStyles.Italic);
            UIKit.Divider(panel, UIKit.WithAlpha(UIKit.BrassDark, 0.5f), 2f);

            UIKit.Size(UIKit.Button(panel, Loc.Get("ui.pause.resume"), () => Root.Resume(), ButtonStyle.Primary, 26f), -1f, 66f);
            UIKit.Size(UIKit.Button(panel, Loc.Get("ui.menu.settings"), () => Root.OpenSettings(), ButtonStyle.Secondary, 26f), -1f, 66f);
            // Going to the menu saves, as every phase change does.
            UIKit.Size(UIKit.Button(panel, Loc.Get("ui.pause.mainmenu"), () => director.ReturnToMainMenu(), ButtonStyle.Secondary, 26f), -1f, 66f);
        }
    }
}
