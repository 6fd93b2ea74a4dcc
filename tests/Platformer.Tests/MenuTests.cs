/*
 * Drives the game's front end from startup: the logo timing, the press-start screen and the save
 * it creates, main-menu wrapping and credits, grid navigation, and trial expiry. Each test builds
 * its own harness, so menu indices, timers and the save start fresh.
 */
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace SimpleSeriesPlateformer.Tests
{
    public class MenuTests
    {
        [Fact]
        public void LogoShowsThreeAndAHalfSecondsThenPressStartWithTheMenuSong()
        {
            using (GameHarness h = new GameHarness())
            {
                // At 3.4 seconds the logo still shows, and by 3.6 seconds press start has replaced
                // it.
                h.Wait(3.4f);
                Assert.Equal(GAME_STATE.LOGO_FENDEVIA, h.State);
                h.Wait(0.2f);
                Assert.Equal(GAME_STATE.PRESS_START, h.State);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                // logoBounce changes over 0.3 seconds, showing the press-start screen animates
                // from one frame to the next.
                float bounce = (float)h["logoBounce"];
                h.Wait(0.3f);
                Assert.NotEqual(bounce, (float)h["logoBounce"]);
            }
        }

        [Fact]
        public void PressStartPicksTheDeviceWritesANewSaveOfThirtyOneEmptyEntriesAndShowsTheMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                // ToMainMenu presses Enter on press start, which picks the storage device and
                // writes the new save.
                h.ToMainMenu();
                Assert.True(File.Exists(h.SaveFile));
                Assert.Equal(31, h.Game.save.Count);
                Assert.All(h.Game.save, entry => Assert.False(entry.levelCompleted || entry.gatheringCompleted));
            }
        }

        [Fact]
        public void MainMenuWrapsBothWaysAndOpensCreditsUntilB()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // The menu has entries 0 to 2: Up from 0 wraps to 2 and Down from 2 wraps to 0.
                // Two Downs then reach entry 2, which opens the credits.
                h.Press(Keys.Up);
                Assert.Equal(2, (int)h["indexMenu"]);
                h.Press(Keys.Down);
                Assert.Equal(0, (int)h["indexMenu"]);
                h.Press(Keys.Down);
                h.Press(Keys.Down);
                h.Press(Keys.A);
                Assert.Equal(GAME_STATE.CREDITS, h.State);
                h.Press(Keys.B);
                Assert.Equal(GAME_STATE.MAIN_MENU, h.State);
            }
        }

        [Fact]
        public void ChallengeGridMovesWithItsWrapsAndOnlyOpensCompletedRooms()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Press(Keys.Down);
                h.Press(Keys.A);
                Assert.Equal(GAME_STATE.CHALLENGES, h.State);
                // Left from 0 wraps to 7 and Right from 7 wraps back to 0. Up from 0 lands on 24;
                // from 30, Right lands on 24; from 23, Down lands on 7.
                h.Press(Keys.Left);
                Assert.Equal(7, (int)h["indexChallenges"]);
                h.Press(Keys.Right);
                Assert.Equal(0, (int)h["indexChallenges"]);
                h.Press(Keys.Up);
                Assert.Equal(24, (int)h["indexChallenges"]);
                h["indexChallenges"] = 30;
                h.Press(Keys.Right);
                Assert.Equal(24, (int)h["indexChallenges"]);
                h["indexChallenges"] = 23;
                h.Press(Keys.Down);
                Assert.Equal(7, (int)h["indexChallenges"]);
                // Room 7 is not completed in a fresh save, so A keeps the game on the grid, and B
                // goes back to the menu.
                h.Press(Keys.A);
                Assert.Equal(GAME_STATE.CHALLENGES, h.State);
                h.Press(Keys.B);
                Assert.Equal(GAME_STATE.MAIN_MENU, h.State);
            }
        }

        [Fact]
        public void TrialRunsOutIntoTheBuyScreenWhereXSellsNothingAndBQuits()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // The trial starts at 7.5 × 60 = 450 seconds. About 3.5 seconds of logo pass
                // before the menu, so it should lie between 445 and 447.
                Assert.InRange((float)h["TrialTimer"], 7.5f * 60 - 5, 7.5f * 60 - 3);
                // One frame lasts about 0.0167 seconds, so a timer of 0.01 runs out on the next
                // step.
                h["TrialTimer"] = 0.01f;
                h.Step(1);
                // On the buy screen, Down leaves indexMenu at 0, so the main menu no longer takes
                // input.
                h.Press(Keys.Down);
                Assert.Equal(0, (int)h["indexMenu"]);
                // X does not end trial mode, and the timer stays run out.
                h.Press(Keys.X);
                Assert.True(Guide.IsTrialMode);
                Assert.True((float)h["TrialTimer"] <= 0);
                // B requests an exit: _shouldExit is a private field on MonoGame's Game base
                // class, reached because Field walks up the base types.
                h.Press(Keys.B);
                Assert.True((bool)GameHarness.Get(h.Game, "_shouldExit"));
            }
        }
    }
}
