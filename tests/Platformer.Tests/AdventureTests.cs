/*
 * Plays the game end to end through GameHarness: from the main menu into the adventure intro, room
 * scoring and progression, deaths, hazards, tiles, knives, pause and the final room's save. Each
 * test builds its own harness in a using block and drives it with key presses, steps and timed
 * waits. It reads private game state by name through the harness indexer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace SimpleSeriesPlateformer.Tests
{
    public class AdventureTests
    {
        [Fact]
        public void AdventureShowsTheIntroThenRoomZerosTitleThenTheIntroZoom()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Press(Keys.A);
                Assert.Equal(GAME_STATE.INTRO_ADVENTURE, h.State);
                // Together with the next wait, this places the end of the intro between 7.9 and
                // 8.1 seconds after the key press.
                h.Wait(7.9f);
                Assert.Equal(GAME_STATE.INTRO_ADVENTURE, h.State);
                h.Wait(0.2f);
                Assert.Equal(GAME_STATE.GAME, h.State);
                Assert.Equal("First Steps", (string)h["TextIntro"]);
                Assert.Equal(5, h.Level.NbLives);
                // A curTimer below -0.1 is taken as the end of the room title and the start of the
                // intro zoom.
                h.WaitFor(() => (float)h["curTimer"] < -0.1f, 3);
                h.Step(2);
                Assert.True(((Camera2D)h["camera"]).Scale > 1.5f);
                h.WaitUntilPlaying();
                Vector2 start = h.Player.Position;
                h.Step(20, Keys.Right);
                // Twenty frames holding Right must carry the player more than 50 units once play
                // begins.
                Assert.True(h.Player.Position.X > start.X + 50);
            }
        }

        [Fact]
        public void PlayingARoomScoresArmsAndCollectsBombsOpensTheExitAndLoadsTheNextRoom()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.GoToRoom(0);
                Assert.Equal(1, h.Level.RemainingBombs);
                // Holding Right reaches room 0's exit, picking up its single bomb on the way, for
                // a score of 30.
                h.WaitFor(() => h.Level.ReachedExit, 8, Keys.Right);
                Assert.Equal(30, h.Level.Score);
                Assert.Equal(0, h.Level.RemainingBombs);
                h.WaitFor(() => h.State == GAME_STATE.LOADING_LEVEL, 3);
                // One more step after LOADING_LEVEL is needed before levelIndex reads the next
                // room.
                h.Step(1);
                Assert.Equal(1, (int)h["levelIndex"]);
                Assert.Equal("Pay the Bomb", (string)h["TextIntro"]);

                h.SkipTitle();
                Bomb bomb = h.List<Bomb>("bombs")[0];
                Assert.Equal(40, bomb.BreakVal);
                Assert.False(bomb.TimerStarted);
                // Touching the bomb before its break value is met neither collects it nor starts
                // its timer.
                h.Touch(bomb.Position);
                Assert.Equal(1, h.Level.RemainingBombs);
                // Iterates over a copy so collecting gems cannot disturb the loop over the level's
                // list.
                foreach (Gem gem in new List<Gem>(h.List<Gem>("gems")))
                    if (gem.Position.Y > 600)
                        h.Touch(gem.Position);
                Assert.Equal(40, h.Level.Score);
                // Collecting the lower gems brings the score to 40, the bomb's BreakVal, and that
                // starts its timer.
                Assert.True(bomb.TimerStarted);
            }
        }

        [Fact]
        public void FallingEnemiesLethalTilesAndABombThatRunsOutKill()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.GoToRoom(0);
                // Dropping the player just below row 15 of room 0 kills at once.
                h.MovePlayer(new Vector2(300, 15 * Tile.Height + 10));
                Assert.False(h.Player.IsAlive);

                h.GoToRoom(13);
                // Standing on room 13's tile at column 6, row 14 kills within 2 steps.
                h.MovePlayer(new Vector2(6 * Tile.Width + 32, 14 * Tile.Height));
                h.Step(2);
                Assert.False(h.Player.IsAlive);

                h.GoToRoom(4);
                Enemy monster = h.List<Enemy>("enemies")[0];
                h.MovePlayer(monster.Position);
                Assert.False(h.Player.IsAlive);

                h.GoToRoom(0);
                // Forcing the timer almost to zero makes the bomb blow up within 5 steps. Thirty
                // steps later the death zoom is past 1.1 and the music has stopped.
                h.List<Bomb>("bombs")[0].Timer = 0.05f;
                h.Step(5);
                Assert.True(h.Level.bombExploded);
                Assert.False(h.Player.IsAlive);
                h.Step(30);
                Assert.True(((Camera2D)h["camera"]).Scale > 1.1f);
                Assert.NotEqual(MediaState.Playing, MediaPlayer.State);
            }
        }

        [Fact]
        public void SwitchesFlipPhantomsAndBreakableAndStalactiteTilesDrop()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.GoToRoom(14);
                Assert.True(h.Level.GetTiles(6, 14).On);
                Assert.False(h.Level.GetTiles(10, 14).On);
                // Touching the switch swaps the two phantom tiles: the one that was on turns off
                // and the other turns on.
                h.MovePlayer(h.Level.switchs[0].Position);
                Assert.False(h.Level.GetTiles(6, 14).On);
                Assert.True(h.Level.GetTiles(10, 14).On);

                h.GoToRoom(8);
                // After 10 frames on tile 7, the player steps to tile 8 for only 5 frames: 7 drops
                // while 8 does not yet.
                h.MovePlayer(new Vector2(7 * Tile.Width + 32, 14 * Tile.Height));
                h.Step(10);
                h.MovePlayer(new Vector2(8 * Tile.Width + 32, 14 * Tile.Height));
                h.Step(5);
                Assert.True(h.Level.GetTiles(7, 14).Dropping);
                Assert.False(h.Level.GetTiles(8, 14).Dropping);

                h.GoToRoom(10);
                // Standing under room 10's row-1 tile makes it start dropping, and its Y grows.
                float top = h.Level.GetTiles(6, 1).CurrentPos.Y;
                h.MovePlayer(new Vector2(6 * Tile.Width + 32, 14 * Tile.Height));
                h.Step(10);
                Assert.True(h.Level.GetTiles(6, 1).Dropping);
                Assert.True(h.Level.GetTiles(6, 1).CurrentPos.Y > top);
            }
        }

        [Fact]
        public void KnivesArePickedUpThrownWhileMovingAndKillButRobotsStopThemAndTheirMissilesClimbOnEachLaunch()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.GoToRoom(5);
                Knife knife = h.List<Knife>("knives")[0];
                h.Touch(knife.Position);
                Assert.Equal(1, h.Level.NbKnives);
                Assert.True(h.Level.KnifeCollected[0]);

                Enemy monster = h.List<Enemy>("enemies")[0];
                h.MovePlayer(monster.Position - new Vector2(250, 0));
                h.Step(3, Keys.Right);
                // Pressing X while moving throws the only knife, leaving the count at 0.
                h.Step(1, Keys.Right, Keys.X);
                Assert.Equal(0, h.Level.NbKnives);
                h.WaitFor(() => !monster.IsAlive, 2);

                h.GoToRoom(18);
                // The knife is granted directly so the robot test does not depend on a pickup.
                h.Level.NbKnives = 1;
                Enemy robot = h.List<Enemy>("enemies")[0];
                h.MovePlayer(robot.Position - new Vector2(150, 0));
                h.Step(3, Keys.Right);
                h.Step(1, Keys.Right, Keys.X);
                h.WaitFor(() => !h.Player.proj[0].Alive, 2);
                Assert.True(robot.IsAlive);

                Projectile missile = robot.Projectiles[0];
                // 166666 ticks is about one 60th of a second, one frame.
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(166666));
                // Each relaunch, even after 100 frames of the previous flight, must move the
                // missile up 4 on its first update.
                for (int launch = 0; launch < 2; launch++)
                {
                    missile.SetAlive(new Vector2(300, 300), Vector2.Zero, 0);
                    Rectangle start = missile.BoundingRectangle;
                    missile.Update(frame);
                    Assert.Equal(new Point(start.X, start.Y - 4), missile.BoundingRectangle.Location);
                    for (int i = 0; i < 100; i++)
                        missile.Update(frame);
                }
            }
        }

        [Fact]
        public void EnterPausesTheRoomAndResumesIt()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.GoToRoom(0);
                h.Press(Keys.Enter);
                Assert.True(h.Level.GamePaused);
                Vector2 position = h.Player.Position;
                // While paused, held input must not move the player; after unpausing it must.
                h.Step(20, Keys.Right);
                Assert.Equal(position, h.Player.Position);
                h.Press(Keys.Enter);
                Assert.False(h.Level.GamePaused);
                h.Step(20, Keys.Right);
                Assert.NotEqual(position, h.Player.Position);
            }
        }

        [Fact]
        public void DeathReplaysTheRoomWithALifeLessAndTheLastOneEndsOnTheMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.GoToRoom(3);
                h.MovePlayer(new Vector2(300, 16 * Tile.Height));
                // The life is taken at death. After the 3.6-second replay the same room restarts
                // with the count unchanged.
                Assert.Equal(4, h.Level.NbLives);
                h.Wait(3.6f);
                Assert.Equal(3, (int)h["levelIndex"]);
                Assert.Equal(4, h.Level.NbLives);
                Assert.Equal(GAME_STATE.GAME, h.State);

                h.SkipTitle();
                // Dying on the last life returns to the main menu with the game's lives reset to 5
                // and no current room.
                h.Level.NbLives = 1;
                h.MovePlayer(new Vector2(300, 16 * Tile.Height));
                h.Wait(3.6f);
                Assert.Equal(GAME_STATE.MAIN_MENU, h.State);
                Assert.Equal(5, h.Game.Lives);
                Assert.Equal(-1, (int)h["levelIndex"]);
            }
        }

        [Fact]
        public void TheExitOfRoom29EndsTheAdventureAndSavesRooms0To29Completed()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.GoToRoom(29);
                // Room 29 plays the boss music.
                Assert.Same(h["music_boss"], MediaPlayer.Queue.ActiveSong);
                h.FinishRoom();
                h.WaitFor(() => h.State == GAME_STATE.END_GAME, 3);
                // The save file and the in-memory save both mark rooms 0 to 29 completed, and room
                // 30 stays incomplete.
                Assert.Contains("<levelCompleted>true</levelCompleted>", File.ReadAllText(h.SaveFile));
                Assert.True(h.Game.save.GetRange(0, 30).TrueForAll(entry => entry.levelCompleted));
                Assert.False(h.Game.save[30].levelCompleted);
                // Two A presses go through the challenge unlock screen back to the main menu.
                h.Press(Keys.A);
                Assert.Equal(GAME_STATE.END_UNLOCKED_CHALLENGE, h.State);
                h.Press(Keys.A);
                Assert.Equal(GAME_STATE.MAIN_MENU, h.State);
            }
        }
    }
}
