using UnityEngine;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// Practice hints the player has already read ("Got it"). Kept in PlayerPrefs beside the
    /// settings, so a hint read once stays quiet in every later game.
    /// </summary>
    public static class Hints
    {
        private const string KeyPrefix = "rk_hint_";

        public static bool Seen(string id)
        {
            return PlayerPrefs.GetInt(KeyPrefix + id, 0) == 1;
        }

        public static void MarkSeen(string id)
        {
            if (Seen(id)) return;
            PlayerPrefs.SetInt(KeyPrefix + id, 1);
            PlayerPrefs.Save();
        }

        /// <summary>The text of hint <paramref name="id"/>: ui.hint.&lt;id&gt;.</summary>
        public static string TextKey(string id) { return "ui.hint." + id; }
    }
}
