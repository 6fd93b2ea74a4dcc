using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleSeriesPlateformer.LowLevel;

namespace SimpleSeriesPlateformer
{
    /// <summary>
    /// The exit of a level, closed until it is opened.
    /// </summary>
    class Exit
    {
        // Indique si la sortie est fermée ou ouverte
        private bool opened;

        /// <summary>
        /// Setting this directly skips Open, so no particles or sound are produced.
        /// </summary>
        public bool Opened
        {
            get { return opened; }
            set { opened = value; }
        }

        //vectteur de position point tile avec lequel le deco est attaché
        private Vector2 tilePosAttached;

        //générateur de particule pour la sortie
        CLASS_GEN gen;

        // Animations des sorties

        private Animation closedAnimation;
        private Animation openedAnimation;

        /// <summary>
        /// Plays the animations of this exit
        /// </summary>
        private AnimationPlayer sprite;
        /// <summary>
        /// Get the sprite of this exit (if needed)
        /// </summary>
        public AnimationPlayer Sprite
        {
            // Returns a copy of the struct; calling PlayAnimation or Draw on it leaves this exit's
            // player untouched.
            get { return sprite; }
        }

        private bool movable;
        public bool Movable
        {
            get { return movable; }
            set { movable = value; }
        }
        

        private Level level;

        /// <summary>
        /// Gets the level this exit is in.
        /// </summary>
        public Level Level
        {
            get { return level; }
        }

        /// <summary>
        /// The position on the screen of the exit. Used to calculate the effective position
        /// </summary>
        private Vector2 basePosition;

        /// <summary>
        /// Gets the current position of this exit in world space.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return basePosition;
            }
        }

        // Sound effect
        SoundEffect soundDoorOpened;

        /// <summary>
        /// Constructs a new Exit.
        /// </summary>
        public Exit(Level level, Vector2 position)
        {
            this.level = level;
            
            this.basePosition = position;

            // LoadContent reads Level.Content, so level must be set before this call.
            LoadContent();

            this.movable = false;
            this.tilePosAttached = Vector2.Zero;
        }

        /// <summary>
        /// Constructs a new Exit. With a tileAttached
        /// </summary>
        public Exit(Level level, Vector2 position, Vector2 tilePosAttached)
        {
            this.level = level;

            this.basePosition = position;

            LoadContent();

            // Only this constructor marks the exit movable and records the attached tile.
            this.movable = true;
            this.tilePosAttached = tilePosAttached;
        }

        /// <summary>
        /// Loads the sprite of the exit
        /// </summary>
        public void LoadContent()
        {
                        // Load animated textures.
            string assetName = "Sprites/Exit/";
            // Both textures are one row of square frames, as the Animation constructor assumes,
            // looping at 0.1 s per frame.
            this.closedAnimation = new Animation(Level.Content.Load<Texture2D>(assetName + "Closed"),0.1f, true);
            this.openedAnimation = new Animation(Level.Content.Load<Texture2D>(assetName + "Opened"),0.1f, true);
        

            // Load the sound effect
            this.soundDoorOpened = Level.Content.Load<SoundEffect>("Sounds/door_open");


            // Set the sprite of this sortie
            this.sprite.PlayAnimation(closedAnimation);
        }

        public void Open()
        {
            // Every call starts a new generator and plays the sound again, so call it once per
            // opening.
            this.opened = true;
            // Create a generator for particles
            gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.DOOR_OPENED);

            // Position is the bottom center of the frame, so particles start a quarter frame
            // height above it: 16 pixels for a 64-high frame.
            gen.Ark_GenSetCoordXY(this.Position.X, this.Position.Y - (this.openedAnimation.FrameHeight/4f));

            // Volume 0.6, no pitch shift, centered pan.
            this.soundDoorOpened.Play(0.6f, 0, 0);
        }

        /// <summary>
        /// Plays the animation matching the state of the exit
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // PlayAnimation ignores the animation already playing, so calling this every update
            // only switches on a state change.
            if (!this.opened)
            {
                this.sprite.PlayAnimation(closedAnimation);
            }
            else
            {
                this.sprite.PlayAnimation(openedAnimation);
            }
        }

        /// <summary>
        /// Draws the exit.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            //Sprites are facing right, we dont want to flip them
            SpriteEffects flip = SpriteEffects.None;

            // Drawn with its bottom center at Position, through the player's Origin.
            this.sprite.Draw(gameTime, spriteBatch, Position, flip);


        }
    }

    /// <summary>
    /// A deco used to embelish the scene, not necessary for the game
    /// </summary>
    class Deco
    {
        //vectteur de position point tile avec lequel le deco est attaché
        private Vector2 tilePosAttached;

        /// <summary>
        /// Plays the animation of this deco
        /// </summary>
        private AnimationPlayer sprite;
        /// <summary>
        /// Get the sprite of this deco (if needed)
        /// </summary>
        public AnimationPlayer Sprite
        {
            // Returns a copy of the struct, as Exit.Sprite does.
            get { return sprite; }
        }

        // Animations des décos

        private Animation idleAnimation;
        

        private bool movable;
        public bool Movable
        {
            get { return movable; }
            set { movable = value; }
        }
        private Level level;

        /// <summary>
        /// Gets the level this deco is in.
        /// </summary>
        public Level Level
        {
            get { return level; }
        }

        /// <summary>
        /// The position on the screen of the deco. Used to calculate the effective position
        /// </summary>
        private Vector2 basePosition;

        /// <summary>
        /// Gets the current position of this deco in world space.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return basePosition;
            }
        }


        /// <summary>
        /// Constructs a new Deco.
        /// </summary>
        public Deco(Level level,string name, Vector2 position)
        {
            this.level = level;

            this.basePosition = position;

            // Level must be set first, since LoadContent reads Level.Content.
            this.LoadContent(name);

            this.movable = false;
            this.tilePosAttached = Vector2.Zero;
        }

        /// <summary>
        /// Constructs a new Deco. With a tileAttached
        /// </summary>
        public Deco(Level level,string name, Vector2 position, Vector2 tilePosAttached)
        {
            this.level = level;

            this.basePosition = position;
            
            this.LoadContent(name);

            this.movable = true;
            this.tilePosAttached = tilePosAttached;
        }

        /// <summary>
        /// Loads the sprite of the deco
        /// </summary>
        public void LoadContent(string name)
        {
            // Deco names are relative to Sprites/Deco/. The texture is one row of square frames,
            // each shown for 0.2 s.
            name = "Sprites/Deco/" + name;
            // Load animated textures.
            this.idleAnimation = new Animation(Level.Content.Load<Texture2D>(name),0.2f, true);
            

            // Set the sprite of this decoie
            this.sprite.PlayAnimation(idleAnimation);
        }

        /// <summary>
        /// Moves the deco along with the tile it is attached to
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Follows the attached tile's current position, shifted 32 pixels right, with tile
            // coordinates truncated to int. Unmovable decos keep their constructor position.
            if (Movable)
                basePosition = (level.GetTiles((int)tilePosAttached.X, (int)tilePosAttached.Y).CurrentPos + new Vector2(32,0));
        }

        /// <summary>
        /// Draws the deco.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            //Sprites are facing right, we dont want to flip them
            SpriteEffects flip = SpriteEffects.None;

            this.sprite.Draw(gameTime, spriteBatch, Position, flip);


        }
    }

    /// <summary>
    /// Animations for the sprites
    /// </summary>
    class Animation
    {
        /// <summary>
        /// The underlying texture that holds the frames of the animation
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// Gets the texture of the animation
        /// </summary>
        public Texture2D Texture
        {
            get { return texture; }
        }

        /// <summary>
        /// The duration of time to show each frame.
        /// </summary>
        private float frameTime;
        /// <summary>
        /// The duration of each frame of this animation
        /// </summary>
        public float FrameTime
        {
            // Seconds each frame stays on screen before AnimationPlayer advances.
            get { return frameTime; }
        }

        /// <summary>
        /// Whether the animation should loop or not
        /// </summary>
        private bool isLooping;

        /// <summary>
        /// Gets whether or not the animation should loop.
        /// </summary>
        public bool IsLooping
        {
            get { return isLooping; }
        }

        /// <summary>
        /// Gets the number of frames for this animation
        /// </summary>
        public int FrameCount
        {
            // Integer division: a 256x64 texture gives 4 frames, and leftover columns narrower
            // than a frame are never shown.
            get { return Texture.Width / FrameWidth; }
        }

        /// <summary>
        /// The width, in pixels, of each frame.
        /// </summary>
        private int frameWidth;

        /// <summary>
        /// Gets the width of a frame in this animation
        /// </summary>
        public int FrameWidth
        {
            get { return frameWidth; }
        }

        /// <summary>
        /// The height, in pixels, of each frame.
        /// </summary>
        private int frameHeight;

        /// <summary>
        /// Gets the height of a frame in this animation
        /// </summary>
        public int FrameHeight
        {
            get { return frameHeight; }
        }

        /// <summary>
        /// Constructors an animation
        /// </summary>
        /// <param name="texture">The underlying texture.</param>
        /// <param name="frameTime">The duration of time to show each frame.</param>
        /// <param name="isLooping">Whether or not the animation should loop.</param>
        public Animation(Texture2D texture, float frameTime, bool isLooping)
        {
            this.texture = texture;
            this.frameTime = frameTime;
            this.isLooping = isLooping;
            // One row of square frames, with side equal to the texture height.
            this.frameWidth = texture.Height;     // animation 1 line
            this.frameHeight = texture.Height;
        }

        /// <summary>
        /// Constructors an animation
        /// </summary>
        /// <param name="texture">The underlying texture.</param>
        /// <param name="frameTime">The duration of time to show each frame.</param>
        /// <param name="isLooping">Whether or not the animation should loop.</param>
        /// <param name="nbFrames">The number of frames in the texture.</param>
        public Animation(Texture2D texture, float frameTime, bool isLooping, int nbFrames)
        {
            this.texture = texture;
            this.frameTime = frameTime;
            this.isLooping = isLooping;
            // Width is split evenly: 300 pixels over 4 frames gives 75 each. An nbFrames of 0
            // throws DivideByZeroException.
            this.frameWidth = texture.Width / nbFrames;     // animation 1 line
            this.frameHeight = texture.Height;
        }
    }
}
