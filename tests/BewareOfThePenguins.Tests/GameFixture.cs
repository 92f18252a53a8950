/*
 * Runs one shared game on a single background thread. The constructor starts the thread and builds
 * the game and a VirtualGamePad on it, and Do hands each test body to that thread and waits for
 * it. The step, pad and reflection helpers don't switch threads themselves, so tests call them
 * inside Do. Private members are read and written by name, and the screen is checked one
 * back-buffer pixel at a time.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Beware_of_the_Penguins
{
    /// <summary>
    /// xUnit builds one GameFixture for every test class in the "Game" collection and runs those
    /// tests one at a time, so they all share one game.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// One game a test run, stepped frame by frame on one thread, with the virtual game pad pressed.
    /// </summary>
    public class GameFixture : IDisposable
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

        public BewareOfThePenguins Game;

        public VirtualGamePad Pad;

        public GameFixture()
        {
            // Set before the game exists, so the storage stub's folder, which is built from the
            // user's data folder, lands in a new temporary directory for this run.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            // The only consumer of _work: it runs queued actions one at a time, in order, until
            // Dispose completes adding.
            new Thread(() =>
            {
                foreach (var action in _work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true }.Start();

            Do(() =>
            {
                Game = new BewareOfThePenguins();
                Pad = new VirtualGamePad();
                Game.RunOneFrame();
            });
        }

        public GameStates State => Get<GameStates>("_gameState");

        /// <summary>
        /// Blocks the caller until test has run on the game thread; an exception thrown there is
        /// captured and rethrown here with its original stack trace.
        /// </summary>
        public void Do(Action test)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                _work.Add(() =>
                {
                    try
                    {
                        test();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// Walks from the owner's type up through its base types and takes a field, then a
        /// property, of that name, public or not. A Type passed as owner is searched itself, which
        /// reaches static members. If no type has the name, type reaches null and GetField throws.
        /// </summary>
        private static MemberInfo Member(object owner, string name)
        {
            for (var type = owner as Type ?? owner.GetType(); ; type = type.BaseType)
            {
                var member = (MemberInfo)type.GetField(name, Private) ?? type.GetProperty(name, Private);
                if (member != null)
                    return member;
            }
        }

        public static T Get<T>(object owner, string name)
        {
            var member = Member(owner, name);
            return (T)(member is FieldInfo field ? field.GetValue(owner) : ((PropertyInfo)member).GetValue(owner));
        }

        public static void Set(object owner, string name, object value)
        {
            var member = Member(owner, name);
            if (member is FieldInfo field)
                field.SetValue(owner, value);
            else
                ((PropertyInfo)member).SetValue(owner, value);
        }

        public T Get<T>(string name) => Get<T>(Game, name);

        public void Set(string name, object value) => Set(Game, name, value);

        public void Step(int frames = 1)
        {
            for (var i = 0; i < frames; i++)
            {
                // Resets the game's clock before each frame, so time spent between steps isn't
                // counted into the next frame's elapsed time.
                Game.ResetElapsedTime();
                Game.RunOneFrame();
            }
        }

        public void Hold(GamePadState state, int frames)
        {
            Pad.Set(state);
            Step(frames);
            Pad.Set(new GamePadState());
            Step();
        }

        /// <summary>
        /// Each button gets its own press, one frame down and one frame up, so Press(A, A) is two
        /// presses.
        /// </summary>
        public void Press(params Buttons[] buttons)
        {
            foreach (var button in buttons)
                Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button), 1);
        }

        /// <summary>
        /// Checks done before each step, for at most frames steps, then fails the test if done is
        /// still false.
        /// </summary>
        public void StepUntil(Func<bool> done, int frames = 600)
        {
            while (!done() && frames-- > 0)
                Step();
            Assert.True(done());
        }

        public void ToMainMenu()
        {
            // Forces the state, then presses DPadUp five times; Open in JobTests counts items down
            // from where this leaves the select icon.
            Set("_gameState", GameStates.MainMenu);
            Press(Buttons.DPadUp, Buttons.DPadUp, Buttons.DPadUp, Buttons.DPadUp, Buttons.DPadUp);
        }

        public void NewGame()
        {
            ToMainMenu();
            Press(Buttons.A);
            StepUntil(() => Get<LoadState>("_loadGameState") == LoadState.Loaded);
            Press(Buttons.A);
            Assert.Equal(GameStates.Playing, State);
        }

        public static void SetTrialMode(bool trialMode) => Set(typeof(Guide), "IsTrialMode", trialMode);

        public Color Screen(int x = 1100, int y = 120)
        {
            var pixel = new Color[1];
            Game.GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        /// <summary>
        /// Splits 0xRRGGBB into bytes with alpha 255; for example, 0x2e7d32 gives R 0x2e, G 0x7d
        /// and B 0x32.
        /// </summary>
        public static void AssertColor(uint rgb, Color color)
        {
            Assert.Equal(new Color((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb), color);
        }

        public void Dispose()
        {
            _work.CompleteAdding();
        }
    }
}
