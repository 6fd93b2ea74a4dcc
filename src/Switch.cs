/*
 * Models a switch tile that toggles between on and off, showing a looping animation for the
 * current state and playing a sound on each change. Its starting state comes from its SwitchType
 * by a numeric cast. InvertState or the State setter change the state, and Update re-selects the
 * matching animation from it on every frame. IsOnSwitch is only stored here, for other code to set
 * and read.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SimpleSeriesPlateformer
{
    class Switch
    {
        private Animation switchAnimationOn;
        private Animation switchAnimationOff;
        private AnimationPlayer sprite;
        private Rectangle localBounds;
        private SoundEffect soundOnOff;

        private bool isOnSwitch;
        private Vector2 position;
        private Level level;

        private SwitchState state;
        private SwitchType type;

        public Vector2 Position
        {
            get { return position; }
        }
        public Rectangle BoundingRectangle
        {
            get
            {
                // The hit box is placed relative to the sprite's origin, then shifted by the
                // localBounds computed in LoadContent.
                int left = (int)Math.Round(Position.X - sprite.Origin.X) + localBounds.X;
                int top = (int)Math.Round(Position.Y - sprite.Origin.Y) + localBounds.Y;

                return new Rectangle(left, top, localBounds.Width, localBounds.Height);
            }//getter
        }//BoundingRectangle

        public AnimationPlayer Sprite
        {
            get { return sprite; }
        }

        public Level Level
        {
            get { return level; }
        }

        public SwitchState State
        {
            get { return state; }
            set { state = value; }
        }

        public bool IsOnSwitch
        {
            get { return isOnSwitch; }
            set { isOnSwitch = value; }
        }

        public SwitchType Type
        {
            get { return type; }
        }

        public Switch(Vector2 position, Level level, SwitchType typeInit)
        {
            // The cast keeps the underlying enum value, so which SwitchState a type starts in
            // depends on how the two enums are numbered.
            state = (SwitchState)typeInit;
            type = typeInit;

            this.level = level;
            this.position = position;
            this.IsOnSwitch = false;

            LoadContent();
        }//constructor

        public void LoadContent()
        {
            switchAnimationOn = new Animation(Level.Content.Load<Texture2D>("Tiles/SwitchOn"), 0.1f, true, 4);
            switchAnimationOff = new Animation(Level.Content.Load<Texture2D>("Tiles/SwitchOff"), 0.1f, true, 4);
            soundOnOff = Level.Content.Load<SoundEffect>("Sounds/switch_on_of");

            // Chooses the starting animation so the first Draw shows the right state even before
            // Update runs.
            switch (state) { 
                case SwitchState.On: sprite.PlayAnimation(switchAnimationOn); break;
                default: sprite.PlayAnimation(switchAnimationOff); break;
            }
            // The hit box is half the frame wide, centered, and covers only the bottom third. For
            // a 64x64 frame: width 32, left 16, height 21, top 43, giving (16, 43, 32, 21).
            int width = (int)(switchAnimationOn.FrameWidth * 0.5);
            int left = (switchAnimationOn.FrameWidth - width) / 2;
            int height = switchAnimationOn.FrameHeight / 3;
            int top = switchAnimationOn.FrameHeight - height;
            localBounds = new Rectangle(left, top, width, height);
        }//LoadContent

        public void Update(GameTime gameTime)
        {
            switch (state)
            {
                // Re-chosen on every frame, so a change made by InvertState or the State setter
                // appears on the next update.
                case SwitchState.On: sprite.PlayAnimation(switchAnimationOn); break;
                default: sprite.PlayAnimation(switchAnimationOff); break;
            }
        }//Update

        public void InvertState()
        {
            // Any state other than On flips to On, not only Off.
            if (state == SwitchState.On)
            {
                state = SwitchState.Off;
            }
            else
            {
                state = SwitchState.On;
            }

            // Plays on every toggle, in either direction.
            soundOnOff.Play();
        }//InvertState

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            SpriteEffects effects = SpriteEffects.None;
            // Drawn unrotated and never flipped, at Position.
            sprite.Draw(gameTime, spriteBatch, Position, effects);
        }//Draw

    }//Switch
}//namespace
