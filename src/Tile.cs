/*
 * A value-type tile holding its texture, collision mode and type, plus per-type state advanced by
 * Update. Movable tiles oscillate around InitialPos, disappearing tiles pulse their Alpha, and
 * breakable or stalactite tiles fall once Dropping is set. Because Tile is a struct, Update and
 * TurnOnOff change only the instance they are called on; a copy taken from a collection must be
 * written back, or the change is lost.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace SimpleSeriesPlateformer
{
	/// <summary>
	/// Represents the collision mode of the tile.
	/// </summary>
	enum TileCollision
	{
		/// <summary>
		/// Determines how the player can pass the tile.
		/// </summary>
		Passable = 0,
		
		/// <summary>
		/// Determines the player cannot pass the tile.
		/// </summary>
		Impassable = 1,

		/// <summary>
		/// Determines the player cannot pass the tile but pass through the one above. (Platforms)
		/// </summary>
        Platform = 2,

        /// <summary>
        /// Determines the player climb with th ebuttons up and down.
        /// </summary>
        Ladder = 3,

        /// <summary>
        /// Determines the player to take damages when he touches it.
        /// </summary>
        Trap = 4,
	}

	/// <summary>
	/// Stores the visual and collision information for a tile.
	/// </summary>
    struct Tile
    {
        public Texture2D Texture;
        public TileCollision Collision;

        /// <summary>
        /// Must agree with Width and Height, 64 by 48.
        /// </summary>
        public static readonly Vector2 Size = new Vector2(64, 48);
        public const int Width = 64;
        public const int Height = 48;
        /// <summary>
        /// Kept between 0 and 255 by Update; starting at 254 with AlphaDir -4 makes a disappearing
        /// tile begin by fading.
        /// </summary>
        public float Alpha;
        private float AlphaDir;

        public TileType type;
        public bool playerOnBreakable;
        
        /// <summary>
        /// How far a movable tile may travel from InitialPos on each axis, one tile width or height
        /// in each direction.
        /// </summary>
        public const float boundX = 64;
        public const float boundY = 48;
        /// <summary>
        /// Units moved per Update for each unit of direction.
        /// </summary>
        public const float speed = 1;
        public Vector2 InitialPos;
        
        //Switch
        private bool on;
        public bool On { get { return on; } set { on = value; } }

        private bool dropping;
        //Breakable
        public bool Dropping { get { return dropping; } set { dropping = value; } }
        public bool PlayerOnBreakable { get { return playerOnBreakable; } set { playerOnBreakable = value;} }
        //Movable
        private Vector2 direction;
        public Vector2  Direction{ get { return direction; }}
        public float Speed { get { return speed; } }
        private Vector2 currentPos;
        public Vector2 CurrentPos { get { return currentPos; } set { currentPos = value; } }

        /// <summary>
        /// Every constructor except the positioned one leaves InitialPos, CurrentPos and Direction
        /// at zero, so a Movable tile built with them stays still.
        /// </summary>
        public Tile(Texture2D texture, TileCollision collision)
        {
            this.Texture = texture;
            this.Collision = collision;
            this.type = TileType.Regular;
            direction = Vector2.Zero;
            currentPos = Vector2.Zero;
            InitialPos = Vector2.Zero;
            playerOnBreakable = false;
            Alpha = 254;
            AlphaDir = -4;
            on = false;
            dropping = false;
        }

        /// <summary>
        /// CurrentPos starts at InitialPos, and movement bounds are measured from there.
        /// </summary>
        public Tile(Texture2D texture, TileCollision collision, TileType t, Vector2 initPos, Vector2 dir)
        {
            this.Texture = texture;
            this.Collision = collision;
            this.InitialPos = initPos;
            this.currentPos = InitialPos;
            this.direction = dir;
            this.playerOnBreakable = false;
            this.type = t;
            Alpha = 254;
            AlphaDir = -4;
            on = false;
            dropping = false;
        }

        public Tile(Texture2D texture, TileCollision collision, TileType t)
        {
            this.Texture = texture;
            this.Collision = collision;
            this.type = t;
            direction = Vector2.Zero;
            currentPos = Vector2.Zero;
            InitialPos = Vector2.Zero;
            playerOnBreakable = false;
            Alpha = 254;
            AlphaDir = -4;
            on = false;
            dropping = false;
        }

        /// <summary>
        /// Chains to the three-argument constructor, then sets the switch state.
        /// </summary>
        public Tile(Texture2D texture, TileCollision collision, TileType t, bool switchOn)
            : this(texture, collision, t)
        {
            this.on = switchOn;
        }

        public void TurnOnOff() { this.On = !this.On; }

        /// <summary>
        /// Types other than Movable and Disappearing change only while dropping: Breakable falls 10
        /// units per call and Stalactite 7, with no stop here.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (type == TileType.Movable)
            {
                // Bounds are tested before the step, so the tile overshoots by one step: with
                // InitialPos.X 100 and direction.X 1 it reaches 165, reverses, then moves back to
                // 164.
                if( CurrentPos.X < InitialPos.X - boundX || CurrentPos.X > InitialPos.X + boundX)
                    direction.X = direction.X * (-1.0f);
                if (CurrentPos.Y < InitialPos.Y - boundY || CurrentPos.Y > InitialPos.Y + boundY)
                    direction.Y = direction.Y * (-1.0f);
                Vector2 temp = CurrentPos;
                temp.X += speed * direction.X;
                temp.Y += speed * direction.Y;
                CurrentPos = temp;
            }
            else if (type == TileType.Disappearing)
            {
                // From 254, steps of -4 reach -2, which clamps to 0 and reverses; climbing from 0
                // reaches 256, which clamps to 255 and reverses again.
                Alpha += AlphaDir;
                if (Alpha < 0)
                {
                    AlphaDir = AlphaDir * (-1.0f);
                    Alpha = 0;
                }
                if (Alpha > 255)
                {
                    AlphaDir = AlphaDir * (-1.0f);
                    Alpha = 255;
                }
            }
            else if ( type == TileType.Breakable && dropping )
                currentPos.Y += 10;
            else if (type == TileType.Stalactite && dropping)
                currentPos.Y += 7;
        }
    }
}
