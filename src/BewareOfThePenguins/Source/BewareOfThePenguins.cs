/*
 * Runs the whole game as one state machine keyed on _gameState. Update first copies each
 * controller's current gamepad and keyboard state into the cached arrays and reads fresh ones,
 * then calls the matching UpdateX method. Draw calls the matching DrawX method, and the Paused and
 * Dead states draw the frozen play scene under an overlay. Assets load in stages: LoadContent
 * loads the splash assets and default options, the first splash frame calls LoadMenuObjects once,
 * and each visit to the Loading state calls LoadGameObjects, which rebuilds the penguins, darts,
 * igloos and HUD pools from the current difficulty fields. ValidateInput detects button edges by
 * comparing current and cached gamepad states, and it also overwrites _playerIndex, which later
 * picks the controller that drives play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

using ParticleEngine;
using SkinnedModel;

namespace Beware_of_the_Penguins
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class BewareOfThePenguins : Game
    {
        #region Constants

        /// <summary>
        /// Wrap point for the round-robin index into _plusOneQuads: UpdateDarts resets
        /// _plusOneIndex to 0 once it reaches this value, and UpdateQuads walks this many entries.
        /// </summary>
        private const Int32 PlusOneCount = 20;

        /// <summary>
        /// Size of the dart pool. Each shot takes the next dart in turn, so the 21st shot reuses
        /// the first dart even if it is still flying.
        /// </summary>
        private const Int32 DartCount = 20;

        /// <summary>
        /// LoadGameObjects places igloos 0 to 9 one by one with fixed coordinates, so changing this
        /// count also needs matching placement lines there.
        /// </summary>
        private const Int32 IglooCount = 10;

        /// <summary>
        /// Passed as the range argument to each penguin's UpdateRadarPosition, together with
        /// RadarRadius and _radarCenter.
        /// </summary>
        private const Single RadarRange = 250f;

        /// <summary>
        /// Passed as the radius argument to UpdateRadarPosition, next to RadarRange and the
        /// on-screen _radarCenter.
        /// </summary>
        private const Single RadarRadius = 58f;

        /// <summary>
        /// Rows shown on one high-score page. HandleInputHighScores enables shoulder-button
        /// scrolling only when there are more saved scores than this.
        /// </summary>
        private const Int32 MaxDisplayScores = 8;

        /// <summary>
        /// Size of the slice of penguins that gets gravity and collision checks in one frame. With
        /// 200 penguins, _penguinSet steps through 50, 100, 150 and 200 and then wraps back to 50,
        /// so each penguin is checked once every four frames.
        /// </summary>
        private const Int32 PenguinSetCount = 50;

        /// <summary>
        /// Pixel width of the name column. DrawHighScores cuts characters off a name until it fits,
        /// and also steps the X position by this amount to reach the kills column.
        /// </summary>
        private const Int32 HighScoresNameWidth = 275;

        private const Int32 HighScoresKillsWidth = 75;

        private const Int32 HighScoresLevelWidth = 75;

        /// <summary>
        /// Exclusive upper bound of the random distance passed to GetRandomPositionOffMap for every
        /// penguin's spawn point.
        /// </summary>
        private const Int32 PenguinSpawnRangeMax = 500;

        /// <summary>
        /// Inclusive lower bound of that random spawn distance, so Random.Next returns 100 to 499.
        /// </summary>
        private const Int32 PenguinSpawnRangeMin = 100;

        #endregion

        #region RandomGenerator

        /// <summary>
        /// Seeded in the constructor and seeded again by LoadGameObjects from the milliseconds part
        /// of the game time, which gives each round a new sequence.
        /// </summary>
        private Random _random;

        #endregion

        #region GameState

        /// <summary>
        /// Selects both the UpdateX and the DrawX method run each frame. The game starts on the
        /// splash screen.
        /// </summary>
        private GameStates _gameState = GameStates.Splash;

        #endregion

        #region Graphic API's Default Implementation

        /// <summary>
        /// Set up in the constructor for a 1280 by 720 back buffer. The HUD rectangles and the
        /// letterbox bars are laid out for exactly that size.
        /// </summary>
        private readonly GraphicsDeviceManager _graphics;

        private SpriteBatch _spriteBatch;

        #endregion

        #region Audio API Default Implementation

        /// <summary>
        /// Moved to the player's position and orientation each frame in UpdateModelObjects. Every
        /// Audio3DObject shares it, so positional sounds are heard from the player's point of view.
        /// </summary>
        private readonly AudioListener _audioListener = new AudioListener();

        #endregion

        #region Input API's Default Implementation

        /// <summary>
        /// The previous frame's gamepad state for each PlayerIndex slot. ValidateInput compares it
        /// with _currentGamePadStates to tell a new press from a held button.
        /// </summary>
        private readonly GamePadState[] _cachedGamePadStates;

        /// <summary>
        /// The gamepad state read at the top of this frame's Update, indexed by PlayerIndex cast to
        /// an integer.
        /// </summary>
        private readonly GamePadState[] _currentGamePadStates;

        /// <summary>
        /// The previous frame's keyboard state for each player slot, copied from
        /// _currentKeyboardStates at the top of Update.
        /// </summary>
        private readonly KeyboardState[] _cachedKeyboardStates;

        private readonly KeyboardState[] _currentKeyboardStates;

        #endregion

        #region Fonts

        /// <summary>
        /// The larger font, used for the HUD counters, the difficulty label and the pause and
        /// end-game figures.
        /// </summary>
        private SpriteFont _convection32;

        /// <summary>
        /// The smaller font, used for the high-score table and the credit lines.
        /// </summary>
        private SpriteFont _convection24;

        #endregion

        #region Scoring

        /// <summary>
        /// Created once and kept across rounds. LoadGameObjects calls Reset on this same instance,
        /// and UpdateHighScores adds it to _highScores after a round that scored kills.
        /// </summary>
        private ScoreObject _playerScore;

        /// <summary>
        /// Reused for several jobs: the splash countdown, then a value of zero set in
        /// LoadGameObjects, then the running play time that kills are stamped with.
        /// </summary>
        private TimeSpan _gameTimer;

        /// <summary>
        /// Cooldown between stamina drop sprites. UpdateStamina sets it to 3 seconds each time it
        /// releases one.
        /// </summary>
        private TimeSpan _staminaTimer;

        /// <summary>
        /// Set to the length of the last footstep sound, so UpdateAudio does not start the next
        /// step until that one has finished.
        /// </summary>
        private TimeSpan _stepTimer;

        #endregion

        #region SoundEffects

        private SoundEffect _gunShot;

        private SoundEffect _penguinHit;

        private SoundEffect _playerHit;

        private SoundEffect _backgroundWind;

        private SoundEffect _levelUp;

        private SoundEffect _stepLeft;

        private SoundEffect _stepRight;

        private SoundEffect _waterStepLeft;

        private SoundEffect _waterStepRight;

        /// <summary>
        /// Holds the footstep sound played last. UpdateAudio compares against it to alternate left
        /// and right steps.
        /// </summary>
        private SoundEffect _nextStep;

        private SoundEffect _waterbubbles;

        /// <summary>
        /// Looping wind sound. LoadGameObjects disposes it and creates a new one each round; it
        /// stays null until the first round loads, which is why callers check for null.
        /// </summary>
        private SoundEffectInstance _backgroundWindInstance;

        /// <summary>
        /// Looping music instance, rebuilt each round like the wind. UpdateLoading starts it almost
        /// silent and UpdateAudio fades it up.
        /// </summary>
        private SoundEffectInstance _backgroundMusicInstance;

        /// <summary>
        /// Bubble sound played while the player is under the water surface. Rebuilt each round in
        /// LoadGameObjects.
        /// </summary>
        private SoundEffectInstance _waterBubblesInstance;

        private SoundEffect _backgroundMusic;
        
        #endregion

        #region Models

        private Model _penguinModel;

        private Model _penguinDie01Model;

        /// <summary>
        /// Island terrain model. Its Tag is a dictionary whose "HeightMapInfo" entry gives the
        /// ground heights used for gravity, spawning and collisions.
        /// </summary>
        private Model _terrainMap;

        /// <summary>
        /// Water surface model. Its Tag holds the HeightMapInfo that the submerged and in-water
        /// tests use.
        /// </summary>
        private Model _waterMap;

        private Model _handGunModel;

        private Model _dartModel;

        private Model _skySphereModel;

        private Model _iglooModel;

        private Model _fogModel;

        #endregion

        #region Textures

        /// <summary>
        /// A one-pixel white texture. It is stretched and tinted when drawn, so one texture serves
        /// the black letterbox bars, the red and black overlays and the underwater tint.
        /// </summary>
        private Texture2D _blankBar;

        private Texture2D _hudBottomTexture;

        /// <summary>
        /// The health meter image picked from _healthSprites by UpdateHealth.
        /// </summary>
        private Texture2D _currentHealthTexture;

        /// <summary>
        /// The stamina meter image picked from _staminaSprites by UpdateStamina.
        /// </summary>
        private Texture2D _currentStaminaTexture;

        private Texture2D _selectTexture;

        private Texture2D _mainMenuTrialModeTexture;

        private Texture2D _mainMenuPurchaseModeTexture;

        private Texture2D _optionsTexture;

        private Texture2D _checkTexture;

        private Texture2D _helpControlsTexture;

        private Texture2D _thankYouTexture;

        private Texture2D _pauseTexture;

        private Texture2D _fennerenLogoTexture;

        private Texture2D _prilarexLogoTexture;

        private Texture2D _plusOneTexture;

        private Texture2D _healthDropTexture;

        private Texture2D _staminaDropTexture;

        private Texture2D _playerRadarTexture;

        private Texture2D _penguinRadarTexture;

        private Texture2D _startGameTexture;

        private Texture2D _endGameTexture;

        private Texture2D _highScoresTexture;

        private Texture2D _loadingTexture;

        private Texture2D _warningTexture;

        private Texture2D _creditsTexture;


        /// <summary>
        /// Ten meter images loaded from files named 10 to 100 in steps of 10, so index 0 is the
        /// "10" image.
        /// </summary>
        private List<Texture2D> _healthSprites = new List<Texture2D>();

        /// <summary>
        /// Eleven meter images loaded from files named 0 to 100 in steps of 10, so index 0 is the
        /// "0" image.
        /// </summary>
        private List<Texture2D> _staminaSprites = new List<Texture2D>();

        #endregion

        #region Menus

        /// <summary>
        /// Main menu used in trial mode. Exactly one item is Selected at a time, because
        /// DrawMainMenu and the input handler look it up with First.
        /// </summary>
        private List<MenuItem> _mainMenuTrialMode = new List<MenuItem>();

        /// <summary>
        /// Main menu used in the full version. It has the same layout, but the fourth slot leads to
        /// high scores instead of purchase.
        /// </summary>
        private List<MenuItem> _mainMenuPurchaseMode = new List<MenuItem>();

        /// <summary>
        /// Options rows. Each keeps the Options state; HandleInputOptions tells them apart by Name.
        /// </summary>
        private List<MenuItem> _optionsMenu = new List<MenuItem>();

        /// <summary>
        /// Two-item pause menu (resume, back to main menu), rebuilt in each LoadGameObjects.
        /// </summary>
        private List<MenuItem> _pauseMenu = new List<MenuItem>();

        #endregion

        #region Particle Systems

        private ParticleSystem _smoke;

        private ParticleSystem _bloodSplat;

        #endregion

        #region Models and Objects

        /// <summary>
        /// Follows the player each frame. Its position and look target also place the gun model,
        /// and through the gun, new darts.
        /// </summary>
        private CameraObject _camera;

        /// <summary>
        /// The player body. Its Translation is the center for penguin start positions, the audio
        /// listener and the radar.
        /// </summary>
        private ModelObject _player;

        /// <summary>
        /// Fixed pool of DartCount darts. They are switched on when fired and switched off on
        /// expiry or on any hit.
        /// </summary>
        private List<ModelObject> _darts = new List<ModelObject>();

        private ModelObject _playerGun;

        /// <summary>
        /// All penguins for the round, created in LoadGameObjects and never removed. Dead ones turn
        /// inactive and come back to life after a timer.
        /// </summary>
        private List<ModelObject> _penguins = new List<ModelObject>();

        private List<ModelObject> _igloos = new List<ModelObject>();

        /// <summary>
        /// Pool of small "+1" quads shown where a penguin was hit, reused round-robin through
        /// _plusOneIndex.
        /// </summary>
        private List<QuadObject> _plusOneQuads = new List<QuadObject>();

        /// <summary>
        /// Quads that DrawPlaying draws this frame. UpdateDarts adds to it and UpdateQuads removes
        /// expired or inactive entries.
        /// </summary>
        private List<QuadObject> _drawQuads = new List<QuadObject>();

        /// <summary>
        /// One-shot positional sounds such as penguin calls and hit sounds. UpdateAudio drops
        /// entries whose AudioInstance has become null.
        /// </summary>
        private List<Audio3DObject> _audio3DList = new List<Audio3DObject>();

        private List<SoundEffect> _penguinSounds = new List<SoundEffect>();

        private HeightMapInfo _islandHeightMapInfo;

        private HeightMapInfo _waterHeightMapInfo;

        /// <summary>
        /// Health drop sprites that fall down the left half of the screen, one released per hit the
        /// player takes.
        /// </summary>
        private List<Texture2DObject> _healthDrops = new List<Texture2DObject>();

        /// <summary>
        /// Stamina drop sprites that fall down the right half of the screen, released while stamina
        /// is low and the player keeps running.
        /// </summary>
        private List<Texture2DObject> _staminaDrops = new List<Texture2DObject>();

        /// <summary>
        /// Every saved score across all difficulties, as read from and written back through
        /// StorageObject.
        /// </summary>
        private List<ScoreObject> _highScores = new List<ScoreObject>();

        /// <summary>
        /// The filtered and sorted view of _highScores for the difficulty now shown, rebuilt each
        /// frame on the high-score screen.
        /// </summary>
        private List<ScoreObject> _currentScores = new List<ScoreObject>();

        /// <summary>
        /// Screen point of the radar. The player icon is drawn here, and penguin dots are placed
        /// relative to it by UpdateRadarPosition.
        /// </summary>
        private Vector2 _radarCenter = new Vector2(636f, 510f);

        private Matrix _waterWorld;

        private Matrix _terrainWorld;

        /// <summary>
        /// World matrix of the fog ring. It is multiplied by a small Y rotation every play frame,
        /// so the ring turns slowly around the scene.
        /// </summary>
        private Matrix _skyFogWorld;

        /// <summary>
        /// Scale, rotation and offset applied to every penguin's animation update so the skinned
        /// model stands the right way up at the right size.
        /// </summary>
        private Matrix _penguinAnimationCorrectionMatrix;

        private AnimationClip _clipPenguinWalk;

        private AnimationClip _clipPenguinDie01;

        /// <summary>
        /// Gates LoadGameObjects. UpdateMainMenu sets it back to NotLoaded, so each trip through
        /// the main menu rebuilds the world on the next Loading visit.
        /// </summary>
        private LoadState _loadGameState;

        /// <summary>
        /// Gates LoadMenuObjects. Nothing in this class resets it, so menu assets load once per
        /// run.
        /// </summary>
        private LoadState _loadMenuState;

        #endregion

        #region Strings

        /// <summary>
        /// Scratch strings rebuilt just before they are drawn by the HUD, pause, end-game and
        /// high-score screens.
        /// </summary>
        private String _timeString;

        private String _killsString;

        private String _levelString;

        /// <summary>
        /// Label for _displayedDifficulty, kept in step by UpdateDifficultyString.
        /// </summary>
        private String _difficultyString;

        /// <summary>
        /// Pending asynchronous message box opened by the purchase flow. Each frame it is checked,
        /// ended once it completes, and then cleared.
        /// </summary>
        private IAsyncResult _messageBoxResult;

        #endregion

        #region Vectors

        private Vector2 _killsPosition;

        private Vector2 _levelPosition;

        private Vector2 _lastKillTimePosition;

        private Vector2 _fennerenLogoPosition;

        private Vector2 _prilarexLogoPosition;

        /// <summary>
        /// Start point of the first credit line. The other lines are laid out 26 pixels apart below
        /// it.
        /// </summary>
        private Vector2 _creditsTopPosition;

        private Vector2 _difficultyPosition;

        private Vector2 _checkMuteMusicPosition;

        private Vector2 _checkMuteSoundsPosition;

        private Vector2 _checkInvertYPosition;

        /// <summary>
        /// Where the difficulty label sits on the high-score screen.
        /// </summary>
        private Vector2 _difficultyHighScorePosition;

        #endregion

        #region Credit List

        private List<CreditItem> _credits = new List<CreditItem>();

        #endregion

        #region Rectangles

        /// <summary>
        /// Area of the HUD frame image, inside the 1024 by 576 region that starts at (128, 72).
        /// </summary>
        private Rectangle _hudBottomRectangle;

        /// <summary>
        /// Bottom letterbox bar. The four bars frame the region: 128 + 1024 + 128 = 1280 wide and
        /// 72 + 576 + 72 = 720 high.
        /// </summary>
        private Rectangle _blankBarBottom;

        private Rectangle _blankBarLeft;

        private Rectangle _blankBarRight;

        private Rectangle _blankBarTop;

        /// <summary>
        /// Left half of the meter area (x 128 to 640), where the health image is drawn.
        /// </summary>
        private Rectangle _currentHealthRectangle;

        /// <summary>
        /// Right half of the meter area (x 640 to 1152), where the stamina image is drawn.
        /// </summary>
        private Rectangle _currentStaminaRectangle;

        #endregion

        #region BackgroundColors

        /// <summary>
        /// Set by DrawPlaying from the underwater flag and written again by DrawSkinnedModel from
        /// its fogColor argument.
        /// </summary>
        private Color _fogColor;

        #endregion

        #region Bools

        /// <summary>
        /// Set each play frame by HandleInputPlaying. While it is true, UpdateStamina drains
        /// stamina instead of refilling it.
        /// </summary>
        private Boolean _isRunning;

        /// <summary>
        /// Raised by UpdateStatus on a level gain and cleared by UpdateAudio after it plays the
        /// level-up sound once.
        /// </summary>
        private Boolean _playLevelUpSound;

        /// <summary>
        /// Read again from Guide.IsTrialMode at several points, so a purchase made during the
        /// session takes effect on the next check.
        /// </summary>
        private Boolean _trialMode;

        /// <summary>
        /// True only while underwater. It turns on fog for the sky sphere and fog ring and draws a
        /// full-screen tint over the scene.
        /// </summary>
        private Boolean _skyFog;

        /// <summary>
        /// Set when X is pressed on the purchase screen. UpdatePurchase clears it once a signed-in
        /// gamer is found and the marketplace or a refusal box has been shown.
        /// </summary>
        private Boolean _showMarket;

        /// <summary>
        /// The player is below the water surface. This blocks shooting and jumping, changes fog and
        /// culling, and plays bubbles.
        /// </summary>
        private Boolean _isUnderWater;

        /// <summary>
        /// The player touches the water surface. This blocks the trigger run boost, counts as
        /// running for stamina and switches to water footsteps.
        /// </summary>
        private Boolean _isInWater;

        /// <summary>
        /// Makes UpdateDefaultOptions read the profile defaults only once per run.
        /// </summary>
        private Boolean _optionsInitialized;

        /// <summary>
        /// Makes sure the sign-in guide is opened only once per purchase attempt.
        /// </summary>
        private Boolean _promptedSignOn;

        #endregion

        #region Indexes

        /// <summary>
        /// Index of the controller that drives play. Every ValidateInput call writes it, including
        /// the calls made from menus.
        /// </summary>
        private Int32 _playerIndex;

        /// <summary>
        /// Next dart to fire, wrapped to 0 when it reaches DartCount.
        /// </summary>
        private Int32 _dartIndex;

        /// <summary>
        /// Last health drop released, wrapped to 0 at the end of _healthDrops.
        /// </summary>
        private Int32 _healthDropIndex;

        private Int32 _staminaDropIndex;

        private Int32 _plusOneIndex;

        /// <summary>
        /// End index (exclusive) of the penguin slice being collision-checked this frame. See
        /// PenguinSetCount.
        /// </summary>
        private Int32 _penguinSet;

        /// <summary>
        /// Fog end distance passed to most scene draws: 100 underwater and 300 above water.
        /// </summary>
        private Int32 _fogEnd;

        /// <summary>
        /// First row of _currentScores shown on the high-score page. DrawHighScores clamps it.
        /// </summary>
        private Int32 _currentScoreSkip;

        /// <summary>
        /// Multiplier on the right stick's Y value when looking up and down: 1 is normal and -1 is
        /// inverted.
        /// </summary>
        private Int32 _invertedYAxis;

        /// <summary>
        /// 0 means music plays and any other value mutes it. The Options screen toggles between 0
        /// and 1.
        /// </summary>
        private Int32 _muteMusic;

        /// <summary>
        /// 0 means sound effects play and any other value mutes them. Muted effects still play at
        /// volume 0.
        /// </summary>
        private Int32 _muteSound;

        /// <summary>
        /// Difficulty from 0 to 4 that the next round uses. SetDifficulty cycles it and sets the
        /// spawn fields below to match.
        /// </summary>
        private Int32 _difficulty;

        /// <summary>
        /// Difficulty whose scores and label are shown. The high-score screen can cycle it with X,
        /// and LoadGameObjects resets it to _difficulty.
        /// </summary>
        private Int32 _displayedDifficulty;

        /// <summary>
        /// How many of the penguins start on a ring around the player instead of at their off-map
        /// spawn points.
        /// </summary>
        private Int32 _startingPenguinCount;

        /// <summary>
        /// Total penguins built and updated each round.
        /// </summary>
        private Int32 _penguinCount;

        /// <summary>
        /// Exclusive upper bound of the distance from the player for starting penguins.
        /// </summary>
        private Int32 _penguinStartDistanceMax;

        /// <summary>
        /// Inclusive lower bound of that starting distance.
        /// </summary>
        private Int32 _penguinStartDistanceMin;

        #endregion

        #region Counters & Scalars

        /// <summary>
        /// Trigger-driven speed factor for this frame: 1 when not running. It also scales how fast
        /// stamina drains.
        /// </summary>
        private Single _currentRunMultiplier;

        private Single _fennerenLogoScale;

        private Single _prilarexLogoScale;

        /// <summary>
        /// Builds up as movement thrust times seconds. UpdateAudio plays a footstep once it reaches
        /// 18, then resets it.
        /// </summary>
        private Single _stepCounter;

        #endregion

        /// <summary>
        /// Constructs the game, initializes the itmes.
        /// </summary>
        public BewareOfThePenguins()
        {
            // Content paths used later, such as "Sprites\Select", are relative to this folder.
            Content.RootDirectory = "Content";

            // Multisampling is turned off, and the HUD layout assumes this exact 1280 by 720 back
            // buffer.
            _graphics = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 1280, PreferredBackBufferHeight = 720, PreferMultiSampling = false };

            // Temporary seed from the clock's millisecond field. LoadGameObjects seeds it again
            // per round.
            _random = new Random(System.DateTime.Now.Millisecond);

            // Four slots each, indexed by PlayerIndex One to Four cast to 0 to 3, for current and
            // previous input.
            _currentGamePadStates = new GamePadState[4];
            _cachedGamePadStates = new GamePadState[4];

            _currentKeyboardStates = new KeyboardState[4];
            _cachedKeyboardStates = new KeyboardState[4];

            // Guide, SignedInGamer and the marketplace calls used by the menus need this gamer
            // services component to be running.
            Components.Add(new GamerServicesComponent(this));
        }


        /// <summary>
        /// Loads only what the splash screen needs and sets the default options and the Normal
        /// difficulty fields; menu and game assets load later from Update.
        /// </summary>
        protected override void LoadContent()
        {
            GC.Collect();

            _spriteBatch = new SpriteBatch(GraphicsDevice);
            
            #region Splash Screen Items

            // Start positions of the two splash logos. UpdateSplash moves the upper one down-right
            // and the lower one up-left while it enlarges.
            _fennerenLogoPosition = new Vector2(128, 72);
            _prilarexLogoPosition = new Vector2(672, 488);

            _fennerenLogoScale = 1f;
            _prilarexLogoScale = 0.75f;
            _fennerenLogoTexture = Content.Load<Texture2D>(@"Sprites\Splash\FennerenLogo");
            _prilarexLogoTexture = Content.Load<Texture2D>(@"Sprites\Splash\PRILAREX");
            // Splash countdown. UpdateSplash sets it to 5 seconds again after it loads the menu,
            // so the load time does not shorten the splash.
            _gameTimer = new TimeSpan(0, 0, 0, 5);

            // Makes the first visit to the Loading state build the world.
            _loadGameState = LoadState.NotLoaded;

            #endregion

            #region Cube

            // One white texel. Tinting it at draw time, for example Color.Black or Color.DarkRed *
            // 0.75f, gives solid or see-through rectangles of any color.
            _blankBar = new Texture2D(GraphicsDevice, 1, 1);
            _blankBar.SetData(new[] { Color.White });

            _convection32 = Content.Load<SpriteFont>(@"Fonts\Convection32");

            _convection24 = Content.Load<SpriteFont>(@"Fonts\Convection24");


            // Defaults: look axis not inverted, sound and music audible. UpdateDefaultOptions may
            // later replace the axis setting from the gamer profile.
            _invertedYAxis = 1;
            _muteSound = 0;
            _muteMusic = 0;

            // These values must match case 3 of SetDifficulty, because SetDifficulty only runs
            // when the player cycles difficulty in Options.
            _difficulty = 3;
            _displayedDifficulty = 3;
            _difficultyString = "Normal";

            _startingPenguinCount = 50;
            _penguinCount = 200;
            _penguinStartDistanceMax = 400;
            _penguinStartDistanceMin = 225;
            #endregion
        }

        /// <summary>
        /// Loads menu textures and builds the main, options and credit lists. UpdateSplash calls it
        /// while _loadMenuState is NotLoaded, which happens once per run.
        /// </summary>
        private void LoadMenuObjects()
        {
            GC.Collect();

            // Read here to pick the right main menu on the first draw. UpdateMainMenu reads it
            // again each frame.
            _trialMode = Guide.IsTrialMode;

            _loadMenuState = LoadState.Loading;

            #region Textures

            _selectTexture = Content.Load<Texture2D>(@"Sprites\Select");

            _mainMenuPurchaseModeTexture = Content.Load<Texture2D>(@"Sprites\MainMenu\TitleScreen");

            _mainMenuTrialModeTexture = Content.Load<Texture2D>(@"Sprites\MainMenu\TrialModeTitleScreen");

            _optionsTexture = Content.Load<Texture2D>(@"Sprites\Options\Options");

            _checkTexture = Content.Load<Texture2D>(@"Sprites\Options\Check");

            _creditsTexture = Content.Load<Texture2D>(@"Sprites\Credits\Credits");

            _helpControlsTexture = Content.Load<Texture2D>(@"Sprites\Help\Controls");

            _thankYouTexture = Content.Load<Texture2D>(@"Sprites\Purchase\ThankYou");

            _startGameTexture = Content.Load<Texture2D>(@"Sprites\Loading\PlayGame");

            _warningTexture = Content.Load<Texture2D>(@"Sprites\Loading\Warning");
            
            _loadingTexture = Content.Load<Texture2D>(@"Sprites\Loading\Loading");

            _highScoresTexture = Content.Load<Texture2D>(@"Sprites\HighScores\HighScores");

            #endregion

            #region Menus

            // Six items, 45 pixels apart from y 340 down. The first is preselected because
            // DrawMainMenu and HandleInputsMainMenu call First on the Selected flag.
            _mainMenuTrialMode = new List<MenuItem>();
            _mainMenuTrialMode.AddRange(
                new[]
                    {
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 340), 
                                GameState = GameStates.Loading, 
                                Selected = true
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 385), 
                                GameState = GameStates.Help
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 430), 
                                GameState = GameStates.Options
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 475), 
                                GameState = GameStates.Purchase
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 520), 
                                GameState = GameStates.Credits
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 565), 
                                GameState = GameStates.Exit
                            }
                    });

            // Same layout as the trial menu, except the fourth entry opens high scores in place of
            // purchase.
            _mainMenuPurchaseMode = new List<MenuItem>();
            _mainMenuPurchaseMode.AddRange(
                new[]
                    {
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 340), 
                                GameState = GameStates.Loading, 
                                Selected = true
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 385), 
                                GameState = GameStates.Help
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 430), 
                                GameState = GameStates.Options
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 475), 
                                GameState = GameStates.HighScores
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 520), 
                                GameState = GameStates.Credits
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(305, 565), 
                                GameState = GameStates.Exit
                            }
                    });

            // Names must match the lower-case labels in HandleInputOptions' switch once
            // lower-cased. No item starts selected; HandleInputOptions selects the first one the
            // first time it runs.
            _optionsMenu = new List<MenuItem>();
            _optionsMenu.AddRange(
                new[]
                    {
                        new MenuItem { IconPosition = new Vector2(290, 370), GameState = GameStates.Options, Name = "MuteMusic"},
                        new MenuItem { IconPosition = new Vector2(290, 425), GameState = GameStates.Options, Name = "MuteSound"},
                        new MenuItem { IconPosition = new Vector2(290, 475), GameState = GameStates.Options, Name = "InvertYAxis"},
                        new MenuItem { IconPosition = new Vector2(290, 530), GameState = GameStates.Options, Name = "SetDifficulty"}
                    });

            #endregion

            #region Vectors

            // Each check mark sits 50 pixels to the right of the cursor on the same row as its
            // option.
            _checkMuteMusicPosition = new Vector2(340, 370);
            _checkMuteSoundsPosition = new Vector2(340, 425);
            _checkInvertYPosition = new Vector2(340, 475);
            _difficultyPosition = new Vector2(520, 530);
            _difficultyHighScorePosition = new Vector2(148, 280);

            #endregion

            #region Credits

            // Each line becomes a CreditItem. Empty entries are spacer rows, and the run of blanks
            // at the end leaves a gap before the list repeats.
            _credits = new List<CreditItem>();

            _credits.Add(new CreditItem { Text = "Game Design..." });
            _credits.Add(new CreditItem { Text = "     Sam Porter" });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "Programmers & Game Logic..." });
            _credits.Add(new CreditItem { Text = "     Sam Porter" });
            _credits.Add(new CreditItem { Text = "     Lee Dawson" });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "Sprites & Screen Layout..." });
            _credits.Add(new CreditItem { Text = "     Sam Porter" });
            _credits.Add(new CreditItem { Text = "     Lee Dawson" });
            _credits.Add(new CreditItem { Text = "     Max Holloway" });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "Music & Sound Effects..." });
            _credits.Add(new CreditItem { Text = "     Sam Porter" });
            _credits.Add(new CreditItem { Text = "     Lee Dawson" });
            _credits.Add(new CreditItem { Text = "     Max Holloway" });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "Testing..." });
            _credits.Add(new CreditItem { Text = "     Robin Fisk" });
            _credits.Add(new CreditItem { Text = "     Dana Brooks" });
            _credits.Add(new CreditItem { Text = "     Casey Lund" });
            _credits.Add(new CreditItem { Text = "     Jordan Pike" });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "Special Thanks go to..." });
            _credits.Add(new CreditItem { Text = "     XNA Community for all their " });
            _credits.Add(new CreditItem { Text = "     support and effort." });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "" });
            _credits.Add(new CreditItem { Text = "" });

            // Lines start at y 590 and are 26 pixels apart, so the third line starts at 642. They
            // begin below the 540 to 590 fade-in band and scroll up into it.
            _creditsTopPosition = new Vector2(200, 590);
            var position = _creditsTopPosition;

            foreach (var item in _credits)
            {
                item.Position = position;
                position.Y += 26;
            }

            #endregion

            _loadMenuState = LoadState.Loaded;
        }

        /// <summary>
        /// Rebuilds the whole play world for a new round from the current difficulty fields: score
        /// reset, models, sounds, igloos, dart and sprite pools, penguins, HUD layout and particle
        /// systems. It runs inside a single Update call when Loading is entered with _loadGameState
        /// NotLoaded.
        /// </summary>
        private void LoadGameObjects(GameTime gameTime)
        {
            GC.Collect();

            #region Random Generator

            // Milliseconds of total game time, a value from 0 to 999, seed this round's penguin
            // placement, drop positions and sound choices.
            _random = new Random(gameTime.TotalGameTime.Milliseconds);

            _trialMode = Guide.IsTrialMode;

            // Built only on the first round. Later rounds call Reset on the same instance.
            if (_playerScore == null)
            {
                _playerScore = new ScoreObject();
            }

            _playerScore.Reset();
            // Tags the score with the difficulty it was played on, so UpdateHighScores files it
            // under the right table.
            _playerScore.Dificulty = _difficulty;
            _displayedDifficulty = _difficulty;
            UpdateDifficultyString();
            // Puts the high-score page back at the top for the next visit.
            _currentScoreSkip = 0;

            // Play time starts at zero. UpdatePlaying then adds elapsed time each play frame.
            _gameTimer = TimeSpan.Zero;

            _loadGameState = LoadState.Loading;

            #endregion

            #region Loading

            #region Models

            _penguinModel = Content.Load<Model>(@"Models\PenguinWalk");
            _penguinDie01Model = Content.Load<Model>(@"Models\PenguinDie01");
            _handGunModel = Content.Load<Model>(@"Models\HandGun");
            _dartModel = Content.Load<Model>(@"Models\Dart");
            _skySphereModel = Content.Load<Model>(@"Models\SkySphere");
            _iglooModel = Content.Load<Model>(@"Models\Igloo");
            _fogModel = Content.Load<Model>(@"Models\fogRing");

            #endregion

            #region Map

            // These heightmap models carry a HeightMapInfo in their Tag, which is read under World
            // below.
            _terrainMap = Content.Load<Model>(@"Sprites\Playing\MapIslandHeightMap");
            _waterMap = Content.Load<Model>(@"Sprites\Playing\WateHeightmap");

            #endregion

            #region Textures

            _hudBottomTexture = Content.Load<Texture2D>(@"Sprites\Playing\HUDBottom");

            _plusOneTexture = Content.Load<Texture2D>(@"Sprites\Playing\PenguinHitSprite");

            _healthDropTexture = Content.Load<Texture2D>(@"Sprites\Playing\HealthDropSprite");

            _staminaDropTexture = Content.Load<Texture2D>(@"Sprites\Playing\StaminaDropSprite");

            _playerRadarTexture = Content.Load<Texture2D>(@"Sprites\Playing\radarPlayer");

            _penguinRadarTexture = Content.Load<Texture2D>(@"Sprites\Playing\radarPenguin");

            _endGameTexture = Content.Load<Texture2D>(@"Sprites\EndGame\GameOver");

            _highScoresTexture = Content.Load<Texture2D>(@"Sprites\HighScores\HighScores");

            _pauseTexture = Content.Load<Texture2D>(@"Sprites\Pause\Pause");

            // Files named 10, 20, ... 100 give ten images. The last one, "100", is shown at the
            // start of the round.
            _healthSprites = new List<Texture2D>();
            for (var i = 10; i <= 100; i += 10)
            {
                var texturePath = "Sprites\\Playing\\health\\" + i;
                Texture2D texture = Content.Load<Texture2D>(texturePath);
                _healthSprites.Add(texture);
            }
            _currentHealthTexture = _healthSprites[_healthSprites.Count - 1];

            _staminaSprites = new List<Texture2D>();
            // Files named 0, 10, ... 100 give eleven images. The last one is shown at the start
            // because stamina starts full.
            for (var i = 0; i <= 100; i += 10)
            {
                var texturePath = "Sprites\\Playing\\stamina\\" + i;
                Texture2D texture = Content.Load<Texture2D>(texturePath);
                _staminaSprites.Add(texture);
            }
            _currentStaminaTexture = _staminaSprites[_staminaSprites.Count - 1];

            #endregion

            #region SoundEffects

            _penguinHit = Content.Load<SoundEffect>(@"Audio\birdHit");

            _gunShot = Content.Load<SoundEffect>(@"Audio\Gunshot");

            _playerHit = Content.Load<SoundEffect>(@"Audio\HeartBeat");

            _levelUp = Content.Load<SoundEffect>(@"Audio\LevelUp");

            _penguinSounds = new List<SoundEffect>();
            _penguinSounds.Add(Content.Load<SoundEffect>(@"Audio\Peng1"));
            _penguinSounds.Add(Content.Load<SoundEffect>(@"Audio\Peng2"));
            _penguinSounds.Add(Content.Load<SoundEffect>(@"Audio\Peng3"));
            _penguinSounds.Add(Content.Load<SoundEffect>(@"Audio\Peng4"));
            _penguinSounds.Add(Content.Load<SoundEffect>(@"Audio\Peng5"));

            _stepLeft = Content.Load<SoundEffect>(@"Audio\StepLeft");

            _stepRight = Content.Load<SoundEffect>(@"Audio\StepRight");

            _waterStepLeft = Content.Load<SoundEffect>(@"Audio\WaterStepLeft");

            _waterStepRight = Content.Load<SoundEffect>(@"Audio\WaterStepRight");

            _waterbubbles = Content.Load<SoundEffect>(@"Audio\WaterBubbles");
            // A new instance is made every round, so the previous one is disposed first.
            if (_waterBubblesInstance != null)
            {
                _waterBubblesInstance.Dispose();
            }
            _waterBubblesInstance = _waterbubbles.CreateInstance();

            // These static settings apply to all 3D-positioned sound effects, including the
            // Audio3DObject sounds.
            SoundEffect.DistanceScale = 20;
            SoundEffect.DopplerScale = .1f;

            _backgroundMusic = Content.Load<SoundEffect>(@"Audio\backgroundMusic");
            if (_backgroundMusicInstance != null)
            {
                _backgroundMusicInstance.Dispose();
            }
            _backgroundMusicInstance = _backgroundMusic.CreateInstance();
            // Music and wind loop until they are stopped on death, on quitting from pause, or by
            // muting.
            _backgroundMusicInstance.IsLooped = true;

            _backgroundWind = Content.Load<SoundEffect>(@"Audio\Wind");
            if (_backgroundWindInstance != null)
            {
                _backgroundWindInstance.Dispose();
            }
            _backgroundWindInstance = _backgroundWind.CreateInstance();
            _backgroundWindInstance.IsLooped = true;

            #endregion

            #region World

            _skyFogWorld = Matrix.Identity;

            // The cast and the "HeightMapInfo" key depend on the content processor that built this
            // model. A different Tag layout would throw here.
            var terrainTag = (Dictionary<String, Object>)_terrainMap.Tag;
            _islandHeightMapInfo = (HeightMapInfo)terrainTag["HeightMapInfo"];
            _terrainWorld = Matrix.Identity * Matrix.CreateTranslation(0, 0, 0f);

            var waterTag = (Dictionary<String, Object>) _waterMap.Tag;
            _waterHeightMapInfo = (HeightMapInfo)waterTag["HeightMapInfo"];
            _waterWorld = Matrix.Identity * Matrix.CreateTranslation(0, 0, 0f);
            #endregion
            
            #region Menus

            // The first entry (resume) is preselected. Selecting the second returns to the main
            // menu and resets the score.
            _pauseMenu = new List<MenuItem>();
            _pauseMenu.AddRange(
                new[]
                    {
                        new MenuItem
                            {
                                IconPosition = new Vector2(710, 450), 
                                GameState = GameStates.Playing, 
                                Selected = true
                            },
                        new MenuItem
                            {
                                IconPosition = new Vector2(680, 490),
                                GameState = GameStates.MainMenu
                            }
                    });

            #endregion

            #region Models

            // Separate from the sky draws, which use GetCustomProjection(0.01f, 20000f) instead of
            // this camera's projection.
            _camera = new CameraObject(GraphicsDevice.Viewport, 45f, 0.01f, 750f);

            // The player's Translation must be set before the penguin loop, because starting
            // penguins are placed relative to it.
            _player = new ModelObject
                          {
                              Radius = 8f,
                              World = Matrix.Identity,
                              SpawnPosition = new Vector3(166, 10, -250),
                              Translation = new Vector3(166, 10, -250),
                              Active = true,
                          };

            _playerGun = new ModelObject();

            _player.WalkForce = 20;
            _player.RunMultiplier = 1.75f;
            _player.StrafeForce = 30;
            _player.LookForce = 0.01f;
            _player.RotationForce = 2.5f;
            // Trial rounds start at a quarter of full health.
            _player.Health = _trialMode ? 0.25f : 1.00f;

            _igloos = new List<ModelObject>();
            // Ten plain objects filled in below. Each Y is the terrain height at that X and Z plus
            // GroundOffset, so each igloo sits on the ground.
            for (Int32 i = 0; i < IglooCount; i++)
            {
                var igloo = new ModelObject();
                _igloos.Add(igloo);
            }

            _igloos[0].Translation = new Vector3(-004, _islandHeightMapInfo.GetHeight(new Vector3(-004, 0, 116)) + _igloos[0].GroundOffset, 116);
            _igloos[0].RotationAmount = new Vector3(-90, 165, 0);

            _igloos[1].Translation = new Vector3(-200, _islandHeightMapInfo.GetHeight(new Vector3(-200, 0, 240)) + _igloos[1].GroundOffset, 240);
            _igloos[1].RotationAmount = new Vector3(-90, 270, 0);

            _igloos[2].Translation = new Vector3(-156, _islandHeightMapInfo.GetHeight(new Vector3(-156, 0, 130)) + _igloos[2].GroundOffset, 130);
            _igloos[2].RotationAmount = new Vector3(-90, 330, 0);

            _igloos[3].Translation = new Vector3(-016, _islandHeightMapInfo.GetHeight(new Vector3(-016, 0, -121)) + _igloos[3].GroundOffset, -121);
            _igloos[3].RotationAmount = new Vector3(-90, 000, 0);

            _igloos[4].Translation = new Vector3(131, _islandHeightMapInfo.GetHeight(new Vector3(131, 0, -395)) + _igloos[4].GroundOffset, -395);
            _igloos[4].RotationAmount = new Vector3(-90, 90, 0);

            _igloos[5].Translation = new Vector3(291, _islandHeightMapInfo.GetHeight(new Vector3(291, 0, -139)) + _igloos[5].GroundOffset, -139);
            _igloos[5].RotationAmount = new Vector3(-90, 100, 0);

            _igloos[6].Translation = new Vector3(377, _islandHeightMapInfo.GetHeight(new Vector3(377, 0, 115)) + _igloos[6].GroundOffset, 115);
            _igloos[6].RotationAmount = new Vector3(-90, 270, 0);

            _igloos[7].Translation = new Vector3(238, _islandHeightMapInfo.GetHeight(new Vector3(238, 0, 191)) + _igloos[7].GroundOffset, 191);
            _igloos[7].RotationAmount = new Vector3(-90, 270, 0);

            _igloos[8].Translation = new Vector3(-272, _islandHeightMapInfo.GetHeight(new Vector3(-272, 0, -248)) + _igloos[8].GroundOffset, -248);
            _igloos[8].RotationAmount = new Vector3(-90, -90, 0);

            _igloos[9].Translation = new Vector3(104, _islandHeightMapInfo.GetHeight(new Vector3(104, 0, -254)) + _igloos[9].GroundOffset, -254);
            _igloos[9].RotationAmount = new Vector3(-90, 000, 0);
            
            // Each igloo gets three bounding spheres, one of radius 10 and two of radius 5 at the
            // given offsets. Igloos are not updated again anywhere in this class, so this one
            // position update and bounds update fixes both their world matrix and their collision
            // volume.
            foreach (var igloo in _igloos)
            {
                igloo.Active = true;
                igloo.AddBoundingSphere(10f, 0, 0, 0);
                igloo.AddBoundingSphere(5f, 0, -7.5f, 0);
                igloo.AddBoundingSphere(5f, 0, -10, 0);
                igloo.UpdatePositionAndRotation(gameTime);
                igloo.UpdateBounds();
            }

            // Darts start inactive. UpdateDarts adds WalkForce times RunMultiplier, here 800 times
            // 1, to their thrust every frame they fly.
            _darts = new List<ModelObject>();
            for (Int32 i = 0; i < DartCount; i++)
            {
                var dart = new ModelObject
                               {
                                   Radius = 0.1f,
                                   Mass = 1,
                                   RunMultiplier = 1,
                                   WalkForce = 800,
                                   Active = false
                               };
                _darts.Add(dart);
            }

            _healthDrops = new List<Texture2DObject>();
            // The loop runs 0 through 100, so it builds 101 drops. Each starts at the top edge at
            // a random X from 100 to 539, in the left half.
            for (Int32 i = 0; i <= 100; i++)
            {
                var healthDrop = new Texture2DObject
                                     {
                                         StartingPosition = new Vector2(_random.Next(100, 540), 0),
                                         Active = false
                                     };
                healthDrop.Position = healthDrop.StartingPosition;
                _healthDrops.Add(healthDrop);
            }

            _staminaDrops = new List<Texture2DObject>();
            // Builds 101 drops as well, with X from 740 to 1179, in the right half next to the
            // stamina meter.
            for (Int32 i = 0; i <= 100; i++)
            {
                var staminaDrop = new Texture2DObject
                                      {
                                          StartingPosition = new Vector2(_random.Next(740, 1180), 0),
                                          Active = false
                                      };
                staminaDrop.Position = staminaDrop.StartingPosition;
                _staminaDrops.Add(staminaDrop);
            }

            _plusOneQuads = new List<QuadObject>();
            // The loop bound is inclusive, so PlusOneCount + 1 quads are built, each 5 by 5 units.
            for (Int32 i = 0; i <= PlusOneCount; i++)
            {
                var quad = new QuadObject(GraphicsDevice)
                               {
                                   Width = 5,
                                   Height = 5
                               };
                _plusOneQuads.Add(quad);
            }

            // Applied in order, because XNA multiplies row vectors: scale by half, turn -90° about
            // X, turn 180° about Y, then move down 3.5 units.
            _penguinAnimationCorrectionMatrix = Matrix.Identity * Matrix.CreateScale(.5f) * Matrix.CreateRotationX(MathHelper.ToRadians(-90f)) * Matrix.CreateRotationY(MathHelper.ToRadians(180f)) *
                                                Matrix.CreateTranslation(new Vector3(0f, -3.5f, 0f));
            // The skinning data must contain clips named "Walk" and "Die01". A missing name throws
            // here.
            var penguinSkinningData = _penguinModel.Tag as SkinningData;
            _clipPenguinWalk = penguinSkinningData.AnimationClips["Walk"];

            var penguinSkinningDataDie01 = _penguinDie01Model.Tag as SkinningData;
            _clipPenguinDie01 = penguinSkinningDataDie01.AnimationClips["Die01"];

            _penguins = new List<ModelObject>();
            // Every penguin gets a spawn point outside the map, where it also returns after dying.
            // The first _startingPenguinCount are moved onto a ring around the player instead.
            // Example: distance 300 and angle 90° give X = 166 + 0 and Z = -250 + 300 = 50, with Y
            // taken from the terrain.
            for (Int32 i = 0; i < _penguinCount; i++)
            {
                var penguin = new ModelObject();
                penguin.World = Matrix.Identity;
                penguin.Radius = 3.5f;
                penguin.SpawnPosition = _islandHeightMapInfo.GetRandomPositionOffMap(_random.Next(PenguinSpawnRangeMin, PenguinSpawnRangeMax));
                penguin.Translation = penguin.SpawnPosition;
                if (i < _startingPenguinCount)
                {
                    int distance = _random.Next(_penguinStartDistanceMin, _penguinStartDistanceMax);
                    float angle = MathHelper.ToRadians(_random.Next(0, 360));
                    float positionX = _player.Translation.X + (float)(Math.Cos(angle) * distance);
                    float positionZ = _player.Translation.Z + (float)(Math.Sin(angle) * distance);
                    float positionY = _islandHeightMapInfo.GetHeight(new Vector3(positionX, 0, positionZ));
                    penguin.Translation = new Vector3(positionX, positionY, positionZ);
                }
                penguin.Active = true;
                // Random.Next's upper bound is exclusive, so each penguin's walk force is 9 or 10.
                penguin.WalkForce = _random.Next(9, 11);
                penguin.RunMultiplier = 1;
                penguin.Health = 1f;
                penguin.AnimationPlayer = new AnimationPlayer(penguinSkinningData);
                penguin.AnimationPlayer.StartClip(_clipPenguinWalk);
                // Advances each walk animation by 0 to 9 seconds, so the penguins do not step in
                // unison.
                penguin.AnimationPlayer.UpdateBoneTransforms(new TimeSpan(0, 0, _random.Next(0, 10)), true);

                _penguins.Add(penguin);
            }

            #endregion

            #region Rectangles

            // The HUD frame image sits at the bottom of the 1024-wide play area, from y 428 to
            // 648, just above the bottom bar.
            _hudBottomRectangle = new Rectangle
                                      {
                                          X = 128,
                                          Y = 428,
                                          Width = 1024,
                                          Height = 220
                                      };

            _blankBarBottom = new Rectangle
                                  {
                                      X = 0,
                                      Y = 648,
                                      Width = 1280,
                                      Height = 72
                                  };

            _blankBarLeft = new Rectangle
                                {
                                    X = 0,
                                    Y = 0,
                                    Width = 128,
                                    Height = 720
                                };

            _blankBarRight = new Rectangle
                                 {
                                     X = 1152,
                                     Y = 0,
                                     Width = 128,
                                     Height = 720
                                 };

            _blankBarTop = new Rectangle
                               {
                                   X = 0,
                                   Y = 0,
                                   Width = 1280,
                                   Height = 72
                               };

            _currentHealthRectangle = new Rectangle
                                          {
                                              X = 128,
                                              Y = 72,
                                              Width = 512,
                                              Height = 172
                                          };

            _currentStaminaRectangle = new Rectangle
                                           {
                                               X = 640,
                                               Y = 72,
                                               Width = 512,
                                               Height = 172
                                           };
            #endregion

            #region Vectors

            _killsPosition = new Vector2
                                 {
                                     X = 504,
                                     Y = 133
                                 };

            _levelPosition = new Vector2
                                 {
                                     X = 696,
                                     Y = 133
                                 };

            _lastKillTimePosition = new Vector2
                                        {
                                            X = 567,
                                            Y = 582
                                        };

            #endregion

            #region ParticleSystems

            // Each particle system loads its own effect. UpdatePlaying gives both the camera
            // matrices every frame.
            _smoke = new SmokeParticleSystem();
            _smoke.LoadParticleEffect(GraphicsDevice, Content);

            _bloodSplat = new BloodSplatParticleSystem();
            _bloodSplat.LoadParticleEffect(GraphicsDevice, Content);
            #endregion

            #region Draw List

            // Emptied so nothing from the previous round is drawn or heard.
            _drawQuads = new List<QuadObject>();

            _audio3DList = new List<Audio3DObject>();

            #endregion

            #endregion

            // UpdateLoading then starts the ambient loops and waits for A. DrawLoading switches to
            // the start prompt.
            _loadGameState = LoadState.Loaded;
        }

        /// <summary>
        /// Input is read first, then the current state's update runs, then audio, so every handler
        /// sees this frame's button edges.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // While a system guide screen is open, input and game logic stop. base.Update still
            // runs so components such as gamer services keep working.
            if (Guide.IsVisible)
            {
                base.Update(gameTime);

                return;
            }

            // The copy must come before the read. Otherwise cached and current would hold the same
            // frame and ValidateInput would never see a new press.
            for (int i = 0; i < 4; i++)
            {
                _cachedGamePadStates[i] = _currentGamePadStates[i];
                _currentGamePadStates[i] = GamePad.GetState((PlayerIndex) i);

                _cachedKeyboardStates[i] = _currentKeyboardStates[i];
                _currentKeyboardStates[i] = Keyboard.GetState((PlayerIndex) i);
            }

            switch (_gameState)
            {
                case GameStates.Splash:
                    UpdateSplash(gameTime);
                    break;

                case GameStates.MainMenu:
                    UpdateMainMenu(gameTime);
                    break;

                case GameStates.Help:
                    UpdateHelp(gameTime);
                    break;

                case GameStates.HighScores:
                    UpdateHighScores(gameTime);
                    break;

                case GameStates.Credits:
                    UpdateCredits(gameTime);
                    break;

                case GameStates.Options:
                    UpdateOptions(gameTime);
                    break;

                case GameStates.Purchase:
                    UpdatePurchase(gameTime);
                    break;

                case GameStates.Exit:
                    UpdateExit(gameTime);
                    break;

                case GameStates.Loading:
                    UpdateLoading(gameTime);
                    break;

                case GameStates.Playing:
                    UpdatePlaying(gameTime);
                    break;

                case GameStates.Paused:
                    UpdatePause(gameTime);
                    break;

                case GameStates.Dead:
                    UpdateEndGame(gameTime);
                    break;
            }

            // Runs in every state but only acts while Playing, which keeps music fading, bubbles,
            // 3D sounds and footsteps in step with play.
            UpdateAudio(gameTime);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Most screens cover the whole frame. Splash and play clear again with their own
            // colors.
            GraphicsDevice.Clear(Color.White);

            switch (_gameState)
            {
                case GameStates.MainMenu:
                    DrawMainMenu(gameTime);
                    break;

                case GameStates.Help:
                    DrawHelp(gameTime);
                    break;

                case GameStates.HighScores:
                    DrawHighScores(gameTime);
                    break;

                case GameStates.Credits:
                    DrawCredits(gameTime);
                    break;

                case GameStates.Options:
                    DrawOptions(gameTime);
                    break;

                case GameStates.Purchase:
                    DrawPurchase(gameTime);
                    break;

                case GameStates.Splash:
                    DrawSplash(gameTime);
                    break;

                case GameStates.Loading:
                    DrawLoading(gameTime);
                    break;

                case GameStates.Playing:
                    DrawPlaying(gameTime);
                    break;

                // The play scene is drawn frozen under the pause or death overlay, since
                // UpdatePlaying does not run in these states.
                case GameStates.Paused:
                    DrawPlaying(gameTime);
                    DrawPause(gameTime);
                    break;

                case GameStates.Dead:
                    DrawPlaying(gameTime);
                    DrawEndGame(gameTime);
                    break;
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Keeps _loadGameState at NotLoaded so that choosing Start builds a fresh world, then
        /// sends input to whichever menu matches the trial status.
        /// </summary>
        private void UpdateMainMenu(GameTime gameTime)
        {
            _loadGameState = LoadState.NotLoaded;
            _trialMode = Guide.IsTrialMode;

            if (_trialMode)
            {
                // The handler changes flags on the items and returns the same list.
                _mainMenuTrialMode = HandleInputsMainMenu(gameTime, _mainMenuTrialMode);
            }
            else
            {
                _mainMenuPurchaseMode = HandleInputsMainMenu(gameTime, _mainMenuPurchaseMode);
            }
        }

        private void UpdateHelp(GameTime gameTime)
        {
            HandleInputHelp(gameTime);
        }

        /// <summary>
        /// Each frame rebuilds the visible list and steps the storage helper along: first open the
        /// container, then read the file when ready, then add and save the finished round's score
        /// once.
        /// </summary>
        private void UpdateHighScores(GameTime gameTime)
        {
            // Only the displayed difficulty, most kills first, equal kills ordered by earlier
            // last-kill time, at most 99 entries.
            _currentScores = _highScores.Where(s => s.Dificulty == _displayedDifficulty).OrderByDescending(s => s.Kills).ThenBy(s => s.LastKillTime).Take(99).ToList();

            // Storage works by polling status. Opening the container takes this frame, and reading
            // waits until the container status is no longer Ready.
            if (StorageObject.ContainerStatus == StorageActionStatus.Ready)
            {
                StorageObject.OpenContainer();
            }
            else
            {
                if (StorageObject.ReadStatus == StorageActionStatus.Ready)
                {
                    // The file's contents replace the in-memory list.
                    _highScores = StorageObject.ReadFile<ScoreObject>();
                }

                // Rounds with zero kills are not recorded. The Contains check keeps the same score
                // from being added again on later frames.
                if (_playerScore != null && _playerScore.Kills > 0 && !_highScores.Contains(_playerScore))
                {
                    _highScores.Add(_playerScore);

                    if (StorageObject.SaveStatus == StorageActionStatus.Ready)
                    {
                        StorageObject.SaveFile(_highScores);
                        _currentScores = _highScores.Where(s => s.Dificulty == _displayedDifficulty).OrderByDescending(s => s.Kills).ThenBy(s => s.LastKillTime).Take(99).ToList();
                        // Scrolls so the new score is the first row shown. DrawHighScores clamps
                        // this so the last page stays full.
                        _currentScoreSkip = _currentScores.IndexOf(_playerScore);
                    }
                }
            }

            HandleInputHighScores(gameTime);
        }

        /// <summary>
        /// Scrolls the credits upward in an endless loop, fading lines in near the bottom and out
        /// near the top.
        /// </summary>
        private void UpdateCredits(GameTime gameTime)
        {
            var elapsedTime = (Single) gameTime.ElapsedGameTime.TotalSeconds;

            foreach (var item in _credits)
            {
                var index = _credits.IndexOf(item);
                // Moves up 50 pixels per second.
                item.Position.Y -= 50 * elapsedTime;

                // A line that passes y 350 jumps to 26 pixels below the line before it in the
                // list, wrapping from the first line to the last. This keeps the order unbroken.
                // Alpha goes to 0 so the line fades in again.
                if (item.Position.Y < 350)
                {
                    var newIndex = index - 1 < 0 ? _credits.Count - 1 : index - 1;
                    item.Position.Y = _credits[newIndex].Position.Y + 26;
                    item.Alpha = 0;
                }

                // Above y 400 alpha drops by 1 per second. At 50 pixels per second the 50-pixel
                // band from 400 to 350 takes 1 second, enough to fade from full to nothing.
                if (item.Position.Y < 400)
                {
                    item.Alpha -= 1 * elapsedTime;
                }

                // Between y 590 and 540 alpha rises by 1 per second, a 1-second fade-in over the
                // same 50-pixel band width.
                if (item.Position.Y < 590 && item.Position.Y > 540)
                {
                    item.Alpha += 1 * elapsedTime;
                }

                item.Alpha = MathHelper.Clamp(item.Alpha, 0, 1);
            }

            HandleInputCredits(gameTime);
        }

        /// <summary>
        /// Reads profile defaults the first time, then handles option toggles.
        /// </summary>
        private void UpdateOptions(GameTime gameTime)
        {
            UpdateDefaultOptions();

            HandleInputOptions(gameTime);
        }

        /// <summary>
        /// Purchase flow after X was pressed: open sign-in once if no gamer is signed in on
        /// _playerIndex, then either open the marketplace and go back to the main menu, or show a
        /// message box if the account cannot buy.
        /// </summary>
        private void UpdatePurchase(GameTime gameTime)
        {
            if (_showMarket)
            {
                // The collection's PlayerIndex indexer returns null when no gamer is signed in on
                // that controller.
                SignedInGamer signInGamer = SignedInGamer.SignedInGamers[(PlayerIndex)_playerIndex];

                if (signInGamer == null && !_promptedSignOn)
                {
                    // Asks for one sign-in pane limited to online profiles. While the guide is
                    // open, Update returns early, so this method pauses until it closes.
                    Guide.ShowSignIn(1, true);

                    _promptedSignOn = true;

                    return;
                }
                else if (signInGamer != null)
                {
                    // Cleared before either outcome, so the marketplace or the refusal box is
                    // shown once per X press.
                    _showMarket = false;

                    if (signInGamer.Privileges.AllowPurchaseContent)
                    {
                        Guide.ShowMarketplace(signInGamer.PlayerIndex);

                        _gameState = GameStates.MainMenu;
                    }
                    else
                    {
                        _messageBoxResult = Guide.BeginShowMessageBox("Purchase Not Allowed", "The account you are currently signed in with does not allow purchasing content from the Marketplace.", new[] { "Ok" }, 0, MessageBoxIcon.Alert, null, null);
                    }
                }

                // Each asynchronous message box must be ended with EndShowMessageBox. This polls
                // until the user closes it.
                if (_messageBoxResult != null && _messageBoxResult.IsCompleted)
                {
                    Guide.EndShowMessageBox(_messageBoxResult);

                    _messageBoxResult = null;
                }
            }

            HandleInputPurchase(gameTime);
        }

        /// <summary>
        /// The first Loading frame builds the world. Later frames keep the ambient loops going and
        /// wait for A to start play.
        /// </summary>
        private void UpdateLoading(GameTime gameTime)
        {
            UpdateDefaultOptions();

            if (_loadGameState == LoadState.NotLoaded)
            {
                _gameTimer = new TimeSpan(0, 0, 0, 3);

                // Clears the storage helper's save state so the coming round's score can be saved
                // on the high-score screen.
                StorageObject.ResetSaveState();

                LoadGameObjects(gameTime);
            }
            else
            {
                if (_backgroundWindInstance != null)
                {
                    // Wind plays at 0.1 unless sound is muted. Music starts almost silent at
                    // 0.001, and UpdateAudio raises it by 0.25 per second up to 0.5 once play
                    // starts.
                    _backgroundWindInstance.Volume = (_muteSound == 0 ? .1f : 0) ;
                    _backgroundWindInstance.Play();
                }

                if (_backgroundMusicInstance != null)
                {
                    _backgroundMusicInstance.Volume = (_muteMusic == 0 ? .001f : 0);
                    _backgroundMusicInstance.Play();
                }

                HandleLoadingInput(gameTime);
            }
        }

        /// <summary>
        /// The first splash frame loads the menu assets. After that it moves the logos and counts
        /// down 5 seconds, or waits for A, before the main menu.
        /// </summary>
        private void UpdateSplash(GameTime gameTime)
        {
            if (_loadMenuState == LoadState.NotLoaded)
            {
                _gameTimer = new TimeSpan(0, 0, 0, 5);

                LoadMenuObjects();
            }
            else
            {
                var elapsedTime = (Single) gameTime.ElapsedGameTime.TotalSeconds;

                // The lower logo drifts up and left and grows by 0.05 of its size per second. The
                // upper logo drifts down and right.
                _prilarexLogoPosition.X -= 30 * elapsedTime;
                _prilarexLogoPosition.Y -= 20 * elapsedTime;
                _prilarexLogoScale += 0.05f * elapsedTime;

                _fennerenLogoPosition.X += 8 * elapsedTime;
                _fennerenLogoPosition.Y += 5 * elapsedTime;

                HandleSplashInput(gameTime);

                _gameTimer -= gameTime.ElapsedGameTime;
                if (_gameTimer <= TimeSpan.Zero)
                {
                    _gameState = GameStates.MainMenu;
                }
            }
        }

        /// <summary>
        /// Order per frame: input builds thrust and may fire a dart, the camera follows the player,
        /// objects move and collide, then health, stamina, level, the sky ring and the particles
        /// update.
        /// </summary>
        private void UpdatePlaying(GameTime gameTime)
        {
            var elapsedTime = (Single) gameTime.ElapsedGameTime.TotalSeconds;

            HandleInputPlaying(gameTime);

            // The camera is updated before UpdateModelObjects positions the gun from the camera,
            // so the gun matches this frame's view. Darts fired during the input step above use
            // last frame's gun matrix.
            _camera.Update(gameTime, _player);

            UpdateModelObjects(gameTime);

            _gameTimer += gameTime.ElapsedGameTime;
            UpdateHealth(gameTime);
            UpdateStamina(gameTime);
            UpdateStatus();

            // The fog ring turns 10 degrees per second about Y, built up by repeated
            // multiplication into _skyFogWorld.
            var angle = 10 * elapsedTime;
            _skyFogWorld *= Matrix.CreateRotationY(MathHelper.ToRadians(angle));

            // Particles billboard against the current view, so each system needs the new camera
            // matrices before it updates.
            _smoke.SetCamera(_camera.View, _camera.Projection);
            _smoke.UpdateParticleEffect(gameTime);

            _bloodSplat.SetCamera(_camera.View, _camera.Projection);
            _bloodSplat.UpdateParticleEffect(gameTime);
        }

        /// <summary>
        /// Pause is called every paused frame. HandleInputPause resumes the music only when resume
        /// is chosen.
        /// </summary>
        private void UpdatePause(GameTime gameTime)
        {
            _backgroundMusicInstance.Pause();

            HandleInputPause(gameTime);
        }

        /// <summary>
        /// Stops all three loops in every Dead frame, then waits for A to move to high scores or
        /// purchase.
        /// </summary>
        private void UpdateEndGame(GameTime gameTime)
        {
            _backgroundMusicInstance.Stop();
            _backgroundWindInstance.Stop();
            _waterBubblesInstance.Stop();

            HandleInputEndGame(gameTime);
        }

        private void UpdateExit(GameTime gameTime)
        {
            Exit();
        }

        /// <summary>
        /// Moves the player, darts and penguins for one frame. Penguin gravity and collisions run
        /// for only one slice of PenguinSetCount penguins per frame, while every penguin still
        /// steers, animates and moves.
        /// </summary>
        protected void UpdateModelObjects(GameTime gameTime)
        {
            // Steps the slice end by 50 and wraps to 50 once it reaches the penguin count. With
            // 150 penguins it goes 50, 100, 150, 50 and so on. With 50 penguins every frame covers
            // all of them.
            _penguinSet = _penguinSet >= _penguinCount ? PenguinSetCount : _penguinSet + PenguinSetCount;
            //Update player
            _player.UpdateJump(gameTime, 1500);
            // Pulls the player toward the island surface, after the jump step above has applied.
            _player.ApplyGravity(gameTime, _islandHeightMapInfo);

            // Both tests use the water heightmap. Underwater affects fog, culling, bubbles and
            // blocks shooting. In-water blocks the run boost and switches footsteps.
            _isUnderWater = _player.IsUnderTerrain(gameTime, _waterHeightMapInfo);
            _isInWater = _player.CheckTerrainCollision(gameTime, _waterHeightMapInfo);
            
            // While submerged the player takes hits through HitObject. Each time it returns true,
            // one health drop is released and the heartbeat sound plays.
            if (_isUnderWater && _player.HitObject(0.03f, 1000, gameTime))
            {
                // Round-robin through the 101 drops. The chosen drop restarts at the top of its
                // column.
                _healthDropIndex++;
                _healthDropIndex = _healthDropIndex >= _healthDrops.Count ? 0 : _healthDropIndex;
                _healthDrops[_healthDropIndex].Position = _healthDrops[_healthDropIndex].StartingPosition;
                _healthDrops[_healthDropIndex].Active = true;

                // Play takes volume, pitch and pan. Muted sound still plays, at volume 0.
                _playerHit.Play(_muteSound == 0 ? 1f : 0, 0, 0);
            }

            // Igloo collision runs before the player's position update, so the slide response
            // takes effect in this frame's movement.
            for (Int32 i = 0; i < IglooCount; i++)
            {
                var igloo = _igloos[i];
                _player.SlidingCollisionWithBoundingObject(igloo.Boundingobjects, false);
            }

            _player.UpdatePositionAndRotation(gameTime);

            // The listener follows the player each frame so 3D sounds pan and fade relative to
            // where the player looks.
            _audioListener.Position = _player.Translation;
            _audioListener.Forward = _player.Forward;
            _audioListener.Up = _player.Up;

            _player.ObjectTimer -= gameTime.ElapsedGameTime;

            #region Update Player's Dart Gun

            // The gun is placed from the camera first, so darts that fly this frame move relative
            // to the current player state.
            PositionPlayersGun(gameTime);
            UpdateDarts(gameTime);

            #endregion

            // A 1 in 1000 chance per frame, about once every 17 seconds on average at 60 updates
            // per second, that one of the five calls plays at a random penguin's position.
            var randomPenguinSound = _random.Next(0, 1000);
            if (randomPenguinSound == 0)
            {
                var penguinSoundIndex = _random.Next(0, _penguinSounds.Count);
                // Any penguin index can be picked, including an inactive one waiting at its spawn
                // point.
                var penguinIndex = _random.Next(0, _penguinCount);

                _audio3DList.Add(new Audio3DObject(_penguinSounds[penguinSoundIndex],
                                                   _audioListener,
                                                   _penguins[penguinIndex].World,
                                                   (_muteSound == 0 ? 1f : 0)
                                    ));
            }

            #region Update Penguins

            for (Int32 i = 0; i < _penguinCount; i++)
            {
                var modelObject = _penguins[i];

                if (modelObject.Active)
                {
                    // Dying penguins count down ObjectTimer. When it runs out they go back to
                    // their spawn point, become inactive, and get a new 5-second timer that the
                    // inactive branch below uses before they walk again.
                    if (modelObject.AnimationPlayer.CurrentClip == _clipPenguinDie01)
                    {
                        modelObject.ObjectTimer -= gameTime.ElapsedGameTime;
                        if (modelObject.ObjectTimer <= TimeSpan.Zero)
                        {
                            modelObject.ObjectTimer = new TimeSpan(0, 0, 0, 5);
                            modelObject.Translation = modelObject.SpawnPosition;
                            modelObject.Active = false;
                        }
                    }
                    else
                    {
                        // Speed factor by level: 1 up to level 1, then 1 + 0.25 per level, so
                        // level 2 gives 1.5 and level 4 gives 2. It reaches the cap of 10 at level
                        // 36.
                        modelObject.RunMultiplier = _playerScore.Level <= 1 ? 1 : Math.Min(1 + (_playerScore.Level * .25f), 10) ;
                        // Points the penguin straight at the player in the horizontal plane. Y is
                        // zeroed so they do not tilt on slopes.
                        modelObject.Forward = _player.Translation - modelObject.Translation;
                        modelObject.Forward.Y = 0;
                        modelObject.Up = Vector3.Up;
                        modelObject.ThrustAmount.Z += (modelObject.WalkForce * modelObject.RunMultiplier * 1);

                    }
                    
                    // Only penguins in the current slice get gravity, penguin-to-penguin, igloo
                    // and player collision this frame.
                    if (i >= _penguinSet - PenguinSetCount && i < _penguinSet)
                    {
                        modelObject.ApplyGravity(gameTime, _islandHeightMapInfo);

                        // Each penguin tests only higher indices, so a pair is checked once from
                        // its lower member. The partner can be any later penguin, inside the slice
                        // or not.
                        for (var j = i + 1; j < _penguinCount; j++)
                        {
                            var modelObject2 = _penguins[j];
                            modelObject.SlidingCollision(modelObject2, false);
                        }

                        foreach (var igloo in _igloos)
                        {
                            modelObject.SlidingCollisionWithBoundingObject(igloo.Boundingobjects, false);
                        }

                        // SlidingCollision runs first and always separates the two. Damage then
                        // needs a walking, not dying, penguin and HitObject on the player to
                        // return true.
                        if (modelObject.SlidingCollision(_player, false) && modelObject.AnimationPlayer.CurrentClip == _clipPenguinWalk && _player.HitObject(0.03f, 1000, gameTime))
                        {
                            _healthDropIndex++;
                            _healthDropIndex = _healthDropIndex >= _healthDrops.Count ? 0 : _healthDropIndex;
                            _healthDrops[_healthDropIndex].Position = _healthDrops[_healthDropIndex].StartingPosition;
                            _healthDrops[_healthDropIndex].Active = true;

                            _playerHit.Play(_muteSound == 0 ? 1f : 0, 0, 0);
                        }
                    }

                    // Active penguins animate every frame whatever their slice, using the
                    // correction matrix as the root transform.
                    modelObject.AnimationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity * _penguinAnimationCorrectionMatrix);
                }
                else
                {
                    modelObject.ObjectTimer -= gameTime.ElapsedGameTime;
                    if (modelObject.ObjectTimer <= TimeSpan.Zero)
                    {
                        modelObject.AnimationPlayer.StartClip(_clipPenguinWalk);
                        modelObject.Active = true;
                        modelObject.Health = 1f;
                    }
                }

                // Runs for active and inactive penguins alike, so positions and radar placement
                // stay current even while a penguin waits to respawn.
                modelObject.UpdatePositionAndRotation(gameTime);
                modelObject.UpdateRadarPosition(_player, RadarRange, RadarRadius, _radarCenter);
            }

            #endregion

            UpdateQuads(gameTime);
        }

        /// <summary>
        /// Moves and fades the active "+1" quads, then removes expired or inactive entries from the
        /// draw list.
        /// </summary>
        private void UpdateQuads(GameTime gameTime)
        {
            for (Int32 i = 0; i < PlusOneCount; i++)
            {
                var plusOneQuad = _plusOneQuads[i];

                if (plusOneQuad.Active)
                {
                    // A "+1" rises 5 units per second and loses 2 alpha per second.
                    plusOneQuad.Position.Y += 5 * (Single)gameTime.ElapsedGameTime.TotalSeconds;
                    plusOneQuad.Alpha -= 2 * (Single)gameTime.ElapsedGameTime.TotalSeconds;
                    plusOneQuad.Update(gameTime, _camera, _plusOneTexture);
                }
            }

            // Walks backward so that removing an entry does not shift the entries not yet visited.
            for (Int32 i = _drawQuads.Count - 1; i >= 0; i--)
            {
                var quad = _drawQuads[i];

                if (quad.LifeTimer <= TimeSpan.Zero || !quad.Active)
                {
                    _drawQuads.Remove(quad);
                }
            }
        }

        /// <summary>
        /// Builds the gun's world matrix in camera space: offset right 1.25, down 1 and forward
        /// 4.5, with a slight tilt. It then copies the basis vectors onto _playerGun, where new
        /// darts are spawned from.
        /// </summary>
        private void PositionPlayersGun(GameTime gameTime)
        {
            var playersGunWorld = Matrix.Identity
                                  * Matrix.CreateTranslation(1.25f, -1f, -4.5f)
                                  * Matrix.CreateFromQuaternion(new Quaternion(0.05f, 0, 0, 1))
                                  * Matrix.CreateWorld(_camera.Position, _camera.LookAt - _camera.Position, _camera.Projection.Up);
            // Translation and axes are copied out because the dart spawn code and the gun draw
            // read them from _playerGun.
            _playerGun.Translation = playersGunWorld.Translation;
            _playerGun.Right = playersGunWorld.Right;
            _playerGun.Forward = playersGunWorld.Forward;
            _playerGun.Up = playersGunWorld.Up;
            _playerGun.World = playersGunWorld;
        }

        /// <summary>
        /// Advances each flying dart. A dart turns off when its 1-second life ends, when it hits
        /// terrain or an igloo, or when it hits a penguin. In that last case it scores a kill and
        /// starts the death animation and effects.
        /// </summary>
        private void UpdateDarts(GameTime gameTime)
        {
            for (Int32 i = 0; i < DartCount; i++)
            {
                var dart = _darts[i];

                if (dart.Active)
                {
                    // ObjectTimer is set to 1 second when the dart is fired and counts down below.
                    if (dart.ObjectTimer <= TimeSpan.Zero)
                    {
                        dart.Active = false;
                        continue;
                    }

                    if (dart.CheckTerrainCollision(gameTime, _islandHeightMapInfo))
                    {
                        dart.Active = false;
                        continue;
                    }

                    // Any bounding sphere of any igloo stops the dart.
                    if (_igloos.Any(dart.CheckCollisionWithBoundingObject))
                    {
                        dart.Active = false;
                        continue;
                    }

                    // Only active walking penguins can be hit, so a dying penguin is not killed
                    // twice. The loop does not break, so one dart touching two penguins in the
                    // same frame scores both.
                    foreach (var penguin in _penguins.Where(p => p.Active && p.AnimationPlayer.CurrentClip == _clipPenguinWalk).Where(dart.CheckCollision))
                    {
                        dart.Active = false;
                        _playerScore.Kills ++;
                        // Stamps the kill with elapsed play time. The end and pause screens show
                        // this, and the high-score sort uses it to break ties.
                        _playerScore.LastKillTime = _gameTimer;

                        // Wraps before use, so the index runs 0 to PlusOneCount - 1.
                        _plusOneIndex = _plusOneIndex >= PlusOneCount ? 0 : _plusOneIndex;
                        var plusOneQuad = _plusOneQuads[_plusOneIndex];
                        _plusOneIndex++;
                        plusOneQuad.Active = true;
                        plusOneQuad.Position = penguin.Translation;
                        plusOneQuad.LifeTimer = new TimeSpan(0, 0, 0, 3);
                        _drawQuads.Add(plusOneQuad);

                        // Six blood particles at the penguin, carrying its velocity.
                        _bloodSplat.AddParticle(penguin.Translation, penguin.Velocity); 
                        _bloodSplat.AddParticle(penguin.Translation, penguin.Velocity); 
                        _bloodSplat.AddParticle(penguin.Translation, penguin.Velocity); 
                        _bloodSplat.AddParticle(penguin.Translation, penguin.Velocity); 
                        _bloodSplat.AddParticle(penguin.Translation, penguin.Velocity); 
                        _bloodSplat.AddParticle(penguin.Translation, penguin.Velocity); 

                        // The death clip's length in milliseconds is passed to HitObject along
                        // with 1f.
                        penguin.HitObject(1f, (Int32)_clipPenguinDie01.Duration.TotalMilliseconds, gameTime);
                        penguin.AnimationPlayer.StartClip(_clipPenguinDie01);

                        _audio3DList.Add(new Audio3DObject(_penguinHit,
                                                           _audioListener,
                                                           penguin.World,
                                                           (_muteSound == 0 ? 1f : 0)
                                            ));
                    }

                    if (dart.Active)
                    {
                        // Thrust each frame is the dart's 800 × 1 plus the player's 20 × 1.75,
                        // which is 835. It uses the player's fixed RunMultiplier, not this frame's
                        // trigger value.
                        dart.ThrustAmount.Z += dart.WalkForce * dart.RunMultiplier + _player.WalkForce * _player.RunMultiplier;
                        // Spins the dart about its X axis by -0.25 each frame.
                        dart.RotationAmount.X += -0.25f;
                        dart.ObjectTimer -= gameTime.ElapsedGameTime;

                        dart.UpdatePositionAndRotation(gameTime);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the health meter image, moves falling health drops, and switches to Dead when
        /// health reaches zero.
        /// </summary>
        private void UpdateHealth(GameTime gameTime)
        {
            var elapsedTime = (Single) gameTime.ElapsedGameTime.TotalSeconds;

            _player.Health = MathHelper.Clamp(_player.Health, 0f, 1f);
            // The index is the floor of health × 10. Health 0.55 gives 5, the "60" image. Full
            // health gives 10, which the clamp brings down to 9, the "100" image.
            var index = (Int32)((_player.Health * 100) / 10);
            index = MathHelper.Clamp(index, 0, _healthSprites.Count - 1);
            _currentHealthTexture = _healthSprites[index];

            foreach (var healthDrop in _healthDrops.Where(d => d.Active))
            {
                // Drops fall 100 pixels per second and turn off below the 720-pixel screen edge.
                healthDrop.Position.Y += 100 * elapsedTime;
                if (healthDrop.Position.Y > 720)
                {
                    healthDrop.Active = false;
                }
            }

            // Takes effect next frame. Draw shows the death overlay over the frozen scene.
            if (_player.Health <= 0f)
            {
                _gameState = GameStates.Dead;
            }
        }

        /// <summary>
        /// Drains stamina while running and refills it otherwise, picks the meter image, and
        /// releases stamina drop sprites when stamina is low.
        /// </summary>
        private void UpdateStamina(GameTime gameTime)
        {
            var elapsedTime = (Single) gameTime.ElapsedGameTime.TotalSeconds;

            _staminaTimer -= gameTime.ElapsedGameTime;
            if (_isRunning)
            {
                // Drain is 0.01 × run factor per second. With the trigger fully pressed the factor
                // is 2.75, so 0.0275 per second, about 36 seconds from full to empty.
                _player.Stamina -= .01f * _currentRunMultiplier * elapsedTime;

                // Below 0.1 stamina while running, one drop is released at most every 3 seconds.
                if (_staminaTimer <= TimeSpan.Zero && _player.Stamina < 0.1f)
                {
                    _staminaDropIndex++;
                    _staminaDropIndex = _staminaDropIndex >= _staminaDrops.Count ? 0 : _staminaDropIndex;
                    _staminaDrops[_staminaDropIndex].Position = _staminaDrops[_staminaDropIndex].StartingPosition;
                    _staminaDrops[_staminaDropIndex].Active = true;
                    _staminaTimer = new TimeSpan(0, 0, 0, 3);
                }
            }
            else
            {
                // Refills 0.1 per second, about 10 seconds from empty to full.
                _player.Stamina += .1f * elapsedTime;
            }

            // The floor is 0.01. HandleInputPlaying needs stamina above 0.01 for the trigger
            // boost, so an empty bar blocks running until it refills a little.
            _player.Stamina = MathHelper.Clamp(_player.Stamina, 0.01f, 1f);
            // The index is the floor of (stamina + 0.09) × 10. Stamina 0.25 gives 3, the "30"
            // image. Stamina 0.95 gives 10, the "100" image.
            var index = (Int32)((_player.Stamina + .09f) * 100 / 10);
            index = MathHelper.Clamp(index, 0, _staminaSprites.Count - 1);
            _currentStaminaTexture = _staminaSprites[index];

            foreach (var staminaDrop in _staminaDrops.Where(d => d.Active))
            {
                staminaDrop.Position.Y += 100 * elapsedTime;

                if (staminaDrop.Position.Y > 720)
                {
                    staminaDrop.Active = false;
                }
            }
        }

        /// <summary>
        /// Level is kills / 25 + 1 using integer division, so 50 kills means level 3. It rises by
        /// at most one per frame, and each rise queues the level-up sound.
        /// </summary>
        private void UpdateStatus()
        {
            if (_playerScore.Level < ((_playerScore.Kills / 25) + 1) )
            {
                _playLevelUpSound = true;
                _playerScore.Level += 1;
            }
        }

        /// <summary>
        /// Reads the invert-Y default from the gamer profile signed in on _playerIndex. The flag is
        /// set first, so this is tried once per run even if no one is signed in.
        /// </summary>
        private void UpdateDefaultOptions()
        {
            if (!_optionsInitialized)
            {
                _optionsInitialized = true;

                foreach (SignedInGamer inGamer in Gamer.SignedInGamers.Where(inGamer => (Int32)inGamer.PlayerIndex == _playerIndex))
                {
                    _invertedYAxis = inGamer.GameDefaults.InvertYAxis ? -1 : 1;
                    break;
                }
            }
        }

        /// <summary>
        /// Turns 0 to 4 into a label. Any other value leaves the previous label in place.
        /// </summary>
        private void UpdateDifficultyString()
        {
            switch (_displayedDifficulty)
            {
                case 0:
                    _difficultyString = "Baby";
                    break;
                case 1:
                    _difficultyString = "Beginner";
                    break;
                case 2:
                    _difficultyString = "Easy";
                    break;
                case 3:
                    _difficultyString = "Normal";
                    break;
                case 4:
                    _difficultyString = "Hard";
                    break;
            }
        }

        /// <summary>
        /// Runs only while Playing. It fades the music up, switches between bubbles and wind at the
        /// water surface, updates 3D sounds, plays footsteps and plays the level-up sound.
        /// </summary>
        private void UpdateAudio(GameTime gameTime)
        {
            if (_gameState == GameStates.Playing)
            {
                var elapsedTime = (Single)gameTime.ElapsedGameTime.TotalSeconds;
                if (_backgroundMusicInstance != null)
                {
                    // Adds 0.25 per second, clamped from 0.000001 to 0.5. Starting from 0.001 it
                    // reaches 0.5 in about 2 seconds. When muted the stored volume stays 0, so
                    // unmuting starts the fade again from the bottom.
                    var volume = MathHelper.Clamp(_backgroundMusicInstance.Volume + 0.25f * elapsedTime, 0.000001f, 0.5f);
                    _backgroundMusicInstance.Volume = (_muteMusic != 0 ? 0 : volume);
                }

                // On going under, bubbles start once, when they are not already playing, and the
                // wind is silenced.
                if (_isUnderWater)
                {
                    if (_waterBubblesInstance != null && _waterBubblesInstance.State != SoundState.Playing)
                    {
                        _waterBubblesInstance.Volume = (_muteSound == 0 ? 1f : 0);
                        _waterBubblesInstance.Play();

                        if (_backgroundWindInstance != null)
                        {
                            _backgroundWindInstance.Volume = 0;
                        }
                    }
                }
                else
                {
                    // Above water the bubbles stop at once and the wind returns to 0.1. 3D sounds
                    // and footsteps are processed only in this branch.
                    if (_waterBubblesInstance != null)
                    {
                        _waterBubblesInstance.Stop(true);
                    }

                    if (_backgroundWindInstance != null)
                    {
                        _backgroundWindInstance.Volume = (_muteSound == 0 ? .1f : 0);
                    }

                    // Walks backward because entries are removed in the loop.
                    for (var i = _audio3DList.Count - 1; i >= 0; i--)
                    {
                        var audio3DObject = _audio3DList[i];
                        if (audio3DObject.AudioInstance == null)
                        {
                            _audio3DList.Remove(_audio3DList[i]);
                        }
                        else
                        {
                            audio3DObject.Update(_audioListener);
                        }
                    }

                    #region Steps

                    // A step needs both enough movement (_stepCounter at 18 or more) and the
                    // previous step sound to have finished.
                    _stepTimer -= gameTime.ElapsedGameTime;
                    if (_stepCounter >= 18 && _stepTimer <= TimeSpan.Zero)
                    {
                        if (_isInWater)
                        {
                            // Alternates left and right. Coming out of dry steps, the comparison
                            // fails, so the first water step is the left one; the same holds the
                            // other way.
                            _nextStep = _nextStep == _waterStepLeft ? _waterStepRight : _waterStepLeft;
                        }
                        else
                        {
                            _nextStep = _nextStep == _stepLeft ? _stepRight : _stepLeft;
                        }
                        _stepTimer = _nextStep.Duration;

                        _nextStep.Play(_muteSound == 0 ? 1f : 0, 0, 0);
                        _stepCounter = 0;
                    }
                    #endregion
                }

                #region LevelUp
                // Plays once per level gain and clears the flag first.
                if (_playLevelUpSound)
                {
                    _playLevelUpSound = false;
                    if (_levelUp != null)
                    {
                        _levelUp.Play(_muteSound == 0 ? 1f : 0, 0, 0);
                    }
                }
                #endregion
            }

        }

        #region Drawing Methods

        private void DrawMainMenu(GameTime gameTime)
        {
            _spriteBatch.Begin();

            _spriteBatch.Draw(_trialMode ? _mainMenuTrialModeTexture : _mainMenuPurchaseModeTexture, Vector2.Zero, Color.White);

            // First throws if no item is Selected. The menu builders preselect one and the input
            // handlers always move the flag, never just clear it.
            var item = _trialMode ? _mainMenuTrialMode.First(i => i.Selected) : _mainMenuPurchaseMode.First(i => i.Selected);
            _spriteBatch.Draw(_selectTexture, item.IconPosition, Color.White);

            _spriteBatch.End();
        }

        private void DrawHelp(GameTime gameTime)
        {
            _spriteBatch.Begin();

            _spriteBatch.Draw(_helpControlsTexture, Vector2.Zero, Color.White);

            _spriteBatch.End();
        }

        /// <summary>
        /// Draws the difficulty label, column headers and one page of up to eight rows from
        /// _currentScores. The player's own entry is drawn in dark red.
        /// </summary>
        private void DrawHighScores(GameTime gameTime)
        {
            _spriteBatch.Begin();

            _spriteBatch.Draw(_highScoresTexture, Vector2.Zero, Color.White);

            _spriteBatch.DrawString(_convection32, _difficultyString, _difficultyHighScorePosition, Color.Black);

            // The table shows when any score exists at all, even if the chosen difficulty has
            // none.
            if (_highScores.Count > 0)
            {
                var position = new Vector2
                                   {
                                       X = 148,
                                       Y = 345
                                   };

                var originalX = position.X;
                _spriteBatch.DrawString(_convection24, "Name", position, Color.Black);

                position.X += HighScoresNameWidth;
                _spriteBatch.DrawString(_convection24, "Kills", position, Color.Black);

                position.X += HighScoresKillsWidth;
                _spriteBatch.DrawString(_convection24, "Level", position, Color.Black);

                position.X += HighScoresLevelWidth;
                _spriteBatch.DrawString(_convection24, "Time", position, Color.Black);

                position.X = originalX;

                position.Y += 5;

                // Keeps scrolling inside the list so the last page is full. With 20 scores the
                // skip can go from 0 to 12.
                _currentScoreSkip = MathHelper.Clamp(_currentScoreSkip, 0, _currentScores.Count - MaxDisplayScores);
                foreach (var score in _currentScores.Skip(_currentScoreSkip).Take(MaxDisplayScores))
                {
                    position.Y += 25;

                    // Only the Hours part of the TimeSpan is shown, 0 to 23, padded to two digits.
                    _timeString = (score.LastKillTime.Hours.ToString()).PadLeft(2, '0') + ":" + (score.LastKillTime.Minutes.ToString()).PadLeft(2, '0') + ":" + (score.LastKillTime.Seconds.ToString()).PadLeft(2, '0');
                    // Padded to four digits, so 7 kills shows as "0007".
                    _killsString = (score.Kills.ToString()).PadLeft(4, '0');
                    _levelString = (score.Level.ToString()).PadLeft(4, '0');
                    // The rank is the position in the whole filtered list, not on the page. With a
                    // skip of 12 the first row shows "13.".
                    var name = (_currentScores.IndexOf(score) + 1) + ". " + score.Name;

                    // Cuts one character at a time until the measured width fits the 275-pixel
                    // name column.
                    while (_convection24.MeasureString(name).X > HighScoresNameWidth)
                    {
                        name = name.Substring(0, name.Length - 1);
                    }

                    // Matched by Id, so the current round's entry stands out.
                    var color = (_playerScore != null && score.Id == _playerScore.Id) ? Color.DarkRed : Color.Black;

                    _spriteBatch.DrawString(_convection24, name, position, color);

                    position.X += HighScoresNameWidth;
                    _spriteBatch.DrawString(_convection24, _killsString, position, color);

                    position.X += HighScoresKillsWidth;
                    _spriteBatch.DrawString(_convection24, _levelString, position, color);

                    position.X += HighScoresLevelWidth;
                    _spriteBatch.DrawString(_convection24, _timeString, position, color);

                    position.X = originalX;
                }
            }

            _spriteBatch.End();
        }

        private void DrawCredits(GameTime gameTime)
        {
            _spriteBatch.Begin();

            _spriteBatch.Draw(_creditsTexture, Vector2.Zero, Color.White);
            
            foreach (var item in _credits)
            {
                // Multiplying by Alpha gives each line the fade set in UpdateCredits.
                _spriteBatch.DrawString(_convection24, item.Text, item.Position, Color.Black * item.Alpha);
            }

            _spriteBatch.End();
        }

        private void DrawOptions(GameTime gameTime)
        {
            _spriteBatch.Begin();

            _spriteBatch.Draw(_optionsTexture, Vector2.Zero, Color.White);

            // Falls back to the first row, because the first row is selected by
            // HandleInputOptions, not when the menu is built.
            var item = _optionsMenu.FirstOrDefault(i => i.Selected) ?? _optionsMenu[0];
            _spriteBatch.Draw(_selectTexture, item.IconPosition, Color.White);

            if (_muteMusic != 0)
            {
                _spriteBatch.Draw(_checkTexture, _checkMuteMusicPosition, Color.White);
            }

            if (_muteSound != 0)
            {
                _spriteBatch.Draw(_checkTexture, _checkMuteSoundsPosition, Color.White);
            }

            // A check mark means inverted, that is, any value other than 1.
            if (_invertedYAxis != 1)
            {
                _spriteBatch.Draw(_checkTexture, _checkInvertYPosition, Color.White);
            }

            _spriteBatch.DrawString(_convection32, _difficultyString, _difficultyPosition, Color.Black);

            _spriteBatch.End();
        }

        private void DrawPurchase(GameTime gameTime)
        {
            _spriteBatch.Begin();

            _spriteBatch.Draw(_thankYouTexture, Vector2.Zero, Color.White);

            _spriteBatch.End();
        }

        private void DrawLoading(GameTime gameTime)
        {
            _spriteBatch.Begin();

            _spriteBatch.Draw(_warningTexture, Vector2.Zero, Color.White);

            // The loading sprite shows until LoadGameObjects finishes. After that the start prompt
            // appears.
            if (_loadGameState != LoadState.Loaded)
            {
                _spriteBatch.Draw(_loadingTexture, new Vector2(210, 580), Color.White);
            }

            if (_loadGameState == LoadState.Loaded)
            {
                _spriteBatch.Draw(_startGameTexture, new Vector2(200, 570), Color.White);
            }

            _spriteBatch.End();
        }

        private void DrawSplash(GameTime gameTime)
        {
            // Black behind the logos, replacing the white clear done in Draw.
            GraphicsDevice.Clear(Color.Black);

            _spriteBatch.Begin();

            _spriteBatch.Draw(_prilarexLogoTexture, _prilarexLogoPosition, null, Color.White, 0, Vector2.Zero, _prilarexLogoScale, SpriteEffects.None, 0);
            _spriteBatch.Draw(_fennerenLogoTexture, _fennerenLogoPosition, null, Color.White, 0, Vector2.Zero, _fennerenLogoScale, SpriteEffects.None, 0);

            _spriteBatch.End();
        }

        private void DrawEndGame(GameTime gameTime)
        {
            // Shows the play time of the last kill, not total play time.
            _timeString = (_playerScore.LastKillTime.Hours.ToString()).PadLeft(2, '0') + ":"
                          + (_playerScore.LastKillTime.Minutes.ToString()).PadLeft(2, '0') + ":"
                          + (_playerScore.LastKillTime.Seconds.ToString()).PadLeft(2, '0');

            _killsString = (_playerScore.Kills.ToString()).PadLeft(4, '0');

            _levelString = (_playerScore.Level.ToString()).PadLeft(4, '0');

            _spriteBatch.Begin();

            // A 75% dark red veil over the frozen scene, then the game-over panel and the round's
            // figures.
            _spriteBatch.Draw(_blankBar, new Rectangle(0, 0, 1280, 720), Color.DarkRed * 0.75f);
            _spriteBatch.Draw(_endGameTexture, new Vector2(128, 72), Color.White);

            _spriteBatch.DrawString(_convection32, _timeString, new Vector2(750, 278), Color.Black);
            _spriteBatch.DrawString(_convection32, _killsString, new Vector2(750, 318), Color.Black);
            _spriteBatch.DrawString(_convection32, _levelString, new Vector2(750, 358), Color.Black);

            _spriteBatch.End();
        }

        private void DrawPause(GameTime gameTime)
        {
            _timeString = (_playerScore.LastKillTime.Hours.ToString()).PadLeft(2, '0') + ":"
                          + (_playerScore.LastKillTime.Minutes.ToString()).PadLeft(2, '0') + ":"
                          + (_playerScore.LastKillTime.Seconds.ToString()).PadLeft(2, '0');

            _killsString = (_playerScore.Kills.ToString()).PadLeft(4, '0');

            _levelString = (_playerScore.Level.ToString()).PadLeft(4, '0');
            
            var item = _pauseMenu.First(i => i.Selected);

            _spriteBatch.Begin();

            // A 75% black veil. The cursor goes at the selected pause menu item.
            _spriteBatch.Draw(_blankBar, new Rectangle(0, 0, 1280, 720), Color.Black * 0.75f);
            _spriteBatch.Draw(_pauseTexture, new Vector2(128, 72), Color.White);

            _spriteBatch.DrawString(_convection32, _timeString, new Vector2(750, 278), Color.Black);
            _spriteBatch.DrawString(_convection32, _killsString, new Vector2(750, 318), Color.Black);
            _spriteBatch.DrawString(_convection32, _levelString, new Vector2(750, 358), Color.Black);

            _spriteBatch.Draw(_selectTexture, item.IconPosition, Color.White);

            _spriteBatch.End();
        }

        /// <summary>
        /// Draws the 3D scene, then the particles, then the 2D HUD in one sprite batch. Underwater,
        /// fog closes in, the colors change, and the water's culling flips.
        /// </summary>
        private void DrawPlaying(GameTime gameTime)
        {
            // Underwater the water plane is seen from below, so its culling order is reversed to
            // keep it visible.
            var rasterizerState = _isUnderWater ? RasterizerState.CullClockwise : RasterizerState.CullCounterClockwise;
            // Fog ends at 100 underwater, in dark blue, and at 300 above water, in gray.
            _fogEnd = _isUnderWater ? 100 : 300;
            _fogColor = _isUnderWater ? new Color(22, 37, 56) : Color.Gray;
            _skyFog = _isUnderWater;

            GraphicsDevice.Clear(_fogColor);

            #region Draw Player Gun

            // The gun uses its own texture and passes no fog color, so DrawModel's fog end of 500
            // and dark gray apply.
            DrawModel(gameTime, _playerGun.World, _handGunModel, _camera.View, _camera.Projection, cullMode: RasterizerState.CullCounterClockwise, embeddedTexture: true);

            #endregion

            #region DrawDarts

            foreach (var dart in _darts.Where(d => d.Active))
            {
                DrawModel(gameTime, dart.World, _dartModel, _camera.View, _camera.Projection, fogEnd: _fogEnd, fogColor: _fogColor, cullMode: RasterizerState.CullCounterClockwise, embeddedTexture: true);
            }

            #endregion

            #region Draw Terrain

            DrawModel(gameTime, _terrainWorld, _terrainMap, _camera.View, _camera.Projection, fogEnd: _fogEnd, fogColor: _fogColor, cullMode: RasterizerState.CullCounterClockwise);

            // The sky sphere is culled the other way, since it is seen from inside. It uses a
            // projection reaching 20000 and gets fog only underwater.
            DrawModel(gameTime, Matrix.Identity, _skySphereModel, _camera.View, _camera.GetCustomProjection(0.01f, 20000f), fogEnabled: _skyFog, fogColor: _fogColor,
                      cullMode: RasterizerState.CullClockwise);

            // The fog ring uses the rotating world matrix and is tinted black through
            // DiffuseColor.
            DrawModel(gameTime, _skyFogWorld, _fogModel, _camera.View, _camera.GetCustomProjection(0.01f, 20000f), fogEnabled: _skyFog, fogColor: _fogColor, cullMode: RasterizerState.CullClockwise,
                      tint: Color.Black);

            #endregion

            #region Draw Penguins

            foreach (var penguin in _penguins.Where(p => p.Active))
            {
                DrawSkinnedModel(gameTime, penguin, _penguinModel, _camera.View, _camera.Projection, fogEnd: _fogEnd, fogColor: _fogColor);
            }

            #endregion

            #region Draw Igloos

            foreach (var igloo in _igloos)
            {
                DrawModel(gameTime, igloo.World, _iglooModel, _camera.View, _camera.Projection, fogEnd: _fogEnd, fogColor: _fogColor);
            }

            #endregion

            #region Draw Water

            // Water is the last model, at 95% opacity, so what is already drawn behind it shows
            // through when blended.
            DrawModel(gameTime, _waterWorld, _waterMap, _camera.View, _camera.Projection, alpha: 0.95f, fogEnd: _fogEnd, fogColor: _fogColor, cullMode: rasterizerState);

            #endregion

            #region Draw Quads

            // Far quads are drawn first so nearer ones blend over them. DrawQuad turns depth off,
            // so this order decides what ends up on top.
            foreach (var quad in _drawQuads.OrderByDescending(q=> Vector3.Distance(q.Position, _player.Translation)))
            {
                DrawQuad(gameTime, quad);
            }

            #endregion

            #region Draw Particle Effects

            _smoke.DrawParticleEffect(GraphicsDevice, gameTime);
            _bloodSplat.DrawParticleEffect(GraphicsDevice, gameTime);

            #endregion

            _spriteBatch.Begin();
            {

                // Order matters: drops, then the underwater tint, then the letterbox bars and
                // meters on top, so the meters and counters are never tinted.
                _spriteBatch.Draw(_hudBottomTexture, _hudBottomRectangle, Color.White);

                foreach (var healthDrop in _healthDrops.Where(d => d.Active))
                {
                    _spriteBatch.Draw(_healthDropTexture, healthDrop.Position, Color.White);
                }

                foreach (var staminaDrop in _staminaDrops.Where(d => d.Active))
                {
                    _spriteBatch.Draw(_staminaDropTexture, staminaDrop.Position, Color.White);
                }

                #region UnderWater

                // Underwater, a 75% veil of the fog color covers the whole screen.
                if (_skyFog)
                {
                    _spriteBatch.Draw(_blankBar, new Rectangle(0, 0, 1280, 720), _fogColor * 0.75f);
                }

                #endregion

                _spriteBatch.Draw(_blankBar, _blankBarBottom, Color.Black);
                _spriteBatch.Draw(_blankBar, _blankBarLeft, Color.Black);
                _spriteBatch.Draw(_blankBar, _blankBarRight, Color.Black);
                _spriteBatch.Draw(_blankBar, _blankBarTop, Color.Black);

                _spriteBatch.Draw(_currentHealthTexture, _currentHealthRectangle, Color.White);
                _spriteBatch.Draw(_currentStaminaTexture, _currentStaminaRectangle, Color.White);

                _timeString = (_gameTimer.Hours.ToString()).PadLeft(2, '0') + ":"
                              + (_gameTimer.Minutes.ToString()).PadLeft(2, '0') + ":"
                              + (_gameTimer.Seconds.ToString()).PadLeft(2, '0');

                _killsString = (_playerScore.Kills.ToString()).PadLeft(4, '0');

                _levelString = (_playerScore.Level.ToString()).PadLeft(4, '0');

                _spriteBatch.DrawString(_convection32, _killsString, _killsPosition, Color.White);
                _spriteBatch.DrawString(_convection32, _levelString, _levelPosition, Color.White);
                _spriteBatch.DrawString(_convection32, _timeString, _lastKillTimePosition, Color.Black);

                // Only penguins that UpdateRadarPosition flagged get a dot, placed at their
                // DiffVect screen position.
                foreach (var penguin in _penguins.Where(p => p.Active && p.DrawOnRadar))
                {
                    _spriteBatch.Draw(_penguinRadarTexture, penguin.DiffVect, null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
                }

                _spriteBatch.Draw(_playerRadarTexture, _radarCenter, Color.White);
            }
            _spriteBatch.End();
        }


        //Skinned
        private void DrawSkinnedModel(GameTime gameTime, ModelObject modelObject, Model model, Matrix view, Matrix projection, Single alpha = 1, Boolean fogEnabled = true,
                                      Single fogStart = 1, Single fogEnd = 500, Color? fogColor = null)
        {
            // Sets blend, depth and sampler states. Rasterizer state is left as the last DrawModel
            // call set it.
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            // Writes the shared field as well as using it here. DrawPlaying passes _fogColor back
            // in, so the field keeps its value there.
            _fogColor = fogColor ?? Color.DarkGray;

            var bones = modelObject.AnimationPlayer.GetSkinTransforms();
            foreach (var mesh in model.Meshes)
            {
                // The cast requires every mesh of this model to use SkinnedEffect.
                foreach (SkinnedEffect effect in mesh.Effects)
                {
                    effect.View = view;
                    effect.Projection = projection;
                    effect.World = modelObject.World;
                    // Applies the skinning transforms from the penguin's AnimationPlayer.
                    effect.SetBoneTransforms(bones);

                    effect.Alpha = alpha;

                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;

                    // Specular highlights take the fog color.
                    effect.SpecularColor = _fogColor.ToVector3();
                    effect.SpecularPower = 10;
                    effect.FogEnabled = fogEnabled;
                    effect.FogColor = _fogColor.ToVector3();
                    effect.FogStart = fogStart;
                    effect.FogEnd = fogEnd;
                }

                mesh.Draw();
            }
        }

        //No skin
        private void DrawModel(GameTime gameTime, Matrix world, Model model, Matrix view, Matrix projection, Single alpha = 1, Boolean fogEnabled = true,
                               Single fogStart = 1, Single fogEnd = 500, Color? fogColor = null, RasterizerState cullMode = null, Boolean embeddedTexture = false, Color? tint = null)
        {
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            GraphicsDevice.RasterizerState = cullMode ?? RasterizerState.CullCounterClockwise;

            // Uses a local fog color, so unlike DrawSkinnedModel it leaves _fogColor unchanged.
            var modelFogColor = fogColor ?? Color.DarkGray;

            var color = tint ?? Color.White;

            foreach (var mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.View = view;
                    effect.Projection = projection;
                    effect.World = world;

                    // For models without their own texture, texturing is switched on and the tint
                    // becomes the diffuse color. The tint has no effect on embedded-texture
                    // models.
                    if (!embeddedTexture)
                    {
                        effect.TextureEnabled = true;
                        effect.DiffuseColor = color.ToVector3();
                    }

                    effect.Alpha = alpha;

                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;

                    effect.SpecularPower = 10;
                    effect.FogEnabled = fogEnabled;
                    effect.FogColor = modelFogColor.ToVector3();
                    effect.FogStart = fogStart;
                    effect.FogEnd = fogEnd;
                }

                mesh.Draw();
            }
        }

        /// <summary>
        /// Depth testing is off, so a quad shows over the 3D scene. Only View is set here; the
        /// quad's other effect settings come from its own Update.
        /// </summary>
        public virtual void DrawQuad(GameTime gameTime, QuadObject quad)
        {
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            quad.Effect.View = _camera.View;

            foreach (var effectpass in quad.Effect.CurrentTechnique.Passes)
            {
                effectpass.Apply();
                // Four vertices and two triangles from the quad's own vertex and index arrays.
                GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, quad.Vertices, 0, 4, quad.Indexes, 0, 2);
            }
        }

        #endregion

        #region Input Handling

        /// <summary>
        /// Up and down move the selection and stop at the ends without wrapping. A or Start
        /// switches to the selected item's GameState. Any controller is accepted.
        /// </summary>
        private List<MenuItem> HandleInputsMainMenu(GameTime gameTime, List<MenuItem> menu)
        {
            if (ValidateInput(Buttons.DPadUp) || ValidateInput(Buttons.LeftThumbstickUp))
            {
                var selectedItem = menu.First(i => i.Selected);
                var index = menu.IndexOf(selectedItem);
                var newIndex = MathHelper.Clamp(index - 1, 0, menu.Count - 1);
                var newItem = menu[newIndex];
                selectedItem.Selected = false;
                newItem.Selected = true;
            }

            if (ValidateInput(Buttons.DPadDown) || ValidateInput(Buttons.LeftThumbstickDown))
            {
                var selectedItem = menu.First(i => i.Selected);
                var index = menu.IndexOf(selectedItem);
                var newIndex = MathHelper.Clamp(index + 1, 0, menu.Count - 1);
                var newItem = menu[newIndex];
                selectedItem.Selected = false;
                newItem.Selected = true;
            }

            if (ValidateInput(Buttons.A) || ValidateInput(Buttons.Start))
            {
                var selectedItem = menu.First(i => i.Selected);
                _gameState = selectedItem.GameState;
            }
            return menu;
        }
		
		/// <summary>
		/// B returns to the main menu. The rest still runs this frame. A or Start toggles the
		/// selected option.
		/// </summary>
		private void HandleInputOptions(GameTime gameTime)
        {
            if (ValidateInput(Buttons.B))
            {
                _gameState = GameStates.MainMenu;
            }

            var selectedItem = _optionsMenu.FirstOrDefault(i => i.Selected);
            
            if(selectedItem == null)
            {
                // The first time, the first row becomes selected.
                selectedItem = _optionsMenu[0];
                selectedItem.Selected = true;
            }

            if (ValidateInput(Buttons.DPadUp) || ValidateInput(Buttons.LeftThumbstickUp))
            {
                var index = _optionsMenu.IndexOf(selectedItem);
                var newIndex = MathHelper.Clamp(index - 1, 0, _optionsMenu.Count - 1);
                var newItem = _optionsMenu[newIndex];
                selectedItem.Selected = false;
                newItem.Selected = true;
            }

            if (ValidateInput(Buttons.DPadDown) || ValidateInput(Buttons.LeftThumbstickDown))
            {
                var index = _optionsMenu.IndexOf(selectedItem);
                var newIndex = MathHelper.Clamp(index + 1, 0, _optionsMenu.Count - 1);
                var newItem = _optionsMenu[newIndex];
                selectedItem.Selected = false;
                newItem.Selected = true;
            }

            if (ValidateInput(Buttons.A) || ValidateInput(Buttons.Start))
            {
                switch (selectedItem.Name.ToLower())
                {
                    case "mutemusic":
                        // Flips between 0 (audible) and 1 (muted).
                        _muteMusic = _muteMusic != 0 ? 0 : 1;
                        break;
                    case "mutesound":
                        _muteSound = _muteSound != 0 ? 0 : 1;
                        break;
                    case "invertyaxis":
                        // Flips between 1 (normal) and -1 (inverted).
                        _invertedYAxis = _invertedYAxis != 1 ? 1 : -1;
                        break;
                    case "setdifficulty":
                        SetDifficulty();
                        UpdateDifficultyString();
                        break;
                }
            }
        }

        /// <summary>
        /// Moves to the next difficulty, wrapping from 4 back to 0, and sets the spawn fields. They
        /// apply when LoadGameObjects next builds the world.
        /// </summary>
        private void SetDifficulty()
        {
            _difficulty++;
            _difficulty = _difficulty > 4 ? 0 : _difficulty;
            _displayedDifficulty = _difficulty;

            switch (_difficulty)
            {
                case 0:
                    _startingPenguinCount = 10;
                    _penguinCount = 50;
                    _penguinStartDistanceMax = 600;
                    _penguinStartDistanceMin = 225;
                    break;
                case 1:
                    _startingPenguinCount = 30;
                    _penguinCount = 100;
                    _penguinStartDistanceMax = 500;
                    _penguinStartDistanceMin = 325;
                    break;
                case 2:
                    _startingPenguinCount = 40;
                    _penguinCount = 150;
                    _penguinStartDistanceMax = 500;
                    _penguinStartDistanceMin = 325;
                    break;
                case 3:
                    _startingPenguinCount = 50;
                    _penguinCount = 200;
                    _penguinStartDistanceMax = 400;
                    _penguinStartDistanceMin = 225;
                    break;
                case 4:
                    // Hard starts 150 of its 200 penguins on a ring 200 to 299 units from the
                    // player.
                    _startingPenguinCount = 150;
                    _penguinCount = 200;
                    _penguinStartDistanceMax = 300;
                    _penguinStartDistanceMin = 200;
                    break;
            }
        }

        private void HandleInputHelp(GameTime gameTime)
        {
            if (ValidateInput(Buttons.B))
            {
                _gameState = GameStates.MainMenu;
            }
        }

        private void HandleInputPurchase(GameTime gameTime)
        {
            if (ValidateInput(Buttons.B))
            {
                _gameState = GameStates.MainMenu;
            }

            if (ValidateInput(Buttons.X))
            {
                _showMarket = true;
                _promptedSignOn = false;
            }
        }

        private void HandleInputCredits(GameTime gameTime)
        {
            if (ValidateInput(Buttons.B))
            {
                _gameState = GameStates.MainMenu;
            }
        }

        /// <summary>
        /// B leaves, and clears storage state if the container was canceled so the next visit can
        /// try again. X cycles the shown difficulty. Shoulder buttons scroll one row.
        /// </summary>
        private void HandleInputHighScores(GameTime gameTime)
        {
            if (ValidateInput(Buttons.B))
            {
                _gameState = GameStates.MainMenu;
                if (StorageObject.ContainerStatus == StorageActionStatus.Canceled)
                {
                    StorageObject.ResetSaveState();
                }
            }

            if (ValidateInput(Buttons.X))
            {
                _displayedDifficulty++;
                _displayedDifficulty = _displayedDifficulty <= 4 ? _displayedDifficulty : 0;
                UpdateDifficultyString();
            }

            // The scroll check counts every saved score, not just the shown difficulty.
            // DrawHighScores clamps the result anyway.
            if (_highScores != null && _highScores.Count > MaxDisplayScores)
            {
                if (ValidateInput(Buttons.LeftShoulder))
                {
                    _currentScoreSkip--;
                }

                if (ValidateInput(Buttons.RightShoulder))
                {
                    _currentScoreSkip++;
                }
            }
        }

        /// <summary>
        /// Moves the cursor on the two-item pause menu. Choosing resume restarts the music;
        /// choosing main menu resets the score and stops the music and wind.
        /// </summary>
        private void HandleInputPause(GameTime gameTime)
        {
            if (ValidateInput(Buttons.DPadUp) || ValidateInput(Buttons.LeftThumbstickUp))
            {
                var selectedItem = _pauseMenu.First(i => i.Selected);
                var index = _pauseMenu.IndexOf(selectedItem);
                var newIndex = MathHelper.Clamp(index - 1, 0, _pauseMenu.Count - 1);
                var newItem = _pauseMenu[newIndex];
                selectedItem.Selected = false;
                newItem.Selected = true;
            }

            if (ValidateInput(Buttons.DPadDown) || ValidateInput(Buttons.LeftThumbstickDown))
            {
                var selectedItem = _pauseMenu.First(i => i.Selected);
                var index = _pauseMenu.IndexOf(selectedItem);
                var newIndex = MathHelper.Clamp(index + 1, 0, _pauseMenu.Count - 1);
                var newItem = _pauseMenu[newIndex];
                selectedItem.Selected = false;
                newItem.Selected = true;
            }

            if (ValidateInput(Buttons.A) || ValidateInput(Buttons.Start))
            {
                var selectedItem = _pauseMenu.First(i => i.Selected);
                _gameState = selectedItem.GameState;
                
                if (_gameState == GameStates.Playing)
                {
                    _backgroundMusicInstance.Resume();
                }

                if (_gameState == GameStates.MainMenu)
                {
                    _playerScore.Reset();
                    _backgroundMusicInstance.Stop();
                    _backgroundWindInstance.Stop();
                }
            }
        }

        /// <summary>
        /// After death, A goes to name entry and high scores in the full version, or to the
        /// purchase screen in trial mode.
        /// </summary>
        private void HandleInputEndGame(GameTime gameTime)
        {
            _trialMode = Guide.IsTrialMode;

            if (ValidateInput(Buttons.A))
            {
                if (!_trialMode)
                {
                    // Asks the controlling player for a name before high scores are shown.
                    _playerScore.PromptForPlayername((PlayerIndex)_playerIndex, "Name", "Enter your Name.");
                    _gameState = GameStates.HighScores;
                }
                else
                {
                    _gameState = GameStates.Purchase;
                }
            }
        }

        /// <summary>
        /// Any controller's A starts play once the world has loaded.
        /// </summary>
        private void HandleLoadingInput(GameTime gameTime)
        {
            if (ValidateInput(Buttons.A))
            {
                _gameState = GameStates.Playing;
            }
        }

        private void HandleSplashInput(GameTime gameTime)
        {
            if (ValidateInput(Buttons.A))
            {
                _gameState = GameStates.MainMenu;
            }
        }

        /// <summary>
        /// Turns the controlling player's stick and trigger input into thrust, rotation and look
        /// offset. Above water it also fires darts and starts jumps. Start pauses.
        /// </summary>
        private void HandleInputPlaying(GameTime gameTime)
        {
            // Passing this index to ValidateInput writes the same value back, so play input stays
            // on one controller.
            var controllingPlayer = ((PlayerIndex)_playerIndex);
            var walk = _player.WalkForce;
            _currentRunMultiplier = 1f;

            #region Run/Walk

            if (ValidateInput(Buttons.LeftThumbstickDown, true, controllingPlayer) || ValidateInput(Buttons.LeftThumbstickUp, true, controllingPlayer))
            {
                // The stick direction buttons trip past a dead zone. The analog Y value from -1 to
                // 1 then scales the walk force.
                walk *= _currentGamePadStates[_playerIndex].ThumbSticks.Left.Y;

                if (!_isInWater && ValidateInput(Buttons.LeftTrigger, true, controllingPlayer) && _player.Stamina > .01f)
                {
                    // Run factor is trigger × 1.75 + 1, up to 2.75 with the trigger fully pressed.
                    // It applies only out of water and with stamina above 0.01.
                    _currentRunMultiplier = _currentGamePadStates[_playerIndex].Triggers.Left * _player.RunMultiplier + 1f;
                }
                walk *= _currentRunMultiplier;
                // Forward is negative Z. Full stick with full trigger gives 20 × 1 × 2.75 = 55.
                _player.ThrustAmount.Z += -walk;
                // Footstep progress grows with thrust magnitude × seconds.
                _stepCounter += Math.Abs(_player.ThrustAmount.Z) * (Single)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // Counts as running when moving with the trigger held, or when moving in water, so
            // wading drains stamina even without the boost.
            _isRunning = (ValidateInput(Buttons.LeftTrigger, true, controllingPlayer) || _isInWater) && (ValidateInput(Buttons.LeftThumbstickDown, true, controllingPlayer) || ValidateInput(Buttons.LeftThumbstickUp, true, controllingPlayer));

            #endregion

            #region Strafe

            if (ValidateInput(Buttons.LeftThumbstickLeft, true, controllingPlayer) || ValidateInput(Buttons.LeftThumbstickRight, true, controllingPlayer))
            {
                // Strafe thrust is 30 × stick X, negated.
                _player.ThrustAmount.X += -_player.StrafeForce * _currentGamePadStates[_playerIndex].ThumbSticks.Left.X;
                _stepCounter += Math.Abs(_player.ThrustAmount.X) * (Single) gameTime.ElapsedGameTime.TotalSeconds;
            }

            #endregion

            #region Look Around And Up And Down

            if (ValidateInput(Buttons.RightThumbstickLeft, true, controllingPlayer) || ValidateInput(Buttons.RightThumbstickRight, true, controllingPlayer))
            {
                // Turn rate is 2.5 × stick X, negated.
                _player.RotationAmount.Y += -_player.RotationForce * _currentGamePadStates[_playerIndex].ThumbSticks.Right.X;
            }

            if (ValidateInput(Buttons.RightThumbstickDown, true, controllingPlayer) || ValidateInput(Buttons.RightThumbstickUp, true, controllingPlayer))
            {
                // Pitch moves by 0.01 × stick Y × invert sign each frame and is held within -1 to
                // 1.
                _camera.LookAtOffset.Y += _player.LookForce * (_currentGamePadStates[_playerIndex].ThumbSticks.Right.Y * _invertedYAxis);
                _camera.LookAtOffset.Y = MathHelper.Clamp(_camera.LookAtOffset.Y, -1, 1);
            }

            #endregion

            if (!_isUnderWater)
            {
                #region Shoot

                // Not rapid, so one dart per trigger press.
                if (ValidateInput(Buttons.RightTrigger, false, controllingPlayer))
                {
                    _dartIndex = _dartIndex >= DartCount ? 0 : _dartIndex;
                    var dart = _darts[_dartIndex];
                    _dartIndex++;

                    dart.Active = true;

                    // Spawns the dart 2 units along the gun's forward axis and lines it up with
                    // the gun.
                    var gunWorld = Matrix.Identity * Matrix.CreateTranslation(0f, 0f, -2) * _playerGun.World;
                    dart.Translation = gunWorld.Translation;
                    dart.Right = gunWorld.Right;
                    dart.Forward = gunWorld.Forward;
                    dart.Up = gunWorld.Up;
                    dart.Velocity = Vector3.Zero;
                    // The 1-second life that UpdateDarts counts down.
                    dart.ObjectTimer = new TimeSpan(0, 0, 0, 1);

                    _gunShot.Play(_muteSound == 0 ? 1f : 0, 0, 0);

                    _smoke.AddParticle(dart.Translation, _player.Velocity); 
                    _smoke.AddParticle(dart.Translation, _player.Velocity); 
                    _smoke.AddParticle(dart.Translation, _player.Velocity); 
                }

                #endregion

                #region Jump

                // A starts a jump only on a new press while the player reports JumpEnabled.
                if (ValidateInput(Buttons.A, false, controllingPlayer) && _player.JumpEnabled)
                {
                    _player.IsJumping = true;
                }
                #endregion
            }

            // Letting go of A clears the jump flag, also underwater.
            if (!ValidateInput(Buttons.A, true, controllingPlayer))
            {
                _player.IsJumping = false;
            }

            #region Pause

            // Start pauses, pauses the music and stops the bubbles. UpdateAudio does not run its
            // audio while paused.
            if (ValidateInput(Buttons.Start, false, controllingPlayer))
            {
                _gameState = GameStates.Paused;
                _backgroundMusicInstance.Pause();
                
                if (_waterBubblesInstance != null && _waterBubblesInstance.State == SoundState.Playing)
                {
                    _waterBubblesInstance.Stop();
                }
            }
            #endregion

        }

        #endregion

        /// <summary>
        /// With a controller given, rapid means the button is down now; otherwise the button must
        /// be down now and up last frame. With no controller, players One to Four are tried in
        /// order and the first match wins. This writes _playerIndex: a press on controller 2 leaves
        /// 1 there, and no press leaves 3. That value later picks the play controller.
        /// </summary>
        public Boolean ValidateInput(Buttons input, Boolean rapid = false, PlayerIndex? controllingPlayer = null)
        {
            if (controllingPlayer != null)
            {
                // The side effect that records which controller was checked last.
                _playerIndex = (Int32)controllingPlayer;

                return rapid ? _currentGamePadStates[_playerIndex].IsButtonDown(input) :
                        _currentGamePadStates[_playerIndex].IsButtonDown(input) && _cachedGamePadStates[_playerIndex].IsButtonUp(input);
            }

            return ValidateInput(input, rapid, PlayerIndex.One) || ValidateInput(input, rapid, PlayerIndex.Two) ||
                   ValidateInput(input, rapid, PlayerIndex.Three) || ValidateInput(input, rapid, PlayerIndex.Four);
        }
    }
}
