/*
 * Enemy drives one level enemy whose behaviour depends on its EnemyType: the constructors store
 * the spawn point and call LoadContent, which loads animations and sounds, sizes the hitbox and,
 * for some types, starts particle generators or fills a projectile pool. Each frame Update
 * advances the projectiles and then branches by type: Crab, Skeleton and Robot patrol and turn at
 * walls or edges, Skeleton and Robot also throw projectiles, Snake chases a nearby player, Rock
 * falls under physics and bats drift toward random targets. ApplyPhysics moves by velocity and
 * calls HandleCollisions, which pushes the enemy out of tiles and keeps previousBottom for the
 * next call. Draw picks the animation and flip from the state Update leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SimpleSeriesPlateformer.LowLevel;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace SimpleSeriesPlateformer
{
    class Enemy
    {
        /// <summary>
        /// Exposes the same list ThrowProjectile fills and that Update and Draw walk every frame.
        /// </summary>
        public List<Projectile> Projectiles
        {
            get { return proj; }
        }

        private const float idleWait = 0.5f;
        /// <summary>
        /// Half the side of the square around initialPosition from which RandomPosition picks bat
        /// targets.
        /// </summary>
        private const int batRange = 300;
        /// <summary>
        /// Seconds a walking enemy pauses at a wall or edge before Update flips its direction.
        /// </summary>
        private const float MaxWaitTime = 0.5f;
        /// <summary>
        /// Snake wakes and chases only when the straight-line distance to the player is below this.
        /// </summary>
        private const float SnakeDetectionRadius = 260.0f;

        Vector2 initialPosition;

        CLASS_GEN gen;

        private int t;

        /// <summary>
        /// Current bat destination, replaced when reached within 4 units or when currentTimer runs
        /// out.
        /// </summary>
        private Vector2 chosenPos;

        /// <summary>
        /// Value currentTimer is reset to: the bat retarget interval (1 s) or the Skeleton/Robot
        /// throw interval (2 s).
        /// </summary>
        private float timerChangePos = 1.0f;

        /// <summary>
        /// Counts down by elapsed seconds each Update and can go negative until it is reset.
        /// </summary>
        private float currentTimer;

        /// <summary>
        /// Fixed pool of reusable projectiles, filled with five entries for Skeleton and Robot and
        /// left empty for other types.
        /// </summary>
        private List<Projectile> proj = new List<Projectile>();

        private FaceDirection direction = FaceDirection.Right;

        public bool IsOnGround
        {
            get { return isOnGround; }
        }
        bool isOnGround;

        public bool IsOnMovable
        {
            get { return isOnMovable; }
        }
        bool isOnMovable;
        /// <summary>
        /// Bottom edge of the hitbox after the last HandleCollisions call, used to tell landing
        /// from top from side contact.
        /// </summary>
        private float previousBottom;

        public EnemyType Type
        {
            get { return type; }
        }
        EnemyType type;

        public Level Level
        {
            get { return level; }
        }
        Level level;

        #region performance
        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        Vector2 velocity;
        const float MoveAcceleration = 6000.0f;
        const float MaxMoveSpeed = 2000.0f;
        const float GroundDragFactor = 0.58f;
        const float AirDragFactor = 0.65f;
        const float MaxJumpTime = 0.35f;
        const float JumpLaunchVelocity = -4000.0f;
        const float GravityAcceleration = 3500.0f;
        const float MaxFallSpeed = 600.0f;
        const float JumpControlPower = 0.14f;
        #endregion

        /// <summary>
        /// Every enemy seeds this with the same value, so the first facing draw in LoadContent
        /// comes out the same for all enemies.
        /// </summary>
        Random random = new Random(2105);

        private float MoveSpeed = 196.0f;

        public Vector2 Position
        {
            get { return position; }
        }
        Vector2 position;

        /// <summary>
        /// World hitbox: the position minus the sprite origin, shifted by the local offset from
        /// LoadContent. Each coordinate is rounded, so it moves in whole units.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                int left = (int)Math.Round(Position.X - sprite.Origin.X) + localBounds.X;
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }
        }
        Rectangle localBounds;

        /// <summary>
        /// Created only by the four-argument constructor. It is used for bat targets and projectile
        /// velocities.
        /// </summary>
        Random rnd;

        // Animations
        private Animation runAnimation;
        private Animation idleAnimation;
        private Animation dieAnimation;
        public AnimationPlayer Sprite
        {
            get { return sprite; }
        }
        AnimationPlayer sprite;

        /// <summary>
        /// Seconds left in the pause at a wall or edge; while it is above zero the walker neither
        /// moves nor falls.
        /// </summary>
        private float waitTime;

        /// <summary>
        /// Set by Update for Snake and Rock and read by Draw to choose between the idle and run
        /// animations.
        /// </summary>
        private bool IsChasing;
        public bool IsAlive;

        SoundEffect robotSound;
        private bool RobotSoundPlaying;
        private SoundEffectInstance robotSoundInstance;

        /// <summary>
        /// Always makes a Crab and leaves rnd unset.
        /// </summary>
        public Enemy(Level level, Vector2 position, string spriteSet)
        {
            this.level = level;
            this.position = position;
            this.initialPosition = position;
            this.type = EnemyType.Crab;
            this.IsChasing = false;


            LoadContent(spriteSet);
        }

        public Enemy(Level level, Vector2 position, string spriteSet, EnemyType type)
        {
            this.level = level;
            this.position = position;
            this.initialPosition = position;
            this.type = type;
            this.IsChasing = false;


            // The seed is the product of the truncated spawn coordinates, so enemies spawned at
            // the same point get the same sequence. The seed is 0 if either coordinate is below 1.
            rnd = new Random(((int)initialPosition.X) * ((int)initialPosition.Y));
            LoadContent(spriteSet);
        }

        /// <summary>
        /// Only position and facing are reset; IsAlive, velocity and timers keep their current
        /// values.
        /// </summary>
        public void Respawn()
        {
            position = initialPosition;
            direction = (FaceDirection)((random.Next(2) % 2 == 0) ? -1 : 1);
        }

        /// <summary>
        /// The death particle burst is placed at the hitbox centre rather than at Position.
        /// </summary>
        public void Kill()
        {
            IsAlive = false;
            CLASS_GEN gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.ENEMY_DEATH);
            gen.Ark_GenSetCoordXY(BoundingRectangle.Center.X, BoundingRectangle.Center.Y);
            killSound.Play();
        }
        SoundEffect killSound;
        public void LoadContent(string spriteSet)
        {
            direction = (FaceDirection)((random.Next(2) % 2 == 0) ? -1 : 1);
            IsAlive = true;
            // The sprite set name becomes a folder prefix, so "X" loads "Sprites/X/Run" and
            // "Sprites/X/Idle".
            spriteSet = "Sprites/" + spriteSet + "/";

            killSound = level.Content.Load<SoundEffect>("Sounds/bomb_get");

            Animation currentAnimation;

            // Picks the animations per type. Trap loads only an Idle strip, and Rock has no case,
            // so it gets the default Run and Idle.
            switch (type)
            {
                case EnemyType.Trap:
                    idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), 0.1f, true, 24);
                    currentAnimation = idleAnimation;
                    gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.FLAMES_RUN);
                    gen.Ark_GenSetCoordXY(position.X, position.Y - idleAnimation.FrameHeight / 4.0f);
                    break;
                case EnemyType.BatLow:
                case EnemyType.BatHigh:
                    runAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Run"), 0.1f, true);
                    idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), 0.07f, true);
                    currentAnimation = idleAnimation;
                    timerChangePos = 1.0f;
                    break;
                case EnemyType.Robot:
                    runAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Run"), 0.1f, true);
                    idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), 2.0f, true);
                    currentAnimation = runAnimation;
                    robotSound = Level.Content.Load<SoundEffect>("Sounds/robot");
                    RobotSoundPlaying = false;
                    MoveSpeed = 98.0f;
                    timerChangePos = 2.0f;
                    // Each throwing type gets five idle projectiles at the origin; ThrowProjectile
                    // revives one at a time.
                    for (int i = 0; i < 5; i++)
                    {
                        proj.Add(new Projectile(Vector2.Zero, this.level, Vector2.Zero, type));
                    }
                    break;
                case EnemyType.Skeleton:
                    runAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Run"), 0.1f, true);
                    idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), 2.0f, true);
                    currentAnimation = runAnimation;
                    MoveSpeed = 98.0f;
                    timerChangePos = 2.0f;
                    for (int i = 0; i < 5; i++)
                    {
                        proj.Add(new Projectile(Vector2.Zero, this.level, Vector2.Zero, type));
                    }
                    break;
                case EnemyType.Snake:
                    runAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Run"), 0.1f, true, 4);
                    idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), 0.15f, true, 4);
                    currentAnimation = idleAnimation;
                    MoveSpeed = 196.0f;
                    break;
                default:
                    runAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Run"), 0.1f, true);
                    idleAnimation = new Animation(Level.Content.Load<Texture2D>(spriteSet + "Idle"), 0.15f, true);
                    currentAnimation = idleAnimation;
                    MoveSpeed = 196.0f;
                    break;

            }
            sprite.PlayAnimation(currentAnimation);
            int width;
            int left;
            int height;
            int top;
            // The hitbox is a fraction of the frame, centred horizontally and, except for bats,
            // touching the frame bottom. For a 64-wide, 64-high Crab frame: width 22, left
            // (64-22)/2 = 21, height 6, top 58.
            switch (type)
            {
                case EnemyType.Rock:
                    // Rock also starts its particle generator here, a quarter frame above
                    // Position, and Update moves it along each frame.
                    width = (int)(runAnimation.FrameWidth * 0.2);
                    left = (runAnimation.FrameWidth - width) / 2;
                    height = (int)(runAnimation.FrameHeight * 0.3);
                    top = runAnimation.FrameHeight - height;
                    gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.ROCKS_RUN);
                    gen.Ark_GenSetCoordXY(position.X, position.Y - runAnimation.FrameHeight / 4.0f);
                    break;
                case EnemyType.Crab:
                    width = (int)(runAnimation.FrameWidth * 0.35);
                    left = (runAnimation.FrameWidth - width) / 2;
                    height = (int)(runAnimation.FrameHeight * 0.1);
                    top = runAnimation.FrameHeight - height;
                    break;
                case EnemyType.Trap:
                    // Trap has no run animation, so its box is measured on the idle frame.
                    width = (int)(idleAnimation.FrameWidth * 0.7);
                    left = (idleAnimation.FrameWidth - width) / 2;
                    height = (int)(idleAnimation.FrameHeight * 0.5);
                    top = idleAnimation.FrameHeight - height;
                    break;
                case EnemyType.BatLow:
                case EnemyType.BatHigh:
                    width = (int)(runAnimation.FrameWidth * 0.35);
                    left = (runAnimation.FrameWidth - width) / 2;
                    height = (int)(runAnimation.FrameHeight * 0.1);
                    // Bats get a thin box centred vertically in the frame instead of one at its
                    // bottom.
                    top = runAnimation.FrameHeight / 2 - height / 2;
                    break;
                case EnemyType.Skeleton:
                    width = (int)(runAnimation.FrameWidth * 0.25);
                    left = (runAnimation.FrameWidth - width) / 2;
                    height = (int)(runAnimation.FrameHeight * 0.3);
                    top = runAnimation.FrameHeight - height;
                    break;
                case EnemyType.Snake:
                    width = (int)(runAnimation.FrameWidth * 0.3);
                    left = (runAnimation.FrameWidth - width) / 2;
                    height = (int)(runAnimation.FrameHeight * 0.1);
                    top = runAnimation.FrameHeight - height;
                    break;
                default:
                    width = (int)(runAnimation.FrameWidth * 0.35);
                    left = (runAnimation.FrameWidth - width) / 2;
                    height = (int)(runAnimation.FrameHeight * 0.7);
                    top = runAnimation.FrameHeight - height;
                    break;
            }

            localBounds = new Rectangle(left, top, width, height);
        }

        public void PlayRobotMusic(float DirX)
        {
            // One instance is created per start; StopRobotMusic stops and disposes it and lets the
            // next call create a fresh one.
            if (!RobotSoundPlaying)
            {
                robotSoundInstance = robotSound.CreateInstance();
                RobotSoundPlaying = true;
                robotSoundInstance.Play();
            }
        }
        public void StopRobotMusic()
        {
            if (RobotSoundPlaying)
            {
                robotSoundInstance.Stop();
                robotSoundInstance.Dispose();
                RobotSoundPlaying = false;
            }
        }

        public void Update(GameTime gameTime)
        {
            // Projectiles are updated before the liveness check, so shots already thrown keep
            // flying after the enemy dies.
            foreach (Projectile bullet in proj)
            {
                bullet.Update(gameTime);
            }
            if (IsAlive)
            {
                if (this.type == EnemyType.Crab || this.type == EnemyType.Skeleton || this.type == EnemyType.Robot)
                {
                    float elapsed =
                        (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // Calculate tile position based on the side we are walking towards.
                    float posx = Position.X + localBounds.Width / 2 * (int)direction;
                    // Subtracting the direction gives the column one behind the leading edge. The
                    // checks below add the direction back to look at the leading column.
                    int tileX = (int)Math.Floor(posx / Tile.Size.X) - (int)direction;

                    int tileY = (int)Math.Floor(Position.Y / Tile.Size.Y);

                    if (waitTime > 0)
                    {
                        // Wait for some amount of time.
                        waitTime = Math.Max(0.0f, waitTime - (float)gameTime.ElapsedGameTime.TotalSeconds);
                        if (waitTime <= 0.0f)
                        {
                            // Then turn around.
                            direction = (FaceDirection)(-(int)direction);
                        }
                    }
                    else
                    {

                        // If the tile at (tileX, tileY) is passable, or is a Breakable or
                        // Stalactite that is dropping, the walker has nothing under it. It falls
                        // through ApplyPhysics instead of patrolling.
                        if (Level.GetTiles(tileX, tileY).type == TileType.Breakable && Level.GetTiles(tileX, tileY).Dropping ||
                        Level.GetCollision(tileX, tileY) == TileCollision.Passable ||
                           (Level.GetTiles(tileX, tileY).type == TileType.Stalactite && Level.GetTiles(tileX, tileY).Dropping))
                        {
                            ApplyPhysics(gameTime);
                        }
                        // If we are about to run into a wall or off a cliff, start waiting.
                        else if (Level.GetCollision(tileX + (int)direction, tileY - 1) == TileCollision.Impassable ||
                            Level.GetCollision(tileX + (int)direction, tileY) == TileCollision.Passable ||
                            (Level.GetCollision(tileX + (int)direction, tileY) != TileCollision.Passable &&
                            Level.GetTiles(tileX + (int)direction, tileY).type == TileType.Breakable &&
                            Level.GetTiles(tileX + (int)direction, tileY).Dropping))
                        {
                            waitTime = MaxWaitTime;
                        }
                        else
                        {
                            // Move in the current direction.
                            Vector2 velocity = new Vector2((int)direction * MoveSpeed * elapsed, 0.0f);
                            position = position + velocity;
                        }
                    }

                    if (type == EnemyType.Skeleton || type == EnemyType.Robot)
                    {
                        // The timer keeps running while the player is away, so a throw happens as
                        // soon as the player comes into range.
                        currentTimer -= elapsed;

                        // The distance is squared, so 360000 below means within 600 units.
                        float distance = (Level.Player.Position - position).LengthSquared();
                        if (currentTimer < 0.0f && distance < 360000)
                        {
                            currentTimer = timerChangePos;
                            ThrowProjectile();
                        }
                        else if (currentTimer < timerChangePos - 0.2f)
                        {
                            sprite.PlayAnimation(runAnimation);
                        }
                    }
                }
                else if (type == EnemyType.Snake)
                {
                    float posx = Position.X + localBounds.Width / 2 * (int)direction;
                    int tileX = (int)Math.Floor(posx / Tile.Size.X) - (int)direction;

                    int tileY = (int)Math.Floor(Position.Y / Tile.Size.Y);
                    // The snake only acts while the player is within SnakeDetectionRadius.
                    // Otherwise it stays put and IsChasing goes false.
                    if (Math.Sqrt(Math.Pow((Level.Player.Position.X - Position.X), 2) + Math.Pow((Level.Player.Position.Y - Position.Y), 2)) < SnakeDetectionRadius)
                    {
                        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                        // The wake-up particles appear only on the first frame of a chase, while
                        // IsChasing is still false from the last frame.
                        if (!IsChasing)
                        {
                            gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.SNAKE_WAKEUP);
                            gen.Ark_GenSetCoordXY(position.X, position.Y - idleAnimation.FrameHeight / 4.0f);
                        }

                        // Dividing the horizontal offset by its absolute value gives -1 or 1, so
                        // the snake faces the player.
                        direction = (FaceDirection)(int)((Level.Player.Position.X - position.X) / Math.Abs(Level.Player.Position.X - position.X));

                        // When the gap is smaller than one frame's step, direction becomes
                        // FaceDirection.None instead of a side.
                        if (Math.Abs(Level.Player.Position.X - position.X) < MoveSpeed * elapsed)
                        {
                            direction = FaceDirection.None;
                        }

                        Vector2 move = new Vector2((int)direction * MoveSpeed * elapsed, 0.0f);

                        // The snake steps only if the leading column has no wall one row up and
                        // solid ground at tileY, so it never walks off an edge.
                        if (Level.GetCollision(tileX + (int)direction, tileY - 1) != TileCollision.Impassable &&
                            Level.GetCollision(tileX + (int)direction, tileY) != TileCollision.Passable)
                        {
                            position += move;
                        }
                        IsChasing = true;

                        return;
                    }
                    IsChasing = false;

                }
                else if (type == EnemyType.Rock)
                {
                    // Rock counts as chasing at all times, so Draw always shows its run animation
                    // while the player is alive and the exit is not reached.
                    IsChasing = true;
                    ApplyPhysics(gameTime);
                    gen.Ark_GenSetCoordXY(position.X, position.Y - runAnimation.FrameHeight / 4.0f);
                }
                else if (type == EnemyType.BatLow || type == EnemyType.BatHigh)
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    currentTimer -= elapsed;

                    // A new target is chosen when the timer expires or the bat is within 4 units
                    // on both axes. That frame the bat does not move.
                    if (currentTimer < 0.0f || (Math.Abs(position.X - chosenPos.X) < 4.0f && Math.Abs(position.Y - chosenPos.Y) < 4.0f))
                    {
                        chosenPos = RandomPosition();
                        currentTimer = timerChangePos;
                        return;
                    }

                    Vector2 vectorDir = chosenPos - position;
                    // Each frame covers the fraction elapsed of the remaining offset, so the bat
                    // slows as it nears the target. At 1/60 s it covers about 1.7% of the gap.
                    Vector2 move = vectorDir * elapsed;
                    position += move;
                }
            }
        }

        private void ThrowProjectile()
        {
            // Revives the first dead projectile among the five. If all are alive nothing is
            // thrown, but the idle animation is still played.
            for (int i = 0; i < 5; i++)
            {
                if (!proj[i].Alive)
                {
                    // The launch point is half a frame above Position. Random.Next excludes its
                    // upper bound, so X speed is in [-100, 99] and Y speed in [-600, -401], always
                    // upward.
                    proj[i].SetAlive(new Vector2(position.X, position.Y - (Sprite.Animation.FrameHeight / 2.0f)), new Vector2(rnd.Next(-100, 100), rnd.Next(-600, -400)), 0);
                    break;
                }
            }

            sprite.PlayAnimation(idleAnimation);
        }

        private Vector2 RandomPosition()
        {
            // Each bound is clamped to the level size in units. A low bound that would be zero or
            // less becomes 1. With spawn X = 100, minX is 1 and maxX is 400 if the level is wider
            // than that.
            int minX = ((int)initialPosition.X - batRange) > 0 ? (int)initialPosition.X - batRange : 1;
            int maxX = ((int)initialPosition.X + batRange) < (level.Width * Tile.Width) ? (int)initialPosition.X + batRange : (level.Width * Tile.Width);
            int minY = ((int)initialPosition.Y - batRange) > 0 ? (int)initialPosition.Y - batRange : 1;
            int maxY = ((int)initialPosition.Y + batRange) < (level.Height * Tile.Height) ? (int)initialPosition.Y + batRange : (level.Height * Tile.Height);

            return new Vector2(rnd.Next(minX, maxX), rnd.Next(minY, maxY));
        }

        private void HandleCollisions()
        {
            Rectangle bounds = BoundingRectangle;
            // Ceiling minus one on the right and bottom edges keeps an edge lying exactly on a
            // tile boundary from reaching into the next tile.
            int leftTile = (int)Math.Floor((float)bounds.Left / Tile.Size.X);
            int rightTile = (int)Math.Ceiling((float)bounds.Right / Tile.Size.X) - 1;
            int topTile = (int)Math.Floor((float)bounds.Top / Tile.Size.Y);
            int bottomTile = (int)Math.Ceiling((float)bounds.Bottom / Tile.Size.Y) - 1;
            isOnGround = false;

            int direcX;

            // direcX is the leading column; only a side hit there can reverse the walker.
            if ((int)direction > 0)
            {
                direcX = rightTile;
            }
            else
            {
                direcX = leftTile;
            }

            // For each potentially colliding tile,
            for (int y = topTile; y <= bottomTile; ++y)
            {
                for (int x = leftTile; x <= rightTile; ++x)
                {
                    // Static pass: it skips Movable tiles, dropping Breakables, Disappearing tiles
                    // at Alpha 100 or below and Phantom tiles that are off. Movable and Breakable
                    // tiles are handled in the second pass.
                    if (Level.GetTiles(x, y).type != TileType.Movable && !(Level.GetTiles(x, y).type == TileType.Breakable
                    && Level.GetTiles(x, y).Dropping) && (Level.GetTiles(x, y).type != TileType.Disappearing ||
                    (Level.GetTiles(x, y).type == TileType.Disappearing && Level.GetTiles(x, y).Alpha > 100.0f)) &&
                    (Level.GetTiles(x, y).type != TileType.Phantom || (Level.GetTiles(x, y).type == TileType.Phantom && Level.GetTiles(x, y).On)))
                    {
                        TileCollision collision = Level.GetCollision(x, y);

                        // Columns outside the level and rows below its height count as passable,
                        // so the enemy can leave through the sides or fall out.
                        if (x < 0 || x >= level.Width || y > level.Height)
                            collision = TileCollision.Passable;
                        // If this tile is collidable,
                        if (collision != TileCollision.Passable)
                        {
                            Rectangle tileBounds = Level.GetBounds(x, y);
                            Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, tileBounds);
                            if (depth != Vector2.Zero)
                            {
                                float absDepthX = Math.Abs(depth.X);
                                float absDepthY = Math.Abs(depth.Y);

                                // Resolve the collision along the shallow axis.
                                if (absDepthY < absDepthX ||
                                    collision == TileCollision.Platform)
                                {
                                    // Counts as landing only if the hitbox bottom was at or above
                                    // the tile top before this move. Side or underside contact
                                    // with a platform does not ground it.
                                    if (previousBottom <= tileBounds.Top)
                                    {
                                        isOnGround = true;
                                    }

                                    // A platform is pushed out of only when the enemy is grounded,
                                    // so it can pass up through platforms.
                                    if (collision == TileCollision.Impassable || IsOnGround)
                                    {
                                        // Ignore platforms, unless we are on the ground.
                                        // Resolve the collision along the Y axis.
                                        position = new Vector2(Position.X, Position.Y + depth.Y);

                                        // Perform further collisions with the new bounds.
                                        bounds = BoundingRectangle;
                                    }
                                }
                                else if (collision == TileCollision.Impassable)
                                {
                                    // Resolve the collision along the X axis.
                                    if (y != bottomTile && x == direcX)
                                    {
                                        this.direction = (FaceDirection)(-(int)this.direction);
                                    }

                                    position = new Vector2(Position.X + depth.X, Position.Y);

                                    // Perform further collisions with the new bounds.
                                    bounds = BoundingRectangle;
                                }
                            }
                        }
                    }

                }
            }

            isOnMovable = false;
            // Clamping to at least 1 keeps the loops below, which run one tile beyond the box,
            // from starting at a negative index.
            topTile = MathHelper.Clamp(topTile, 1, level.Height - 1);
            bottomTile = MathHelper.Clamp(bottomTile, 1, level.Height - 1);
            leftTile = MathHelper.Clamp(leftTile, 1, level.Width - 1);
            rightTile = MathHelper.Clamp(rightTile, 1, level.Width - 1);
            for (int y = topTile - 1; y <= bottomTile + 1; ++y)
            {
                for (int x = leftTile - 1; x <= rightTile + 1; ++x)
                {
                    if (level.GetTiles(x, y).type == TileType.Movable || level.GetTiles(x, y).type == TileType.Breakable)
                    {
                        Rectangle tileBounds = Level.GetMovableBounds(x, y);

                        Vector2 depth = RectangleExtensions.GetIntersectionDepth(bounds, tileBounds);

                        if (depth != Vector2.Zero)
                        {
                            // A 3-unit tolerance lets the enemy stay on a moving tile that has
                            // drifted slightly since the last frame.
                            if (previousBottom <= tileBounds.Top + 3)
                            {
                                isOnMovable = true;
                                isOnGround = true;
                            }
                            if (IsOnMovable)
                            {
                                // Standing on a moving tile carries the enemy by that tile's Speed
                                // times its Direction, plus the vertical push-out depth.
                                position = new Vector2(Position.X + (level.GetTiles(x, y).Speed * level.GetTiles(x, y).Direction.X), Position.Y + depth.Y + (level.GetTiles(x, y).Speed * level.GetTiles(x, y).Direction.Y));
                                bounds = BoundingRectangle;
                            }
                        }
                    }
                }
            }

            // Stored for the next call's landing tests.
            previousBottom = bounds.Bottom;
        }

        public void ApplyPhysics(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector2 previousPosition = Position;

            // Base velocity is a combination of horizontal movement, control,
            // and acceleration downward due to gravity.
            velocity.X += (int)direction * MoveAcceleration * elapsed;
            // Vertical speed is clamped to plus or minus MaxFallSpeed, which caps the fall speed.
            velocity.Y = MathHelper.Clamp(velocity.Y + GravityAcceleration * elapsed, -MaxFallSpeed, MaxFallSpeed);

            if (IsOnGround)
                velocity.X *= GroundDragFactor;
            else
                velocity.X *= AirDragFactor;

            velocity.X = MathHelper.Clamp(velocity.X, -MaxMoveSpeed, MaxMoveSpeed);

            // Apply velocity.
            position += velocity * elapsed;
            // Rounding to whole units before collision keeps the hitbox, which is also rounded,
            // consistent with the position.
            position = new Vector2((float)Math.Round(Position.X), (float)Math.Round(Position.Y));

            // If the enemy is now colliding with the level, separate them.
            HandleCollisions();

            // If the collision stopped us from moving, reset the velocity to zero.
            if (Position.X == previousPosition.X)
                velocity.X = 0;

            if (Position.Y == previousPosition.Y)
                velocity.Y = 0;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Projectiles are drawn even while the enemy is dead, matching Update.
            foreach (Projectile bullet in proj)
            {
                bullet.Draw(gameTime, spriteBatch);
            }
            if (IsAlive)
            {
                SpriteEffects flip = SpriteEffects.None;
                if (type == EnemyType.Crab)
                {
                    // Crab idles whenever it is paused at a wall or edge, or the round is over
                    // because the player is dead, the exit is reached or time ran out.
                    if (!this.Level.Player.IsAlive || this.Level.ReachedExit || this.Level.TimeRemaining == TimeSpan.Zero
                        || waitTime > 0)
                    {
                        sprite.PlayAnimation(idleAnimation);
                    }
                    else
                    {
                        sprite.PlayAnimation(runAnimation);
                    }
                    // Crab art is flipped when facing right, and Snake and Rock art when facing
                    // left.
                    flip = (int)direction > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                }
                if (type == EnemyType.Snake || type == EnemyType.Rock)
                {
                    bool idle = false;
                    if (!this.Level.Player.IsAlive || this.Level.ReachedExit || !IsChasing)
                    {
                        sprite.PlayAnimation(idleAnimation);
                        idle = true;
                    }
                    else
                    {
                        sprite.PlayAnimation(runAnimation);
                    }
                    flip = (int)direction < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

                    // An idle snake is always drawn unflipped, whatever its last direction.
                    if (idle && type == EnemyType.Snake)
                    {
                        flip = SpriteEffects.None;
                    }

                }

                // Skeleton, Robot, bat and Trap skip both blocks, so they draw with whatever
                // animation Update or LoadContent set and no flip.
                sprite.Draw(gameTime, spriteBatch, Position, flip);
            }
        }
    }
}
