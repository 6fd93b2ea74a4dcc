/*
 * Tests how Level reads a room's grid file and its companion title-and-bombs file, and the rule
 * that unlocks the last room. It shares one StartedGame, whose service provider lets a Level be
 * built outside play. Load writes both texts to a temporary folder and builds the Level from them.
 * Then it deletes the folder whether construction returned or threw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace SimpleSeriesPlateformer.Tests
{
    public class LevelTests : IClassFixture<StartedGame>
    {
        readonly GameHarness h;

        public LevelTests(StartedGame game)
        {
            h = game.Harness;
        }

        /// <summary>
        /// The grid holds one text row per tile row. The second text starts with the room title,
        /// followed by one line per bomb.
        /// </summary>
        Level Load(string grid, string bombs)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "room.txt"), grid);
            File.WriteAllText(Path.Combine(folder, "roombis.txt"), bombs);
            try
            {
                return new Level(h.Game.Services, Path.Combine(folder, "room.txt"), Path.Combine(folder, "roombis.txt"), 3, "background_0", 0, 0);
            }
            finally
            {
                // The finally block runs after the constructor returns or throws, so the refusal
                // tests leave no folder behind either.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ALineOfAnotherWidthIsRefused()
        {
            // The third row has three characters against four in the rows above; the message
            // counts lines from 1.
            Exception error = Assert.Throws<Exception>(() => Load("*..X\n====\n===\n", "Title\n"));
            Assert.Contains("line 3", error.Message);
        }

        [Fact]
        public void ARoomNeedsExactlyOneStartAndAnExit()
        {
            // In these grids '*' marks the start and 'X' the exit. A missing start, two starts, or
            // a missing exit each throw NotSupportedException.
            Assert.Contains("starting point", Assert.Throws<NotSupportedException>(() => Load("...X\n====\n", "Title\n")).Message);
            Assert.Contains("one starting point", Assert.Throws<NotSupportedException>(() => Load("**.X\n====\n", "Title\n")).Message);
            Assert.Contains("exit", Assert.Throws<NotSupportedException>(() => Load("*...\n====\n", "Title\n")).Message);
        }

        [Fact]
        public void BombLinesGivePriceThenTimerAndAPriceFreezesTheBomb()
        {
            // Per the assertions, the first number on a bomb line is the price (BreakVal) and the
            // second the timer. A nonzero price leaves the timer stopped, and a price of 0 starts
            // it at once.
            Level level = Load("*12X\n====\n", "The Title\n150 30 1\n0 12 2\n");
            Assert.Equal("The Title", level.TextIntro);
            List<Bomb> bombs = (List<Bomb>)GameHarness.Get(level, "bombs");
            Assert.Equal(150, bombs[0].BreakVal);
            Assert.Equal(30f, bombs[0].Timer);
            Assert.False(bombs[0].TimerStarted);
            Assert.Equal(0, bombs[1].BreakVal);
            Assert.Equal(12f, bombs[1].Timer);
            Assert.True(bombs[1].TimerStarted);
        }

        [Fact]
        public void TheLastRoomUnlocksOnlyWhenRooms0To29AreGatheredAndRoom30IsNotDone()
        {
            // LastLevelUnlocked is private, so it is reached by reflection.
            MethodInfo lastLevelUnlocked = typeof(PlatformerGame).GetMethod("LastLevelUnlocked", BindingFlags.Instance | BindingFlags.NonPublic);
            // This replaces the shared game's save list with 31 entries: rooms 0 to 29 done and
            // gathered, room 30 untouched.
            h.Game.save = new List<Save.SaveGameData>();
            for (int i = 0; i < 31; i++)
                h.Game.save.Add(new Save.SaveGameData { levelCompleted = i < 30, gatheringCompleted = i < 30 });
            Assert.True((bool)lastLevelUnlocked.Invoke(h.Game, null));
            // Each change breaks one condition: an ungathered room 29 locks the last room, and so
            // does a room 30 already completed.
            h.Game.save[29].gatheringCompleted = false;
            Assert.False((bool)lastLevelUnlocked.Invoke(h.Game, null));
            h.Game.save[29].gatheringCompleted = true;
            h.Game.save[30].levelCompleted = true;
            Assert.False((bool)lastLevelUnlocked.Invoke(h.Game, null));
        }
    }
}
