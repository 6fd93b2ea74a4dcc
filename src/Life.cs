/*
 * A stationary extra-life collectible that plays a looping idle animation with a particle
 * generator above it, and swaps to a collect burst and sound when picked up. The constructor loads
 * all assets at once, so a Life can be drawn right away. Position sits 20 units below the stored
 * base position, and drawing and the bounding circle both use that shifted point.
 */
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
    class Life
    {


        CLASS_GEN gen;

        // Audio
        SoundEffect collectedSound;

        Animation idleAnimation;

        AnimationPlayer sprite;

        private Vector2 basePosition;

        public AnimationPlayer Sprite
        {
            get { return sprite; }
        }

        public Level Level
        {
            get { return level; }
        }

        Level level;


        public Vector2 Position
        {
            get { return basePosition + new Vector2(0, 20); }
        }



        public Circle BoundingCircle
        {
            get
            {
                return new Circle(Position, 51.2f); //bonus 51.2
            }
        }

        /// <summary>
        /// nbFrames goes straight to the idle Animation, so the texture's frame count comes from
        /// the caller rather than being fixed.
        /// </summary>
        public Life(Level level, Vector2 position , string name, int nbFrames)
        {
            this.level = level;
            basePosition = position;

            LoadContent(name, nbFrames);
        }

        public void LoadContent(string name, int nbFrames)
        {
            name = "Sprites/Collectibles/" + name + "/";
            idleAnimation = new Animation(Level.Content.Load<Texture2D>(name + "Idle"), 0.1f, true, nbFrames);

            collectedSound = Level.Content.Load<SoundEffect>("Sounds/life_get2");

            // The generator starts half the idle frame height above Position, the offset
            // OnCollected reuses.
            gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.LIVES_RUN);
            gen.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight / 2);

            sprite.PlayAnimation(idleAnimation);
        }

        public void Update(GameTime gameTime)
        {

        }

        public void OnCollected(Player collectedBy)
        {
            // Relies on gen from LoadContent. The running generator is replaced by LIVES_COLLECT
            // at the same spot before the sound plays.
            gen.Ark_GenKill();
            gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.LIVES_COLLECT);
            gen.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight / 2);
            collectedSound.Play();
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            SpriteEffects flip = SpriteEffects.None;
                sprite.Draw(gameTime, spriteBatch, Position, flip);

        }
    }
}
