/*
 * Runs one reusable enemy or player projectile whose motion, hit box, sprite and effects depend on
 * the EnemyType it is built for. A Skeleton's bone follows a gravity arc, a Robot's missile climbs
 * and then homes on the player, and any other type flies as a knife in a straight horizontal line.
 * The constructor loads content but leaves the projectile dead, so SetAlive must be called to
 * launch it; SetAlive resets all motion state, so one instance can be fired again and again.
 * Update advances it and moves its particle generator with it, Draw renders it only while alive,
 * and KillGens or PlayDeath start the end-of-flight effects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleSeriesPlateformer.LowLevel;
using System;

namespace SimpleSeriesPlateformer
{
    class Projectile
    {
        // Constants
        private const float gravity = 400.81f;
        /// <summary>
        /// Pixels the missile rises per update during its climb, counted per call rather than per
        /// second.
        /// </summary>
        private const float Stage_1_Regular_Engine_Burn_Increment = 4f;
        private const float MAX_MISSILE_SPEED = 100f;

        /// <summary>
        /// Number of updates a missile lasts; only the Robot branch of Update counts it down.
        /// </summary>
        private const int LIFETIME = 400;

     

        // Physics state
        Vector2 speed;
        private Vector2 position;
        /// <summary>
        /// Launch point that the Skeleton arc is computed from, in closed form, on every update.
        /// </summary>
        private Vector2 initialPosition;
        private EnemyType typeParent;

        // Game Play members    
        private Level level;
        /// <summary>
        /// Seconds since SetAlive, summed from elapsed game time.
        /// </summary>
        private float timer;
        /// <summary>
        /// Pixels climbed so far. It starts at 0 and rises by 4, so the climb lasts 51 updates (0
        /// through 200 still pass the &lt;= test), 204 pixels in all, before homing begins.
        /// </summary>
        private float burnIncrement;
        private float Stage1_Launch_Height_Reached = 200;

        private int lifetime;
        public int Lifetime { get { return lifetime; } }
         private bool alive;
		public bool Alive{ get { return alive; } set { alive = value; } }
      /// <summary>
      /// Particle generator that trails the bone or missile; for a knife it stays unset until
      /// PlayDeath.
      /// </summary>
      private CLASS_GEN gen;

        // GFX
        Animation idleAnimation;
        AnimationPlayer sprite;

        // SFX
        private SoundEffect throwSound;
        private SoundEffect killSound;
       
        // Collision 
        Rectangle localBounds;
        /// <summary>
        /// Sign of the knife's horizontal travel, also used to flip its sprite.
        /// </summary>
        int dir;

        // Methods
        public Vector2 Origin
        {
            // Bottom-center of the frame, which BoundingRectangle measures from.
            get { return new Vector2(idleAnimation.FrameWidth / 2f, idleAnimation.FrameHeight); }
        }

        public AnimationPlayer Sprite
        {
            get { return sprite; }
        }
        public Rectangle BoundingRectangle
        {
            get
            {
                // The frame is offset by Origin and then by localBounds. For position (100, 200),
                // a 40x40 frame and localBounds (18, 36, 4, 4), this gives (98, 196, 4, 4).
                int left = (int)Math.Round(position.X - Origin.X) + localBounds.X;
                int top = (int)Math.Round(position.Y - Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }//getter
        }//BoundingRectangle

        public Projectile(Vector2 iniSpeed, Level level, Vector2 position, EnemyType type)
        {
            this.level = level;
            this.speed = iniSpeed;
            this.position = position;
            this.initialPosition = position;
            this.timer = 0;
            this.typeParent = type;
            this.lifetime = LIFETIME;
            // Loaded but not flying until SetAlive is called.
            this.Alive = false;
            LoadContent();
        }//constructor

        public void SetDead()
        {
            this.Alive = false;
        }

        /// <summary>
        /// This resets the time, lifetime and Robot climb and sets the launch point, which the
        /// Skeleton arc is computed from.
        /// </summary>
        public void SetAlive(Vector2 pos, Vector2 iniSpeed, int dir)
        {
            this.speed = iniSpeed;
            this.position = pos;
            this.initialPosition = pos;
            this.timer = 0;
            this.burnIncrement = 0;
            this.lifetime = LIFETIME;
            this.Alive = true;
            this.dir = dir;
            if (typeParent == EnemyType.Skeleton)
            {
				gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.BONES_RUN);
                // The generator starts at the hit box center, and Update then moves it to position
                // on every frame.
                gen.Ark_GenSetCoordXY(BoundingRectangle.Center.X, BoundingRectangle.Center.Y);
            }
            else if (typeParent == EnemyType.Robot)
            {
				gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.MISSILE_RUN);
                gen.Ark_GenSetCoordXY(BoundingRectangle.Center.X, BoundingRectangle.Center.Y);
            }
            else
            {
                // Only the knife has a throw sound loaded, so only it plays one here.
                this.throwSound.Play(0.3f, 0, 0);
            }
            this.sprite.PlayAnimation(idleAnimation);
        }//SetAlive

        public void LoadContent()
        {
            int width, left, height, top;
            if (typeParent == EnemyType.Skeleton)
            {
                idleAnimation = new Animation(level.Content.Load<Texture2D>("Sprites/Bone"), 0.1f, true, 1);
                // Bone and missile hit boxes are a tenth of the frame, centered horizontally on
                // the bottom edge; for a 40x40 frame this gives width 4, left 18, height 4, top
                // 36.
                width = (int)(idleAnimation.FrameWidth * 0.1);
                left = (idleAnimation.FrameWidth - width) / 2;
                height = (int)(idleAnimation.FrameHeight * 0.1);
                top = idleAnimation.FrameHeight - height;
            }
            else if (typeParent == EnemyType.Robot)
            {
                idleAnimation = new Animation(level.Content.Load<Texture2D>("Sprites/Missile"), 0.1f, true, 4);
                width = (int)(idleAnimation.FrameWidth * 0.1);
                left = (idleAnimation.FrameWidth - width) / 2;
                height = (int)(idleAnimation.FrameHeight * 0.1);
                top = idleAnimation.FrameHeight - height;
            }
            else
            {
                idleAnimation = new Animation(level.Content.Load<Texture2D>("Sprites/Collectibles/Knife/Run"), 0.06f, true, 8);
                width = idleAnimation.FrameWidth;
                left = (idleAnimation.FrameWidth - width) / 2;
                height = idleAnimation.FrameHeight;
                // top equals the full frame height, so with Origin at the frame's base the box
                // starts at position.Y and reaches down one frame height.
                top = idleAnimation.FrameHeight;

                // These sounds load only for the knife; SetAlive and PlayDeath play them.
                throwSound = level.Content.Load<SoundEffect>("Sounds/stalag");
                killSound = level.Content.Load<SoundEffect>("Sounds/NoNoNo");
            }
         
            this.sprite.PlayAnimation(idleAnimation);

            this.localBounds = new Rectangle(left, top, width, height);
        }//LoadContent

        public void KillGens()
        {
            if (gen != null)
            {
              
                // Stops the trailing generator. A missile then gets a death burst at its current
                // position, which replaces the trail in gen.
                gen.Ark_GenKill();
                if (typeParent == EnemyType.Robot)
                {
                    gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.MISSILE_DEATH);
                    gen.Ark_GenSetCoordXY(position.X, position.Y);
                }

            }
        }
        public void Update(GameTime gameTime)
        {
            if (Alive)
            {
                timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (typeParent == EnemyType.Skeleton)
                {
                    // Closed-form motion y = y0 + vy t + (g/2) t². With vy = -200 and t = 0.5, the
                    // bone is about 49.9 pixels above launch (-100 + 50.1), near the top of its
                    // arc at t ≈ 200/400.81.
                    position.X = speed.X * timer + initialPosition.X;
                    position.Y = (gravity / (2.0f)) * timer * timer + speed.Y * timer + initialPosition.Y;
                    gen.Ark_GenSetCoordXY(position.X, position.Y);
                }
                else if (typeParent == EnemyType.Robot)
                {
                    lifetime--;
                    GuidedMissile(gameTime);
                    gen.Ark_GenSetCoordXY(position.X, position.Y);
                }
                else
                {
                    // The knife moves a fixed 7 pixels per update regardless of frame time.
                    position.X += 7 * dir;
                }
            }


        }//Update

        public void PlayDeath()
        {

            // Plays the knife's kill sound loaded in LoadContent.
            gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.KNIFE_DEATH);
            gen.Ark_GenSetCoordXY(position.X, position.Y);
            killSound.Play(0.3f, 0, 0);

        }//PlayDeath

        public void GuidedMissile(GameTime gameTime)
        {

            // Climb phase moves straight up by a fixed step per update; speed.Y is set only so the
            // velocity reads as upward.
            if (burnIncrement <= Stage1_Launch_Height_Reached)
            {
                position.Y -= Stage_1_Regular_Engine_Burn_Increment;
                speed.Y = -MAX_MISSILE_SPEED;
                burnIncrement += Stage_1_Regular_Engine_Burn_Increment;
            }
            else
            {
                float theta;
                // atan of |dy|/|dx| gives an angle from 0 to π/2, and the branches below move it
                // into the right quadrant with screen Y growing downward. When dx is zero the
                // float division gives infinity and the angle is π/2.
                theta = (float)Math.Atan(Math.Abs(level.Player.BoundingRectangle.Center.Y - position.Y) / Math.Abs(level.Player.BoundingRectangle.Center.X - position.X));

                // Below-right keeps theta, below-left uses π − theta, above-left π + theta, and
                // above-right −theta. Example: a player 30 right and 30 above gives atan(1) = π/4,
                // then −π/4, so speed is about (70.7, −70.7).
                if (level.Player.BoundingRectangle.Center.Y - position.Y > 0)
                {
                    if (level.Player.BoundingRectangle.Center.X - position.X < 0)
                    {
                        theta = (float)Math.PI - theta;
                    }
                }
                else
                {
                    if (level.Player.BoundingRectangle.Center.X - position.X < 0)
                    {
                        theta = (float)Math.PI + theta;
                    }
                    else
                    {
                        theta = -1 * theta;
                    }
                }

                // Speed always has magnitude 100, and its direction snaps straight at the player
                // on each update rather than turning gradually.
                speed.X = (float)Math.Cos(theta) * MAX_MISSILE_SPEED;
                speed.Y = (float)Math.Sin(theta) * MAX_MISSILE_SPEED;

                // Unlike the climb, homing movement scales with elapsed time.
                this.position.X = this.position.X + speed.X * (float)(gameTime.ElapsedGameTime.TotalSeconds);
                this.position.Y = this.position.Y + speed.Y * (float)(gameTime.ElapsedGameTime.TotalSeconds);

            }
        }//GuidedMissile

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (Alive)
            {
              
                SpriteEffects effects = SpriteEffects.None;
                // Only the player's knife is mirrored, when it flies left.
                if (dir < 0 && this.typeParent == EnemyType.Player)
                {
                    effects = SpriteEffects.FlipHorizontally;
                }
                
                float rotation;
                if (typeParent == EnemyType.Skeleton)
                {
                    // The bone spins at 6 radians per second of flight.
                    rotation =  timer * 6f;
                }
                else
                {
                    // Missile and knife point along their velocity.
                    rotation = (float)Math.Atan2(speed.Y, speed.X);
                }

                // During the climb the missile is drawn pointing straight up, overriding the
                // velocity angle.
                if (typeParent == EnemyType.Robot && burnIncrement <= Stage1_Launch_Height_Reached)
                {
                   rotation = MathHelper.PiOver2 * -1f;
                }
                // Drawn around the frame center, while BoundingRectangle measures from the
                // bottom-center Origin.
                sprite.Draw(gameTime, spriteBatch, position, effects, rotation, new Vector2(sprite.Animation.FrameWidth / 2.0f, sprite.Animation.FrameHeight / 2.0f));
            }
        }//draw
    }//Projectile
}//namespace
