/*
 * Collects sprites during a frame into per-depth linked lists, then draws them once, from the
 * highest depth to the lowest, and clears the lists. Ark_ZSortInit must run before Ark_ZSortAdd,
 * and Ark_ZSortDisplay consumes and resets each frame's adds.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace SimpleSeriesPlateformer.LowLevel
{
    static class CLASS_ZSORT
    {
        // memory
        private static CLASS_SPR[]		m_zSortSprites;
        /// <summary>
        /// Link from each entry to the next entry at the same depth; -1 ends a list.
        /// </summary>
        private static short[]			m_zSortSpritesIdx;
        /// <summary>
        /// Index of the head entry for each integer depth; -1 means the depth is empty.
        /// </summary>
        private static short[]			m_zSortZLast;
        private static short			m_zSortSpritesIdxCur;
        /// <summary>
        /// This one size caps both the entries per frame and the depth range: m_sprZ must truncate
        /// to 0..8191, and at most 8192 sprites may be added between displays.
        /// </summary>
        private static int              m_zSortSpritesSize = 8192;
        //_____________________________________________________________________________//

        //_____________________________________________________________________________//
        public static void Ark_ZSortInit()
        {
            int i;

            m_zSortSprites = new CLASS_SPR[m_zSortSpritesSize];
            m_zSortSpritesIdx = new short[m_zSortSpritesSize];
            m_zSortZLast = new short[m_zSortSpritesSize];
            
            for (i = 0; i < m_zSortSpritesSize; ++i)
            {
                m_zSortZLast[i] = -1;
                m_zSortSprites[i] = null;
                m_zSortSpritesIdx[i] = -1;
            }
            m_zSortSpritesIdxCur = 0;
        }

        public static void Ark_ZSortAdd(CLASS_SPR _spr)
        {
            int z;
            if(_spr == null)
                return;

            z = (int)_spr.m_sprZ;
            
            m_zSortSprites[m_zSortSpritesIdxCur] = _spr;
            // The new entry becomes the head of its depth list. Adding A then B at z 5 sets
            // head[5]=1, link[1]=0 and link[0]=-1, so B is drawn before A.
            m_zSortSpritesIdx[m_zSortSpritesIdxCur] = m_zSortZLast[z];
            m_zSortZLast[z] = m_zSortSpritesIdxCur;
            m_zSortSpritesIdxCur++;
        }

        public static void Ark_ZSortDisplay(Camera2D _camera)
        {
            int zcur, zlast;
            Vector2 inter;
            // The highest depth is drawn first, so sprites with lower z land on top.
            for (zlast = m_zSortSpritesSize - 1; zlast >= 0; zlast--)
            {
                zcur = m_zSortZLast[zlast];
                while (zcur != -1)
                {
                    if (m_zSortSprites[zcur] != null )
                    {
                        inter = new Vector2(m_zSortSprites[zcur].m_sprX, m_zSortSprites[zcur].m_sprY);
                        inter = Vector2.Transform(inter, _camera.Transform);
                        // Position is taken to screen space by the camera, and only sprites within
                        // -100..1380 horizontally and -100..820 vertically are drawn.
                        if (inter.X >= -100 && inter.X <= 1380 && inter.Y >= -100 && inter.Y <= 820)
                        {
                            m_zSortSprites[zcur].Ark_SprDisplay(_camera);
                        }
                    }
                    zcur = m_zSortSpritesIdx[zcur];
                }
                // Each head is cleared after drawing, and the entry counter below is reset, so the
                // next frame starts empty.
                m_zSortZLast[zlast] = -1;
            }
            m_zSortSpritesIdxCur = 0;

        }
    }
}
