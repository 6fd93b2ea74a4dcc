using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleSeriesPlateformer.Tests
{
    /// <summary>
    /// Starts PlatformerGame as Program does (one RunOneFrame for its window, device and content),
    /// then steps its Update and Draw at 60 frames a second, with keys held through MonoGame's own
    /// keyboard state. Saves go to a folder of the test's own (XDG_DATA_HOME).
    /// </summary>
    sealed class GameHarness : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly MethodInfo update = typeof(Game).GetMethod("Update", Any);
        static readonly MethodInfo draw = typeof(Game).GetMethod("Draw", Any);
        static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", Any);
        static readonly TimeSpan frame = TimeSpan.FromTicks(166666);

        public readonly PlatformerGame Game;
        public readonly string SaveFolder;
        readonly bool ownsSaveFolder;
        TimeSpan total;

        public GameHarness(string saveFolder = null)
        {
            ownsSaveFolder = saveFolder == null;
            SaveFolder = saveFolder ?? Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
            Set(typeof(PlatformerGame), "device", null);
            Game = new PlatformerGame();
            Game.RunOneFrame();
        }

        static FieldInfo Field(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            while (type.GetField(name, Any) == null)
                type = type.BaseType;
            return type.GetField(name, Any);
        }

        public static object Get(object target, string name)
        {
            return Field(target, name).GetValue(target is Type ? null : target);
        }

        public static void Set(object target, string name, object value)
        {
            Field(target, name).SetValue(target is Type ? null : target, value);
        }

        public object this[string field]
        {
            get { return Get(Game, field); }
            set { Set(Game, field, value); }
        }

        public GAME_STATE State { get { return (GAME_STATE)this["gameState"]; } }
        public Level Level { get { return (Level)this["level"]; } }
        public string SaveFile
        {
            get { return Directory.GetFiles(SaveFolder, "Not_Signed_In.sav", SearchOption.AllDirectories)[0]; }
        }

        public void Step(int frames, params Keys[] keys)
        {
            setKeys.Invoke(null, new object[] { new List<Keys>(keys) });
            for (int i = 0; i < frames; i++)
            {
                total += frame;
                GameTime gameTime = new GameTime(total, frame);
                update.Invoke(Game, new object[] { gameTime });
                draw.Invoke(Game, new object[] { gameTime });
            }
        }

        public void Press(Keys key)
        {
            Step(1, key);
            Step(1);
        }

        public void Wait(float seconds)
        {
            Step((int)Math.Ceiling(seconds * 60));
        }

        /// <summary>Steps until the condition holds; fails after the given seconds.</summary>
        public void WaitFor(Func<bool> condition, float seconds, params Keys[] keys)
        {
            for (int i = 0; i < seconds * 60; i++)
            {
                if (condition())
                    return;
                Step(1, keys);
            }
            Assert.True(condition(), "the game never reached the awaited state");
        }

        public void ToMainMenu()
        {
            WaitFor(() => State == GAME_STATE.PRESS_START, 4);
            Press(Keys.Enter);
            Assert.Equal(GAME_STATE.MAIN_MENU, State);
        }

        /// <summary>From the main menu, starts the adventure and waits until room 0 plays.</summary>
        public void StartAdventure()
        {
            Press(Keys.A);
            WaitFor(() => State == GAME_STATE.GAME, 9);
            WaitUntilPlaying();
        }

        /// <summary>Waits through the room's title screen and the camera's intro zoom.</summary>
        public void WaitUntilPlaying()
        {
            WaitFor(() => (float)this["curTimer"] < -0.1f && (float)this["introTimer"] <= 0
                && ((Camera2D)this["camera"]).Scale - 1f < 0.001f, 8);
            Step(1);
        }

        /// <summary>
        /// Loads an adventure room the way the game does after an exit (levelIndex is the room
        /// just finished, LOADING_LEVEL loads the next) and waits until it plays.
        /// </summary>
        public void GoToRoom(int index)
        {
            this["levelIndex"] = index - 1;
            this["reload"] = false;
            this["previousGameState"] = GAME_STATE.GAME;
            this["gameState"] = GAME_STATE.LOADING_LEVEL;
            this["curTimer"] = 2f;
            typeof(PlatformerGame).GetMethod("LoadTitleName", Any).Invoke(Game, new object[] { "Levels/" + index + "bis.txt" });
            Step(1);
            SkipTitle();
        }

        /// <summary>Ends the room's title screen and intro zoom at once.</summary>
        public void SkipTitle()
        {
            this["curTimer"] = -0.2f;
            this["introTimer"] = 0f;
            ((Camera2D)this["camera"]).Scale = 1f;
            Step(1);
        }

        public List<T> List<T>(string name)
        {
            return (List<T>)Get(Level, name);
        }

        public Player Player { get { return Level.Player; } }

        /// <summary>Puts the player's feet on a point of the room and runs one frame there.</summary>
        public void MovePlayer(Vector2 position)
        {
            Player.Position = position;
            Player.Velocity = Vector2.Zero;
            Step(1);
        }

        /// <summary>
        /// Puts the player just beside a pick-up, as when walking into it: a pick-up whose centre
        /// lies inside the player's box is not taken.
        /// </summary>
        public void Touch(Vector2 point)
        {
            MovePlayer(point + new Vector2(30, 0));
        }

        /// <summary>Takes every gem, then every bomb, then walks onto the exit.</summary>
        public void FinishRoom()
        {
            foreach (Gem gem in new List<Gem>(List<Gem>("gems")))
                Touch(gem.Position);
            foreach (Bomb bomb in new List<Bomb>(List<Bomb>("bombs")))
                Touch(bomb.Position);
            Point exit = (Point)Get(Level, "exit");
            MovePlayer(new Vector2(exit.X, exit.Y + Tile.Height / 2));
            Step(1);
            Assert.True(Level.ReachedExit);
        }

        public void Dispose()
        {
            Step(0);
            Game.Dispose();
            if (ownsSaveFolder)
                Directory.Delete(SaveFolder, true);
        }
    }
}
