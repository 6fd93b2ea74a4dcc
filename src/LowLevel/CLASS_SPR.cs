/*
 * Wraps one sprite sheet texture and draws it with its own position, scale, rotation, tint, flip
 * flags, a frame animation and two optional effects: a pulsing alpha and a scrolling texture
 * offset. Frames are square cells laid left to right and then row after row, and the animation
 * advances by call count rather than by elapsed time. The usual order is to construct the sprite,
 * call Ark_SprRecalcAnim if the sheet has several rows, and then call Ark_SprSetAnim. After that,
 * set effect parameters and turn on the public m_sprEftAlphaOn or m_sprEftScrollOn fields.
 * Ark_SprDisplay is then called once per frame; it steps the animation and the effects before
 * drawing inside its own SpriteBatch Begin/End with the camera transform.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace SimpleSeriesPlateformer.LowLevel
{
    class CLASS_SPR
    {

        //***********Classes données
        private ContentManager m_content;
        private SpriteBatch m_spriteBatch;
        public Texture2D m_texture;
        private long m_texWidth;
        private long m_texHeight;
        private float m_sprOriginX;
        private float m_sprOriginY;
        //***********Constructeur
        public CLASS_SPR(string _fichier,ContentManager _content, SpriteBatch _spriteBatch)
        {

            m_content = _content;
            m_spriteBatch = _spriteBatch;

            m_texture = m_content.Load<Texture2D>(_fichier);


            m_texWidth = m_texture.Width;
            m_texHeight = m_texture.Height;

            m_sprX = 0;
            m_sprY = 0;
            m_sprZ = 0;
            m_sprScaleX = 1;
            m_sprScaleY = 1;
            m_sprRotation = 0;
            m_sprRGBAHexa = 0xFFFFFFFFu;
            m_sprFlg = FLG_SPR.AUTOPLAY;
            m_sprAdditive = false;

            // By default the sheet is one row of square frames whose side equals the texture
            // height, so a 256x64 texture gives 4 frames of 64 pixels.
            m_sprFrmWidth = m_texHeight;
            m_sprFrmHeight = m_texHeight;
            m_sprFrmNb = (int)(m_texWidth / m_texHeight);
            m_sprFrmCur = 0;
            m_sprFrmStart = 0;
            m_sprFrmStop = m_sprFrmNb - 1;
            m_sprFrmLoop = 0;
            m_sprAnmSpeed = 1;
            m_sprAnmSpeedCur = 0;

            // The origin sits at the frame centre, so m_sprX/m_sprY place the middle of the sprite
            // and rotation turns around that point.
            m_sprOriginX = m_sprFrmWidth / 2f;
            m_sprOriginY = m_sprFrmHeight / 2f;
            

            m_sprEftAlphaOn = false;
            m_sprEftAlphaTimer = 0;
            m_sprEftAlphaInc = 0;
            m_sprEftAlphaCur = 0;
            m_sprEftAlphaMin = 0;
            m_sprEftAlphaMax = 0;

            m_sprEftScrollOn = false;
            m_sprEftScrollXInc = 0;
            m_sprEftScrollYInc = 0;
            m_sprEftScrollXCur = 0;
            m_sprEftScrollYCur = 0;

            

            // This replaces sampler slot 0 of the whole graphics device, not only this sprite's
            // texture.
            m_texture.GraphicsDevice.SamplerStates[0] = new SamplerState { AddressU = TextureAddressMode.Mirror, AddressV = TextureAddressMode.Mirror };
        }

        //***********Constructeur de copie
        public CLASS_SPR(CLASS_SPR _sprite)
        {
            m_content = _sprite.m_content;
            m_spriteBatch = _sprite.m_spriteBatch;
            m_texture = _sprite.m_texture;
            m_texWidth = _sprite.m_texWidth;
            m_texHeight = _sprite.m_texHeight;

            m_sprX = _sprite.m_sprX;
            m_sprY = _sprite.m_sprY;
            m_sprZ = _sprite.m_sprZ;
            m_sprScaleX = _sprite.m_sprScaleX;
            m_sprScaleY = _sprite.m_sprScaleY;
            m_sprRotation = _sprite.m_sprRotation;
            m_sprRGBAHexa = _sprite.m_sprRGBAHexa;
            m_sprFlg = _sprite.m_sprFlg;
            m_sprAdditive = _sprite.m_sprAdditive;

            m_sprFrmWidth = _sprite.m_sprFrmWidth;
            m_sprFrmHeight = _sprite.m_sprFrmHeight;
            m_sprFrmNb = _sprite.m_sprFrmNb;
            m_sprFrmCur = _sprite.m_sprFrmCur;
            m_sprFrmStart = _sprite.m_sprFrmStart;
            m_sprFrmStop = _sprite.m_sprFrmStop;
            m_sprFrmLoop = _sprite.m_sprFrmLoop;
            m_sprAnmSpeed = _sprite.m_sprAnmSpeed;
            m_sprAnmSpeedCur = _sprite.m_sprAnmSpeedCur;

            m_sprOriginX = _sprite.m_sprOriginX;
            m_sprOriginY = _sprite.m_sprOriginY;

            // Effect state is not copied; the new sprite starts with alpha and scroll effects off
            // and zeroed.
            m_sprEftAlphaOn = false;
            m_sprEftAlphaTimer = 0;
            m_sprEftAlphaInc = 0;
            m_sprEftAlphaCur = 0;
            m_sprEftAlphaMin = 0;
            m_sprEftAlphaMax = 0;

            m_sprEftScrollOn = false;
            m_sprEftScrollXInc = 0;
            m_sprEftScrollYInc = 0;
            m_sprEftScrollXCur = 0;
            m_sprEftScrollYCur = 0;
        }

        //***********Recalcule les paramètres de l'anim
        public void Ark_SprRecalcAnim(int _nbLignes, bool _skipLastFrm)
        {

            // Used for multi-row sheets: the frame side becomes texture height divided by the row
            // count. Because the fields are long, every division truncates.
            m_sprFrmWidth = m_texHeight / _nbLignes;
            m_sprFrmHeight = m_sprFrmWidth;
            // Example: a 256x128 texture with 2 rows gives 64-pixel frames, 4 per row, so 8
            // frames, or 7 when _skipLastFrm drops an unused final cell.
            m_sprFrmNb = (int)((m_texWidth / m_sprFrmWidth) * _nbLignes);
            if (_skipLastFrm)
            {
                m_sprFrmNb--;
            }
            m_sprFrmCur = 0;
            m_sprFrmStart = 0;
            m_sprFrmStop = m_sprFrmNb - 1;
            m_sprFrmLoop = 0;

            m_sprOriginX = m_sprFrmWidth / 2f;
            m_sprOriginY = m_sprFrmHeight / 2f;

            m_sprEftAlphaOn = false;
            m_sprEftAlphaTimer = 0;
            m_sprEftAlphaInc = 0;
            m_sprEftAlphaCur = 0;
            m_sprEftAlphaMin = 0;
            m_sprEftAlphaMax = 0;

            m_sprEftScrollOn = false;
            m_sprEftScrollXInc = 0;
            m_sprEftScrollYInc = 0;
            m_sprEftScrollXCur = 0;
            m_sprEftScrollYCur = 0;
        }

        //***********Règlage des paramètres de l'anim
        public void Ark_SprSetAnim(float _Speed, float _SpeedCur, int _FrmStart, int _FrmStop, int _FrmLoop)
        {
            // A stop frame past the end or negative falls back to the last frame, and an
            // out-of-range loop frame falls back to 0. _FrmStart is not checked.
            if (_FrmStop > m_sprFrmNb - 1 || _FrmStop < 0)
            {
                _FrmStop = m_sprFrmNb - 1;
            }
            if (_FrmLoop > m_sprFrmNb - 1 || _FrmLoop < 0)
            {
                _FrmLoop = 0;
            }
            m_sprAnmSpeed = _Speed;
            m_sprAnmSpeedCur = _SpeedCur;

            m_sprFrmStart = _FrmStart;
            m_sprFrmStop = _FrmStop;
            m_sprFrmLoop = _FrmLoop;
            // Playback restarts from the start frame; _SpeedCur presets the call counter, so the
            // first step can come sooner.
            m_sprFrmCur = m_sprFrmStart;
        }

        //***********Désactivation du flag _flg
        public void Ark_SprResetFlg(FLG_SPR _flg)
        {
            // The flag is subtracted only when it is set, so clearing an unset single-bit flag
            // leaves m_sprFlg unchanged instead of underflowing.
            if ((m_sprFlg & _flg) != 0)
            {
                m_sprFlg = (FLG_SPR)(m_sprFlg - _flg);
            }
        }

        public void Ark_SprSetAdditive(bool _additive)
        {
            m_sprAdditive = _additive;
        }

        //***********Effect
        public void Ark_SprSetEffectAlpha(int _min, int _max, int _duree)
        {
            m_sprEftAlphaMin = _min;
            m_sprEftAlphaMax = _max;
            // The timer runs in degrees and wraps at 180, so one pulse from min to max and back
            // takes _duree/2 calls. For example, _duree 60 gives 6 degrees per call and 30 calls
            // per pulse. The caller must also set m_sprEftAlphaOn for the effect to run.
            m_sprEftAlphaInc = 360f / _duree;
            m_sprEftAlphaCur = _min;
            m_sprEftAlphaTimer = 0;

        }

        //***********Effect scroll texture
        public void Ark_SprSetEffectScroll(float _incX, float _incY)
        {
            m_sprEftScrollXInc = _incX;
            m_sprEftScrollYInc = _incY;
            m_sprEftScrollXCur = 0;
            m_sprEftScrollYCur = 0;

        }

        //***********Animation
        public void Ark_SprAnimPlay()
        {
            //vitesse de l'animation
            m_sprAnmSpeedCur++;
            // m_sprAnmSpeed is the number of calls per frame step: 1 steps on every call and 3
            // steps on every third call.
            if (m_sprAnmSpeedCur >= m_sprAnmSpeed)
            {
                m_sprAnmSpeedCur = 0;

                //Animation du sprite
                m_sprFrmCur++;
                // After the stop frame, playback jumps to the loop frame. A loop frame equal to
                // the stop frame therefore holds on that last frame.
                if (m_sprFrmCur > m_sprFrmStop)
                {
                    m_sprFrmCur = m_sprFrmLoop;
                }
            }
        }

        public void Ark_SprProcessEffect()
        {
            // Alpha
            if (m_sprEftAlphaOn)
            {
                m_sprEftAlphaTimer += m_sprEftAlphaInc;
                if (m_sprEftAlphaTimer > 180)
                {
                    m_sprEftAlphaTimer -= 180;
                }
                // The sine of 0 to 180 degrees rises from 0 to 1 and falls back, so the alpha goes
                // from min up to max and back to min. The result is truncated into the tint's
                // alpha byte.
                m_sprEftAlphaCur = (float)Math.Sin(MathHelper.ToRadians(m_sprEftAlphaTimer)) * (m_sprEftAlphaMax - m_sprEftAlphaMin) + m_sprEftAlphaMin;
                Console.Write("{0}\n", m_sprEftAlphaCur);
                m_sprRGBA.A = (byte)m_sprEftAlphaCur;
            }


            // Scroll
            if (m_sprEftScrollOn)
            {
                m_sprEftScrollXCur += m_sprEftScrollXInc;
                // Scroll offsets wrap by the texture size so they stay within one texture width or
                // height.
                if (m_sprEftScrollXCur > m_texWidth)
                {
                    m_sprEftScrollXCur -= m_texWidth;
                }
                m_sprEftScrollYCur += m_sprEftScrollYInc;
                if (m_sprEftScrollYCur > m_texHeight)
                {
                    m_sprEftScrollYCur -= m_texHeight;
                }
            }
        }
        //***********Ajout Z
        public void Ark_SprDisplayToZSort()
        {
            // Hands this sprite to CLASS_ZSORT.Ark_ZSortAdd instead of drawing it immediately.
            CLASS_ZSORT.Ark_ZSortAdd(this);
        }

        //***********Affichage Sprite
        public void Ark_SprDisplay(Camera2D _camera)
        {
            Vector2 position = Vector2.Zero;
            Vector2 origin = Vector2.Zero;
            Vector2 size = Vector2.Zero;
            Rectangle source = Rectangle.Empty;
            SpriteEffects flipOption = SpriteEffects.None;


            //lancer lanim auto
            if ((m_sprFlg & FLG_SPR.AUTOPLAY) != 0)
            {
                // With the AUTOPLAY flag, which the constructor sets, every display call advances
                // the animation. Without it, the caller must call Ark_SprAnimPlay.
                Ark_SprAnimPlay();
            }

            //effects
            Ark_SprProcessEffect();


            //position sur lecran, taille de laffichage
            position.X = m_sprX;
            position.Y = m_sprY;
            size.X = m_sprScaleX;
            size.Y = m_sprScaleY;

            //flip
            if ((m_sprFlg & FLG_SPR.FLIPH) != 0)     //flip horizontal
            {
                flipOption |= SpriteEffects.FlipHorizontally;
            }
            if ((m_sprFlg & FLG_SPR.FLIPV) != 0)     //flip vertical
            {
                flipOption |= SpriteEffects.FlipVertically;
            }

            //rectangle source
            source.X = (int)(m_sprFrmCur * m_sprFrmWidth + m_sprEftScrollXCur);
            source.Y = (int)m_sprEftScrollYCur;
            source.Width = (int)m_sprFrmWidth;
            source.Height = (int)m_sprFrmHeight;

            // Converts the linear frame index into a sheet cell: each full texture width moves the
            // source one frame row down. For example, on a 256-wide sheet with 64-pixel frames,
            // frame 5 gives x 320, which wraps to x 64, y 64.
            while (source.X >= m_texWidth)
            {
                source.X -= (int)m_texWidth;
                source.Y += (int)m_sprFrmHeight;
            }

            //origin
            origin.X = m_sprOriginX;
            origin.Y = m_sprOriginY;



            // mode blending , additif ou non (SourceAlpha/InverseSourceAlpha ou SourceAlpha/One)
            BlendState blend;
            if (!m_sprAdditive)
            {
                blend = BlendState.NonPremultiplied;
            }
            else
            {
                // Additive blending adds the sprite's colour onto what is already drawn; otherwise
                // straight alpha with NonPremultiplied is used.
                blend = BlendState.Additive;
            }


            // mode texture wrap
            SamplerState sampler;
            if (!m_sprEftScrollOn)
            {
                sampler = SamplerState.LinearClamp;
            }
            else
            {
                // Wrap addressing lets the scroll-shifted source rectangle read past the texture
                // edge and repeat the image.
                sampler = SamplerState.LinearWrap;
            }

            // drawing
            m_spriteBatch.Begin(SpriteSortMode.Deferred, blend, sampler, null, null, null, _camera.Transform);


            // Draw the current frame.
            m_spriteBatch.Draw(m_texture, position, source, m_sprRGBA, m_sprRotationDisplay, origin, size, flipOption, m_sprZDisplay);
            m_spriteBatch.End();


        }

        public float m_sprX { get; set; }
        public float m_sprY { get; set; }

        private float m_sprZDisplay;
        /// <summary>
        /// Callers use a Z of 0 to 1000, which is stored divided by 1000 as the 0 to 1 layer depth
        /// SpriteBatch expects. For example, Z 500 becomes 0.5.
        /// </summary>
        public float m_sprZ
        {
            get
            {
                return (m_sprZDisplay*1000);
            }
            set
            {
                m_sprZDisplay = value /1000;
            }
        }

        public float m_sprScaleX { get; set; }
        public float m_sprScaleY { get; set; }
        
        
        private float m_sprRotationDisplay;
        /// <summary>
        /// Rotation is set in degrees and stored negated in radians, so a positive value turns the
        /// sprite counter-clockwise on screen. For example, 90 becomes -π/2.
        /// </summary>
        public float m_sprRotation
        {
            get
            {
                return ((float)-MathHelper.ToDegrees(m_sprRotationDisplay));
            }
            set
            {
                m_sprRotationDisplay = (float)MathHelper.ToRadians(-value);
            }
        }



        public Color m_sprRGBA;
        /// <summary>
        /// The setter moves the low byte of the value into the top byte of the packed colour and
        /// shifts the other three bytes down one byte; the getter reverses this. 0xFFFFFFFF stays
        /// 0xFFFFFFFF, which is opaque white.
        /// </summary>
        public uint m_sprRGBAHexa
        {
            get
            {
                return ((m_sprRGBA.PackedValue << 8) & 0xFFFFFF00) | ((m_sprRGBA.PackedValue >> 24) & 0xFF);
            }
            set
            {
                m_sprRGBA.PackedValue = (((value >> 8) & 0xFFFFFF) | ((value << 24) & 0xFF000000));
            }
        }
        public FLG_SPR m_sprFlg;
        private bool m_sprAdditive;

        // pour les anim
        public long m_sprFrmWidth;
        public long m_sprFrmHeight;
        public int m_sprFrmNb;
        public int m_sprFrmCur;
        public int m_sprFrmStart;
        public int m_sprFrmStop;
        public int m_sprFrmLoop;
        public float m_sprAnmSpeed;
        public float m_sprAnmSpeedCur;

        // mouvements
        public float m_sprVectX;
        public float m_sprVectY;
        public float m_sprSpeed;

        // effets
        public bool m_sprEftAlphaOn;
        /// <summary>
        /// The alpha timer is in degrees and wraps at 180; m_sprEftAlphaInc is the number of
        /// degrees added per call.
        /// </summary>
        private float m_sprEftAlphaTimer;
        private float m_sprEftAlphaInc;
        private float m_sprEftAlphaCur;
        private int m_sprEftAlphaMin;
        private int m_sprEftAlphaMax;

        public bool m_sprEftScrollOn;
        /// <summary>
        /// These are the scroll increments in pixels per call and the accumulated offsets added to
        /// the source rectangle.
        /// </summary>
        private float m_sprEftScrollXInc;
        private float m_sprEftScrollYInc;
        private float m_sprEftScrollXCur;
        private float m_sprEftScrollYCur;
    }
}
