/*
 * Tests challenge mode from start to finish through GameHarness. Each test reaches the main menu,
 * sets save entries directly, and enters a room from the challenge grid with PlayChallenge. It
 * then checks which state the game returns to and what the save holds. Save effects are shown
 * either by comparing the save file's text or by reloading it in a second harness on the same
 * folder.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SimpleSeriesPlateformer.Tests
{
    public class ChallengeTests
    {
        /// <summary>
        /// Works from either the main menu or the grid: only on the main menu does it press Down
        /// then A to open the grid. Setting indexChallenges directly avoids navigating the grid,
        /// and SkipTitle makes the room playable on the next frame.
        /// </summary>
        static void PlayChallenge(GameHarness h, int room)
        {
            if (h.State == GAME_STATE.MAIN_MENU)
            {
                h.Press(Keys.Down);
                h.Press(Keys.A);
            }
            Assert.Equal(GAME_STATE.CHALLENGES, h.State);
            h["indexChallenges"] = room;
            h.Press(Keys.A);
            Assert.Equal(GAME_STATE.PLAY_CHALLENGES, h.State);
            h.SkipTitle();
        }

        [Fact]
        public void ACompletedRoomReplaysWithOneLifeAndLosingReturnsToTheGridSavingNothing()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // The grid only opens completed rooms, so the room is marked completed before
                // entering it.
                h.Game.save[4].levelCompleted = true;
                // Snapshot of the save text, so the last assertion can show that losing wrote
                // nothing.
                string saved = File.ReadAllText(h.SaveFile);
                PlayChallenge(h, 4);
                Assert.Equal(1, h.Level.NbLives);
                // Places the player at a point of room 4 and waits. The test expects its single
                // life to be lost within 3.6 seconds and the game to fall back to the grid.
                h.MovePlayer(new Vector2(300, 16 * Tile.Height));
                h.Wait(3.6f);
                Assert.Equal(GAME_STATE.CHALLENGES, h.State);
                Assert.False(h.Game.save[4].gatheringCompleted);
                Assert.Equal(saved, File.ReadAllText(h.SaveFile));
            }
        }

        [Fact]
        public void AFinishWithAGemLeftIsNotRecorded()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Game.save[0].levelCompleted = true;
                PlayChallenge(h, 0);
                // Removing the first gem from the level's list keeps FinishRoom from touching it,
                // so the exit is reached without that gem taken.
                h.List<Gem>("gems").RemoveAt(0);
                h.FinishRoom();
                h.WaitFor(() => h.State == GAME_STATE.CHALLENGES, 3);
                Assert.False(h.Game.save[0].gatheringCompleted);
            }
        }

        [Fact]
        public void AGatheredChallengeIsSavedAndTheNextStartShowsTheGridAsSaved()
        {
            // The folder is passed in, so the second harness reads what the first wrote; a harness
            // given a folder does not delete it, hence the Delete at the end.
            string folder = Directory.CreateTempSubdirectory().FullName;
            using (GameHarness h = new GameHarness(folder))
            {
                h.ToMainMenu();
                h.Game.save[2].levelCompleted = true;
                PlayChallenge(h, 2);
                h.FinishRoom();
                h.WaitFor(() => h.State == GAME_STATE.CHALLENGES, 3);
                Assert.True(h.Game.save[2].gatheringCompleted);
            }
            // A fresh game loads the save from disk: room 2's flags prove they were written, and
            // room 3 staying false shows nothing else changed.
            using (GameHarness h = new GameHarness(folder))
            {
                h.ToMainMenu();
                Assert.True(h.Game.save[2].levelCompleted && h.Game.save[2].gatheringCompleted);
                Assert.False(h.Game.save[3].levelCompleted);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void GatheringRooms0To29UnlocksRoom30WhoseGatheredFinishEndsTheChallenges()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // Rooms 0 to 29 are all completed and all gathered except room 0, so gathering
                // room 0 is the one step left before room 30 unlocks.
                for (int i = 0; i < 30; i++)
                {
                    h.Game.save[i].levelCompleted = true;
                    h.Game.save[i].gatheringCompleted = i != 0;
                }
                // While room 30 is still locked, A on it leaves the game on the grid.
                h.Press(Keys.Down);
                h.Press(Keys.A);
                h["indexChallenges"] = 30;
                h.Press(Keys.A);
                Assert.Equal(GAME_STATE.CHALLENGES, h.State);

                PlayChallenge(h, 0);
                h.FinishRoom();
                // Gathering room 0 completes the set: the game shows the unlock screen, marks room
                // 30 completed so the grid opens it, and writes a gathered flag to the file.
                h.WaitFor(() => h.State == GAME_STATE.END_UNLOCKED_LASTLEVEL, 3);
                Assert.True(h.Game.save[30].levelCompleted);
                Assert.Contains("<gatheringCompleted>true</gatheringCompleted>", File.ReadAllText(h.SaveFile));
                h.Press(Keys.A);

                PlayChallenge(h, 30);
                h.FinishRoom();
                // A gathered finish of room 30 leads to the end-of-challenges screen, and A from
                // there returns to the main menu.
                h.WaitFor(() => h.State == GAME_STATE.END_CHALLENGES, 3);
                h.Press(Keys.A);
                Assert.Equal(GAME_STATE.MAIN_MENU, h.State);
            }
        }
    }
}
