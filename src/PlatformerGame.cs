/*
 * Runs a platformer as a state machine over GAME_STATE: a timed logo splash, a press-start screen
 * that chooses the controlling gamepad, storage selection and save loading, a three-entry main
 * menu, an adventure that plays rooms in order, a grid of 31 challenge rooms replayed one at a
 * time, credits and several end screens. Each frame, Update first calls HandleInput, which turns
 * keyboard and gamepad state into new presses through the was*Pressed fields, then advances the
 * timers and transitions of the current state; Draw renders that same state. Rooms are built by
 * LoadLevel for a challenge index or by LoadNextLevel for the next adventure index, usually by way
 * of the LOADING_LEVEL state. After that, curTimer holds a title card on screen and introTimer
 * plays a camera zoom before the room starts updating. Lives, Knives, KnifeCollected and the save
 * list carry across rooms, and in trial mode an expired TrialTimer leaves only the buy screen with
 * purchase or exit.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

using SimpleSeriesPlateformer.LowLevel;

namespace SimpleSeriesPlateformer
{
	public class PlatformerGame : Microsoft.Xna.Framework.Game
	{
		/// <summary>
		/// The current screen or mode; Update, HandleInput and Draw each branch on it.
		/// </summary>
		GAME_STATE gameState;
		/// <summary>
		/// The mode to enter once LOADING_LEVEL has built a room: CHALLENGES leads to
		/// PLAY_CHALLENGES, and any other value is restored as it is (GAME after a room change or
		/// death, INTRO_ADVENTURE for a new adventure).
		/// </summary>
		GAME_STATE previousGameState;

		/// <summary>
		/// Passed to LoadNextLevel when LOADING_LEVEL runs. It is true after a death, so the same
		/// room is rebuilt without switching music or reseeding rd, and false when moving on to a
		/// new room.
		/// </summary>
		bool reload = false;
		/// <summary>
		/// The gamepad chosen on the press-start screen; it is read for input and passed to the
		/// save calls and to the marketplace.
		/// </summary>
		PlayerIndex playerIndex;
		int nbKnives = 0;
		/// <summary>
		/// Vertical offset in pixels added to titlePosition; it is recomputed every frame on the
		/// menu and press-start screens so the logo bobs.
		/// </summary>
		float logoBounce = 0;

        // Resources for drawing.
		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;
		SpriteFont hudFontMaxi;
        SpriteFont hudFontSuperMaxi;
        SpriteFont hudFontMini;
        SpriteFont hudFontNormal;
        SpriteFont hudFontLives;
		/// <summary>
		/// Plays leaveAnim; DrawHud shows it in place of the bomb counter once no bombs remain.
		/// </summary>
		AnimationPlayer sprite;
        /// <summary>
        /// Plays pressStartAnim on the press-start and loading screens.
        /// </summary>
        AnimationPlayer spritePressStart;
        Animation leaveAnim;
        Animation pressStartAnim;
		
		//Textures
        Texture2D winOverlay;
        Texture2D loseOverlay;
        Texture2D pausedOverlay;
        Texture2D bombOverlay;
        Texture2D leaveOverlay;
        Texture2D moneyOverlay;
		Texture2D titleBackground;
        Texture2D logoBackground;
        Texture2D buyBackground;
        Texture2D challengeBackground;
		Texture2D titleBomb;
        Texture2D logoTexture;
        Texture2D introAdventure;
        Texture2D selector;
        Texture2D endAdventure;
        Texture2D endChallenge;
        Texture2D unlockLastLevel;
        Texture2D unlockChallenge;
        Texture2D Credits;
        Texture2D knifeCt;
        Texture2D introScreen;
        /// <summary>
        /// Ten death overlays. diedOverlayIndex picks one per death, and every place that sets it
        /// keeps the value in 0..9.
        /// </summary>
        Texture2D[] diedOverlay = new Texture2D[10];
        /// <summary>
        /// One entry per challenge room, 31 in all. Each holds the same three-frame strip, which
        /// Draw slices according to the room's save flags.
        /// </summary>
        Texture2D[] TilesChallenge = new Texture2D[31];
		/// <summary>
		/// Top-left corner for the logo: centred horizontally in the title-safe area, a quarter of
		/// the logo's height from the top, then moved down by logoBounce. For a title-safe centre X
		/// of 640 and a 400×200 logo, this gives (440, 50 + logoBounce).
		/// </summary>
		public Vector2 titlePosition
		{
			get
			{
				return new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X - logoTexture.Width / 2.0f, logoTexture.Height / 4.0f) + new Vector2(0,logoBounce);
			}
		}

        /// <summary>
        /// Progress for each challenge room, indexed 0..30 like indexChallenges. The code reads
        /// entries up to 30, so the loaded list is expected to hold 31 of them. It stays null until
        /// the LOADING state reads or creates it.
        /// </summary>
        public List<Save.SaveGameData> save = null;

         //Text
        string TextIntro = null;

		// Global content.

		int diedOverlayIndex;

        // HUD positions
        Vector2 moneyLocation;
        /// <summary>
        /// HUD anchors. UpdateHud recomputes them every frame of play, and DrawHud reads them.
        /// </summary>
        Vector2 bombLocation;
        Vector2 center;
        Rectangle titleSafeArea;

        /// <summary>
        /// Screen position of the remaining-bomb count, centred on the first quarter of the bomb
        /// overlay's width.
        /// </summary>
        Vector2 posNbBombs = Vector2.Zero;
        Vector2 posPreLevelLives;
		Vector2 dollarMoneyPos;
		Vector2 totMoneyPos;

        const int TargetFrameRate = 60;
        /// <summary>
        /// The back-buffer size requested in the constructor. Fixed pixel positions in Draw, such
        /// as the menu bombs at x = 500, are laid out against it.
        /// </summary>
        const int BackBufferWidth = 1280;
        const int BackBufferHeight = 720;

		/// <summary>
		/// Counts down in Draw, not in Update, while a room's title card is shown, and is set to
		/// CURTIMER_START when a room is queued. The room, particles and HUD appear only once it
		/// has gone below -0.1, so the card stays up for about 2.1 seconds of drawn frames.
		/// </summary>
		float curTimer;
        const float TIMER_START = 4f;
        /// <summary>
        /// Starting value for both curTimer and introTimer. Update compares introTimer with it
        /// exactly, so every assignment has to use this constant.
        /// </summary>
        const float CURTIMER_START = 2f;

        /// <summary>
        /// Counts down in Update once the title card is gone. At its starting value the camera
        /// jumps to 2x zoom, while it is positive the player plays its intro, and once it reaches
        /// zero the camera unzooms and the room begins updating.
        /// </summary>
        float introTimer = 0;
        float bombTimer = 0;
        /// <summary>
        /// Length of the logo splash in seconds; the constructor sets it to 3.5.
        /// </summary>
        float logoTimer = 0;
        /// <summary>
        /// How long the adventure intro image stays up; it is set to 8 seconds when an adventure
        /// starts.
        /// </summary>
        float firstLvlTimer = 0;

		GAME_STATE nextGameState = GAME_STATE.MAIN_MENU;

		/// <summary>
		/// Lives and Knives are handed to each new Level and read back from level.NbLives and
		/// level.NbKnives when a room is won or lost. This is how they carry over from room to
		/// room.
		/// </summary>
		int lives = 5;
		public int Lives
		{
			get { return lives; }
			set {lives = value;}
		}

		int knives = 0;
		public int Knives
		{
			get { return knives; }
			set { knives = value; }
		}

		// Meta-level game state.
		int levelIndex = 28;
		/// <summary>
		/// The active room. LoadLevel and LoadNextLevel dispose it before building the next one,
		/// and the play branches of Update and Draw expect it to be set. levelIndex above is the
		/// adventure room index; LoadNextLevel pre-increments it, so -1 means the next load builds
		/// room 0.
		/// </summary>
		Level level;
        /// <summary>
        /// Set by LoadNextLevel when no song was playing at load time. Update then starts
        /// music_toPlay once the title card has gone.
        /// </summary>
        bool toPlay = false;

        // Input configuration.
		bool[] wasPausePressed = new bool[4];
        const Buttons ContinueButton = Buttons.A;
		bool wasContinuePressed;
        /// <summary>
        /// Input state from the previous HandleInput call. An action fires only when a button is
        /// down now and was up then, so holding a button triggers it once. wasPausePressed keeps
        /// Start per gamepad slot.
        /// </summary>
        bool wasDownPressed = false;
        bool wasUpPressed = false;
        bool wasLeftPressed = false;
        bool wasRightPressed = false;
        bool wasAPressed = false;
        bool wasBPressed = false;
        bool wasXPressed = false;

        // For end of the challenges
        bool gameEnded = false;

        // Declaration of the positions for the knives
        Rectangle destinationKnife;
        /// <summary>
        /// Target and source rectangles for the knife counter, filled by UpdateHud. The source
        /// selects one 128-pixel frame according to the knife count.
        /// </summary>
        Rectangle sourceKnife;
		
		// Combien de couteaux on a déjà eu -> Pour les jouer dans l'ordre
		public bool[] KnifeCollected = new bool[5];

		/// <summary>
		/// The selected main-menu entry: 0 adventure, 1 challenges, 2 credits.
		/// </summary>
		int indexMenu = 0;
        /// <summary>
        /// The selected challenge room, 0..30, laid out as a grid of 8 columns. Rows 0-7, 8-15 and
        /// 16-23 are full and the last row holds 24-30, so cell 31 does not exist and the
        /// navigation code steps over it.
        /// </summary>
        int indexChallenges = 0;

        Song music1_10;
        Song music11_20;
        Song music21_31;
        Song music_boss;
        Song music_menu;
        /// <summary>
        /// The song queued by LoadNextLevel for the room's range; Update starts it while toPlay is
        /// set.
        /// </summary>
        Song music_toPlay;

        SoundEffect logoSound;
        SoundEffect bombExplosion;
        SoundEffect soundInterface;
        SoundEffect soundGameOver;
        SoundEffect soundIntroPlayer;
        SoundEffect validateSound;
        SoundEffect returnSound;
        SoundEffect congratsSound;

        /// <summary>
        /// True while a storage-device selector request is outstanding, so LOADING does not open a
        /// second one. The callback and the failure path clear it.
        /// </summary>
        static bool GameStorageRequested;
        /// <summary>
        /// The same guard for the marketplace screen in trial mode; it is cleared once the guide is
        /// no longer visible.
        /// </summary>
        static bool MarketPlaceRequested;
        /// <summary>
        /// Seeded from the player's start position and lives when a room is built, then used to
        /// choose the death overlay.
        /// </summary>
        Random rd;
        /// <summary>
        /// The chosen storage device. It is null until one is selected, and reset to null when the
        /// selection fails or the device is disconnected. Saving is attempted only while it is
        /// connected.
        /// </summary>
        static StorageDevice device;
        IAsyncResult result;
        Camera2D camera;

        /// <summary>
        /// Seconds of play allowed in trial mode: 7.5 × 60 = 450. It drops every frame in Update's
        /// main branch, and once it reaches zero in trial mode Update, HandleInput and Draw switch
        /// to the purchase screen.
        /// </summary>
        float TrialTimer = 7.5f * 60;
        static readonly TimeSpan WarningTime = TimeSpan.FromSeconds(30);


		/// <summary>
		/// Requests the back-buffer size, starts on the logo splash with 5 lives and no knives, and
		/// loads every song and sound effect through Content here, before Initialize and
		/// LoadContent run.
		/// </summary>
		public PlatformerGame()
		{
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = BackBufferWidth;
            graphics.PreferredBackBufferHeight = BackBufferHeight;

			// Tracks which knives have been picked up so they are played in order. It is carried
			// from level to level by LoadNextLevel and cleared on game over and new adventure.
			for (int i = 0; i < 5; i++) KnifeCollected[i] = false;

			Content.RootDirectory = "Content";

			// The Guide calls used for storage selection, trial checks and the marketplace need
			// this component registered.
			Components.Add(new GamerServicesComponent(this));

			gameState = GAME_STATE.LOGO_FENDEVIA;
			previousGameState = GAME_STATE.LOGO_FENDEVIA;
			Lives = 5;
			Knives = 0;
			gameEnded = false;
			// Splash length: the logo sound fires as the timer passes 2.0, about 1.5 seconds in,
			// and the menu music starts when the timer reaches zero.
			logoTimer = 3.5f;

			GameStorageRequested = false;
			// 166666 ticks of 100 ns each is 16.6666 ms per update, about 60 updates a second.
			TargetElapsedTime = TimeSpan.FromTicks(166666);


            music1_10 = Content.Load<Song>("Sounds/test_plateformer");
            music11_20 = Content.Load<Song>("Sounds/test_plateformer-cave");
            music21_31 = Content.Load<Song>("Sounds/test_plateformer-dark_castle");
            music_boss = Content.Load<Song>("Sounds/musique_boss");
            music_menu = Content.Load<Song>("Sounds/jump-menu");

            logoSound = Content.Load<SoundEffect>("Sounds/fendevia_logo");
            bombExplosion = Content.Load<SoundEffect>("Sounds/bomb_explode");
            soundInterface = Content.Load<SoundEffect>("Sounds/choix_interface");
            soundGameOver = Content.Load<SoundEffect>("Sounds/gameover");
            soundIntroPlayer = Content.Load<SoundEffect>("Sounds/intro_player");
            validateSound = Content.Load<SoundEffect>("Sounds/validate");
            returnSound = Content.Load<SoundEffect>("Sounds/return");
            congratsSound = Content.Load<SoundEffect>("Sounds/life_get2");
        }

        /// <summary>
        /// Creates the camera and registers it as a component so the game updates it, then sets up
        /// the random, z-sort and particle helpers. base.Initialize comes last because it runs
        /// LoadContent, which loads particle data into the particle system set up here.
        /// </summary>
        protected override void Initialize()
        {
            camera = new Camera2D(this, false);
            Components.Add(camera);

            posNbBombs = Vector2.Zero;
            destinationKnife = new Rectangle();
            sourceKnife = new Rectangle();

            CLASS_TOOLS.Ark_ToolsRandomInit();
            CLASS_ZSORT.Ark_ZSortInit();
            CLASS_PARTICULE.Ark_PartInit(100, 1000);

            playerIndex = PlayerIndex.One;
            indexMenu = 0;

            base.Initialize();
        }


		/// <summary>
		/// Load your graphics content.
		/// </summary>
        protected override void LoadContent()
        {
            // The sprite batch is built first because the particle loader receives it; textures,
            // fonts and the two HUD animations follow.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            CLASS_PARTICULE.Ark_PartLoad("Particules/", "part_platformer.wiipart", Content, spriteBatch);

            // Load fonts
            hudFontMaxi = Content.Load<SpriteFont>("Fonts/HudMaxi");
            hudFontSuperMaxi = Content.Load<SpriteFont>("Fonts/HudSuperMaxi");
            hudFontNormal = Content.Load<SpriteFont>("Fonts/HudNormal");
            hudFontMini = Content.Load<SpriteFont>("Fonts/HudMini");
            hudFontLives = Content.Load<SpriteFont>("Fonts/FontLives");

            // Load Animation
            leaveAnim = new Animation(Content.Load<Texture2D>("Overlays/compteur_leave"), 0.2f, true, 2);
            // Both animation players start here, so Draw can use them with no further setup.
            pressStartAnim = new Animation(Content.Load<Texture2D>("Overlays/press_start"), 0.4f, true, 2);
            spritePressStart.PlayAnimation(pressStartAnim);
            sprite.PlayAnimation(leaveAnim);

            // Load overlays.
            introScreen = Content.Load<Texture2D>("Overlays/intro");
            winOverlay = Content.Load<Texture2D>("Overlays/you_win");
            knifeCt = Content.Load<Texture2D>("Overlays/compteur_knife");
            pausedOverlay = Content.Load<Texture2D>("Overlays/you_pause");
			loseOverlay = Content.Load<Texture2D>("Overlays/you_lose");
          
            // Load the death overlays
            for (int i = 0; i < diedOverlay.Length; i++)
				diedOverlay[i] = Content.Load<Texture2D>("Overlays/you_died_"+i);

			moneyOverlay = Content.Load<Texture2D>("Overlays/compteur_thunes");
            bombOverlay = Content.Load<Texture2D>("Overlays/compteur_bombes");

            logoTexture = Content.Load<Texture2D>("Title/logotype");
            titleBackground = Content.Load<Texture2D>("Title/Background");
            challengeBackground = Content.Load<Texture2D>("Title/Challenge_Background");
            logoBackground = Content.Load<Texture2D>("Title/Logo_Background");
            buyBackground = Content.Load<Texture2D>("Title/Buy_Background");
            titleBomb = Content.Load<Texture2D>("Title/BombTitle");
            endAdventure = Content.Load<Texture2D>("Title/End_Adventure");
            endChallenge = Content.Load<Texture2D>("Title/End_Challenge");
            unlockChallenge = Content.Load<Texture2D>("Title/Unlock_Challenge");
            unlockLastLevel = Content.Load<Texture2D>("Title/Unlock_LastLevel");
            introAdventure = Content.Load<Texture2D>("Title/Intro_Adventure");
            Credits = Content.Load<Texture2D>("Title/Credits");
            // Every tile shares the same strip texture; Draw picks one third of it for each room.
            for (int i = 0; i < TilesChallenge.Length; i++)
                TilesChallenge[i] = Content.Load<Texture2D>("Sprites/CaseChallenge");

            selector = Content.Load<Texture2D>("Sprites/Selector");

            // Enable repetition
            MediaPlayer.IsRepeating = true;
        }

		/// <summary>
		/// Completes the storage-device selector opened in LOADING. A device that is not connected
		/// is dropped, and with no device the game returns to PRESS_START, so the player has to
		/// press Start again. Clearing GameStorageRequested lets LOADING open the selector again on
		/// a later frame.
		/// </summary>
		void StorageDeviceSelectorCallback(IAsyncResult result)
		{
			if (result != null && result.IsCompleted)
			{
				device = Guide.EndShowStorageDeviceSelector(result);

				if (device != null && !device.IsConnected)
				{
					device = null;
				}

				if (device == null)
				{
					gameState = GAME_STATE.PRESS_START;
				}

				GameStorageRequested = false;
			}
		}

        /// <summary>
        /// Reads only the first line of Content/&lt;path&gt; under the title location into
        /// TextIntro, the caption drawn on the room's title card. It is called just before a switch
        /// to LOADING_LEVEL so the card has its text from the first frame, and StreamReader throws
        /// if the file is missing. In the adventure the path names the room about to load: after
        /// room 4 it is "Levels/5bis.txt".
        /// </summary>
        private void LoadTitleName(string path)
        {
            path = Path.Combine(StorageContainer.TitleLocation, "Content/" + path);
            using (StreamReader reader = new StreamReader(path))
            {
                TextIntro = reader.ReadLine();
            }
        }

        #region Update and Draw


		/// <summary>
		/// Per-frame logic. Outside trial mode, or while trial time remains, it reads input and
		/// then advances the current state; in an expired trial it only handles input for the buy
		/// screen. Because input is read first, a state set by HandleInput is processed in the same
		/// frame.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{		
            if (!Guide.IsTrialMode || TrialTimer > 0)
			{
				using (Profile.Get("UpdateGame").Measure())
				{
					TrialTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

					HandleInput();
					
					// Splash: logoTimer counts down, then the menu music starts unless a song is
					// already playing, and the press-start screen follows.
					if (gameState == GAME_STATE.LOGO_FENDEVIA)
					{
						logoTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

						if (logoTimer <= 0)
						{
                            if (MediaPlayer.State != MediaState.Playing)
                            {
                                MediaPlayer.Play(music_menu);
                            }
							gameState = GAME_STATE.PRESS_START;
						}
						else if (logoTimer > 2.0f && logoTimer - (float)gameTime.ElapsedGameTime.TotalSeconds <= 2.0f)
						{
							// Fires on the one frame where logoTimer is still above 2.0 but one
							// more frame step would take it to 2.0 or below. With a 1/60 s step, a
							// timer at 2.01 tests 1.993 and plays the sound.
							logoSound.Play(0.4f, 0f, 0f);
						}
					}
					else if (gameState == GAME_STATE.LOADING)
					{
						// Opens the storage selector only when the guide is hidden and no request
						// is outstanding. If the call throws, the flag and device are reset so the
						// next frame tries again.
						if (!Guide.IsVisible && !GameStorageRequested)
						{
							try
							{
								GameStorageRequested = true;
								result = Guide.BeginShowStorageDeviceSelector(StorageDeviceSelectorCallback, null);
							}
							catch
							{
								GameStorageRequested = false;
								device = null;
							}
						}

						// Once a device exists the save list is read. A null result is taken as no
						// save yet, so one is created and read again. Either way the main menu
						// follows, and a list already loaded on an earlier visit is kept.
						if (device != null)
						{
							if (save == null)
							{
								save = Save.DoLoadGame(device, playerIndex);
								if (save == null)
								{
									Save.DoCreate(device, playerIndex);
									save = Save.DoLoadGame(device, playerIndex);
								}
								gameState = GAME_STATE.MAIN_MENU;
                                GameStorageRequested = false;
							}
							else
							{
								gameState = GAME_STATE.MAIN_MENU;
							}
						}
					}
                    else if (gameState == GAME_STATE.INTRO_ADVENTURE)
                    {
                        // LOADING_LEVEL has already built room 0 and returned to this state; when
                        // the 8-second image ends, play starts with the first music range.
                        // curTimer was set when the adventure was chosen, and only Draw's play
                        // branch lowers it, so the title card still appears after this.
                        firstLvlTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                        if (firstLvlTimer <= 0.0f)
                        {
                            gameState = GAME_STATE.GAME;
                            MediaPlayer.Stop();
                            MediaPlayer.Play(music1_10);
                        }
                    }
					else if (gameState == GAME_STATE.LOADING_LEVEL)
					{
						// Builds the queued room in a single pass. From the challenge grid it
						// loads the selected room and enters PLAY_CHALLENGES. Otherwise it
						// advances the adventure by one index, or rebuilds the same room because a
						// death lowers levelIndex first, and returns to the saved mode.
						if (previousGameState == GAME_STATE.CHALLENGES)
                        {
                            LoadLevel(indexChallenges);
                            gameState = GAME_STATE.PLAY_CHALLENGES;
                        }
						else
                        {
                            LoadNextLevel(reload);
                            gameState = previousGameState;
                        }
					}
                    else if (gameState == GAME_STATE.MAIN_MENU || gameState == GAME_STATE.PRESS_START)
                    {
                        // The bob amplitude is 4% of the logo height and the period is 2π/3, about
                        // 2.1 seconds. For a 200-pixel-high logo the offset swings between -8 and
                        // +8 pixels.
                        logoBounce = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 3 + titlePosition.X * -0.75f) * 0.04f * logoTexture.Height;
                    }
                    else if (gameState == GAME_STATE.GAME || gameState == GAME_STATE.PLAY_CHALLENGES)
                    {
						
						// On update le HUD
                        if (curTimer <= -0.1f)
                        {
                            // HUD positions depend on the current room's counters, so they are
                            // recomputed every frame once the title card has finished.
                            UpdateHud(gameTime);
                        }
						
						// Si on a gagné -> on passe au niveau suivant
						if (level.ReachedExit)
						{
                            // level.timerWin is counted down here, and the room is left only when
                            // it reaches zero.
                            level.timerWin -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                            if (level.timerWin <= 0.0f)
                            {
                                if (gameState == GAME_STATE.GAME)
                                {
									Lives = level.NbLives;
									Knives = level.NbKnives;
									// In the adventure, lives and knives carry over. Before the
									// last room (index 29), the next room is queued through
									// LOADING_LEVEL with its caption. After room 29, LoadNextLevel
									// is called directly: it reaches index 30, switches to
									// END_GAME and saves every room as completed.
									if (levelIndex != 29)
                                    {
										reload = false;
                                        previousGameState = gameState;
                                        gameState = GAME_STATE.LOADING_LEVEL;
                                        curTimer = CURTIMER_START;
                                        LoadTitleName("Levels/" + (levelIndex + 1) + "bis.txt");
                                    }
                                    else
                                    {
                                        LoadNextLevel(false);
                                    }									
                                }
                                else
                                {
                                    MediaPlayer.Stop();
                                    MediaPlayer.Play(music_menu);
                                    bool unlockedChallenge = false;
                                    bool unlockedLastLevel = false;
									// A challenge room is recorded only when level.TotalMoney is
									// 0: its entry is replaced with one that has both flags set.
									// Winning room 30 this way leads to the END_CHALLENGES screen.
									if (level.TotalMoney == 0)
                                    {
                                        Save.SaveGameData t = new Save.SaveGameData();

                                        t.gatheringCompleted = true;											
                                        t.levelCompleted = true;
                                        save[indexChallenges] = t;

                                        if (indexChallenges == 30)
                                        {
                                            unlockedChallenge = true;
                                        }
										
                   						// Si le dernier niveau est débloqué  
                                        if (LastLevelUnlocked() && !save[30].levelCompleted)
                                        {
                                            // When rooms 0..29 are all completed and gathered and
                                            // room 30 is still closed, room 30 is opened with only
                                            // levelCompleted set.
                                            Save.SaveGameData tBis = new Save.SaveGameData();
                                            tBis.levelCompleted = true;
                                            save[30] = tBis;
                                            unlockedLastLevel = true;
                                        }
										
                                        // Written to storage only while the device is present and
                                        // connected; otherwise progress stays in memory.
                                        if (device != null && device.IsConnected)
                                        {
                                           Save.DoSaveGame(device, save, playerIndex);
                                        }
									} 
									
                                    // On détruit 
                                    level.Dispose();

                                    // The room is disposed and the next screen chosen: back to the
                                    // grid, or an unlock screen with a sound. Opening room 30
                                    // takes precedence over the challenge-complete screen.
                                    if (!unlockedChallenge && !unlockedLastLevel)
                                    {
                                        gameState = GAME_STATE.CHALLENGES;
                                    }
                                    else if (unlockedLastLevel)
                                    {
                                        congratsSound.Play();
                                        gameState = GAME_STATE.END_UNLOCKED_LASTLEVEL;
                                    }
                                    else if (unlockedChallenge)
                                    {
                                        congratsSound.Play();
                                        gameState = GAME_STATE.END_CHALLENGES;
                                    }
                                }
							}
						}
                            // Si le joueur a perdu 
                        if (!level.Player.IsAlive)
                        {
						
                            // Si c'est le début du décompte de mort du joueur 
                            if (level.timerLose == 3.5f)
                            {
                                // Runs once at the start of a death countdown that begins at 3.5,
                                // since the exact comparison holds only before the first decrement
                                // below. The overlay index mixes rd, the seconds part of the total
                                // game time and the player position, takes the remainder by 10,
                                // then applies Math.Abs, so it lies in 0..9. For a product of
                                // 1234.7 the cast gives 1234 and the index 4.
                                diedOverlayIndex = Math.Abs((int)(rd.Next() * (gameTime.TotalGameTime.Seconds) * Math.Abs(level.Player.Position.X + level.Player.Position.Y) / 200.0f) % 10);
                      
                                // The game-over sound plays only in the adventure, and only when
                                // no lives remain.
                                if (level.NbLives <= 0 && gameState == GAME_STATE.GAME)
                                {
                                    soundGameOver.Play();
                                }
                            }
                            
                            level.timerLose -= (float) gameTime.ElapsedGameTime.TotalSeconds;
                            if (level.timerLose <= 0.0f)
                            {
                                if (gameState == GAME_STATE.GAME)
                                {
									// With lives left, levelIndex is lowered so that
									// LoadNextLevel's pre-increment rebuilds the same room, and
									// reload keeps music and rd as they are. StartNewLife is
									// called on the old level before LOADING_LEVEL disposes it.
									// With no lives left, the collected knives are cleared and
									// lives, knives and levelIndex are reset before returning to
									// the menu.
									if (level.NbLives > 0)
                                    {
                                        Lives = level.NbLives;
                                        Knives = level.NbKnives;                                    
                                        levelIndex--;
                                        reload = true;
                                        previousGameState = gameState;
                                        gameState = GAME_STATE.LOADING_LEVEL;
                                        curTimer = CURTIMER_START;
                                        level.StartNewLife();
									}
									else
									{
                                        for(int i=0; i<5; i++) KnifeCollected[i] = false;

										gameState = GAME_STATE.MAIN_MENU;
                                        levelIndex = -1;
										Lives = 5;
										Knives = 0;
                                        MediaPlayer.Stop();
                                        MediaPlayer.Play(music_menu);
									}
								}
								else
								{
                                    // In a challenge, a death returns to the grid without
                                    // recording anything.
                                    MediaPlayer.Stop();
                                    MediaPlayer.Play(music_menu);
										
									level.Dispose();
									gameState = GAME_STATE.CHALLENGES;
								}
							}
						}
						// After a bomb explodes the music stops and the camera zooms toward the
						// bomb until its scale reaches 1.7. The zoom step is 3 / (4 / dt) = 0.75 ×
						// dt, which is 0.0125 for a 1/60 s frame.
						if (level.bombExploded && camera.Scale < 1.7f)
                        {
                            if (MediaPlayer.State != MediaState.Stopped)
                                MediaPlayer.Stop();
							camera.BombPos = level.bombExplodedPos;
                            camera.BombExpl = true;
                            camera.Zoom(3f / (4f / (float)gameTime.ElapsedGameTime.TotalSeconds));
                        }
                        // The background's horizontal position follows camera.CamDir.X, while its
                        // vertical position is kept.
                        level.BgPosition = new Vector2(camera.CamDir.X, level.BgPosition.Y);
                        // While the title card is up (curTimer not yet negative), the camera is
                        // pointed at the origin and the room is not updated.
                        if (curTimer >= 0.0f)
                        {
                            camera.PlayerPos = new Vector2(0, 0);
                        }
                        else
                        {
                            // The queued song starts only if nothing is playing. toPlay is cleared
                            // either way, so the attempt is made on one frame only.
                            if (toPlay && MediaPlayer.State != MediaState.Playing)
                            {
                                MediaPlayer.Play(music_toPlay);
                                toPlay = false;
                            }
                            else
                                toPlay = false;

                            // Exact comparison with the value LoadLevel and LoadNextLevel assign.
                            // On the first frame of the intro the camera jumps to 2x zoom. It then
                            // unzooms back to 1x below.
                            if (introTimer == CURTIMER_START)
                            {
                                camera.Scale = 2f;
                            }
                            introTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                            if (introTimer <= 0)
                            {
                                // The room updates only once the scale is within 0.001 of 1, so
                                // play stays frozen during the intro unzoom. After a bomb
                                // explosion with the scale still above that, neither the unzoom
                                // nor the room update runs.
                                if (camera.Scale - 1f < 0.001f)
                                {
                                    level.Update(gameTime, playerIndex);
                                }
                                else
                                {
                                    if (!level.bombExploded)
                                    {
                                        camera.Unzoom(3f / (4f / (float)gameTime.ElapsedGameTime.TotalSeconds));
                                        level.Player.PlayIdle();
                                    }
                                }
                            }
                            else
                            {
                                // introTimer has already been lowered from 2.0 on this frame, so
                                // with a 1/60 s step this holds from the first frame of the intro.
                                if (introTimer <= 1.99f)
                                {
                                    level.Player.PlayIntro();
                                }

                                // bruit pas jump
                                if (introTimer >= 0.75f && introTimer - (float)gameTime.ElapsedGameTime.TotalSeconds < 0.75f)
                                {
                                    // Fires on the one frame where the next step would take
                                    // introTimer below 0.75, about 1.25 seconds into the intro.
                                    soundIntroPlayer.Play(0.2f, 0f, 0f);
                                }
                            }
                            // With no explosion the camera follows the player; after one, it stays
                            // on the bomb position set above.
                            if (!level.bombExploded)
                            {
                                camera.PlayerPos = level.Player.Position;
                                camera.bombExpl = false;
                            }
                        }
                        // Particle generators and particles advance on every frame of play,
                        // including during the title card and the intro.
                        CLASS_PARTICULE.Ark_PartProcessGenerator();
                        CLASS_PARTICULE.Ark_PartProcessBoulette();
					}
				}
			}
			else
			{
				// Once the trial has ended, only input runs, offering purchase or exit.
				HandleInput();
			}

			base.Update(gameTime);
		}

		/// <summary>
		/// Reads the keyboard and the chosen gamepad and builds one pressed flag per action. It
		/// acts on the current state only where a flag is set now but was not set on the previous
		/// call. The keys A, B, X and Enter mirror the gamepad's A, B, X and Start. The
		/// previous-state fields are stored at the end, in both the normal and the expired-trial
		/// branch.
		/// </summary>
		void HandleInput()
		{
			KeyboardState keyboardState = Keyboard.GetState();
			GamePadState gamepadState = GamePad.GetState(playerIndex);

			bool isXPressed = gamepadState.Buttons.X == ButtonState.Pressed || keyboardState.IsKeyDown(Keys.X) ;
			bool isAPressed = gamepadState.Buttons.A == ButtonState.Pressed || keyboardState.IsKeyDown(Keys.A);
			bool isBPressed = gamepadState.Buttons.B == ButtonState.Pressed || keyboardState.IsKeyDown(Keys.B);

			bool isPausePressed = gamepadState.Buttons.Start == ButtonState.Pressed || keyboardState.IsKeyDown(Keys.Enter);

			// Each direction accepts the D-pad, the arrow keys or the left stick.
			bool isDownPressed = gamepadState.IsButtonDown(Buttons.DPadDown) ||
									 keyboardState.IsKeyDown(Keys.Down) ||
									 gamepadState.IsButtonDown(Buttons.LeftThumbstickDown);
			bool isRightPressed = gamepadState.IsButtonDown(Buttons.DPadRight) ||
									 keyboardState.IsKeyDown(Keys.Right) ||
									 gamepadState.IsButtonDown(Buttons.LeftThumbstickRight);
			bool isLeftPressed = gamepadState.IsButtonDown(Buttons.DPadLeft) ||
									 keyboardState.IsKeyDown(Keys.Left) ||
									 gamepadState.IsButtonDown(Buttons.LeftThumbstickLeft);
			bool isUpPressed = gamepadState.IsButtonDown(Buttons.DPadUp) ||
									 keyboardState.IsKeyDown(Keys.Up) ||
									 gamepadState.IsButtonDown(Buttons.LeftThumbstickUp);

            if (!Guide.IsTrialMode || TrialTimer > 0)
			{
                if (gameState == GAME_STATE.GAME || gameState == GAME_STATE.PLAY_CHALLENGES)
                {
                    if (!wasPausePressed[(int)playerIndex])
                    {
                        // Pause?
                        if (isPausePressed && level.Player.IsAlive && level.TimeRemaining != TimeSpan.Zero)
                        {
                            // Pause toggles on a new press of Start or Enter, but only while the
                            // player is alive and the room's time has not run out.
                            level.GamePaused = !level.GamePaused;
                        }
                    }
                }
                else if (gameState == GAME_STATE.PRESS_START)
                {

                    // Scans all four gamepads and takes the first one whose Start is newly pressed
                    // as playerIndex, then moves to LOADING. Enter counts for every pad. So a
                    // fresh Enter press picks player One: the first pass sets slot 0, and later
                    // passes see it as held.
                    for (int i = 0; i < 4; i++)
                    {
                        PlayerIndex playerIndexBis = (PlayerIndex)i;
                        GamePadState gamepadStateBis = GamePad.GetState(playerIndexBis);
                        bool isPausePressedBis = gamepadStateBis.Buttons.Start == ButtonState.Pressed || keyboardState.IsKeyDown(Keys.Enter);

                        if (!wasPausePressed[(int)playerIndex])
                        {
                            if (isPausePressedBis)
                            {
                                playerIndex = playerIndexBis;
                                gameState = GAME_STATE.LOADING;
                                nextGameState = GAME_STATE.MAIN_MENU;
                                validateSound.Play(0.8f, 0f, 0f);
                            }
                        }

                        wasPausePressed[(int)playerIndex] = isPausePressedBis;
                    }
                }
                else if(gameState == GAME_STATE.MAIN_MENU)
                {
                    if (!wasDownPressed)
                    {
                        if (isDownPressed)
                        {
                            // Down cycles through 0 → 1 → 2 → 0.
                            indexMenu = (indexMenu + 1) % 3;
                            soundInterface.Play(0.5f, 0f, 0f);
                        }
                    }
            
                    if (!wasUpPressed)
                    {
                        if (isUpPressed)
                        {
                            // Up first maps 0 to 3 so the remainder wraps to 2; 1 and 2 become 0
                            // and 1.
                            if (indexMenu == 0)
                            {
                                indexMenu = 3;
                            }

                            indexMenu = (indexMenu - 1) % 3;

                            soundInterface.Play(0.5f, 0f, 0f);
                        }
                    }
                    if (!wasAPressed)
                    {
                        if (isAPressed)
                        {
                            // Pour toutes les actions du menu

                            validateSound.Play(0.8f, 0f, 0f);

                            switch(indexMenu)
                            {
                                case 0:
                                    // Starts a new adventure. levelIndex -1 makes LoadNextLevel
                                    // build room 0, INTRO_ADVENTURE is stored as the mode to
                                    // return to after loading, and the caption is read from
                                    // "Levels/0bis.txt". The music switches only if a song is
                                    // already playing, and the 8-second intro timer starts.
                                    levelIndex = -1;
                                    Lives = 5;
                                    Knives = 0;
                                    for (int i = 0; i < 5; i++) KnifeCollected[i] = false;
                                    gameState = GAME_STATE.INTRO_ADVENTURE;
                                    reload = false;
                                    previousGameState = gameState;
                                    gameState = GAME_STATE.LOADING_LEVEL;
                                    curTimer = CURTIMER_START;
                                    LoadTitleName("Levels/" + (levelIndex + 1) + "bis.txt");
                                    if (MediaPlayer.State == MediaState.Playing)
                                    {
                                        MediaPlayer.Stop();
                                        MediaPlayer.Play(music21_31);
                                    }
                                    firstLvlTimer = 8.0f;
                                    break;

                                case 1:
                                    gameState = GAME_STATE.CHALLENGES;
                                    break;

                                case 2:
                                    gameState = GAME_STATE.CREDITS;				
                                    break;
                            }
                        }
                    }
                }
                else if (gameState == GAME_STATE.CREDITS)
                {
                    if (!wasBPressed)
                    {
                        if (isBPressed)
                        {
                            gameState = GAME_STATE.MAIN_MENU;

                            returnSound.Play();
                        }
                    }
                }
                else if (gameState == GAME_STATE.CHALLENGES)
                {
                    if (!wasDownPressed)
                    {

                        if (isDownPressed)
                        {
                            // Down moves one row (+8) with wrap, so 24..30 go to 0..6. From 23 the
                            // target 31 does not exist, so the index is first set to -1 and
                            // becomes 7.
                            if (indexChallenges + 8 == 31)
                            {
                                indexChallenges = -1;
                            }
                            indexChallenges = (indexChallenges + 8) % 32;
                            soundInterface.Play(0.5f, 0f, 0f);
                        }
                    }

                    if (!wasUpPressed)
                    {
                        if (isUpPressed)
                        {
                            // Up moves one row back. The remainder can be negative, so 32 is
                            // added: 3 becomes 27. From 7 the result 31 does not exist and is
                            // moved up a row to 23.
                            indexChallenges = (indexChallenges - 8) % 32;
                            if (indexChallenges < 0)
                            {
                                indexChallenges = 32 + indexChallenges;
                            }
                            if (indexChallenges == 31)
                            {
                                indexChallenges -= 8;
                            }

                            soundInterface.Play(0.5f, 0f, 0f);
                        }
                    }
                    if (!wasLeftPressed)
                    {
                        if (isLeftPressed)
                        {    
                            // Left wraps within the row, because the first column first jumps one
                            // row forward: 8 becomes 15 and 0 becomes 7. From 24 that gives 32,
                            // which is lowered to 31 and then to 30, the last cell of the short
                            // row.
                            if (indexChallenges % 8 == 0)
                            {
                                indexChallenges+=8;
                            }
                            if (indexChallenges == 32)
                            { 
                                indexChallenges -= 1;
                            }
                            indexChallenges = (indexChallenges - 1) % 32;
                            soundInterface.Play(0.5f, 0f, 0f);
                        }
                    }
                    if (!wasRightPressed)
                    {
                        if (isRightPressed)
                        {
                            // Right wraps within the row, because the last column first jumps one
                            // row back: 15 becomes 8 and 7 becomes 0. From 30, the last cell of
                            // the short row, it goes back 7 and lands on 24.
                            if ((indexChallenges + 1) % 8 == 0)
                            {
                                indexChallenges -= 8;
                            }
                            if (indexChallenges == 30)
                            {
                                indexChallenges -= 7;
                            }
                            indexChallenges = (indexChallenges + 1) % 32;
                            soundInterface.Play(0.5f, 0f, 0f);
                        }
                    }
                    if (!wasAPressed)
                    {
                        if (isAPressed)
                        {
                            // Pour toutes les actions du menu

                            Lives = 1;
                            // Every challenge sets lives to 1 and clears knives, and the room
                            // loads only if its save entry is marked completed. The caption comes
                            // from that room's "bis" file.
                            Knives = 0;

                            if (save[indexChallenges].levelCompleted)
                            {
                                validateSound.Play(0.8f, 0f, 0f);

                                previousGameState = gameState;
                                gameState = GAME_STATE.LOADING_LEVEL;
                                curTimer = CURTIMER_START;
                                LoadTitleName("Levels/" + indexChallenges + "bis.txt");
                            }
                        }
                    }
                    if (!wasBPressed)
                    {
                        if (isBPressed)
                        {
                            gameState = GAME_STATE.MAIN_MENU;

                            returnSound.Play();
                        }
                    }
                }
                else if (gameState == GAME_STATE.END_GAME)
                {
                    // After the adventure's end screen, A leads to the challenge-unlocked screen
                    // with a sound.
                    if (!wasAPressed)
                    {
                        if (isAPressed)
                        {
                            congratsSound.Play();
                            gameState = GAME_STATE.END_UNLOCKED_CHALLENGE;
                        }
                    }
                }
                else if (gameState == GAME_STATE.END_UNLOCKED_LASTLEVEL)
                {
                    if (!wasAPressed)
                    {
                        if (isAPressed)
                        {
                            // A returns from the last-room unlock screen to the challenge grid.
                            gameState = GAME_STATE.CHALLENGES;
                        }
                    }
                }
                else if (gameState == GAME_STATE.END_UNLOCKED_CHALLENGE || gameState == GAME_STATE.END_CHALLENGES)
                {
                    if (!wasAPressed)
                    {
                        if (isAPressed)
                        {
                            // A returns from either end screen to the main menu.
                            gameState = GAME_STATE.MAIN_MENU;
                        }
                    }
                }

				bool contPress = keyboardState.IsKeyDown(Keys.Space) ||
								 gamepadState.IsButtonDown(ContinueButton);
				wasContinuePressed = contPress;
			}
			else
			{
				// In an expired trial the marketplace guard is cleared once the guide is hidden. A
				// new X press opens the marketplace for the chosen player, with the guard reset if
				// that call throws, and a new B press exits.
				if (!Guide.IsVisible)
				{
					MarketPlaceRequested = false;
				}
				
				if (!wasXPressed && isXPressed)
				{
					// Attempt to purchase the full version of the game
					// Display the marketplace
					if (!Guide.IsVisible && !MarketPlaceRequested)
					{
						try
						{
							MarketPlaceRequested = true;
							Guide.ShowMarketplace(playerIndex);
						}
						catch
						{
							MarketPlaceRequested = false;
						}
					}
				}
				else if (!wasBPressed && isBPressed)
				{
					// Exit the game
					Exit();
				}
			}

			// Stored for the new-press tests on the next call.
			wasXPressed = isXPressed;
			wasBPressed = isBPressed;
			wasAPressed = isAPressed;
			wasUpPressed = isUpPressed;
			wasDownPressed = isDownPressed;
			wasLeftPressed = isLeftPressed;
			wasRightPressed = isRightPressed;
			wasPausePressed[(int)playerIndex] = isPausePressed;
		}

        /// <summary>
        /// True only when rooms 0..29 each have both levelCompleted and gatheringCompleted and room
        /// 30 is not yet completed. Any unfinished room ends the scan early with false.
        /// </summary>
        private bool LastLevelUnlocked()
        {
            for (int i = 0; i < 30; i++)
            {
                if (!save[i].gatheringCompleted || !save[i].levelCompleted)
                    return false;
            }

            if (save[30].levelCompleted)
                return false;

            return true;
        }
        /// <summary>
        /// Builds a challenge room from Content/Levels/{index}.txt and its "bis" file. The old
        /// level is disposed and the particle generators are cleared first, and if the main file is
        /// missing nothing else happens. Backgrounds cover 0-8, 9-18 and 19 up; music covers 0-8,
        /// 9-18, 19-28 and 29 up, and is restarted on every load. For index 12 that means
        /// background_1 with music11_20.
        /// </summary>
        private void LoadLevel(int index)
        {
            string levelPath = string.Format("Levels/{0}.txt", index);
            levelPath = Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPath);

            string levelPathBis = string.Format("Levels/{0}bis.txt", index);
            levelPathBis = Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPathBis);

            if (level != null)
            {
                level.Dispose();
            }

            CLASS_PARTICULE.Ark_PartKillAllGenerator();

            if (File.Exists(levelPath))
            {
                string background;

                if (index < 9)
                {
                    background = "background_0";
                }
                else if (index < 19)
                {
                    background = "background_1";
                }
                else
                {
                    background = "background_2";
                }

                if (index < 9)
                {
                    MediaPlayer.Stop();
                    MediaPlayer.Play(music1_10);
                }
                else if (index < 19)
                {
                    MediaPlayer.Stop();
                    MediaPlayer.Play(music11_20);
                }
                else if (index < 29)
                {
                    MediaPlayer.Stop();
                    MediaPlayer.Play(music21_31);
                }
                else
                {
                    MediaPlayer.Stop();
                    MediaPlayer.Play(music_boss);
                }

                level = new Level(Services, levelPath, levelPathBis , Lives, background, Knives, -1);

                // Flame particles are added from room index 19 on, as in LoadNextLevel.
                if (index >= 19)
                {
                    level.AddFlamesParts();
                }

                // rd is seeded from the truncated product of the player's X, Y and lives, and the
                // first death overlay is drawn from it. introTimer is reset so the camera intro
                // plays again.
                rd = new Random((int)(level.Player.Position.X * level.Player.Position.Y * level.NbLives));
                diedOverlayIndex = rd.Next() % 10;
                introTimer = CURTIMER_START;

                // The camera is given the new room's size.
                camera.LevelSizeX = level.LevelSizeX;
                camera.LevelSizeY = level.LevelSizeY;
            }
        }

        /// <summary>
        /// Advances levelIndex to the next adventure room that has a file and builds it, carrying
        /// lives, knives and the collected-knife flags over from the previous room.
        /// </summary>
        private void LoadNextLevel(bool reloading)
        {
            string levelPath;
            string levelPathBis;

            // Each pass pre-increments levelIndex. Index 30 ends the adventure even if its file
            // exists: END_GAME is set, rooms 0..29 are marked completed with their gathered flags
            // kept, progress is saved when possible, and the menu music starts. Every pass that
            // does not break, apart from index 0, which throws, resets the index to -1 so the next
            // pass tries room 0. From 29 the loop therefore ends on room 0, built behind the end
            // screen.
            while (true)
            {
                levelPath = string.Format("Levels/{0}.txt", ++levelIndex);
                levelPath = Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPath);

                levelPathBis = string.Format("Levels/{0}bis.txt", levelIndex);
                levelPathBis = Path.Combine(StorageContainer.TitleLocation, "Content/" + levelPathBis);

                if (File.Exists(levelPath) && levelIndex != 30)
                {
                    break;
                }

                // No more levels
                if (levelIndex == 0)
                    throw new Exception("No levels found.");

                if (levelIndex == 30)
                {
                    gameState = GAME_STATE.END_GAME;
                    for (int i = 0; i < 30; i++)
                    {
                        Save.SaveGameData t = new Save.SaveGameData();
                        t.levelCompleted = true;
                        t.gatheringCompleted = save[i].gatheringCompleted;
                        save[i] = t;
                    }
                    if (device != null && device.IsConnected)
                    {
                        Save.DoSaveGame(device, save, playerIndex);
                    }
                    MediaPlayer.Stop();
                    MediaPlayer.Play(music_menu);
                }

                levelIndex = -1;
            }

            if (level != null)
            {
			   // The flags are taken from the old room before it is disposed, then handed to the
			   // new one below.
			   KnifeCollected = level.KnifeCollected;
               level.Dispose();
            }

            CLASS_PARTICULE.Ark_PartKillAllGenerator();

            string background ;

            // The same background ranges as LoadLevel.
            if (levelIndex < 9)
            {
                background = "background_0";
            }
            else if (levelIndex < 19)
            {
                background = "background_1";
            }
            else
            {
                background = "background_2";
            }

            // Music changes only when a range is entered fresh (index 9, 19 or 29, and not on a
            // reload); other rooms keep the current song.
            if (levelIndex == 9 && !reloading)
            {
                MediaPlayer.Stop();
                MediaPlayer.Play(music11_20);
            }
            else if (levelIndex == 19 && !reloading)
            {
                MediaPlayer.Stop();
                MediaPlayer.Play(music21_31);
            }
            else if (levelIndex == 29 && !reloading)
            {
                MediaPlayer.Stop();
                MediaPlayer.Play(music_boss);
            }

            // If nothing is playing, for instance after a bomb stopped the music, the range's song
            // is queued in music_toPlay for Update to start after the title card.
            if (MediaPlayer.State == MediaState.Stopped)
            {
                if (levelIndex < 9)
                {
                    music_toPlay = music1_10;
                }
                else if (levelIndex < 19)
                {
                    music_toPlay = music11_20;
                }
                else if (levelIndex < 29)
                {
                    music_toPlay = music21_31;
                }
                else
                {
                    music_toPlay = music_boss;
                }
                toPlay = true;
            }
            else
                toPlay = false;

            // Unlike LoadLevel, this passes the real index to Level and assigns the flags array
            // after construction.
            level = new Level(Services, levelPath, levelPathBis, Lives, background, Knives, levelIndex);
            level.KnifeCollected = KnifeCollected;
            if (levelIndex >= 19)
            {
                level.AddFlamesParts();
            }
             // On a reload rd is not reseeded, so death overlays continue the existing sequence.
             // Next() is non-negative, so the remainder lies in 0..9.
             if (!reloading)
             {
                rd = new Random((int)(level.Player.Position.X * level.Player.Position.Y * level.NbLives));
             }
             
            diedOverlayIndex = rd.Next() % 10;
            introTimer = CURTIMER_START;
            camera.LevelSizeX = level.LevelSizeX;
            camera.LevelSizeY = level.LevelSizeY;
        }

        /// <summary>
        /// Rebuilds the current room: lowering the index cancels the pre-increment in
        /// LoadNextLevel, and true keeps music and rd unchanged.
        /// </summary>
        private void ReloadCurrentLevel()
        {
            --levelIndex;
            LoadNextLevel(true);
        }


        /// <summary>
        /// Clears to black and draws the current state's screen, or only the buy screen once trial
        /// time is over. Each branch begins and ends its own sprite batches.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
        	graphics.GraphicsDevice.Clear(Color.Black);
        	
            if (!Guide.IsTrialMode || TrialTimer > 0)
			{
                if (gameState == GAME_STATE.LOADING_LEVEL)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(introScreen, Vector2.Zero, Color.White);
                    // When play queues a room change, this card is drawn for one frame before the
                    // next Update builds the room, while levelIndex still holds the previous room.
                    // levelIndex+2 therefore shows the 1-based number of the room about to load.
                    // After a death, levelIndex was just lowered, so it shows the room being
                    // replayed.
                    DrawShadowedString(hudFontLives, level.NbLives.ToString(), new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X + 180, GraphicsDevice.Viewport.TitleSafeArea.Center.Y - 140) - hudFontLives.MeasureString(level.NbLives.ToString()) / 2, Color.White);
                    // The label is offset by half the width of the full label-and-number text, so
                    // the label and the number drawn after it are centred together.
                    DrawShadowedString(hudFontSuperMaxi, "LEVEL ", new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Center.Y) - hudFontSuperMaxi.MeasureString("LEVEL " + (levelIndex+1).ToString()) / 2, new Color(0,153,255));
                    DrawShadowedString(hudFontSuperMaxi, gameState == GAME_STATE.PLAY_CHALLENGES ? (indexChallenges + 2).ToString() : (levelIndex+2).ToString(), new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Center.Y) - hudFontSuperMaxi.MeasureString("ROOM " + (levelIndex + 1).ToString()) / 2 + new Vector2(hudFontSuperMaxi.MeasureString("ROOM ").X, 0), Color.Yellow);
                    DrawShadowedString(hudFontMaxi, TextIntro, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Center.Y + 50) - hudFontMaxi.MeasureString(TextIntro) / 2, Color.White);
                    spriteBatch.End();
                }
                else if ((gameState == GAME_STATE.PRESS_START) || (gameState == 	GAME_STATE.LOADING))
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(titleBackground, Vector2.Zero, Color.White);
                    spriteBatch.Draw(logoTexture, titlePosition, Color.White);
                    // The press-start animation is placed at the title-safe centre's X and at
                    // 3/1.75 ≈ 1.71 times its Y, which is about 617 when that centre is at 360.
                    spritePressStart.Draw(gameTime, spriteBatch, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Center.Y * 3.0f / 1.75f), SpriteEffects.None);
                    spriteBatch.End();
                }
                else if(gameState == GAME_STATE.GAME || gameState == GAME_STATE.PLAY_CHALLENGES)
                {
                    using (Profile.Get("DrawGame").Measure())
                    {
                        // The room is drawn through the camera transform in immediate mode with
                        // non-premultiplied blending.
                        spriteBatch.Begin(SpriteSortMode.Immediate,
                                          BlendState.NonPremultiplied,
                                          null, null, null, null,
                                          camera.Transform);

                        // Draw the level.
                        if (curTimer < -0.1f)
                        {
                            using (Profile.Get("DRAW_LEVEL").Measure())
                            {
                                level.Draw(gameTime, spriteBatch, camera);
                            }
                        }
                        else
                        {
                            // While the title card shows, the camera batch is closed and a plain
                            // one opened, so the card is drawn in screen space. curTimer drops
                            // here once per drawn frame. The room is already built, so
                            // levelIndex+1 gives its 1-based number.
                            spriteBatch.End();
                            spriteBatch.Begin();
                            curTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                            spriteBatch.Draw(introScreen, Vector2.Zero, Color.White);
                            DrawShadowedString(hudFontLives, level.NbLives.ToString(), new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X + 180, GraphicsDevice.Viewport.TitleSafeArea.Center.Y - 140) - hudFontLives.MeasureString(level.NbLives.ToString()) / 2, Color.White);
                            DrawShadowedString(hudFontSuperMaxi, "LEVEL ", new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Center.Y) - hudFontSuperMaxi.MeasureString("LEVEL " + levelIndex.ToString()) / 2, new Color(0,153,255));
                            DrawShadowedString(hudFontSuperMaxi, gameState == GAME_STATE.PLAY_CHALLENGES ? (indexChallenges + 1).ToString() : (levelIndex+1).ToString(), new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Center.Y) - hudFontSuperMaxi.MeasureString("ROOM " + levelIndex.ToString()) / 2 + new Vector2(hudFontSuperMaxi.MeasureString("ROOM ").X, 0), Color.Yellow);
                            DrawShadowedString(hudFontMaxi, TextIntro, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X, GraphicsDevice.Viewport.TitleSafeArea.Center.Y + 50) - hudFontMaxi.MeasureString(TextIntro) / 2, Color.White);
                        }
                        spriteBatch.End();

                        // Draw particules
                        if (curTimer < -0.1f)
                        {
                            // Particles and the z-sorted list are drawn after the level batch
                            // ends, using the camera.
                            using (Profile.Get("DrawParticule").Measure())
                            {
                                CLASS_PARTICULE.Ark_PartDisplay();
                                CLASS_ZSORT.Ark_ZSortDisplay(camera);
                            }
                        }

                        //Draw overlays.
                        spriteBatch.Begin();
                        // The HUD uses a batch without the camera transform, so it stays fixed on
                        // screen.
                        if (curTimer <= -0.1f)
                        {
                            DrawHud(gameTime);
                        }
                        spriteBatch.End();
                    }
                }
                else if (gameState == GAME_STATE.MAIN_MENU)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(titleBackground, Vector2.Zero, Color.White);
                    spriteBatch.Draw(logoTexture, titlePosition, Color.White);
                    // Each menu entry is a bomb taken from one half of titleBomb: the left half
                    // for the selected entry and the right half for the others. The label is white
                    // when its entry is selected.
                    spriteBatch.Draw(titleBomb, new Rectangle(500, 300, titleBomb.Width / 2, titleBomb.Height), new Rectangle(indexMenu == 0 ? 0 : titleBomb.Width / 2, 0, titleBomb.Width / 2, titleBomb.Height), Color.White);
                    spriteBatch.Draw(titleBomb, new Rectangle(500, 380, titleBomb.Width / 2, titleBomb.Height), new Rectangle(indexMenu == 1 ? 0 : titleBomb.Width / 2, 0, titleBomb.Width / 2, titleBomb.Height), Color.White);
                    spriteBatch.Draw(titleBomb, new Rectangle(500, 460, titleBomb.Width / 2, titleBomb.Height), new Rectangle(indexMenu == 2 ? 0 : titleBomb.Width / 2, 0, titleBomb.Width / 2, titleBomb.Height), Color.White);
                    DrawShadowedString(hudFontNormal, "ADVENTURE", new Vector2(670, 470) - hudFontNormal.MeasureString("ADVENTURE") / 2,  indexMenu == 0 ? Color.White : new Color(0, 153, 255));
                    DrawShadowedString(hudFontNormal, "CHALLENGES", new Vector2(670, 550) - hudFontNormal.MeasureString("CHALLENGES") / 2, indexMenu == 1 ? Color.White : new Color(0, 153, 255));
                    DrawShadowedString(hudFontNormal, "CREDITS", new Vector2(670, 630) - hudFontNormal.MeasureString("CREDITS") / 2, indexMenu == 2 ? Color.White : new Color(0, 153, 255));
                    spriteBatch.End();
                }
                else if (gameState == GAME_STATE.CHALLENGES)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(challengeBackground, Vector2.Zero, Color.White);
                    for (int i = 0; i < TilesChallenge.Length; i++)
                    {
                        // Room i sits in column i % 8 and row i / 8. Each tile is one third of the
                        // strip wide, the grid starts four tiles left of the title-safe centre,
                        // and rows start at y = 265. Room 10, for example, is in column 2, row 1.
                        Rectangle destTile = new Rectangle(GraphicsDevice.Viewport.TitleSafeArea.Center.X + (i % 8) * TilesChallenge[i].Width / 3 - 4 * TilesChallenge[i].Width / 3, (i / 8)*TilesChallenge[i].Height + 265, TilesChallenge[i].Width / 3, TilesChallenge[i].Height);
                        Rectangle sourceTile;
                        // Frame 0 is used for a room that is completed and gathered, frame 1 for
                        // completed only, and frame 2 otherwise.
                        if (save[i].levelCompleted && save[i].gatheringCompleted)
                        {
                            sourceTile = new Rectangle(0, 0, TilesChallenge[i].Width / 3, TilesChallenge[i].Height);
                        }
                        else if (save[i].levelCompleted && !save[i].gatheringCompleted)
                        {
                            sourceTile = new Rectangle(TilesChallenge[i].Width / 3, 0, TilesChallenge[i].Width / 3, TilesChallenge[i].Height);
                        }
                        else
                        {
                            sourceTile = new Rectangle(2 * TilesChallenge[i].Width / 3, 0, TilesChallenge[i].Width / 3, TilesChallenge[i].Height);
                        }
                        spriteBatch.Draw(TilesChallenge[i], destTile, sourceTile, Color.White);
                    }
                    // The selector steps by its own width and height, so it lines up with the
                    // tiles when those match one tile frame.
                    spriteBatch.Draw(selector, new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Center.X + (indexChallenges % 8) * selector.Width - 4 * selector.Width, (indexChallenges / 8) * selector.Height + 265), Color.White);
                    spriteBatch.End();
                }
                else if (gameState == GAME_STATE.CREDITS)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(Credits, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
                else if (gameState == GAME_STATE.END_CHALLENGES)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(endChallenge, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
                else if (gameState == GAME_STATE.END_GAME)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(endAdventure, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
                else if (gameState == GAME_STATE.END_UNLOCKED_CHALLENGE)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(unlockChallenge, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
                else if (gameState == GAME_STATE.END_UNLOCKED_LASTLEVEL)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(unlockLastLevel, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
                else if (gameState == GAME_STATE.LOGO_FENDEVIA)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(logoBackground, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
                else if (gameState == GAME_STATE.INTRO_ADVENTURE)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(introAdventure, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
                else if (gameState == GAME_STATE.LOADING)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(logoBackground, Vector2.Zero, Color.White);
                    spriteBatch.End();
                }
            }
            else
            {
                // Shown once the trial has run out.
                spriteBatch.Begin();
                spriteBatch.Draw(buyBackground, Vector2.Zero, Color.White);
                spriteBatch.End();
            }

            base.Draw(gameTime);
        }

		/// <summary>
		/// Computes the HUD anchor positions and the knife-counter rectangles used by DrawHud, from
		/// the current room's bomb count, score text and knife count.
		/// </summary>
		void UpdateHud(GameTime gameTime)
		{
			Rectangle titleSafeArea;
			
			// The HUD area is the title-safe area widened by 80 px on each side horizontally and
			// 40 px vertically. This puts the counters closer to the screen edges. The title-safe
			// area is the console's inner 80% of the screen: on a desktop the viewport's own
			// TitleSafeArea is the whole screen, which would put the counters off it.
			Rectangle safeArea = GraphicsDevice.Viewport.Bounds;
			// With the 1280×720 back buffer, this shrinks the bounds by 128 and 72 pixels on each
			// side to (128, 72, 1024, 576), and the widening below gives (48, 32, 1184, 656).
			safeArea.Inflate(-safeArea.Width / 10, -safeArea.Height / 10);
			titleSafeArea = new Rectangle(
				   safeArea.X - 80,
				   safeArea.Y - 40,
				   safeArea.Width + 160,
				   safeArea.Height + 80);
			
            // Prepare the HUD.
            moneyLocation = new Vector2(titleSafeArea.X + 20, titleSafeArea.Y + 10);
            // The bomb overlay sits against the right edge of that area, moved 10 pixels further
            // right. center is the area's middle, where status overlays go. With the area above,
            // the money overlay is at (68, 42).
            bombLocation = new Vector2(titleSafeArea.X + titleSafeArea.Width - bombOverlay.Width + 10, titleSafeArea.Y);
            center = new Vector2(titleSafeArea.X + titleSafeArea.Width / 2.0f, titleSafeArea.Y + titleSafeArea.Height / 2.0f);

            using (Profile.Get("DrawHUD_ASSIGNATIONS").Measure())
            {
                // The count is centred on the first quarter of the overlay's width and placed an
                // eighth of its height down.
                posNbBombs = new Vector2(bombLocation.X + bombOverlay.Width / 4 - (hudFontMaxi.MeasureString(level.RemainingBombsSTR)).X / 2,
                             bombLocation.Y + bombOverlay.Height / 8);
                dollarMoneyPos = new Vector2(moneyLocation.X + moneyOverlay.Width / 2 - hudFontNormal.MeasureString("$ ").X / 2, moneyLocation.Y + 5);
                // The score is centred on the money overlay, then shifted right by the width of "$
                // " so it follows the dollar sign.
                totMoneyPos = new Vector2(moneyLocation.X + moneyOverlay.Width / 2 - hudFontNormal.MeasureString(level.ScoreSTR).X / 2 + hudFontNormal.MeasureString("$  ").X, moneyLocation.Y + 5);

                // The knife frame is 128 pixels square and sits 64 pixels above the area's height,
                // so with the area above it is at y = 592.
                destinationKnife.X = (int)(moneyLocation.X);
                destinationKnife.Y = titleSafeArea.Height - 64;
                destinationKnife.Width = 128;
                destinationKnife.Height = 128;
                // One 128-pixel frame per knife count: 1 knife selects x = 0 and 3 knives select x
                // = 256. With no knives the value is -128, but DrawHud then skips the knife
                // counter.
                sourceKnife.X = (level.NbKnives-1) * 128;
                sourceKnife.Y = 0;
                sourceKnife.Width = 128;
                sourceKnife.Height = 128;
            }

            
		}

        /// <summary>
        /// Draws the money, knife and bomb counters and, when one applies, a status overlay centred
        /// on center.
        /// </summary>
        void DrawHud(GameTime gameTime)
        {
            Texture2D status = null;
            using (Profile.Get("DrawHUD_0").Measure())
            {
                // Determine the status overlay message to show.
                if (level.TimeRemaining == TimeSpan.Zero)
                {
                    // Running out of time shows the win or lose overlay, and this takes precedence
                    // over death and pause.
                    if (level.ReachedExit)
                    {
                        status = winOverlay;
                    }
                    else
                    {
                        status = loseOverlay;
                    }
                }
                else if (!level.Player.IsAlive)
                {
					// After a bomb death the death overlay waits until timerLose reaches 1.5; any
					// other death shows it at once. In the adventure, the lose overlay replaces it
					// when no lives remain.
					if (level.bombExploded)
                    {
                        if (level.timerLose <= 1.5f)
                        {
                            status = diedOverlay[diedOverlayIndex];
                        }
                    }
                    else{
                        status = diedOverlay[diedOverlayIndex];
                    }
                    if (level.NbLives <= 0 && gameState == GAME_STATE.GAME)
                    {
                        status = loseOverlay;
                    }
                }
                else if (level.GamePaused)
                {
                    status = pausedOverlay;
                }
                spriteBatch.Draw(moneyOverlay, moneyLocation, Color.White);
            }

            // Dessiner le nombre de couteaux
            if (level.NbKnives > 0)
            {
                spriteBatch.Draw(knifeCt, destinationKnife, sourceKnife, Color.White);
            }

            // With bombs left, the overlay and the count are shown; with none, the looping leave
            // animation plays in their place.
            if (level.RemainingBombs > 0)
            {
                spriteBatch.Draw(bombOverlay, bombLocation, Color.White);
                DrawShadowedString(hudFontMaxi, level.RemainingBombs.ToString(), posNbBombs, Color.White);
            }
            else
            {
                sprite.Draw(gameTime, spriteBatch, bombLocation + new Vector2(leaveAnim.FrameWidth / 2.0f, leaveAnim.FrameHeight), SpriteEffects.None);
            }
            using (Profile.Get("DrawHUD_2").Measure())
            {
                DrawShadowedString(hudFontNormal, "$ ", dollarMoneyPos ,Color.Yellow);
                DrawShadowedString(hudFontNormal, level.ScoreSTR, totMoneyPos, Color.White);
            }


            if (status != null)
            {
                using (Profile.Get("DrawHUD_3").Measure())
                {
                    // Draw status message.
                    Vector2 statusSize = new Vector2(status.Width, status.Height);
                    // Centred by subtracting half the texture size from center.
                    spriteBatch.Draw(status, center - statusSize / 2, Color.White);
                }
            }
        }

        /// <summary>
        /// Draws a string shadowed for better contrast.
        /// </summary>
        void DrawShadowedString(SpriteFont font, string value, Vector2 position, Color color)
        {
            // The shadow is drawn first, offset by shadowOffset, so the text drawn second covers
            // it.
            using (Profile.Get("DrawShadowedString").Measure())
            {
                spriteBatch.DrawString(font, value, position + shadowOffset, shadowColor);
                spriteBatch.DrawString(font, value, position, color);
            }
        }

        /// <summary>
        /// Shadow colour and offset used by DrawShadowedString.
        /// </summary>
        Color shadowColor = new Color(48, 50, 101);
        Color other = new Color(48, 50, 101);

        Vector2 shadowOffset = new Vector2(5, 5);
        #endregion
    }
}
