/*
 * Player character for a tile-based platformer. Each Update reads gamepad and keyboard input into
 * movement, jump and throw intents, applies gravity, drag and a timed jump curve to the velocity,
 * resolves overlaps against the level's tiles, and then clears the intents for the next frame.
 * Collision handling reads and changes level tile state: it drops stalactites and breakable tiles,
 * and it kills the player on lethal or falling tiles. It also keeps the previous frame's bottom
 * edge, so a landing can be told apart from a side hit. The player owns a fixed pool of five
 * projectiles, which it updates and draws, and picks animations and sprite flipping from its state
 * and velocity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using SimpleSeriesPlateformer.LowLevel;
namespace SimpleSeriesPlateformer
{
    class Player
    {
        #region Variables

        // Animations
        Animation idleAnimation;
        Animation runAnimation;
        Animation jumpAnimation;
        Animation introAnimation;
        Animation celebrateAnimation;
        Animation dieAnimation;

        /// <summary>
        /// Kept between frames: Draw changes it only when horizontal velocity is non-zero, so a
        /// player who stops keeps the last flip.
        /// </summary>
        SpriteEffects flip = SpriteEffects.None;

        AnimationPlayer sprite;

        // Son du MEG
        SoundEffect killedSound;
        SoundEffect jumpSound;
        SoundEffect fallSound;

        public Level Level
        {
            get { return level; }
        }
        Level level;

        public int NbLives
        {
            get { return nbLives; }
            set { nbLives = value; }
        }
        /// <summary>
        /// OnKilled decrements both this count and Level.NbLives, once per death.
        /// </summary>
        int nbLives;

        public bool IsAlive
        {
            get { return isAlive; }
        }
        bool isAlive;

        #region Physics State

        /// <summary>
        /// Position dans le monde
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        Vector2 position;

        /// <summary>
        /// Bottom edge of the bounding rectangle at the end of the previous HandleCollisions. A
        /// previous bottom at or above a tile's top means the player came from above, which counts
        /// as a landing.
        /// </summary>
        float previousBottom;

        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        Vector2 velocity;

        /// <summary>
        /// X state from the previous frame, so a throw fires only on the frame the button or key
        /// goes down, not while it is held.
        /// </summary>
        private bool wasXPressed;

        #endregion

        public bool IsOnGround
        {
            get { return isOnGround; }
        }
        bool isOnGround;

        /// <summary>
        /// Set by the second collision pass when the player stands on a moving tile; that pass also
        /// sets isOnGround whenever it sets this.
        /// </summary>
        public bool IsOnMovable
        {
            get { return isOnMovable; }
        }
        bool isOnMovable;

        /// <summary>
        /// Horizontal intent in the range -1 to 1. GetInput sets it and Update resets it to zero
        /// after physics, so it affects one step only.
        /// </summary>
        float movement;

        #region Jump

        bool isJumping;
        bool wasJumping;
        /// <summary>
        /// Seconds into the current jump, where zero means no jump is in progress. DoJump grows it
        /// while jump is held and resets it at the apex or on release.
        /// </summary>
        float jumpTime;


        /// <summary>
        /// With a 1/60 s step on the ground, full input adds about 233 per frame and drag keeps
        /// 0.58 of the result, so speed settles near 322 units per second, well under MaxMoveSpeed.
        /// </summary>
        const float MoveAcceleration = 14000.0f;
        const float MaxMoveSpeed = 2000.0f;
        const float GroundDragFactor = 0.58f;
        const float AirDragFactor = 0.65f;

        /// <summary>
        /// MaxFallSpeed caps only the gravity step. DoJump runs afterwards and may replace vertical
        /// velocity, so upward speed during a jump can approach 4000.
        /// </summary>
        const float MaxJumpTime = 0.35f;
        const float JumpLaunchVelocity = -4000.0f;
        const float GravityAcceleration = 3500.0f;
        const float MaxFallSpeed = 600.0f;
        const float JumpControlPower = 0.14f;

        // constantes de réglage du contrôle du stick

        const float MoveStickScale = 1.0f;
        const Buttons JumpButton = Buttons.A;

        #endregion

        public float PlayerDir
        {
            get { return playerDir; }
        }
        /// <summary>
        /// Velocity.X divided by 500 while running on the ground, and zero while standing on the
        /// ground. It is left unchanged in the air.
        /// </summary>
        float playerDir;

        private Rectangle localBounds;

        /// <summary>
        /// Gets a rectangle which bounds this object in world space.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                // localBounds is measured from the sprite's top-left, which is found by
                // subtracting the sprite origin from Position. Rounding keeps the rectangle on
                // whole pixels.
                int left = (int)Math.Round(Position.X - sprite.Origin.X) + localBounds.X;
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }
        }

        #endregion


        //test list projetiles
        public List<Projectile> proj = new List<Projectile>();

        public Player(Level level, Vector2 position)
        {
            this.level = level;


            // LoadContent must precede Reset, which plays idleAnimation. The five projectiles form
            // a fixed pool that ThrowProjectile reuses.
            LoadContent();
            for (int i = 0; i < 5; ++i)
            {
                proj.Add(new Projectile(Vector2.Zero, level, Vector2.Zero, EnemyType.Player));
            }

            Reset(position);
        }

        public void LoadContent()
        {
            // Load animated textures.
            idleAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/Idle"), 0.1f, true, 10);
            runAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/Run"), 0.1f, true, 8);
            jumpAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/Jump"), 0.2f, false, 2);
            introAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/Intro"), 0.06f, false, 32);
            celebrateAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/Celebrate"), 0.05f, false);
            dieAnimation = new Animation(Level.Content.Load<Texture2D>("Sprites/Player/Die"), 0.05f, false);

            // Calculate bounds within texture size.            
            int width = (int)(idleAnimation.FrameWidth * 0.4);
            // The collision box is 0.4 of the idle frame's width, centred, and 0.45 of its height,
            // aligned to the frame bottom. For a 64 by 64 frame that gives width 25, left 19,
            // height 28 and top 36.
            int left = (idleAnimation.FrameWidth - width) / 2;
            int height = (int)(idleAnimation.FrameHeight * 0.45);
            int top = idleAnimation.FrameHeight - height;
            localBounds = new Rectangle(left, top, width, height);

            // Load sound effects.
            killedSound = Level.Content.Load<SoundEffect>("Sounds/PlayerKilled");
            jumpSound = Level.Content.Load<SoundEffect>("Sounds/PlayerJump");
            fallSound = Level.Content.Load<SoundEffect>("Sounds/PlayerFall");
        }

        /// <summary>
        /// Resets the player to life.
        /// </summary>
        /// <param name="position">The position to come to life at.</param>
        public void Reset(Vector2 position)
        {
            // Only position, velocity, the alive flag and the animation are reset; jump state,
            // flip and lives keep their values.
            Position = position;
            Velocity = Vector2.Zero;
            isAlive = true;
            sprite.PlayAnimation(idleAnimation);
        }

        public void PlayIntro()
        {
            sprite.PlayAnimation(introAnimation);
        }

        public void PlayIdle()
        {
            sprite.PlayAnimation(idleAnimation);
        }


        public void Update(GameTime gameTime, PlayerIndex idx)
        {
            // Order matters: input sets this frame's intents, physics and collisions consume them,
            // and only then are the intents cleared at the end.
            GetInput(idx);

            ApplyPhysics(gameTime);

            foreach (var projectile in proj)
            {
                projectile.Update(gameTime);
            }
            if (IsAlive && IsOnGround)
            {
                // Running versus idle is decided only on the ground, so the jump animation started
                // by DoJump stays while airborne. A horizontal speed of 0.02 or less counts as
                // standing.
                if (Math.Abs(Velocity.X) - 0.02f > 0)
                {
                    sprite.PlayAnimation(runAnimation);
                    playerDir = Velocity.X / 500;
                }
                else
                {
                    playerDir = 0;
                    sprite.PlayAnimation(idleAnimation);
                }
            }

            // Clear input.
            movement = 0.0f;
            isJumping = false;
        }

        private void GetInput(PlayerIndex idx)
        {
            GamePadState gamePadState = GamePad.GetState(idx);
            KeyboardState keyboardState = Keyboard.GetState();
            bool xPressed = gamePadState.Buttons.X == ButtonState.Pressed || keyboardState.IsKeyDown(Keys.X);

            // Calculate the player velocity.
            movement = gamePadState.ThumbSticks.Left.X * MoveStickScale;
            // Stick deflection under 0.5 is ignored. A held direction key or D-pad button then
            // overrides the stick with a full -1 or 1, and left wins when both are held.
            if (Math.Abs(movement) < 0.5f)
            {
                movement = 0.0f;
            }

            if (gamePadState.IsButtonDown(Buttons.DPadLeft) || keyboardState.IsKeyDown(Keys.Left) || keyboardState.IsKeyDown(Keys.A))
            {
                movement = -1.0f;
            }
            else if (gamePadState.IsButtonDown(Buttons.DPadRight) || keyboardState.IsKeyDown(Keys.Right) || keyboardState.IsKeyDown(Keys.D))
            {
                movement = 1.0f;
            }

            // Edge detection against the previous frame's X state.
            if (!wasXPressed)
            {
                if (xPressed)
                {
                    ThrowProjectile();
                }
            }

            // Check if the player wants to jump.
            isJumping =
                gamePadState.IsButtonDown(JumpButton) ||
                keyboardState.IsKeyDown(Keys.Space) || keyboardState.IsKeyDown(Keys.Up) || keyboardState.IsKeyDown(Keys.W);

            // Stored last so the next frame compares against this frame's state.
            wasXPressed = xPressed;
        }

        public void ThrowProjectile()
        {
            // Takes the first inactive projectile in the pool. Nothing is thrown when all five are
            // active, when no knives remain, or when horizontal velocity is zero.
            for (int i = 0; i < 5; ++i)
            {
                if (!proj[i].Alive && level.NbKnives > 0 && Velocity.X != 0)
                {
                    level.NbKnives -= 1;
                    // Direction is 1 when moving right and -1 otherwise; zero velocity cannot
                    // reach here because of the check above.
                    int p = -1;
                    {
                        if (Velocity.X > 0)
                            p = 1;
                    }
                    // The projectile spawns half a frame height above Position.
                    proj[i].SetAlive(new Vector2(position.X, position.Y - sprite.Animation.FrameHeight / 2f), Vector2.Zero, p);
                    break;
                }
            }
        }
        public void ApplyPhysics(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector2 previousPosition = Position;

            // Base velocity is a combination of horizontal movement control and
            // acceleration downward due to gravity.
            velocity.X += movement * MoveAcceleration * elapsed;
            // Gravity is added and clamped before DoJump, which may overwrite the vertical
            // velocity entirely.
            velocity.Y = MathHelper.Clamp(velocity.Y + GravityAcceleration * elapsed, -MaxFallSpeed, MaxFallSpeed);

            velocity.Y = DoJump(velocity.Y, gameTime);

            // Apply pseudo-drag horizontally.
            if (IsOnGround)
                velocity.X *= GroundDragFactor;
            else
                velocity.X *= AirDragFactor;
            // Prevent the player from running faster than his top speed.            
            velocity.X = MathHelper.Clamp(velocity.X, -MaxMoveSpeed, MaxMoveSpeed);

            // Apply velocity.
            Position += velocity * elapsed;
            // Rounding to whole pixels lets the equality checks below detect an axis that
            // collision stopped. On that axis velocity is zeroed, so speed does not build up
            // against a wall or floor.
            Position = new Vector2((float)Math.Round(Position.X), (float)Math.Round(Position.Y));

            // If the player is now colliding with the level, separate them.
            HandleCollisions();

            // If the collision stopped us from moving, reset the velocity to zero.
            if (Position.X == previousPosition.X)
                velocity.X = 0;

            if (Position.Y == previousPosition.Y)
                velocity.Y = 0;
        }

        /// <summary>
        /// Returns the new vertical velocity. A jump starts only on a fresh press while on the
        /// ground, or continues while jumpTime is positive, so holding longer gives a higher jump,
        /// up to MaxJumpTime.
        /// </summary>
        private float DoJump(float velocityY, GameTime gameTime)
        {
            // If the player wants to jump
            if (isJumping)
            {
                // Begin or continue a jump
                if ((!wasJumping && IsOnGround) || jumpTime > 0.0f)
                {
                    // jumpTime is zero only on the first frame of a jump, so the sound plays once,
                    // at volume 0.2.
                    if (jumpTime == 0.0f)
                        jumpSound.Play(0.2f, 0.0f, 0.0f);

                    // Example: after one 1/60 s frame, jumpTime / MaxJumpTime is about 0.048 and
                    // its 0.14th power is about 0.65, so velocity is about -4000 × 0.35 = -1390.
                    // It shrinks toward 0 as jumpTime reaches 0.35.
                    jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    sprite.PlayAnimation(jumpAnimation);
                }

                // If we are in the time - set the velocity
                if (0.0f < jumpTime && jumpTime <= MaxJumpTime)
                {
                    // Fully override the vertical velocity with a power curve that gives players more control over the top of the jump
                    velocityY = JumpLaunchVelocity * (1.0f - (float)Math.Pow(jumpTime / MaxJumpTime, JumpControlPower));
                }
                else
                {
                    // Reached the apex of the jump
                    jumpTime = 0.0f;
                }
            }
            else
            {
                // Continues not jumping or cancels a jump in progress
                jumpTime = 0.0f;
            }
            // Remembered so that holding the button cannot start a second jump after landing; the
            // player must release and press again.
            wasJumping = isJumping;

            return velocityY;
        }
        /// <summary>
        /// Règle la chute d'une stalactite
        /// </summary>
        /// <param name="x">coord en x de la tuile</param>
        /// <param name="y">coord en y de la tuile</param>
        private void CheckStalactite(int x, int y)
        {
            // Scans upward from the row above y while tiles are passable and not stalactites. If
            // the scan stops on a stalactite that is not already dropping, that stalactite is
            // dropped.
            int i = y - 1;

            while (level.GetTiles(x, i).Collision == TileCollision.Passable && level.GetTiles(x, i).type != TileType.Stalactite && i >= 0)
            {
                i--;
            }

            if (level.GetTiles(x, i).type == TileType.Stalactite)
            {
                if (!level.GetTiles(x, i).Dropping)
                {
                    level.DropDownTile(x, i, true);
                }

            }
        }

        private void CheckStalactiteCollision(int x)
        {
            // Tests Position against the current position of every stalactite in column x, which
            // moves while it falls. A Position strictly inside that tile-sized box kills the
            // player.
            for (int y = 0; y < level.Height; y++)
            {
                if (level.GetTiles(x, y).type == TileType.Stalactite && isAlive == true)
                {
                    if (level.Player.Position.X > level.GetTiles(x, y).CurrentPos.X)
                    {
                        if (level.Player.Position.X < level.GetTiles(x, y).CurrentPos.X + Tile.Width)
                        {
                            if (level.Player.Position.Y > level.GetTiles(x, y).CurrentPos.Y)
                            {
                                if (level.Player.Position.Y < level.GetTiles(x, y).CurrentPos.Y + Tile.Height)
                                    OnKilled(false);
                            }
                        }
                    }
                }
            }
        }

        public void StopAnim()
        {
            sprite.StopAnimation();
        }

        private void HandleCollisions()
        {
            // Get the player's bounding rectangle and find neighboring tiles.
            Rectangle bounds = BoundingRectangle;
            // Tile range covered by the box. For a tile width of 40 and a box from 70 to 95,
            // leftTile is 1 and rightTile is ceil(2.375) - 1 = 2; subtracting 1 keeps an edge
            // lying exactly on a border out of the next tile.
            int leftTile = (int)Math.Floor((float)bounds.Left / Tile.Width);
            int rightTile = (int)Math.Ceiling(((float)bounds.Right / Tile.Width)) - 1;
            int topTile = (int)Math.Floor((float)bounds.Top / Tile.Height);
            int bottomTile = (int)Math.Ceiling(((float)bounds.Bottom / Tile.Height)) - 1;

            // On reset toujours le isOnGround du joueur
            isOnGround = false;

            // Stalactite checks start from the player's bottom row, so a stalactite anywhere up
            // the open column above the player is triggered.
            for (int x = leftTile; x <= rightTile; ++x)
            {
                // if there is a falling stalactite -> reset it
                CheckStalactite(x, bottomTile);

                // if player is in a stalactite tile -> kill him
                CheckStalactiteCollision(x);
            }
            // For each potentially colliding tile,
            for (int y = topTile; y <= bottomTile; ++y)
            {
                for (int x = leftTile; x <= rightTile; ++x)
                {
                    // If the collision rule has changed -> on ne check pas la collision -> on passe à la prochaine tuile
                    if (this.Level.GetTiles(x, y).type == TileType.Movable)
                    {
                        // Movable tiles are resolved only by the second pass. Falling breakables
                        // and stalactites, disappearing tiles with alpha at or below 100, and
                        // phantom tiles that are off are treated as non-solid here.
                        continue;
                    }
                    if (this.Level.GetTiles(x, y).type == TileType.Breakable && this.Level.GetTiles(x, y).Dropping)
                    {
                        continue;
                    }
                    if (this.Level.GetTiles(x, y).type == TileType.Stalactite && this.Level.GetTiles(x, y).Dropping)
                    {
                        continue;
                    }
                    if (this.Level.GetTiles(x, y).type == TileType.Disappearing && this.Level.GetTiles(x, y).Alpha <= 100)
                    {
                        continue;
                    }
                    if (this.Level.GetTiles(x, y).type == TileType.Phantom && !this.Level.GetTiles(x, y).On)
                    {
                        continue;
                    }


                    TileCollision collision = this.Level.GetCollision(x, y);
                    if (collision != TileCollision.Passable)
                    {
                        // Determine collision depth (with direction) and magnitude.
                        Rectangle tileBounds = this.Level.GetBounds(x, y);
                        // depth is signed, so adding it to Position pushes the player out of the
                        // tile.
                        Vector2 depth = bounds.GetIntersectionDepth(tileBounds);
                        if (depth != Vector2.Zero)
                        {
                            float absDepthX = Math.Abs(depth.X);
                            float absDepthY = Math.Abs(depth.Y);

                            // Resolve the collision along the shallow axis.
                            if (absDepthY < absDepthX || collision == TileCollision.Platform)
                            {
                                // This branch handles the vertical axis, chosen when the overlap
                                // is shallower vertically and always for platforms. A previous
                                // bottom at or above the tile top marks a landing.
                                if (previousBottom <= tileBounds.Top)
                                {
                                    isOnGround = true;
                                }
                                else if (this.Level.GetTiles(x, y).type == TileType.Stalactite && isAlive && level.Player.Position.X > x * Tile.Width && level.Player.Position.X < (x + 1) * Tile.Width && level.Player.Position.Y > y * Tile.Height && level.Player.Position.Y < (y + 1) * Tile.Height)
                                    OnKilled(false);
                                // On ne gère la collision que si le joueur n'est pas sur une plateforme mobile ou que la plateforme est solide
                                if (collision == TileCollision.Impassable || IsOnGround)
                                {
                                    // Platforms push the player only when grounded, so a jump from
                                    // below passes through them. bounds is refreshed so later
                                    // tiles in the loop test the corrected box.
                                    Position = new Vector2(Position.X, Position.Y + depth.Y);
                                    bounds = BoundingRectangle;
                                }
                            }
                            else if (collision == TileCollision.Impassable) // Ignore platforms.
                            {
                                // Sideways push happens only for impassable tiles; the refreshed
                                // bounds feed the remaining tiles.
                                Position = new Vector2(Position.X + depth.X, Position.Y);
                                bounds = BoundingRectangle;
                            }
                        }

                        // A lethal tile kills when Position.X lies inside its column, or when the
                        // player is beside it and the neighbouring tile on that side is passable.
                        // A Position.X exactly on a tile border matches none of these branches.
                        if (this.Level.GetTiles(x, y).type == TileType.Lethal && isAlive)
                        {
                            if (level.Player.Position.X > x * Tile.Width && level.Player.Position.X < (x + 1) * Tile.Width)
                            {
                                OnKilled(false);
                            }
                            else if (level.Player.Position.X < x * Tile.Width)
                            {
                                if (this.Level.GetTiles(x - 1, y).Collision == TileCollision.Passable)
                                    OnKilled(false);

                            }
                            else if (level.Player.Position.X > (x + 1) * Tile.Width)
                            {
                                if (this.Level.GetTiles(x + 1, y).Collision == TileCollision.Passable)
                                    OnKilled(false);
                            }
                        }

                    }
                    // Standing on a breakable tile in the bottom row marks it. The second pass
                    // drops it once the player is no longer over it.
                    if (y == bottomTile && IsOnGround && this.Level.GetTiles(x, y).type == TileType.Breakable)
                    {
                        this.Level.SetPlayerOnBreakable(x, y);
                    }
                }
            }

            // Second pass over moving tiles, reaching one tile beyond the box on each side. The
            // range is clamped to start at 1 before being widened, so the widened loop starts no
            // lower than row and column 0.
            isOnMovable = false;

            topTile = MathHelper.Clamp(topTile, 1, this.Level.Height - 1);
            bottomTile = MathHelper.Clamp(bottomTile, 1, this.Level.Height - 1);
            leftTile = MathHelper.Clamp(leftTile, 1, this.Level.Width - 1);
            rightTile = MathHelper.Clamp(rightTile, 1, this.Level.Width - 1);

            for (int y = topTile - 1; y <= bottomTile + 1; y++)
            {
                for (int x = leftTile - 1; x <= rightTile + 1; x++)
                {
                    if (this.Level.GetTiles(x, y).type == TileType.Stalactite || (y <= bottomTile + 1 && y >= topTile - 1 && x <= rightTile + 1 && x >= leftTile - 1))
                    {
                        // Si la tuile est mobile -> on gère la collision avec elle
                        if (this.Level.GetTiles(x, y).type == TileType.Movable || this.Level.GetTiles(x, y).type == TileType.Breakable || this.Level.GetTiles(x, y).type == TileType.Stalactite)
                        {
                            Rectangle tileBounds = this.Level.GetMovableBounds(x, y);
                            Vector2 depth = bounds.GetIntersectionDepth(tileBounds);

                            if (depth != Vector2.Zero)
                            {
                                float absDepthX = Math.Abs(depth.X);
                                float absDepthY = Math.Abs(depth.Y);

                                if (this.Level.GetTiles(x, y).type == TileType.Stalactite && isAlive && level.Player.Position.X > x * Tile.Width && level.Player.Position.X < (x + 1) * Tile.Width)
                                    OnKilled(false);
                                // Resolve the collision along the shallow axis.
                                if (previousBottom <= tileBounds.Top + 3)
                                {
                                    isOnMovable = true;
                                    isOnGround = true;
                                }
                                if (IsOnMovable)
                                {
                                    // The player is carried by the tile's Speed times Direction
                                    // each frame. When the player is dead, this subtraction
                                    // cancels the horizontal part, so only the vertical carry
                                    // applies.
                                    if (!this.IsAlive)
                                        this.position.X -= this.Level.GetTiles(x, y).Speed * this.Level.GetTiles(x, y).Direction.X;
                                    Position = new Vector2(Position.X + this.Level.GetTiles(x, y).Speed * this.Level.GetTiles(x, y).Direction.X,
                                    Position.Y + depth.Y + this.Level.GetTiles(x, y).Speed * this.Level.GetTiles(x, y).Direction.Y);
                                    bounds = BoundingRectangle;
                                }

                            }
                        }
                        // Si la tuile est cassable on détecte si c'est la première fois que le joueur marche dessus
                        if (this.Level.GetTiles(x, y).type == TileType.Breakable && !this.Level.GetTiles(x, y).Dropping && this.Level.GetTiles(x, y).PlayerOnBreakable && (x < leftTile || x > rightTile || y != bottomTile))
                        {
                            this.Level.DropDownTile(x, y, false);
                        }
                    }

                }
            }
            // Stored for the next frame's landing tests.
            previousBottom = bounds.Bottom;
        }

        public void OnKilled(bool killedByBomb)
        {
            // This guard makes a death count once; later hits do nothing until Reset sets isAlive
            // again.
            if (isAlive)
            {
                nbLives--;
                Level.NbLives -= 1;
                isAlive = false;
                // A bomb death skips the particles, the death animation and the sound.
                if (killedByBomb)
                    return;

                LowLevel.CLASS_GEN gen = LowLevel.CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.PLAYER_DEATH);
                // The effect is placed 20 units above the collision box centre.
                gen.Ark_GenSetCoordXY(BoundingRectangle.Center.X, BoundingRectangle.Center.Y - 20);

                sprite.PlayAnimation(dieAnimation);
                fallSound.Play();
            }
        }

        public void OnReachedExit()
        {
            // Unlike OnKilled, this has no guard, so every call starts another particle generator.
            LowLevel.CLASS_GEN gen = LowLevel.CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.PLAYER_WIN);
            gen.Ark_GenSetCoordXY(BoundingRectangle.Center.X, BoundingRectangle.Center.Y - 20);

            sprite.PlayAnimation(celebrateAnimation);
        }

        /// <summary>
        /// Draws the animated player.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {

            foreach (var projectile in proj)
            {
                projectile.Draw(gameTime, spriteBatch);
            }


            if (Velocity.X > 0)
            {
                flip = SpriteEffects.FlipHorizontally;
            }
            else if (Velocity.X < 0)
            {
                flip = SpriteEffects.None;
            }
            //Utilisé dans le menu principal 

            if (sprite.Animation == introAnimation)
            {
                // During the intro, flip depends on which half of the level the player stands in,
                // overriding the velocity rule above.
                if (Position.X > level.Width * Tile.Width / 2f)
                    flip = SpriteEffects.None;
                else
                    flip = SpriteEffects.FlipHorizontally;
            }

            sprite.Draw(gameTime, spriteBatch, Position, flip);
        }


    }
}
