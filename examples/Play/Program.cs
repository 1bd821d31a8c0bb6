// The start: does what Unity's scene and player do for this game and no more. It creates the object
// holding Bootstrap, then reads typed commands, one a line, from standard input, runs frames through
// the Unity stand-in and prints what the screen shows. Commands: see README.md.
using System;
using System.Globalization;
using RenewKnife.Game.Flow;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;

static class Play
{
    /// <summary>
    /// Numbers are parsed with the invariant culture, so a decimal point is always '.', whatever
    /// the machine's locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static void Main()
    {
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        // One frame runs before any command is read, so the first command already sees the state
        // after Bootstrap's first frame.
        Host.RunFrame();
        string line;
        // The loop stops at the end of input, at a "quit" line, or once something sets
        // Host.QuitRequested (Application.Quit does), which is checked before each read.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Only single spaces separate words, and runs of spaces are dropped; a tab is not a
            // separator.
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with '#' are skipped as comments.
            if (a.Length == 0 || a[0].StartsWith("#")) continue;
            if (a[0] == "quit") break;
            // A bad number, a missing argument (an index out of range) or an unknown key name
            // prints "! " and the message, and the loop goes on with the next line.
            try { Run(a, line.Trim()); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
        }
        Host.Quit();
    }

    /// <summary>
    /// Throws on text that is not a number; Main catches it.
    /// </summary>
    static float F(string s) => float.Parse(s, Inv);

    static void Run(string[] a, string line)
    {
        switch (a[0])
        {
            case "screen":
                foreach (string s in HostUi.ScreenLines()) Console.WriteLine(s);
                Console.WriteLine("--");
                Host.RunFrame();
                break;
            case "click":
                // The line is trimmed and its first word is "click", so dropping five characters
                // leaves the button text.
                string text = line.Substring(5).Trim();
                // A trailing " #N" picks the Nth button with that text: "click Buy #2" gives "Buy"
                // and 2. If what follows " #" is not a number, the whole text is the label and the
                // first match is clicked.
                int hash = text.LastIndexOf(" #"), nth = 1;
                bool numbered = hash > 0 && int.TryParse(text.Substring(hash + 2), out nth);
                Console.WriteLine(HostUi.Click(numbered ? text.Substring(0, hash) : text, numbered ? nth : 1) ? "clicked " + text : "no button '" + text + "'");
                Host.RunFrame();
                break;
            case "slide":
                // Sliders are numbered from 1: "slide 2 0.5" sets the second slider's value to
                // 0.5.
                HostUi.Sliders()[int.Parse(a[1]) - 1].value = F(a[2]);
                Host.RunFrame();
                break;
            case "key":
                // Key names are enum names in any case; the key is down for one frame and up in
                // the next, so both changes are seen.
                var key = (Key)Enum.Parse(typeof(Key), a[1], true);
                HostInput.SetKey(key, true); Host.RunFrame();
                HostInput.SetKey(key, false); Host.RunFrame();
                break;
            case "mouse":
                HostInput.SetMouse(new Vector2(F(a[1]), F(a[2])));
                Host.RunFrame();
                break;
            case "down":
            case "up":
                // "left" is mouse button 0 and "right" is button 1; any other word is read as a
                // key name.
                if (a[1] == "left" || a[1] == "right") HostInput.SetMouseButton(a[1] == "right" ? 1 : 0, a[0] == "down");
                else HostInput.SetKey((Key)Enum.Parse(typeof(Key), a[1], true), a[0] == "down");   // a held key, e.g. LeftShift
                Host.RunFrame();
                break;
            case "drag":
                // The arguments are from-x, from-y, to-x, to-y and seconds, with an optional
                // "right" as a sixth word to drag with the right button.
                Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4])), F(a[5]), a.Length > 6 && a[6] == "right" ? 1 : 0);
                break;
            case "scroll":
                HostInput.Scroll(F(a[1]));
                Host.RunFrame();
                break;
            case "aim":
                // The world point becomes screen pixels through the main camera; if there is none,
                // the null access is caught in Main.
                Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(F(a[1]), F(a[2]), F(a[3])));
                HostInput.SetMouse(new Vector2(p.x, p.y));
                Host.RunFrame();
                break;
            case "wait":
                Host.RunFor(F(a[1]));
                break;
            default:
                Console.WriteLine("unknown command '" + a[0] + "'");
                break;
        }
    }

    static void Drag(Vector2 from, Vector2 to, float seconds, int button)
    {
        HostInput.SetMouse(from);
        HostInput.SetMouseButton(button, true);
        Host.RunFrame();
        // Frame count = round(seconds / FrameStep), but at least 1: with a step of 0.02 s, a drag
        // of 0.5 s takes 25 frames.
        int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Host.FrameStep));
        for (int i = 1; i <= frames; i++)
        {
            // i runs from 1 to frames, so the last frame puts the mouse exactly on the end point.
            HostInput.SetMouse(Vector2.Lerp(from, to, i / (float)frames));
            Host.RunFrame();
        }
        // The button is released only after a frame at the end point, so the release happens
        // there.
        HostInput.SetMouseButton(button, false);
        Host.RunFrame();
    }
}
