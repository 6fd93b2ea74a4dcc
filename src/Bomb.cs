/*
 * A countdown bomb pickup that either waits with a price shown or counts down in seconds, with
 * particle effects and sounds that follow its state. While breakVal is positive the timer is
 * stopped and DrawHud shows the price. StartTimer starts the countdown, and Update then subtracts
 * elapsed seconds and swaps particle generators as thresholds pass. The 15-second mark splits a
 * slow phase from a fast one, both for the generator chosen and for the HUD font and blinking.
 * LoadContent must run before the methods that read its animations, sounds, fonts or generator.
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
    internal class Bomb
    {
        private int index;

        public int Index
        {
            get { return index; }
            set { index = value;}
        }

        /// <summary>
        /// Remaining seconds. Update lowers it by the frame's elapsed seconds only while
        /// timerStarted is true, so a priced bomb keeps its starting value until StartTimer.
        /// </summary>
        private float timer;

        public float Timer
        {
            get { return timer; }
            set { timer = value; }
        }

        /// <summary>
        /// Price shown before the countdown begins. Any value above zero makes both constructors
        /// start with the timer stopped; zero or below starts it at once.
        /// </summary>
        private int breakVal;

        public int BreakVal
        {
            get { return breakVal; }
            set { breakVal = value; }
        }

        SpriteFont hudFontNormal;
        SpriteFont hudFontMini;

        /// <summary>
        /// Particle generator for this bomb; each replacement first calls Ark_GenKill on the old
        /// one. It stays null after LoadContent for a stopped bomb until StartTimer assigns it.
        /// </summary>
        CLASS_GEN gen;

        /// <summary>
        /// Text of breakVal built once in the constructors, e.g. 50 becomes $50; a later BreakVal
        /// change does not refresh it.
        /// </summary>
        private string breakValString;

        private bool timerStarted;
        public bool TimerStarted
        {
            get { return timerStarted; }
        }

        public bool playerOnBomb;

        public AnimationPlayer Sprite
        {
            get { return sprite; }
        }

        // Audio
        SoundEffect collectedSound;

        Animation idleAnimation;
        Animation runAnimation;
        Animation stopAnimation;


        AnimationPlayer sprite;

        private Vector2 basePosition;

        public Level Level
        {
            get { return level; }
        }

        Level level;

        SoundEffect soundBombExplode;

        public Vector2 Position
        {
            get { return basePosition; }
            set { basePosition = value;  }
        }

        public Circle BoundingCircle
        {
            get
            {
                // Centred on Position itself with a fixed radius, while Knife and Life shift their
                // centre 20 units down.
                return new Circle(Position, 21.333334f);
            }
        }
        /// <summary>
        /// Copies level, timer, price and index, then loads the Bomb assets. timerStarted is
        /// recomputed from the price rather than copied, so copying a priced bomb after StartTimer
        /// gives a stopped bomb. Position is not copied, so the copy sits at Vector2.Zero until
        /// Position or SetPositions sets it.
        /// </summary>
        public Bomb(Bomb b)
        {
            level = b.level;
            timer = b.timer;
            breakVal = b.breakVal;
            index = b.index;
            
            timerStarted = true;
            if (b.breakVal > 0)
            {
                timerStarted = false;
            }
            breakValString = string.Format("${0}", breakVal);
            playerOnBomb = false;
            LoadContent("Bomb");
        }
        /// <summary>
        /// Loads no content: sprite, fonts, sounds and animations stay unset until LoadContent
        /// runs.
        /// </summary>
        public Bomb(Level level, string name, float timer, int breakValue, int index)
        {
            this.level = level;
            this.timer = timer;
            this.breakVal = breakValue;
            this.index = index;
            timerStarted = true;
            if (breakValue > 0)
            {
                timerStarted = false;
            }
            breakValString = string.Format("${0}", breakVal);
            playerOnBomb = false;
        }

        public void LoadContent(string name)
        {
            // Asset folder built from the name, e.g. Bomb gives Sprites/Collectibles/Bomb/ for the
            // Idle, Run and Stop textures.
            name = "Sprites/Collectibles/" + name + "/";
            hudFontNormal = Level.Content.Load<SpriteFont>("Fonts/HudNormal");
            hudFontMini = Level.Content.Load<SpriteFont>("Fonts/HudMini");
            idleAnimation = new Animation(Level.Content.Load<Texture2D>(name + "Idle"), 0.1f, true, 8);
            runAnimation = new Animation(Level.Content.Load<Texture2D>(name + "Run"), 0.1f, true, 8);
            stopAnimation = new Animation(Level.Content.Load<Texture2D>(name + "Stop"), 0.1f, true);
            collectedSound = Level.Content.Load<SoundEffect>("Sounds/bomb_get");
            soundBombExplode  = Level.Content.Load<SoundEffect>("Sounds/bomb_explode");
            // A started bomb above 15 s gets the slow generator and idle animation, and at or
            // below 15 s the fast ones. A stopped bomb gets only the stop animation and no
            // generator. The generator is not positioned here; SetPositions moves it.
            if (timerStarted)
            {
                if (timer > 15)
                {
                    gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.BOMBSLOW_RUN);
                    sprite.PlayAnimation(idleAnimation);
                }
                else
                {
                    gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.BOMBFAST_RUN);
                    sprite.PlayAnimation(runAnimation);
                }
            }
            else
                sprite.PlayAnimation(stopAnimation);
        }

        public void Update(GameTime gameTime)
        {

            if (TimerStarted == true)
            {
                Timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Swaps to the fast generator once the timer drops under 15 s. The slow slot of
                // m_partGenerator is compared with gen.m_genRef to tell whether gen is still the
                // slow generator. Example: 15.02 minus a 0.033 s frame gives 14.987, which
                // triggers the swap. The sprite animation is left as is; PlayRun switches it.
                if ((CLASS_PARTICULE.m_partGenerator[(int)PARTICLE_LIST.BOMBSLOW_RUN] == gen.m_genRef) && timer < 15)
                {
                    gen.Ark_GenKill();
                    gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.BOMBFAST_RUN);
                    // Generators sit a quarter of the idle frame height above Position, the offset
                    // used by every method here.
                    gen.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight / 4);
                }
                // Countdown finished: the running generator is replaced by the explosion one and
                // the explode sound plays.
                if (Timer <= 0.0f)
                {
                    gen.Ark_GenKill();
                    gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.BOMB_EXPLODE);
                    gen.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight / 4);
                    soundBombExplode.Play();
                }
            }
        }

        /// <summary>
        /// Starts the countdown with a one-shot PIG_DEATH burst kept only in a local and the pickup
        /// sound. It then picks the slow or fast generator by the same 15 s rule as LoadContent.
        /// The animation is not changed here.
        /// </summary>
        public void StartTimer()
        {
            timerStarted = true;
            CLASS_GEN gen2 = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.PIG_DEATH);
            gen2.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight / 4);
            collectedSound.Play();
            if (timer > 15)
            {
                gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.BOMBSLOW_RUN);
            }
            else
            {
                gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.BOMBFAST_RUN);
            }
                gen.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight / 4);
        }
        /// <summary>
        /// Also moves the generator when there is one; gen is null for a stopped bomb that has not
        /// had StartTimer called.
        /// </summary>
        public void SetPositions(Vector2 pos)
        {
             Position = pos;
            if (gen != null)
                gen.Ark_GenSetCoordXY(pos.X, pos.Y - idleAnimation.FrameHeight / 4);
        }

        /// <summary>
        /// Expects gen to be set, which holds only once the timer has started. The collect burst
        /// replaces the running generator, and the sound plays at volume 0.9 with no pitch shift or
        /// pan.
        /// </summary>
        public void OnCollected(Player collectedBy)
        {
            gen.Ark_GenKill();
            gen = CLASS_PARTICULE.Ark_PartStartGenerator((int)PARTICLE_LIST.BOMB_COLLECT);
            gen.Ark_GenSetCoordXY(Position.X, Position.Y - idleAnimation.FrameHeight / 4);
            collectedSound.Play(0.9f, 0.0f, 0.0f);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            SpriteEffects flip = SpriteEffects.None;
            sprite.Draw(gameTime, spriteBatch, Position, flip);
            DrawHud(spriteBatch);
        }

        public void DrawHud(SpriteBatch spriteBatch)
        {
            if (TimerStarted == true)
            {
                Color color;
                // Above 15 s the number uses the mini font in white; at or below 15 s it uses the
                // normal font and blinks. ToString("00") rounds to two digits, e.g. 7.6 shows 08.
                if (Timer > 15)
                {
                    color = Color.White;
                    DrawShadowedString(hudFontMini, "" + Timer.ToString("00"), new Vector2(Position.X - 10, Position.Y - 24), color, spriteBatch);
                }
                else
                {
                    // The parity of the tenths digit drives the blink. 7.25 has tenths 2, which is
                    // even, so it shows red; 7.34 has 3, which is odd, so it shows white. The
                    // colour toggles every tenth of a second.
                    if ((int) ((Timer - ((int) Timer))*10)%2 == 0)
                        color = Color.Red;
                    else
                        color = Color.White;
                    DrawShadowedString(hudFontNormal, "" + Timer.ToString("00"), new Vector2(Position.X - 5, Position.Y - 28), color, spriteBatch);
                }

            }
            else
            {
                // A stopped bomb shows its price instead of a time, drawn well above Position.
                DrawShadowedString(hudFontNormal, breakValString, new Vector2(Position.X - 20, Position.Y - 86.399994f),
                                  Color.White, spriteBatch);
            }
        }

        /// <summary>
        /// The black copy, one pixel right and down, is drawn first so the coloured text lands on
        /// top as a drop shadow.
        /// </summary>
        private void DrawShadowedString(SpriteFont font, string value, Vector2 position, Color color, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, value, position + new Vector2(1.0f, 1.0f), Color.Black);
            spriteBatch.DrawString(font, value, position, color);
        }
        /// <summary>
        /// PlayRun, PlayIdle and PlayStop let callers switch the animation, since Update and
        /// StartTimer never do.
        /// </summary>
        public void PlayRun()
        {
            sprite.PlayAnimation(runAnimation);
        }
        public void PlayIdle()
        {
            sprite.PlayAnimation(idleAnimation);
        }
        public void PlayStop()
        {
            sprite.PlayAnimation(stopAnimation);
        }
    }
}
