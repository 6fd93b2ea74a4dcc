/*
 * A collectible placed in a level that loads its idle animation and three sound effects from the
 * level's content manager, and may attach a looping particle effect. On collection it swaps that
 * effect for a burst, plays a sound chosen by its point value, and subtracts that value from the
 * level's TotalMoney. Point values 100 and 1000 select the diamond and key effects. A value of 10
 * gets the coin sound, and any other value gets only the coin particle burst. The constructor must
 * store the level and point value before calling LoadContent, which reads both.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SimpleSeriesPlateformer.LowLevel;

namespace SimpleSeriesPlateformer
{
	/// <summary>
	/// Represents a diamond that can be collected by the player.
	/// </summary>
	class Gem
	{
		private SoundEffect collectedSound;
		public readonly Color Color = Color.Yellow;
		System.Random rd = new System.Random(66988);
		private int pointValue;
		/// <summary>
		/// Particle generator attached to this item: the idle effect started in LoadContent, later
		/// replaced by the collect burst in OnCollected; null when none was started or the particle
		/// pool was full.
		/// </summary>
		private CLASS_GEN gen;
		private Animation idleAnimation;
		private AnimationPlayer sprite;
		private Vector2 basePosition;
		private Level level;
		private SoundEffect coins;
		private SoundEffect diamond;
		private SoundEffect treasure;

		/// <summary>
		/// Gets the current value of this diamond.
		/// </summary>
		public int PointValue{ get { return pointValue; }}
		public AnimationPlayer Sprite{ get { return sprite; }}
		public Level Level{ get { return level; }}
		public Vector2 Position {get { return basePosition; } }
		public Circle BoundingCircle
		{
			// Radius is 0.8 of a tile width, so 51.2 for a 64-wide tile, centred on Position.
			get { return new Circle(this.Position, Tile.Width * 0.8f); }
		}

		/// <summary>
		/// Constructs a new diamond.
		/// </summary>
		public Gem(Level level, Vector2 position, string name, int pointValue, int nbFrames)
		{
			this.level = level;
			this.basePosition = position;
			this.pointValue = pointValue;

			LoadContent(name, nbFrames);
		}

		/// <summary>
		/// Loads the diamond texture and collected sound.
		/// </summary>
		public void LoadContent(string name, int nbFrames)
		{
			// Builds the asset folder, e.g. name "Gem" becomes "Sprites/Collectibles/Gem/", so the
			// texture is loaded from "Sprites/Collectibles/Gem/Idle".
			name = "Sprites/Collectibles/" + name + "/";
			idleAnimation = new Animation(Level.Content.Load<Texture2D>(name + "Idle"), 0.1f, true, nbFrames);
            coins = Level.Content.Load<SoundEffect>("Sounds/pieces");
			diamond = Level.Content.Load<SoundEffect>("Sounds/diamond");
			treasure = Level.Content.Load<SoundEffect>("Sounds/treasure");

			if (pointValue == 100) //Diamond
			{
				// The effect is placed half a frame height above Position, and only when the pool
				// returned a generator.
				gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.DIAMOND_RUN);
				if (gen != null)
					gen.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight/2f);
			} 
			else if (pointValue == 1000) //Key
			{ 
				gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.TREASURE_RUN);
				if (gen != null)
					gen.Ark_GenSetCoordXY (Position.X, Position.Y - idleAnimation.FrameHeight/2f);
			}
			sprite.PlayAnimation(idleAnimation);
		}

		public void Update(GameTime gameTime)
		{
		}

		/// <summary>
		/// Called when this diamond is collected by a player.
		/// </summary>
		/// <param name="collectedBy">
		/// The player who collected this diamond.
		/// </param>
		public void OnCollected(Player collectedBy)
		{
			// The idle effect is killed first so it stops once the item is taken; gen is then
			// reused for the collect burst.
			if(gen != null)
			{
				gen.Ark_GenKill();
			}

			switch(PointValue)
			{
			case 10: //gem
				gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.COIN_COLLECT);
                // Next() is non-negative, so the modulo gives 0, 1 or 2, and each case plays at
                // 0.4 volume with the second argument as pitch: unchanged, lowered by 0.4 or
                // raised by 0.4.
                int i = Level.random.Next() % 3;
                switch (i)
                {
                    case 0:
                        coins.Play(0.4f, 0, 0);
                        break;
                    case 1:
                        coins.Play(0.4f, -0.4f, 0);
                        break;
                    case 2:
                        coins.Play(0.4f, 0.4f, 0);
                        break;
                }
				break;
			case 100://diamond
				gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.DIAMOND_COLLECT); //poof
				diamond.Play ();
				break;
			case 1000://key
				gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.TREASURE_COLLECT); //pop
				treasure.Play ();
				break;
			default:
				gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.COIN_COLLECT);
				break;
			}
			// The level's remaining money drops by this item's value, e.g. 100 for a diamond.
			Level.TotalMoney -= PointValue;
			if (gen != null)
				gen.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight/2f);
		}

		/// <summary>
		/// Draws the diamond.
		/// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			SpriteEffects flip = SpriteEffects.None;
			sprite.Draw(gameTime, spriteBatch, Position, flip);
		}
	}

}
