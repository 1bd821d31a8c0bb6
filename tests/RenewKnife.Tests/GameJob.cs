using System;
using System.Collections.Generic;
using System.IO;
using RenewKnife.Core;
using RenewKnife.Game.Flow;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

namespace RenewKnife.Tests
{
    /// <summary>Starts the game as Play does (an object holding Bootstrap, frames, clicks and keys) for job tests.</summary>
    static class GameJob
    {
        /// <summary>A fresh data folder, then the game started in it.</summary>
        public static void Start()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rk-job-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("RENEWKNIFE_DATA", dir);
            Launch();
        }

        /// <summary>Quits as the player would, then starts the game again on the same data folder.</summary>
        public static void Restart()
        {
            Host.Quit();
            Launch();
        }

        static void Launch()
        {
            Host.Reset();
            new GameObject("Bootstrap").AddComponent<Bootstrap>();
            Host.RunFrame();
        }

        public static GameDirector Director => GameDirector.Instance;

        /// <summary>Clicks the button showing the text of a key, and runs a frame.</summary>
        public static void Click(string key)
        {
            Assert.True(HostUi.Click(Loc.Get(key)), "no button '" + Loc.Get(key) + "' on " + string.Join(" | ", Screen()));
            Host.RunFrame();
        }

        public static bool Shows(string key) => ShowsText(Loc.Get(key));

        public static bool ShowsText(string text) => Screen().Exists(l => l.Contains(text));

        /// <summary>Where the main camera shows a world point, in screen pixels.</summary>
        public static Vector2 OnScreen(Vector3 world) { Vector3 p = Camera.main.WorldToScreenPoint(world); return new Vector2(p.x, p.y); }

        public static List<string> Screen() => HostUi.ScreenLines();

        public static void Press(Key key)
        {
            HostInput.SetKey(key, true); Host.RunFrame();
            HostInput.SetKey(key, false); Host.RunFrame();
        }
    }
}
