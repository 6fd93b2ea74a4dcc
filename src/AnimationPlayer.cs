using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SimpleSeriesPlateformer
{
    /// <summary>
    /// Value type: a copy has its own frame index and timer. Owners must call PlayAnimation and
    /// Draw on the field itself, not on a copy read through a property.
    /// </summary>
    struct AnimationPlayer
    {
        // Stores the animation currently being played.
        private Animation animation;

        // Gets an index into the animation's texture array indicating
        // what to draw in the current frame.
        public int FrameIndex { get { return frameIndex; } }
        private int frameIndex;

        // The amount of time in seconds that the current frame has been shown for.
        private float time;

        /// <summary>
        /// Stores the animation currently being played.
        /// </summary>
        public Animation Animation
        {
            get { return animation; }
        }

        /// <summary>
        /// A texture origin at the bottom center of each frame.
        /// </summary>
        public Vector2 Origin
        {
            // Bottom center, so the draw position is the point the sprite stands on. A 64x64 frame
            // gives (32, 64).
            get { return new Vector2(Animation.FrameWidth / 2.0f, Animation.FrameHeight); }
        }

        /// <summary>
        /// Tells if the current animation is running or not
        /// </summary>
        private bool animationRunning;

        /// <summary>
        /// Stops the current animation being played
        /// </summary>
        public void StopAnimation()
        {
            // Only the first Draw overload honours this. Time still drains while stopped, so
            // resuming does not jump ahead. PlayAnimation with the same animation does not resume
            // it.
            this.animationRunning = false;
        }
        /// <summary>
        /// Begins or continues playback of an animation.
        /// </summary>
        public void PlayAnimation(Animation animation)
        {
            // If this animation is already running, do not restart it.
            if (Animation == animation)
                return;

            // Start the new animation.
            this.animationRunning = true;
            // State is reset only when the animation changes, so calling PlayAnimation every
            // update keeps playback running.
            this.animation = animation;
            this.frameIndex = 0;
            this.time = 0.0f;
        }

        /// <summary>
        /// Advances the time position and draws the current frame of the animation.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch,Vector2 position, SpriteEffects spriteEffects)
        {
            // A default player has no animation until PlayAnimation is called.
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            // Process passing time.
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Consumes every whole frame time that elapsed, so a slow update can skip frames. 0.25
            // s at 0.1 s per frame advances two frames and keeps 0.05 s. Exactly one frame time
            // does not advance.
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;

                // Advance the frame index; either loop or stay at the end.
                if (this.animationRunning)
                {
                    if (Animation.IsLooping)
                    {
                        // Wraps to frame 0, e.g. frame 3 of 4 becomes 0.
                        frameIndex = (frameIndex + 1) % Animation.FrameCount;
                    }
                    else
                    {
                        // Holds on the last frame once it is reached.
                        frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                    }
                }
            }

            // Calculate the source rectangle of the current frame.
            Rectangle source =
                new Rectangle(FrameIndex * Animation.FrameWidth, 0,
                    Animation.FrameWidth, Animation.Texture.Height);

            // Draw the current frame.
            spriteBatch.Draw(Animation.Texture, position, source, Color.White, 0.0f, Origin, 1.0f, spriteEffects, 0.0f);
        }

        /// <summary>
        /// Advances the time position and draws the current frame of the animation.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, SpriteEffects spriteEffects, float rotation, Vector2 origin)
        {
            if (Animation == null)
                throw new NotSupportedException("No animation is currently playing.");

            // Process passing time.
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            while (time > Animation.FrameTime)
            {
                time -= Animation.FrameTime;

                // Advance the frame index; either loop or stay at the end.
                if (Animation.IsLooping)
                {
                    // This overload advances even after StopAnimation.
                    frameIndex = (frameIndex + 1) % Animation.FrameCount;
                }
                else
                {
                    frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
            }

            // Calculate the source rectangle of the current frame.
            Rectangle source =
                new Rectangle(FrameIndex * Animation.FrameWidth, 0,
                    Animation.FrameWidth, Animation.Texture.Height);

            // Draw the current frame.
            spriteBatch.Draw(Animation.Texture, position, source, Color.White, rotation, origin, 1.0f, spriteEffects, 0.0f);

        }
    }
}
