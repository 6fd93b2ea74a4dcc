/*
 * Emits, moves and retires 2D particles ("boulettes"). A model generator owns the particle array,
 * built by Ark_GenInitBoul. Ark_GenClone copies every parameter into a playing generator,
 * including the reference to that array, so all clones of one model draw free slots from the same
 * pool. Each frame, Ark_GenProcessGenerator decides when Ark_GenCreateBoul fires.
 * Ark_GenProcessBoulette ages, moves, fades and retires the live particles, and Ark_GenDisplay
 * queues them for sorted drawing. Recursion links come from stored indices resolved by
 * Ark_GenInitRecursif; CLASS_PARTICULE.Ark_PartStartRecursif receives them at a particle's birth,
 * at intervals during its life and at its death.
 */
using System;
using System.Numerics;
using Microsoft.Xna.Framework;

namespace SimpleSeriesPlateformer.LowLevel
{
    /// <summary>
    /// Generateur de particules. Les modeles sont lus par CLASS_PARTICULE.Ark_PartLoad et gardent
    /// les boulettes ; les generateurs en jeu sont des clones d'un modele, qui emettent dans le
    /// tableau de boulettes de leur modele. Les temps sont en frames, les angles en degres (0 a
    /// droite, 90 en haut).
    /// </summary>
    class CLASS_GEN
    {
        // ATTRIBUTES ==================================================================
        //_______________________________________________________________________________
        public FLG_GEN      m_genFlg;               // flags
        /// <summary>
        /// Left null on a model; Ark_GenClone points it at the model the clone was copied from.
        /// </summary>
        public CLASS_GEN    m_genRef;               // modele d'origine d'un clone
        public CLASS_SPR    m_genSpr;               // sprite des boulettes
        public CLASS_SPR    m_genSprTarget;         // cible des boulettes HOMING
        /// <summary>
        /// Shared by reference between a model and all its clones, so their emissions compete for
        /// the same slots.
        /// </summary>
        public CLASS_BOUL[] m_genBoul;              // boulettes (modele)
        /// <summary>
        /// Incremented in Ark_GenProcessBoulette for each particle that survives its aging step;
        /// among the methods here only Ark_GenClone sets it back to 0.
        /// </summary>
        public int          m_genBoulCount;         // boulettes en vie a cette frame
        public int          m_genSprHandler;        // index du sprite (a partir de 1)

        // position
        public float m_genCoordX, m_genCoordY, m_genCoordZ, m_genZ;
        // angles
        public float m_genAngStart, m_genAngStop, m_genAngInc, m_genAngCur, m_genAngEcart;
        // emission
        public short m_genFreq, m_genFreqCur, m_genBoulItNb, m_genIterStart, m_genBoulNbMax;
        /// <summary>
        /// m_genTimeCur at -1 marks a generator that has not run yet; m_genTimeActif and
        /// m_genTimePause are lengths in frames, and 0 for the active time means no time limit.
        /// </summary>
        public short m_genTimeActif, m_genTimePause, m_genTimeCur;
        // limites d'ecran, autour du point d'emission (0 : pas de limite)
        public short m_genScrLimitLeft, m_genScrLimitRight, m_genScrLimitUp, m_genScrLimitDown;
        // gravite
        public float m_genGravVectX, m_genGravVectY, m_genGravAngle, m_genGravForce;
        // recursivite
        public short m_genRecInterFreq, m_genRecInterNb, m_genRecInterNbCur;
        /// <summary>
        /// An index of -1 (the constructor's value) or one beyond the loaded count leaves the
        /// matching link below null, which disables that recursion.
        /// </summary>
        public short m_genRecStartIdx, m_genRecEndIdx, m_genRecInterIdx;
        /// <summary>
        /// Forwarded unchanged to Ark_PartStartRecursif along with the link.
        /// </summary>
        public ushort m_genRecStartMask, m_genRecEndMask, m_genRecInterMask;
        public CLASS_GEN m_genRecStart, m_genRecEnd, m_genRecInter;
        // boulettes
        public short m_genBoulLife;
        public float m_genBoulRotate;
        /// <summary>
        /// m_genSpeedInc is added to the speed every frame; under ACC_LIN its absolute value is
        /// used, with the drawn speed as a ceiling.
        /// </summary>
        public float m_genSpeedMin, m_genSpeedMax, m_genSpeedInc;
        /// <summary>
        /// Min and max bound the per-particle scale draw; m_genScaleIn and m_genScaleOut are the
        /// frame counts of growth after birth and shrink before death.
        /// </summary>
        public float m_genScaleXMin, m_genScaleYMin, m_genScaleXMax, m_genScaleYMax, m_genScaleIn, m_genScaleOut;
        /// <summary>
        /// Alpha bounds are on the 0..255 byte scale; the fade values are frame counts, as for the
        /// scale.
        /// </summary>
        public short m_genAlphaMin, m_genAlphaMax, m_genFadeIn, m_genFadeOut;
        public short m_genFrmStart, m_genFrmStop, m_genFrmLoop, m_genFrmCur;
        public short m_genAnmSpeed, m_genAnmSpeedCur;
        // aleatoire
        public short m_genRndFreq, m_genRndBoulLife;
        public float m_genRndCoordX, m_genRndCoordY, m_genRndAngle, m_genRndSpeed, m_genRndScale;
        /// <summary>
        /// Each set bit of m_genRndMaskOnce is an MSK_RANDOM flag whose random term is drawn once
        /// per generator instead of once per particle.
        /// </summary>
        public short m_genRndAlpha, m_genRndFrame, m_genRndMaskOnce;

        /// <summary>
        /// One slot per flag bit position, found with Log2 of the flag's value, so a single flag
        /// maps to one slot.
        /// </summary>
        private float[] m_genRndOnce = new float[8];    // tirages faits une fois par generateur

        //_____________________________________________________________________________//
        public CLASS_GEN(CLASS_SPR _spr, int _sprHandler)
        {
            m_genSpr = _spr;
            m_genSprHandler = _sprHandler;
            // Starting every recursion index at -1 keeps every link null unless loading sets an
            // index.
            m_genRecStartIdx = m_genRecEndIdx = m_genRecInterIdx = -1;
        }

        //_____________________________________________________________________________//
        public void Ark_GenInitBoul(CLASS_SPR _spr)
        {
            int i;

            m_genSpr = _spr;
            // The GENREF flag marks this generator as a model that owns particles.
            m_genFlg |= FLG_GEN.GENREF;
            // With no maximum, no array is made and Ark_GenCreateBoul later returns without
            // emitting.
            if (m_genBoulNbMax <= 0)
                return;
            m_genBoul = new CLASS_BOUL[m_genBoulNbMax];
            for (i = 0; i < m_genBoulNbMax; ++i)
            {
                // Each particle's constructor copies the sprite, so particles animate and move
                // independently.
                m_genBoul[i] = new CLASS_BOUL(_spr);
            }
        }

        //_____________________________________________________________________________//
        public void Ark_GenInitRecursif(CLASS_GEN[] _generators)
        {
            m_genRecStart = Ark_GenLink(_generators, m_genRecStartIdx);
            m_genRecEnd = Ark_GenLink(_generators, m_genRecEndIdx);
            m_genRecInter = Ark_GenLink(_generators, m_genRecInterIdx);
        }

        private static CLASS_GEN Ark_GenLink(CLASS_GEN[] _generators, int _idx)
        {
            // Bounded by the loaded generator count rather than by the array length.
            if (_idx < 0 || _idx >= CLASS_PARTICULE.m_partGeneratorNb)
                return null;
            return _generators[_idx];
        }

        //_____________________________________________________________________________//
        public void Ark_GenClone(CLASS_GEN _ref)
        {
            int i;

            m_genRef = _ref;
            m_genFlg = _ref.m_genFlg;
            // Only the array reference is copied, not the particles, so killing a clone leaves the
            // particles in the model's pool.
            m_genSpr = _ref.m_genSpr; m_genSprTarget = _ref.m_genSprTarget; m_genBoul = _ref.m_genBoul; m_genSprHandler = _ref.m_genSprHandler;
            m_genCoordX = _ref.m_genCoordX; m_genCoordY = _ref.m_genCoordY; m_genCoordZ = _ref.m_genCoordZ; m_genZ = _ref.m_genZ;
            m_genAngStart = _ref.m_genAngStart; m_genAngStop = _ref.m_genAngStop; m_genAngInc = _ref.m_genAngInc; m_genAngCur = _ref.m_genAngCur; m_genAngEcart = _ref.m_genAngEcart;
            m_genFreq = _ref.m_genFreq; m_genFreqCur = _ref.m_genFreqCur; m_genBoulItNb = _ref.m_genBoulItNb; m_genIterStart = _ref.m_genIterStart; m_genBoulNbMax = _ref.m_genBoulNbMax;
            m_genTimeActif = _ref.m_genTimeActif; m_genTimePause = _ref.m_genTimePause; m_genTimeCur = _ref.m_genTimeCur;
            m_genScrLimitLeft = _ref.m_genScrLimitLeft; m_genScrLimitRight = _ref.m_genScrLimitRight; m_genScrLimitUp = _ref.m_genScrLimitUp; m_genScrLimitDown = _ref.m_genScrLimitDown;
            m_genGravVectX = _ref.m_genGravVectX; m_genGravVectY = _ref.m_genGravVectY; m_genGravAngle = _ref.m_genGravAngle; m_genGravForce = _ref.m_genGravForce;
            m_genRecInterFreq = _ref.m_genRecInterFreq; m_genRecInterNb = _ref.m_genRecInterNb; m_genRecInterNbCur = _ref.m_genRecInterNbCur;
            m_genRecStartIdx = _ref.m_genRecStartIdx; m_genRecEndIdx = _ref.m_genRecEndIdx; m_genRecInterIdx = _ref.m_genRecInterIdx;
            m_genRecStartMask = _ref.m_genRecStartMask; m_genRecEndMask = _ref.m_genRecEndMask; m_genRecInterMask = _ref.m_genRecInterMask;
            // The links are copied as they stand, so the model must have gone through
            // Ark_GenInitRecursif before cloning for the clone to recurse.
            m_genRecStart = _ref.m_genRecStart; m_genRecEnd = _ref.m_genRecEnd; m_genRecInter = _ref.m_genRecInter;
            m_genBoulLife = _ref.m_genBoulLife; m_genBoulRotate = _ref.m_genBoulRotate;
            m_genSpeedMin = _ref.m_genSpeedMin; m_genSpeedMax = _ref.m_genSpeedMax; m_genSpeedInc = _ref.m_genSpeedInc;
            m_genScaleXMin = _ref.m_genScaleXMin; m_genScaleYMin = _ref.m_genScaleYMin; m_genScaleXMax = _ref.m_genScaleXMax; m_genScaleYMax = _ref.m_genScaleYMax; m_genScaleIn = _ref.m_genScaleIn; m_genScaleOut = _ref.m_genScaleOut;
            m_genAlphaMin = _ref.m_genAlphaMin; m_genAlphaMax = _ref.m_genAlphaMax; m_genFadeIn = _ref.m_genFadeIn; m_genFadeOut = _ref.m_genFadeOut;
            m_genFrmStart = _ref.m_genFrmStart; m_genFrmStop = _ref.m_genFrmStop; m_genFrmLoop = _ref.m_genFrmLoop; m_genFrmCur = _ref.m_genFrmCur;
            m_genAnmSpeed = _ref.m_genAnmSpeed; m_genAnmSpeedCur = _ref.m_genAnmSpeedCur;
            m_genRndFreq = _ref.m_genRndFreq; m_genRndBoulLife = _ref.m_genRndBoulLife;
            m_genRndCoordX = _ref.m_genRndCoordX; m_genRndCoordY = _ref.m_genRndCoordY; m_genRndAngle = _ref.m_genRndAngle; m_genRndSpeed = _ref.m_genRndSpeed; m_genRndScale = _ref.m_genRndScale;
            m_genRndAlpha = _ref.m_genRndAlpha; m_genRndFrame = _ref.m_genRndFrame; m_genRndMaskOnce = _ref.m_genRndMaskOnce;
            // A fresh clone starts with no counted particles.
            m_genBoulCount = 0;

            // les parametres marques dans m_genRndMaskOnce sont tires une fois pour tout le generateur
            for (i = 0; i < m_genRndOnce.Length; ++i)
            {
                // Drawn fresh on every clone, so two clones of one model differ while all
                // particles of one clone share the masked values.
                m_genRndOnce[i] = Ark_GenRnd();
            }
        }

        //_____________________________________________________________________________//
        public void Ark_GenKill()
        {
            // le generateur n'emet plus ; ses boulettes finissent leur vie
            m_genFlg |= FLG_GEN.TOKILL;
        }

        //_____________________________________________________________________________//
        public void Ark_GenSetCoordXY(float _x, float _y)
        {
            m_genCoordX = _x;
            m_genCoordY = _y;
        }

        //_____________________________________________________________________________//
        public void Ark_GenProcessGenerator()
        {
            // A kill takes effect on the next call: both flags are cleared and emission stops,
            // while particles already in the pool keep running.
            if ((m_genFlg & FLG_GEN.TOKILL) != 0)
            {
                m_genFlg &= ~(FLG_GEN.ACTIVE | FLG_GEN.TOKILL);
                return;
            }
            if ((m_genFlg & FLG_GEN.ACTIVE) == 0)
                return;

            // premiere frame : salve de depart
            if (m_genTimeCur == -1)
            {
                // Zeroing m_genFreqCur makes a generator with a frequency emit on this very frame,
                // since the decrement below takes it to -1.
                m_genTimeCur = 0;
                m_genFreqCur = 0;
                if (m_genIterStart > 0)
                    Ark_GenCreateBoul(m_genIterStart);
            }
            // Example with an active time of 10 and a pause of 5: frames 1 to 10 emit; 11 to 14
            // return; frame 15 resets the time to 0, so emission resumes on the next frame.
            m_genTimeCur++;

            // temps actif puis pause ; sans pause le generateur meurt a la fin de son temps actif
            if (m_genTimeActif > 0 && m_genTimeCur > m_genTimeActif)
            {
                // Without a pause, the generator switches off for good on the first frame past its
                // active time.
                if (m_genTimePause <= 0)
                {
                    m_genFlg &= ~FLG_GEN.ACTIVE;
                    return;
                }
                if (m_genTimeCur >= m_genTimeActif + m_genTimePause)
                    m_genTimeCur = 0;
                return;
            }

            // frequence d'emission
            if (m_genFreq > 0)
            {
                // The countdown is frozen during pauses, since those frames return above.
                m_genFreqCur--;
                if (m_genFreqCur <= 0)
                {
                    Ark_GenCreateBoul(m_genBoulItNb);
                    // Next(n + 1) yields 0 to n, so with a frequency of 4 and a random part of 2
                    // the next emission comes 4 to 6 frames later.
                    m_genFreqCur = (short)(m_genFreq + (m_genRndFreq > 0 ? CLASS_TOOLS.m_random.Next(m_genRndFreq + 1) : 0));
                }
            }
        }

        //_____________________________________________________________________________//
        // tirage dans -1..1
        private static float Ark_GenRnd()
        {
            // Uniform in [-1, 1), since NextDouble is in [0, 1).
            return (float)(CLASS_TOOLS.m_random.NextDouble() * 2.0 - 1.0);
        }

        // tirage d'un parametre : celui du generateur si son bit est dans m_genRndMaskOnce
        private float Ark_GenRnd(MSK_RANDOM _msk)
        {
            if ((m_genRndMaskOnce & (int)_msk) == 0)
                return Ark_GenRnd();
            // A masked parameter reuses the value drawn at clone time.
            return m_genRndOnce[BitOperations.Log2((uint)_msk)];
        }

        //_____________________________________________________________________________//
        public void Ark_GenCreateBoul(int _nb)
        {
            int i, k, frm;
            float angle, speed, scale;
            CLASS_BOUL boul;
            CLASS_SPR spr;

            if (m_genBoul == null)
                return;
            k = 0;
            // Takes free slots from the start of the pool; when fewer than _nb are free, only the
            // free ones are used and the rest are dropped without notice.
            for (i = 0; i < m_genBoul.Length && k < _nb; ++i)
            {
                boul = m_genBoul[i];
                if (boul.m_boulActive)
                    continue;
                k++;
                spr = boul.m_boulSpr;

                // vie et position
                boul.m_boulActive = true;
                boul.m_boulLife = 0;
                // Truncated toward zero and floored at 1; a life of 60 with a random part of 10
                // and a draw of -0.35 gives 56.5, then 56 frames.
                boul.m_boulLifeMax = Math.Max(1, (int)(m_genBoulLife + Ark_GenRnd(MSK_RANDOM.LIFE) * m_genRndBoulLife));
                spr.m_sprX = m_genCoordX + Ark_GenRnd(MSK_RANDOM.COORDX) * m_genRndCoordX;
                spr.m_sprY = m_genCoordY + Ark_GenRnd(MSK_RANDOM.COORDY) * m_genRndCoordY;
                spr.m_sprZ = m_genZ;
                // The spawn point is kept as the origin of the per-particle screen limits.
                boul.m_boulStartX = spr.m_sprX;
                boul.m_boulStartY = spr.m_sprY;

                // angle : de m_genAngStart a m_genAngStop par pas de m_genAngInc, avec l'ecart
                angle = m_genAngCur + Ark_GenRnd() * m_genAngEcart + Ark_GenRnd(MSK_RANDOM.ANGLE) * m_genRndAngle;
                m_genAngCur += m_genAngInc;
                // With a start of 0, a stop of 90 and a step of 30, the angles run 0, 30, 60, 90
                // and then back to 0, so the stop angle is included; a zero step keeps the angle
                // fixed.
                if ((m_genAngInc > 0 && m_genAngCur > m_genAngStop) || (m_genAngInc < 0 && m_genAngCur < m_genAngStop))
                    m_genAngCur = m_genAngStart;
                boul.m_boulAngle = angle;
                boul.m_boulVectX = (float)Math.Cos(MathHelper.ToRadians(angle));
                // Sine is negated because screen Y grows downward: 90 degrees gives (0, -1),
                // straight up.
                boul.m_boulVectY = -(float)Math.Sin(MathHelper.ToRadians(angle));

                // vitesse ; ACC_LIN part de 0 et accelere jusqu'a la vitesse tiree
                speed = m_genSpeedMin + (float)CLASS_TOOLS.m_random.NextDouble() * (m_genSpeedMax - m_genSpeedMin) + Ark_GenRnd(MSK_RANDOM.SPEED) * m_genRndSpeed;
                boul.m_boulSpeedMax = Math.Max(0, speed);
                boul.m_boulSpeed = (m_genFlg & FLG_GEN.ACC_LIN) != 0 ? 0 : boul.m_boulSpeedMax;
                // Clears gravity velocity left over from the slot's previous particle.
                boul.m_boulGravX = 0;
                boul.m_boulGravY = 0;

                // homothetie et transparence
                scale = (float)CLASS_TOOLS.m_random.NextDouble();
                boul.m_boulScaleX = Math.Max(0, m_genScaleXMin + scale * (m_genScaleXMax - m_genScaleXMin) + Ark_GenRnd(MSK_RANDOM.SCALE) * m_genRndScale);
                boul.m_boulScaleY = Math.Max(0, m_genScaleYMin + scale * (m_genScaleYMax - m_genScaleYMin) + Ark_GenRnd(MSK_RANDOM.SCALE) * m_genRndScale);
                boul.m_boulAlpha = MathHelper.Clamp(m_genAlphaMin + (float)CLASS_TOOLS.m_random.NextDouble() * (m_genAlphaMax - m_genAlphaMin) + Ark_GenRnd(MSK_RANDOM.ALPHA) * m_genRndAlpha, 0, 255);

                // animation
                frm = MathHelper.Clamp(m_genFrmCur + (int)(Ark_GenRnd(MSK_RANDOM.FRAME) * m_genRndFrame), 0, spr.m_sprFrmNb - 1);
                // The frame is assigned after Ark_SprSetAnim, so the random start frame is the
                // value left in m_sprFrmCur.
                spr.Ark_SprSetAnim(m_genAnmSpeed, m_genAnmSpeedCur, m_genFrmStart, m_genFrmStop, m_genFrmLoop);
                spr.m_sprFrmCur = frm;
                spr.Ark_SprSetAdditive((m_genFlg & FLG_GEN.ADDITIVE) != 0);
                spr.m_sprRotation = (m_genFlg & (FLG_GEN.ORIENT | FLG_GEN.ORIENTSTART)) != 0 ? angle : 0;
                // The intermediate recursion counter of the particle starts from the generator's
                // current count.
                boul.m_boulRecInterNb = m_genRecInterNbCur;
                boul.m_boulTarget = m_genSprTarget;
                // Applies the age-0 scale and alpha; with a scale-in or fade-in set, the particle
                // starts at 0 and grows.
                Ark_GenSetBoulSpr(boul);

                if (m_genRecStart != null)
                    CLASS_PARTICULE.Ark_PartStartRecursif(m_genRef ?? this, m_genRecStart, boul, m_genRecStartMask, angle);
            }
        }

        //_____________________________________________________________________________//
        // homothetie et transparence du sprite selon l'age (entree et sortie)
        private void Ark_GenSetBoulSpr(CLASS_BOUL _boul)
        {
            float scale, alpha;
            int left;

            // Frames left before death; a scale-in of 10 at age 5 gives 5 / 10 = 0.5.
            left = _boul.m_boulLifeMax - _boul.m_boulLife;
            scale = 1;
            if (m_genScaleIn > 0 && _boul.m_boulLife < m_genScaleIn)
                scale = _boul.m_boulLife / m_genScaleIn;
            if (m_genScaleOut > 0 && left < m_genScaleOut)
                scale = Math.Min(scale, left / m_genScaleOut);
            _boul.m_boulSpr.m_sprScaleX = _boul.m_boulScaleX * scale;
            _boul.m_boulSpr.m_sprScaleY = _boul.m_boulScaleY * scale;

            alpha = 1;
            if (m_genFadeIn > 0 && _boul.m_boulLife < m_genFadeIn)
                alpha = _boul.m_boulLife / (float)m_genFadeIn;
            if (m_genFadeOut > 0 && left < m_genFadeOut)
                alpha = Math.Min(alpha, left / (float)m_genFadeOut);
            _boul.m_boulSpr.m_sprRGBA.A = (byte)(_boul.m_boulAlpha * alpha);
        }

        //_____________________________________________________________________________//
        public void Ark_GenProcessBoulette()
        {
            int i;
            float dx, dy, len, gravX, gravY;
            CLASS_BOUL boul;
            CLASS_SPR spr;

            // gravite du generateur, la meme pour toutes ses boulettes a cette frame
            gravX = m_genGravVectX + m_genGravForce * (float)Math.Cos(MathHelper.ToRadians(m_genGravAngle));
            gravY = m_genGravVectY - m_genGravForce * (float)Math.Sin(MathHelper.ToRadians(m_genGravAngle));

            for (i = 0; i < m_genBoul.Length; ++i)
            {
                boul = m_genBoul[i];
                if (!boul.m_boulActive)
                    continue;
                spr = boul.m_boulSpr;

                // fin de vie
                boul.m_boulLife++;
                // A life max of 1 ends on the first processing. The end recursion fires only here,
                // from the last position and the start angle.
                if (boul.m_boulLife >= boul.m_boulLifeMax)
                {
                    boul.m_boulActive = false;
                    if (m_genRecEnd != null)
                        CLASS_PARTICULE.Ark_PartStartRecursif(this, m_genRecEnd, boul, m_genRecEndMask, boul.m_boulAngle);
                    continue;
                }
                m_genBoulCount++;

                // vitesse
                if ((m_genFlg & FLG_GEN.ACC_LIN) != 0)
                    boul.m_boulSpeed = Math.Min(boul.m_boulSpeed + Math.Abs(m_genSpeedInc), boul.m_boulSpeedMax);
                else
                    boul.m_boulSpeed = Math.Max(0, boul.m_boulSpeed + m_genSpeedInc);

                // suivi de la cible
                if ((m_genFlg & FLG_GEN.HOMING) != 0 && boul.m_boulTarget != null)
                {
                    dx = boul.m_boulTarget.m_sprX - spr.m_sprX;
                    dy = boul.m_boulTarget.m_sprY - spr.m_sprY;
                    len = (float)Math.Sqrt(dx * dx + dy * dy);
                    // Skipped on the target itself, where the direction is undefined.
                    if (len > 0)
                    {
                        // The unit vector to the target is blended in at 10% per frame, so the
                        // turn is gradual.
                        boul.m_boulVectX += (dx / len - boul.m_boulVectX) * 0.1f;
                        boul.m_boulVectY += (dy / len - boul.m_boulVectY) * 0.1f;
                    }
                }

                // gravite
                boul.m_boulGravX += gravX;
                boul.m_boulGravY += gravY;

                // deplacement
                dx = boul.m_boulVectX * boul.m_boulSpeed + boul.m_boulGravX;
                dy = boul.m_boulVectY * boul.m_boulSpeed + boul.m_boulGravY;
                spr.m_sprX += dx;
                spr.m_sprY += dy;

                // rotation
                if ((m_genFlg & FLG_GEN.ORIENT) != 0)
                {
                    // The rotation follows the actual displacement, gravity included; with no
                    // displacement, the last rotation is kept.
                    if (dx != 0 || dy != 0)
                        spr.m_sprRotation = MathHelper.ToDegrees((float)Math.Atan2(-dy, dx));
                }
                else if ((m_genFlg & FLG_GEN.ORIENTSTART) == 0)
                    spr.m_sprRotation += m_genBoulRotate;

                // Scale and alpha follow the age just incremented.
                Ark_GenSetBoulSpr(boul);

                // limites autour du point de depart
                if ((m_genScrLimitLeft > 0 && spr.m_sprX < boul.m_boulStartX - m_genScrLimitLeft)
                    || (m_genScrLimitRight > 0 && spr.m_sprX > boul.m_boulStartX + m_genScrLimitRight)
                    || (m_genScrLimitUp > 0 && spr.m_sprY < boul.m_boulStartY - m_genScrLimitUp)
                    || (m_genScrLimitDown > 0 && spr.m_sprY > boul.m_boulStartY + m_genScrLimitDown))
                {
                    boul.m_boulActive = false;
                    continue;
                }

                // recursivite intermediaire
                if (m_genRecInter != null && m_genRecInterFreq > 0 && boul.m_boulLife % m_genRecInterFreq == 0
                    && (m_genRecInterNb <= 0 || boul.m_boulRecInterNb < m_genRecInterNb))
                {
                    boul.m_boulRecInterNb++;
                    CLASS_PARTICULE.Ark_PartStartRecursif(this, m_genRecInter, boul, m_genRecInterMask, boul.m_boulAngle);
                }
            }
        }

        //_____________________________________________________________________________//
        public void Ark_GenDisplay()
        {
            int i;

            if (m_genBoul == null)
                return;
            for (i = 0; i < m_genBoul.Length; ++i)
            {
                if (m_genBoul[i].m_boulActive)
                    m_genBoul[i].m_boulSpr.Ark_SprDisplayToZSort();
            }
        }
    }
}
