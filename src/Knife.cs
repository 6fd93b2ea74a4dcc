/*
 * A stationary collectible that plays a looping idle animation with a particle generator above it,
 * and swaps to a collect burst and sound when picked up. The constructor loads all assets at once,
 * so a Knife can be drawn as soon as it exists. Position sits 20 units below the stored base
 * position, and both drawing and the bounding circle use that shifted point.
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
    class Knife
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

        public Knife(Level level, Vector2 position, string name)
        {
            this.level = level;
            basePosition = position;

            LoadContent(name);
        }

        public void LoadContent(string name)
        {
            name = "Sprites/Collectibles/" + name + "/";
            idleAnimation = new Animation(Level.Content.Load<Texture2D>(name + "Idle"), 0.1f, true);

            collectedSound = Level.Content.Load<SoundEffect>("Sounds/diamond");

            // The generator starts half the idle frame height above Position, and OnCollected
            // reuses the same offset.
            gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.DIAMOND_RUN);
            gen.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight / 2);

            sprite.PlayAnimation(idleAnimation);
        }

        public void Update(GameTime gameTime)
        {

        }

        public void OnCollected(Player collectedBy)
        {
            // Relies on gen from LoadContent. The running generator is replaced by DIAMOND_COLLECT
            // at the same spot before the sound plays.
            gen.Ark_GenKill();
            gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.DIAMOND_COLLECT);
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
