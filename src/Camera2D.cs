/*
 * A 2D camera component that turns a scroll position and zoom into the Transform matrix used for
 * drawing. Each Update either changes position, rotation and scale from keyboard and gamepad input
 * in manual mode, or lets Scrolling derive position from the player or the bomb. It then rebuilds
 * the matrix. Zoom and Unzoom keep scale within 1 to 2, and Zoom also switches Scrolling to follow
 * BombPos. PlayerPos, BombPos and the level sizes are inputs with public setters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SimpleSeriesPlateformer
{
    public class Camera2D : GameComponent
    {
        // Camera View Matrix Variables
        Vector2 position;
        float rotation;
        float scale;
        float speed;
        Matrix transform;

        GraphicsDevice graphicsDevice;

        /// <summary>
        /// Level width and height in world units. Scrolling divides by them, so both must be
        /// non-zero before the first automatic Update.
        /// </summary>
        private float levelSizeX;
        private float camMinPosX;
        private float camMaxPosX;
        /// <summary>
        /// Zoom range for the blend in Scrolling. At scaleMin the view follows the margin-mapped
        /// screenPos, and at scaleMax it centres on the target. Zoom and Unzoom clamp to this
        /// range.
        /// </summary>
        private float scaleMin = 1.0f;
        private float scaleMax = 2.0f;
        /// <summary>
        /// Fractions of the level kept as a dead band at each side in Scrolling. With marginX 0.1
        /// and a level 2000 wide, player X from 200 to 1800 spans the full scroll range.
        /// </summary>
        private float marginX = 0.1f;
        private float marginY = 0.2f;
        public Vector2 relativePos;

        public float LevelSizeY
        {
            get {return levelSizeY; }
            set { levelSizeY = value; }
        }

        public float LevelSizeX
        {
            get { return levelSizeX; }
            set { levelSizeX = value; }
        }

        private float levelSizeY;
        private float camMinPosY;
        private float camMaxPosY;
        private bool manualcamera;
        /// <summary>
        /// When true, Scrolling centres on bombPos instead of the player. Zoom sets it; Initialize,
        /// the field or the BombExpl setter clear it.
        /// </summary>
        public bool bombExpl;

        private Vector2 playerPos;

        public Vector2 PlayerPos
        {
            get {return playerPos; }
            set {playerPos = value; }
        }
        private Vector2 bombPos;

        public Vector2 BombPos
        {
            get {return bombPos; }
            set { bombPos = value; }
        }

        private Vector2 camDir;

        public Vector2 CamDir
        {
            get { return camDir; }
            
        }

        public Matrix Transform
        {
            set { transform = value;}
            get { return transform; }
        }

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }
        public bool ManualCamera
        {
            get { return manualcamera; }
            set { manualcamera = value; }
        }
        public bool BombExpl {
            get { return bombExpl; }
            set { bombExpl = value; } 
        }


        // Constructor
        public Camera2D(Game game, bool manualcamera)
            : base(game)
        {
            // The device is kept for its Viewport, which every Update and Scrolling call reads.
            graphicsDevice = game.GraphicsDevice;
            this.manualcamera = manualcamera;
        }

        // Initialize Method.<br />
        public override void Initialize()
        {
            // A scale of 1 equals scaleMin, so automatic scrolling starts fully on the
            // margin-mapped position.
            position = Vector2.Zero;
            rotation = 0;
            scale = 1.0f;
            speed = 5.0f;
            bombExpl = false;
            relativePos = Vector2.Zero;
            bombPos = Vector2.Zero;
            base.Initialize();
        }

        // Update Method<br />
        public override void Update(GameTime gameTime)
        {
            // The manual mode applies no clamping to position or rotation, and keeps scale above
            // zero; rotation is stored but never used in the matrix.
            if (manualcamera)
            {
                // Move Left
                if (Keyboard.GetState().IsKeyDown(Keys.J) || GamePad.GetState(PlayerIndex.One).DPad.Left == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X < 0)
                    position.X += speed;
                // Move Right
                if (Keyboard.GetState().IsKeyDown(Keys.G) || GamePad.GetState(PlayerIndex.One).DPad.Right == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X > 0)
                    position.X -= speed;
                // Move Down
                if (Keyboard.GetState().IsKeyDown(Keys.H) || GamePad.GetState(PlayerIndex.One).DPad.Down == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y < 0)
                    position.Y -= speed;
                // Move Up
                if (Keyboard.GetState().IsKeyDown(Keys.Y) || GamePad.GetState(PlayerIndex.One).DPad.Up == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y > 0)
                    position.Y += speed;
                if (Keyboard.GetState().IsKeyDown(Keys.P) || GamePad.GetState(PlayerIndex.One).ThumbSticks.Right.X < 0)
                    rotation += 0.01f;
                if (Keyboard.GetState().IsKeyDown(Keys.M) || GamePad.GetState(PlayerIndex.One).ThumbSticks.Right.X > 0)
                    rotation -= 0.01f;
                if (Keyboard.GetState().IsKeyDown(Keys.O) || GamePad.GetState(PlayerIndex.One).Triggers.Right > 0)
                    scale += 0.001f;
                if (Keyboard.GetState().IsKeyDown(Keys.L) || GamePad.GetState(PlayerIndex.One).Triggers.Left > 0)
                    scale = MathHelper.Max(scale - 0.001f, 0.001f);
            }
            else
            {
                if (Keyboard.GetState().IsKeyDown(Keys.J))
                {
                    position.X = graphicsDevice.Viewport.Width / 2 - playerPos.X;
                    position.Y = graphicsDevice.Viewport.Height / 2 - playerPos.Y;
                }
                Scrolling();
            }
            // The extra offset keeps the world point at position plus half the viewport in the
            // screen centre while zooming. With an 800-wide viewport and scale 2 the offset is
            // 800×1/4 = 200, so world X position+400 maps to (400−200)×2 = 400, the centre.
            transform = Matrix.CreateTranslation(new Vector3(-position.X - (graphicsDevice.Viewport.Width * (scale - 1) / (2 * scale)), -position.Y - (graphicsDevice.Viewport.Height * (scale - 1) / (2 * scale)), 0)) *
                Matrix.CreateScale(new Vector3(scale, scale, 0)); // Update our transformation matrix;
            base.Update(gameTime);
        }

        public void Scrolling ()
        {
            Vector2 screenPos = Vector2.Zero;
            Vector2 spcPos = Vector2.Zero;

            //Place camera's target center in the screen, between the top and bottom level limits.
            camMinPosY = graphicsDevice.Viewport.Height / 2;
            // camMinPosY is half the viewport height, so camMaxPosY is the level height minus one
            // full screen, the farthest scroll. Viewport sizes are ints, so the halving truncates.
            camMaxPosY = levelSizeY - camMinPosY * 2;

            //Compute Screen coordinates based on margins.
            screenPos.Y = ((playerPos.Y - levelSizeY * marginY) * camMaxPosY) / (levelSizeY * (1 - 2 * marginY));


            //Place camera's target center in the screen, between the left and right level limits. Limiting Scrolling on X
            camMinPosX = graphicsDevice.Viewport.Width / 2;
            // screenPos.X maps player X linearly from the margin band onto 0..camMaxPosX. With a
            // level 2000 wide, an 800 viewport and marginX 0.1, camMaxPosX is 1200, and player X
            // 1000 gives (800×1200)/1600 = 600. Outside the band the value leaves that range until
            // the later clamp.
            camMaxPosX = levelSizeX - camMinPosX * 2;

            //Compute Screen coordinates based on margins.
            screenPos.X = ((playerPos.X - levelSizeX * marginX) * camMaxPosX) / (levelSizeX * (1 - 2 * marginX));

            //Wether bomb's content, scollning will computed between player and bomb as the ender of scrolling
            if (bombExpl)
            {

                // spcPos is the scroll position that would put the target exactly at the viewport
                // centre.
                spcPos.X = bombPos.X - camMinPosX;
                spcPos.Y = bombPos.Y - camMinPosY;
            }
            else
            {
                spcPos.X = playerPos.X - camMinPosX;
                spcPos.Y = playerPos.Y - camMinPosY;

            }

            // Calculating view position depending on playerPos & screenPos with respect to scale.

            position.X = ((screenPos.X * (scaleMax - scale)) + (spcPos.X * (scale - scaleMin))) / (scaleMax - scaleMin);
            // The blend weight is (scale−1)/1, so at scale 1.5 position is the average of
            // screenPos and spcPos. The clamp keeps the visible strip inside 0..levelSizeX; that
            // strip starts at position plus the zoom offset and is Width/scale wide.
            position.X = MathHelper.Clamp(position.X, -(graphicsDevice.Viewport.Width * (scale - 1) / (2 * scale)), levelSizeX - (camMinPosX * 2 / scale) - (graphicsDevice.Viewport.Width * (scale - 1) / (2 * scale)));
            position.Y = ((screenPos.Y * (scaleMax - scale)) + (spcPos.Y * (scale - scaleMin))) / (scaleMax - scaleMin);
            position.Y = MathHelper.Clamp(position.Y, -(graphicsDevice.Viewport.Height * (scale - 1) / (2 * scale)), levelSizeY - (camMinPosY * 2 / scale) - (graphicsDevice.Viewport.Height * (scale - 1) / (2 * scale)));
            // A copy of the final position scaled by 0.4, exposed read-only through CamDir.
            camDir = this.position * 0.4f;
        }

        /// <summary>
        /// Lowers scale by scalin, stopping at scaleMin. bombExpl is left unchanged, so Scrolling
        /// keeps following the bomb.
        /// </summary>
        public void Unzoom(float scalin)
        {
            scale -= scalin;
            if (scale < scaleMin)
                scale = scaleMin;
        }
         /// <summary>
         /// Any zoom first switches Scrolling to the bomb target, then raises scale up to scaleMax.
         /// </summary>
         public void Zoom(float scalin)
        {
            bombExpl = true;
            scale += scalin;
            if (scale > scaleMax)
                scale = scaleMax;
        }
    }
}
