/*
 * Drives the main menu as a player would, clicking buttons by their localisation key and pressing
 * keys through GameJob, then checks the director's phase, the profile and the save file on disk.
 * Several tests call GameJob.Restart partway through and then read the menu, the profile or the
 * settings again, so what comes back after the restart shows what was written to storage. The
 * class is in the "Game" collection, so xUnit runs it one test at a time with the other classes in
 * that collection, never in parallel with them. That matters here because GameJob, Host, Loc and
 * the settings are all static.
 */
using System.IO;
using System.Linq;
using RenewKnife.Core;
using RenewKnife.Game.Flow;
using RenewKnife.Game.UI;
using RenewKnife.Game.Workbench;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using Xunit;

namespace RenewKnife.Tests
{
    /// <summary>Jobs of the main menu, run as Play runs them.</summary>
    [Collection("Game")]
    public class MenuJobTests
    {
        [Fact]
        public void NewGameFromTheMainMenuReachesTheFleaMarketWithTheDaysOffers()
        {
            // The asserts expect Start to leave no save behind, so the menu offers New game while
            // Continue stays hidden.
            GameJob.Start();
            Assert.True(GameJob.Shows("ui.menu.newgame"));
            Assert.False(GameJob.Shows("ui.menu.continue"));

            GameJob.Click("ui.menu.newgame");

            Assert.Equal(GamePhase.Market, GameJob.Director.Phase);
            Assert.Equal(1, GameJob.Director.Profile.Day.DayNumber);
            Assert.Equal(PlayerProfile.StartingMoney, GameJob.Director.Profile.Money);
            Assert.NotEmpty(GameJob.Director.Offers);
            Assert.True(GameJob.Shows("ui.market.title"));
            // The first offer's knife name, looked up through Loc, must appear in one of the
            // screen's text lines, which ties the market screen to the director's Offers list.
            Assert.Contains(GameJob.Screen(), l => l.Contains(Loc.Get(GameJob.Director.Offers[0].Knife.Definition.NameKey)));
        }

        [Fact]
        public void NewGameOverASaveAsksFirstAndNoKeepsTheSave()
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            // Buying a knife gives the profile something to save. The save file's text is then
            // read after Restart and compared, character for character, once the overwrite has
            // been declined.
            GameJob.Click("ui.market.buy");
            GameJob.Restart();
            string saved = File.ReadAllText(GameJob.Director.SavePath);

            GameJob.Click("ui.menu.newgame");
            // With a save present, New game asks before overwriting. Answering No must keep the
            // phase at MainMenu, close the question and leave the file text unchanged.
            Assert.True(GameJob.Shows("ui.menu.overwrite"));
            GameJob.Click("ui.common.no");

            Assert.Equal(GamePhase.MainMenu, GameJob.Director.Phase);
            Assert.False(GameJob.Shows("ui.menu.overwrite"));
            Assert.Equal(saved, File.ReadAllText(GameJob.Director.SavePath));
        }

        [Fact]
        public void ContinueAfterQuittingBringsBackTheMoneyTheDayAndTheKnivesOnTheBench()
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            // Ending the day needs a Yes on the confirmation and then the summary's Next before
            // the market opens again, which is why day 2 is expected after Continue.
            GameJob.Click("ui.market.endday");
            GameJob.Click("ui.common.yes");
            GameJob.Click("ui.summary.next");
            GameJob.Click("ui.market.buy");
            var p = GameJob.Director.Profile;
            int money = p.Money;
            string knife = p.Inventory[0].DefinitionId;

            GameJob.Restart();
            GameJob.Click("ui.menu.continue");

            p = GameJob.Director.Profile;
            Assert.Equal(GamePhase.Market, GameJob.Director.Phase);
            // Money and day are compared as one tuple, for example (money, 2), so a mismatch shows
            // both values together.
            Assert.Equal((money, 2), (p.Money, p.Day.DayNumber));
            Assert.Equal(new[] { knife }, p.Inventory.Select(k => k.DefinitionId));
            Assert.True(GameJob.Shows("ui.market.bench"));
        }

        [Fact]
        public void ContinueWithASaveThatCannotBeReadShowsLoadFailedAndStaysInTheMenu()
        {
            GameJob.Start();
            string path = GameJob.Director.SavePath;
            // The save path is replaced by a symbolic link to a file that does not exist, so
            // reading the save fails in the next run. Continue must then show loadfailed, stay in
            // the menu and leave Profile null.
            File.CreateSymbolicLink(path, path + ".gone");
            GameJob.Restart();

            GameJob.Click("ui.menu.continue");

            Assert.Equal(GamePhase.MainMenu, GameJob.Director.Phase);
            Assert.Null(GameJob.Director.Profile);
            Assert.True(GameJob.Shows("ui.menu.loadfailed"));
        }

        [Fact]
        public void SettingsSwitchEveryTextAtOnceAndEachChoiceStaysSetInTheNextRun()
        {
            GameJob.Start();
            GameJob.Click("ui.menu.settings");
            // The first slider on the settings screen is set to 0.35, and that value is expected
            // back as GameSettings.Volume after the restart.
            HostUi.Sliders()[0].value = 0.35f;
            GameJob.Click("ui.settings.pressure.stroke");
            // After the restart all three options are expected off, so each of these clicks
            // switches one of them from on to off.
            for (int i = 0; i < 3; i++) GameJob.Click("ui.settings.on");      // sparks, angle help, guide
            GameJob.Click("ui.settings.fullscreen");
            // The final check expects a windowed 1600 × 900 screen, which the fullscreen toggle
            // and one step back with "<" must produce.
            Assert.True(HostUi.Click("<"));
            GameJob.Click("ui.settings.apply");
            Assert.True(GameJob.Shows("ui.settings.applied"));
            Host.RunFor(4f);                                                    // the toast keeps the words it was shown in
            var cs = GameJob.Screen();
            GameJob.Click("ui.lang.en");
            var en = GameJob.Screen();
            // The language switch must keep the line count. The lines that are equal in both
            // languages, from the language buttons onward, must be exactly the two language names,
            // the slider and the resolution row, which shows that every other text changed at
            // once.
            Assert.Equal(cs.Count, en.Count);
            Assert.Equal(new[] { "[Čeština]", "[English]", "<slider 0.35>", "[<]", "1600 × 900", "[>]" },
                cs.Intersect(en).SkipWhile(l => l != "[Čeština]"));
            GameJob.Click("ui.common.back");
            GameJob.Restart();

            // These values are read after Restart, so each setting must have been stored, not only
            // held in memory for the current run.
            Assert.Equal("en", Loc.Language);
            Assert.Equal(0.35f, GameSettings.Volume);
            Assert.Equal(PressureMode.Stroke, BenchOptions.Pressure);
            Assert.False(BenchOptions.ShowSparks || BenchOptions.AngleHelp || Guide.Active);
            Assert.Equal((FullScreenMode.Windowed, 1600, 900), (Screen.fullScreenMode, Screen.width, Screen.height));
        }

        [Fact]
        public void CreditsOpenFromTheMainMenuAndBackClosesThem()
        {
            GameJob.Start();
            GameJob.Click("ui.menu.credits");
            Assert.True(GameJob.Shows("ui.credits.title") && GameJob.Shows("ui.common.back"));

            GameJob.Click("ui.common.back");

            Assert.False(GameJob.Shows("ui.common.back"));
            Assert.True(GameJob.Shows("ui.menu.newgame"));
        }

        [Fact]
        public void PauseStopsTheDaysClockAndSaveAndExitLeavesTheGameSavedInTheMainMenu()
        {
            GameJob.Start();
            // Escape at the main menu must not open the pause screen; pausing only applies once a
            // game is running.
            GameJob.Press(Key.Escape);
            Assert.False(GameJob.Shows("ui.pause.title"));
            GameJob.Click("ui.menu.newgame");
            GameJob.Click("ui.market.buy");
            var day = GameJob.Director.Profile.Day;

            GameJob.Press(Key.Escape);
            Assert.True(GameJob.Shows("ui.pause.title"));
            // While the game is paused, 3 seconds of host time must leave MinutesLeft unchanged;
            // after Resume, 1 second must lower it.
            float left = day.MinutesLeft;
            Host.RunFor(3f);
            Assert.Equal(left, day.MinutesLeft);
            GameJob.Click("ui.pause.resume");
            Host.RunFor(1f);
            Assert.True(day.MinutesLeft < left);

            // The HUD's menu button opens the same pause screen as Escape, and the minutes left
            // are noted again here to compare with the save.
            GameJob.Click("ui.hud.menu");
            Assert.True(GameJob.Shows("ui.pause.title"));
            left = day.MinutesLeft;
            GameJob.Click("ui.pause.mainmenu");

            Assert.Equal(GamePhase.MainMenu, GameJob.Director.Phase);
            Assert.True(GameJob.Shows("ui.menu.continue"));
            // The saved day's MinutesLeft must equal the value read while paused, so leaving for
            // the main menu saved the game without the clock moving on.
            Assert.Equal(left, SaveSystem.FromJson(File.ReadAllText(GameJob.Director.SavePath)).Day.MinutesLeft);
        }

        [Fact]
        public void QuitInTheMainMenuEndsPlayWithTheGameSaved()
        {
            GameJob.Start();
            GameJob.Click("ui.menu.newgame");
            GameJob.Click("ui.market.buy");
            GameJob.Press(Key.Escape);
            GameJob.Click("ui.pause.mainmenu");

            // Quit only sets Host.QuitRequested in this host. The next run's Continue must still
            // find the one bought knife, which shows the game was saved before quitting.
            GameJob.Click("ui.menu.quit");

            Assert.True(Host.QuitRequested);
            GameJob.Restart();
            GameJob.Click("ui.menu.continue");
            Assert.Single(GameJob.Director.Profile.Inventory);
        }
    }
}
