/*
 * Tests each job of the game end to end on the shared GameFixture, with every test body running
 * inside Do on the game thread. Tests press or hold the virtual pad and step frames. They then
 * check private game state read by name, particle counts and back-buffer pixels. The one game
 * carries over between tests, so each starts by forcing _gameState or starting a new game. Only
 * the high-score test turns trial mode off, and its finally turns it back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ParticleEngine;
using SkinnedModel;
using Xunit;

namespace Beware_of_the_Penguins
{
    /// <summary>
    /// One test for each job of the game, through the game as Program.Main starts it, with the virtual pad.
    /// </summary>
    [Collection("Game")]
    public class JobTests
    {
        private readonly GameFixture _game;

        public JobTests(GameFixture game)
        {
            _game = game;
        }

        private ModelObject Player => _game.Get<ModelObject>("_player");

        private CameraObject Camera => _game.Get<CameraObject>("_camera");

        /// <summary>
        /// Counts the particles in a system's private list; in the stub a particle leaves that list
        /// once its age reaches the settings' Duration.
        /// </summary>
        private static Int32 Particles(ParticleSystem system) => GameFixture.Get<IList>(system, "_particles").Count;

        /// <summary>
        /// Drops the height and normalizes, so directions compare on the ground; a vertical or zero
        /// vector gives NaN, which fails any comparison.
        /// </summary>
        private static Vector3 Flat(Vector3 vector) => Vector3.Normalize(new Vector3(vector.X, 0, vector.Z));

        /// <summary>
        /// Presses DPadDown item times below where ToMainMenu leaves the icon, then A; for example,
        /// Open(2, Options) presses down twice.
        /// </summary>
        private void Open(Int32 item, GameStates state, UInt32? screen = null)
        {
            _game.ToMainMenu();
            for (var i = 0; i < item; i++)
                _game.Press(Buttons.DPadDown);
            _game.Press(Buttons.A);
            Assert.Equal(state, _game.State);
            if (screen != null)
                GameFixture.AssertColor(screen.Value, _game.Screen());
        }

        /// <summary>
        /// Starts a game in which only penguins[0] stays in play: every other penguin is made
        /// inactive, with its ObjectTimer set to an hour.
        /// </summary>
        private ModelObject NewGameWithOnePenguin()
        {
            _game.NewGame();
            var penguins = _game.Get<List<ModelObject>>("_penguins");
            foreach (var other in penguins.Skip(1))
            {
                other.Active = false;
                other.ObjectTimer = TimeSpan.FromHours(1);
            }
            return penguins[0];
        }

        private void Back()
        {
            _game.Press(Buttons.B);
            Assert.Equal(GameStates.MainMenu, _game.State);
        }

        [Fact]
        public void Start_shows_the_splash_then_the_main_menu_after_five_seconds_or_on_A()
        {
            _game.Do(() =>
            {
                // With the menu unloaded, the first splash frame must give a 1280 by 720 back
                // buffer and a countdown just under five seconds.
                _game.Set("_gameState", GameStates.Splash);
                _game.Set("_loadMenuState", LoadState.NotLoaded);
                _game.Step();
                Assert.Equal(1280, _game.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(720, _game.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                GameFixture.AssertColor(0x2e7d32, _game.Screen(400, 200));
                Assert.True(_game.Get<TimeSpan>("_gameTimer") > TimeSpan.FromSeconds(4.9));

                // The countdown must fall below 0.2 seconds within 400 frames while the splash
                // stays up. The main menu must then follow within 30 frames, with the timer
                // between -0.1 and 0 seconds.
                _game.StepUntil(() => _game.Get<TimeSpan>("_gameTimer") < TimeSpan.FromSeconds(0.2), 400);
                Assert.Equal(GameStates.Splash, _game.State);
                _game.StepUntil(() => _game.State == GameStates.MainMenu, 30);
                Assert.InRange(_game.Get<TimeSpan>("_gameTimer"), TimeSpan.FromSeconds(-0.1), TimeSpan.Zero);

                // Second pass: A skips the splash with more than four seconds left.
                _game.Set("_gameState", GameStates.Splash);
                _game.Set("_loadMenuState", LoadState.NotLoaded);
                _game.Step();
                _game.Press(Buttons.A);
                Assert.Equal(GameStates.MainMenu, _game.State);
                Assert.True(_game.Get<TimeSpan>("_gameTimer") > TimeSpan.FromSeconds(4));
            });
        }

        [Fact]
        public void Main_menu_opens_the_item_under_the_select_icon_and_holds_Purchase_in_trial()
        {
            _game.Do(() =>
            {
                _game.ToMainMenu();
                GameFixture.AssertColor(0x0d47a1, _game.Screen());
                GameFixture.AssertColor(0xff6f00, _game.Screen(310, 345));

                _game.Press(Buttons.DPadDown);
                GameFixture.AssertColor(0xff6f00, _game.Screen(310, 390));
                // Holding the left stick down for one frame moves the icon one item, like
                // DPadDown. Item 1 sits at y 390, 45 below item 0, so two more moves put item 3 at
                // 390 + 90 = 480.
                _game.Hold(new GamePadState(new Vector2(0, -1), Vector2.Zero, 0, 0, new Buttons[0]), 1);
                _game.Press(Buttons.DPadDown);
                GameFixture.AssertColor(0xff6f00, _game.Screen(310, 480));
                _game.Press(Buttons.A);
                Assert.Equal(GameStates.Purchase, _game.State);

                // Item 3 is Purchase in the trial menu list and HighScores in the bought one.
                Assert.Equal(GameStates.Purchase, GameFixture.Get<GameStates>(_game.Get<IList>("_mainMenuTrialMode")[3], "GameState"));
                Assert.Equal(GameStates.HighScores, GameFixture.Get<GameStates>(_game.Get<IList>("_mainMenuPurchaseMode")[3], "GameState"));
            });
        }

        [Fact]
        public void Help_opens_and_B_goes_back()
        {
            _game.Do(() =>
            {
                Open(1, GameStates.Help, 0x5d4037);
                Back();
            });
        }

        [Fact]
        public void Options_toggle_mute_music_mute_sound_and_invert_Y_and_step_the_difficulty_of_the_next_game()
        {
            _game.Do(() =>
            {
                Open(2, GameStates.Options, 0x00838f);
                // Three DPadUp presses put the cursor on mute music, the first option the loop
                // toggles.
                _game.Press(Buttons.DPadUp, Buttons.DPadUp, Buttons.DPadUp);

                foreach (var option in new[] { "_muteMusic", "_muteSound" })
                {
                    _game.Press(Buttons.A);
                    Assert.Equal(1, _game.Get<Int32>(option));
                    _game.Press(Buttons.A);
                    Assert.Equal(0, _game.Get<Int32>(option));
                    _game.Press(Buttons.DPadDown);
                }

                // Invert Y stores -1 when on and 1 when off; the next A turns it back off before
                // the cursor moves down to difficulty.
                _game.Press(Buttons.A);
                Assert.Equal(-1, _game.Get<Int32>("_invertedYAxis"));
                GameFixture.AssertColor(0x1b5e20, _game.Screen(350, 485));
                _game.Press(Buttons.A, Buttons.DPadDown);
                Assert.Equal(1, _game.Get<Int32>("_invertedYAxis"));

                // Two A presses step the difficulty to Hard, then Baby, and a new game at Baby
                // spawns 50 penguins.
                _game.Press(Buttons.A);
                Assert.Equal("Hard", _game.Get<String>("_difficultyString"));
                _game.Press(Buttons.A);
                Assert.Equal("Baby", _game.Get<String>("_difficultyString"));
                _game.Press(Buttons.B);
                _game.NewGame();
                Assert.Equal(50, _game.Get<List<ModelObject>>("_penguins").Count);

                _game.ToMainMenu();
                // Reopens Options through the menu and presses A three times, which must end on
                // Normal with a _penguinCount of 200.
                _game.Press(Buttons.DPadDown, Buttons.DPadDown, Buttons.A, Buttons.A, Buttons.A, Buttons.A);
                Assert.Equal("Normal", _game.Get<String>("_difficultyString"));
                Assert.Equal(200, _game.Get<Int32>("_penguinCount"));
            });
        }

        [Fact]
        public void Credits_scroll_up_as_time_passes_and_B_goes_back()
        {
            _game.Do(() =>
            {
                // Entry 5 of _credits must rise between 20 and 40 units in 30 frames.
                Open(4, GameStates.Credits, 0xf9a825);

                var credit = _game.Get<IList>("_credits")[5];
                var top = GameFixture.Get<Vector2>(credit, "Position").Y;
                _game.Step(30);
                Assert.InRange(top - GameFixture.Get<Vector2>(credit, "Position").Y, 20, 40);
                Back();
            });
        }

        [Fact]
        public void Purchase_asks_to_sign_in_on_X_and_the_game_stays_in_trial()
        {
            _game.Do(() =>
            {
                Open(3, GameStates.Purchase, 0xad1457);

                // The sign-in prompt is looked for on standard output, so Console.Out is swapped
                // for a StringWriter and restored in finally even if a press throws.
                var console = Console.Out;
                var output = new StringWriter();
                Console.SetOut(output);
                try
                {
                    _game.Press(Buttons.X);
                    _game.Step(5);
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("Sign in", output.ToString());
                // Asking to sign in sets _promptedSignOn but doesn't buy the game: trial mode
                // stays on and the screen stays Purchase.
                Assert.True(_game.Get<Boolean>("_promptedSignOn"));
                Assert.True(Guide.IsTrialMode);
                Assert.Equal(GameStates.Purchase, _game.State);
                Back();
            });
        }

        [Fact]
        public void Exit_ends_the_game()
        {
            _game.Do(() =>
            {
                var exiting = false;
                // The handler records the exit and cancels it, so the shared game keeps running
                // for later tests.
                EventHandler<ExitingEventArgs> stay = (sender, args) => { exiting = true; args.Cancel = true; };
                _game.Game.Exiting += stay;
                try
                {
                    Open(5, GameStates.Exit);
                    Assert.True(exiting);
                }
                finally
                {
                    // Done in finally so that a failed assertion can't leave the handler attached
                    // or the state at Exit for the next test.
                    _game.Game.Exiting -= stay;
                    _game.Set("_gameState", GameStates.MainMenu);
                }
            });
        }

        [Fact]
        public void New_game_loads_the_world_in_trial_and_A_starts_playing()
        {
            _game.Do(() =>
            {
                _game.ToMainMenu();
                // A on the first item enters Loading; the world must reach Loaded within
                // StepUntil's default of 600 frames.
                _game.Press(Buttons.A);
                Assert.Equal(GameStates.Loading, _game.State);
                _game.StepUntil(() => _game.Get<LoadState>("_loadGameState") == LoadState.Loaded);
                // One more frame draws the loaded screen before two of its pixels are sampled.
                _game.Step();
                GameFixture.AssertColor(0xe65100, _game.Screen());
                GameFixture.AssertColor(0x2e7d32, _game.Screen(300, 600));

                _game.Press(Buttons.A);
                Assert.Equal(GameStates.Playing, _game.State);
                // A trial game starts the player at 0.25 health, against 1 in a bought game.
                Assert.Equal(_game.Get<Int32>("_penguinCount"), _game.Get<List<ModelObject>>("_penguins").Count);
                Assert.Equal(0.25f, Player.Health);
                GameFixture.AssertColor(0x000000, _game.Screen(60, 60));
            });
        }

        [Fact]
        public void Moving_walks_and_strafes_where_the_camera_looks_runs_on_stamina_jumps_and_drowns_off_the_island()
        {
            _game.Do(() =>
            {
                _game.NewGame();
                var look = Flat(Camera.LookAt - Camera.Position);
                _game.Hold(new GamePadState(Vector2.Zero, new Vector2(1, 0), 0, 0, new Buttons[0]), 5);
                var turned = Flat(Camera.LookAt - Camera.Position);
                // Cross(look, Up) points to look's right on the ground; for example,
                // Cross((0,0,-1), (0,1,0)) is (1,0,0). A positive dot therefore means the right
                // stick turned the view right.
                Assert.True(Vector3.Dot(turned, Vector3.Cross(look, Vector3.Up)) > 0.1f);

                var start = Player.Translation;
                _game.Hold(new GamePadState(new Vector2(0, 1), Vector2.Zero, 0, 0, new Buttons[0]), 30);
                Assert.True(Vector3.Dot(Flat(Player.Translation - start), turned) > 0.99f);

                _game.Step(120);
                start = Player.Translation;
                // Left stick right strafes toward Cross(turned, Up), the right side of the view.
                _game.Hold(new GamePadState(new Vector2(1, 0), Vector2.Zero, 0, 0, new Buttons[0]), 30);
                Assert.True(Vector3.Dot(Flat(Player.Translation - start), Vector3.Cross(turned, Vector3.Up)) > 0.99f);

                _game.Hold(new GamePadState(Vector2.Zero, new Vector2(0, 1), 0, 0, new Buttons[0]), 20);
                Assert.True(Camera.LookAt.Y > Camera.Position.Y);

                // The left trigger held while walking runs, spending stamina below 0.99 within 30
                // frames.
                _game.Hold(new GamePadState(new Vector2(0, 1), Vector2.Zero, 1, 0, new Buttons[0]), 30);
                Assert.True(Player.Stamina < 0.99f);

                var ground = Player.Translation.Y;
                _game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A), 10);
                Assert.True(Player.Translation.Y > ground + 1);

                // From this position, facing Forward, 60 frames of walking must put the player
                // under water. Health must then drop below the 0.25 trial start within 120 more
                // frames.
                Player.Forward = Vector3.Forward;
                Player.Translation = new Vector3(166, 10, 495);
                _game.Hold(new GamePadState(new Vector2(0, 1), Vector2.Zero, 0, 0, new Buttons[0]), 60);
                _game.StepUntil(() => Player.Health < 0.25f, 120);
                Assert.True(_game.Get<Boolean>("_isUnderWater"));
            });
        }

        [Fact]
        public void Shooting_fires_a_dart_where_the_camera_looks_that_kills_a_walking_penguin_and_25_kills_make_level_2()
        {
            _game.Do(() =>
            {
                var penguin = NewGameWithOnePenguin();
                var score = _game.Get<ScoreObject>("_playerScore");
                // Kills start at 24, so the one kill in this test makes 25, which must raise the
                // level to 2.
                score.Kills = 24;

                // One frame of full right trigger fires exactly one dart; Single fails if none or
                // several are active.
                _game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1, new Buttons[0]), 1);
                var dart = _game.Get<List<ModelObject>>("_darts").Single(d => d.Active);
                Assert.True(Vector3.Dot(Vector3.Normalize(dart.Velocity), Vector3.Normalize(Camera.LookAt - Camera.Position)) > 0.99f);
                Assert.Equal(3, Particles(_game.Get<ParticleSystem>("_smoke")));

                // The penguin is placed 10 units ahead of the dart along its flight, so the dart
                // reaches it within the 60 frames allowed.
                penguin.Translation = dart.Translation + Vector3.Normalize(dart.Velocity) * 10;
                _game.StepUntil(() => !dart.Active, 60);
                Assert.Equal(25, score.Kills);
                Assert.Equal(2, score.Level);
                Assert.Same(_game.Get<AnimationClip>("_clipPenguinDie01"), penguin.AnimationPlayer.CurrentClip);
                Assert.Equal(6, Particles(_game.Get<ParticleSystem>("_bloodSplat")));
                Assert.Contains(_game.Get<List<QuadObject>>("_drawQuads"), q => q.Active);

                // The dying penguin stays active for at least 60 frames and goes inactive within
                // 60 more.
                _game.Step(60);
                Assert.True(penguin.Active);
                _game.StepUntil(() => !penguin.Active, 60);
            });
        }

        [Fact]
        public void Penguins_walk_at_the_player_and_lower_health_on_contact()
        {
            _game.Do(() =>
            {
                var penguin = NewGameWithOnePenguin();
                // The penguin starts 20 units along X from the player; within 10 frames it must be
                // closer and marked for the radar.
                penguin.Translation = Player.Translation + new Vector3(20, 0, 0);
                _game.Step(10);
                Assert.True(Vector3.Distance(penguin.Translation, Player.Translation) < 20);
                Assert.True(penguin.DrawOnRadar);

                // Contact must lower health below 0.25 within 600 frames and leave at least one
                // health drop active.
                _game.StepUntil(() => Player.Health < 0.25f);
                Assert.Contains(_game.Get<List<Texture2DObject>>("_healthDrops"), d => d.Active);
            });
        }

        [Fact]
        public void Pause_on_Start_resumes_or_quits_to_the_main_menu()
        {
            _game.Do(() =>
            {
                _game.NewGame();
                // Start pauses and A resumes. Start, DPadDown and A then pick the second pause
                // item, which quits to the main menu.
                _game.Press(Buttons.Start);
                Assert.Equal(GameStates.Paused, _game.State);
                GameFixture.AssertColor(0x37474f, _game.Screen());
                _game.Press(Buttons.A);
                Assert.Equal(GameStates.Playing, _game.State);

                _game.Press(Buttons.Start, Buttons.DPadDown, Buttons.A);
                Assert.Equal(GameStates.MainMenu, _game.State);
            });
        }

        [Fact]
        public void Game_over_at_health_0_goes_to_Purchase_in_trial()
        {
            _game.Do(() =>
            {
                _game.NewGame();
                // Health 0 must give Dead after one frame; in trial, A on that screen leads to
                // Purchase.
                Player.Health = 0;
                _game.Step();
                Assert.Equal(GameStates.Dead, _game.State);
                GameFixture.AssertColor(0xb71c1c, _game.Screen());
                _game.Press(Buttons.A);
                Assert.Equal(GameStates.Purchase, _game.State);
            });
        }

        [Fact]
        public void High_scores_when_bought_take_the_name_from_standard_input_and_save_the_score()
        {
            // Console.In is saved and trial mode is turned off before Do, so finally restores both
            // even if Do rethrows.
            var input = Console.In;
            GameFixture.SetTrialMode(false);
            try
            {
                _game.Do(() =>
                {
                    _game.NewGame();
                    Assert.Equal(1f, Player.Health);
                    var score = _game.Get<ScoreObject>("_playerScore");
                    score.Kills = 7;
                    Player.Health = 0;
                    _game.Step();

                    // The name is queued on standard input as one line before A, so the game reads
                    // "Tester" when it asks for a name.
                    Console.SetIn(new StringReader("Tester" + Environment.NewLine));
                    _game.Press(Buttons.A);
                    _game.StepUntil(() => StorageObject.SaveStatus == StorageActionStatus.Complete);
                    Assert.Equal(GameStates.HighScores, _game.State);
                    GameFixture.AssertColor(0x4527a0, _game.Screen());
                    Assert.Equal("Tester", score.Name);
                    Assert.Contains(score, _game.Get<List<ScoreObject>>("_currentScores"));

                    // Clears StorageObject through its private static Reset and reopens the
                    // container. It then runs GamerServicesDispatcher.Update, the dispatcher the
                    // storage stub completes its results through. This makes ReadFile load the
                    // saved score back from disk.
                    typeof(StorageObject).GetMethod("Reset", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                    StorageObject.OpenContainer();
                    GamerServicesDispatcher.Update();
                    Assert.Contains(StorageObject.ReadFile<ScoreObject>(), s => s.Id == score.Id && s.Name == "Tester" && s.Kills == 7);
                });
            }
            finally
            {
                GameFixture.SetTrialMode(true);
                Console.SetIn(input);
            }
        }
    }
}
