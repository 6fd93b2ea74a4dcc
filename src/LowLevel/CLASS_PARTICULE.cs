/*
 * Holds the particle system as static state: template generators read from a binary file, a fixed
 * pool of clones that are the generators actually running, and the sprite resources the templates
 * draw with. Ark_PartInit must run first to allocate the arrays, and Ark_PartLoad then fills the
 * templates and sprites. Ark_PartStartGenerator copies a template into a free pool slot and
 * returns it so callers can move or kill it. m_partGeneratorHeapNb marks the used prefix of the
 * pool: starting grows it, Ark_PartProcessGenerator trims it, and Ark_PartKillAllGenerator empties
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace SimpleSeriesPlateformer.LowLevel
{
    static class CLASS_PARTICULE
    {
        // ATTRIBUTES ==================================================================
        //_______________________________________________________________________________

        // GENERATORS ___________________________________________________________________
        public static CLASS_GEN[]	m_partGenerator;			// tableau de generateur
        /// <summary>
        /// Every slot holds an object created in Ark_PartInit, so starting a generator copies into
        /// an existing object instead of allocating.
        /// </summary>
        static CLASS_GEN[]	m_partGeneratorClone;		// tableau de clone generateur
        private static int				m_partGeneratorSize;		// taille du tableau genenrateur
        private static int				m_partGeneratorCloneSize;	// taille du tableau de generateur clone
		public static int       m_partGeneratorNb;			// nombre de generateur pointé par la variable m_partGenerator
        /// <summary>
        /// Only slots below this count are scanned, processed or killed; slots past it count as
        /// free.
        /// </summary>
        private static int				m_partGeneratorHeapNb;		// nombre de generateur clone en jeu (prochain indexe d'ajout clone)
		/// <summary>
		/// Receives the incremented count on every append, including one that overflows the pool,
		/// so it can read one more than the pool size.
		/// </summary>
		public static int m_partGeneratorHeapNbCOPY;

        // SPRITES RESSOURCES ____________________________________________________________
        private static CLASS_SPR[]	m_partSprRessource;
        private static int				m_partSprRessourceNb;



        //_____________________________________________________________________________//
		public static void Ark_PartInit(int _tableGenSize, int _tableGenCloneSize)
		{
            int i;

            m_partGeneratorSize = _tableGenSize;
			m_partGenerator = new CLASS_GEN[m_partGeneratorSize];
			m_partGeneratorNb = 0;
			m_partGeneratorHeapNb = 0;
            
			m_partGeneratorCloneSize = _tableGenCloneSize;
			m_partGeneratorClone = new CLASS_GEN[m_partGeneratorCloneSize];
			// Pre-filling each slot gives Ark_GenClone an object to copy into.
			for(i = 0; i < m_partGeneratorCloneSize; ++i)
			{
				m_partGeneratorClone[i] = new CLASS_GEN(null,-1);
			}

            // Fixed at 100 entries, so a particle file may name at most 100 sprites.
            m_partSprRessource = new CLASS_SPR[100];
            m_partSprRessourceNb = 0;
        }

        //_______________________________________________________________________________//
        public static void Ark_PartLoad(string _path, string _fichier, ContentManager _content, SpriteBatch _spriteBatch)
        {
            string pathtmp;
            BinaryReader br;
            int i;
            int gennb, sprnamenb;
			pathtmp = Path.Combine(StorageContainer.TitleLocation, "Content/" + _path + _fichier);
			
            using (FileStream file = new FileStream(pathtmp, FileMode.Open, FileAccess.Read))
	        using (br = new BinaryReader(file, Encoding.ASCII))
	        {
	        // The header is eight 32-bit ints, and only the third (generator count) and fifth
	        // (sprite-name count) are kept, each passed through the CLASS_TOOLS endian conversion.
	        // The other reads only advance the stream.
	        br.ReadInt32();
	        br.ReadInt32();
	        gennb = CLASS_TOOLS.Ark_ToolsConvertEndianInt32(br.ReadInt32());
	        br.ReadInt32();
	        sprnamenb =  CLASS_TOOLS.Ark_ToolsConvertEndianInt32(br.ReadInt32());
	        br.ReadInt32();
	        br.ReadInt32();
	        br.ReadInt32();
	        // Each sprite name is a fixed 64-character field cut at its first '\0'. A trailing
	        // ".wiispr" (7 characters) is dropped, and the name, prefixed with _path, is loaded as
	        // a sprite.
	        for(i = 0; i < sprnamenb; ++i)
	        {
                String tmp = new string(br.ReadChars(64));
                int nbfin = tmp.Length - tmp.IndexOf('\0');
                tmp = tmp.Remove(tmp.IndexOf('\0'), nbfin);

                if (tmp.EndsWith(".wiispr"))
                    tmp = tmp.Remove(tmp.Length - 7, 7);
                m_partSprRessource[i] = new CLASS_SPR(_path + tmp, _content, _spriteBatch);
	        }
	        m_partSprRessourceNb = sprnamenb;
	        // Each generator record has a fixed layout read field by field, and the bare Read
	        // calls skip fields that are not kept. Removing or reordering any read would shift
	        // every later field and record. The record count must fit the _tableGenSize given to
	        // Ark_PartInit.
	        for(i = 0; i < gennb; ++i)
	        {
                CLASS_GEN current = new CLASS_GEN(null, -1);
                br.ReadInt32(); current.m_genSprHandler = CLASS_TOOLS.Ark_ToolsConvertEndianInt32(br.ReadInt32());
		        br.ReadInt32(); br.ReadInt32(); current.m_genCoordX = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genCoordY = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genCoordZ = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genAngStart = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genAngStop = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genAngInc = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genAngCur = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genAngEcart = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genFreq = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genFreqCur = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genBoulItNb = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genTimeActif = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genTimePause = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genTimeCur = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genIterStart = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); br.ReadInt16(); br.ReadInt16(); current.m_genBoulNbMax = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16());
		        br.ReadInt16(); br.ReadInt16();
		        current.m_genScrLimitLeft = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16());	current.m_genScrLimitRight = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genScrLimitUp = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genScrLimitDown = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16());

		        current.m_genZ = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle());
		        br.ReadSingle(); br.ReadSingle();
		        current.m_genFlg = (FLG_GEN)CLASS_TOOLS.Ark_ToolsConvertEndianUInt32(br.ReadUInt32());
		        br.ReadInt32(); br.ReadInt32(); br.ReadInt32(); br.ReadSingle();
		        current.m_genGravVectX = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genGravVectY = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genGravAngle = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genGravForce = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle());
		        br.ReadInt16(); br.ReadInt16(); br.ReadSingle(); br.ReadSingle(); br.ReadSingle();
		        current.m_genRecInterFreq = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genRecInterNb = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genRecInterNbCur = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genRecStartIdx = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genRecEndIdx = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genRecInterIdx = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16());
		        br.ReadInt32(); br.ReadInt32(); br.ReadInt32();
		        current.m_genRecStartMask = CLASS_TOOLS.Ark_ToolsConvertEndianUInt16(br.ReadUInt16()); current.m_genRecEndMask = CLASS_TOOLS.Ark_ToolsConvertEndianUInt16(br.ReadUInt16()); current.m_genRecInterMask = CLASS_TOOLS.Ark_ToolsConvertEndianUInt16(br.ReadUInt16());
		        current.m_genBoulLife = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genBoulRotate = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); br.ReadSingle(); br.ReadSingle();
		        current.m_genSpeedMin = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genSpeedMax = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genSpeedInc = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle());
		        current.m_genScaleXMin = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genScaleYMin = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genScaleXMax = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genScaleYMax = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genScaleIn = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genScaleOut = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle());
		        current.m_genAlphaMin = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genAlphaMax = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genFadeIn = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genFadeOut = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16());
		        current.m_genFrmStart = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genFrmStop = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genFrmLoop = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genFrmCur = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16());
		        current.m_genAnmSpeed = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genAnmSpeedCur = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); br.ReadInt16(); br.ReadInt16(); br.ReadInt16(); br.ReadInt16(); br.ReadInt16(); br.ReadInt16(); br.ReadInt32();
		        current.m_genRndFreq = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16());
		        current.m_genRndBoulLife = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genRndCoordX = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genRndCoordY = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genRndAngle = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genRndSpeed = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); current.m_genRndScale = CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(br.ReadSingle()); br.ReadSingle(); current.m_genRndAlpha = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); current.m_genRndFrame = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16()); br.ReadInt16(); current.m_genRndMaskOnce = CLASS_TOOLS.Ark_ToolsConvertEndianInt16(br.ReadInt16());
		        br.ReadInt32(); br.ReadInt32(); br.ReadInt32(); br.ReadInt32(); br.ReadInt32(); br.ReadInt32(); br.ReadInt32(); br.ReadInt32(); br.ReadInt32();
                // m_genSprHandler is 1-based in the file: handler 1 selects m_partSprRessource[0].
                current.Ark_GenInitBoul(m_partSprRessource[current.m_genSprHandler-1]);
                m_partGenerator[i] = current;
	        }
	        m_partGeneratorNb = gennb;
	        // Links run in a second pass, after the whole template array is filled, because each
	        // call receives the entire array.
	        for(i = 0 ; i < gennb; ++i)
	        {
		        m_partGenerator[i].Ark_GenInitRecursif(m_partGenerator);
	        }
	        }

        }

        //_____________________________________________________________________________//
        public static CLASS_GEN Ark_PartStartGenerator(int _idx)
        {
		    // Out-of-range indices give null instead of throwing; before Ark_PartLoad,
		    // m_partGeneratorNb is 0, so every index does.
		    if(_idx < 0 || _idx >= m_partGeneratorNb)
			    return null;
		    return Ark_PartStartGenerator(m_partGenerator[_idx]);
        }
        public static CLASS_GEN Ark_PartStartGenerator(CLASS_GEN _genRef)
        {
            int i;
	        int id;

	        // A template with no particles cannot be started.
	        if(_genRef.m_genBoul == null)
		        return null;
	        id = -1;
	        // The first pass reuses the lowest used slot that is neither active nor waiting to be
	        // killed.
	        for(i = 0; i < m_partGeneratorHeapNb; ++i)
	        {
		        if(((m_partGeneratorClone[i].m_genFlg & FLG_GEN.ACTIVE) == 0) && ((m_partGeneratorClone[i].m_genFlg & FLG_GEN.TOKILL) == 0))
		        {
			        id = i;
			        break;
		        }
	        }
	        // With no free slot, the clone is appended after the used prefix. For a pool of 4 with
	        // four busy slots, id becomes 4 and the count reaches 5, which exceeds 4, so the count
	        // is put back to 4 and null is returned.
	        if(id == -1)
	        {
		        id = m_partGeneratorHeapNb++;
		        m_partGeneratorHeapNbCOPY = m_partGeneratorHeapNb;
		        if(m_partGeneratorHeapNb > m_partGeneratorCloneSize)
		        {
			        m_partGeneratorHeapNb = m_partGeneratorCloneSize;
			        return null;
		        }
	        }
	        // The clone takes the template's settings, then is forced ACTIVE with SEQSENS set.
	        m_partGeneratorClone[id].Ark_GenClone(_genRef);
	        m_partGeneratorClone[id].m_genFlg |= FLG_GEN.ACTIVE;
	        m_partGeneratorClone[id].m_genFlg |= FLG_GEN.SEQSENS;
	        // GENREF is subtracted only when set, which clears that one bit and leaves the others;
	        // a started clone is never marked as a template.
	        if((m_partGeneratorClone[id].m_genFlg & FLG_GEN.GENREF) != 0)
		        m_partGeneratorClone[id].m_genFlg -= FLG_GEN.GENREF;
	        // The angle returns to its start and the time to -1, so every start begins the same
	        // sequence.
	        m_partGeneratorClone[id].m_genAngCur = m_partGeneratorClone[id].m_genAngStart;
	        m_partGeneratorClone[id].m_genTimeCur = -1;
	        return m_partGeneratorClone[id];
        }

        //_____________________________________________________________________________//
        public static CLASS_GEN Ark_PartStartRecursif(CLASS_GEN _generateurSrc, CLASS_GEN _generateurDst, CLASS_BOUL _boulette, ushort _mask, float _angle)
        {
	        // A generator cannot feed itself; a null destination also ends in null because newGen
	        // is the destination.
	        if(_generateurSrc == _generateurDst)
		        return null;
            CLASS_GEN newGen = _generateurDst;
	        if(_generateurDst != null)
	        {
		        _generateurDst.m_genSprTarget = _generateurSrc.m_genSprTarget;
		        // With GEN, a fresh clone of the destination is started and receives the copies
		        // below; if the pool is full, null is returned and nothing changes.
		        if((_mask & (int)MSK_RECURS.GEN) != 0)
		        {
			        newGen = Ark_PartStartGenerator(_generateurDst);
                    if (newGen == null)
                        return null;
		        }
		        // COORD places the new generator on the particle's sprite position.
		        if((_mask & (int)MSK_RECURS.COORD) != 0)
		        { newGen.m_genCoordX = _boulette.m_boulSpr.m_sprX; newGen.m_genCoordY = _boulette.m_boulSpr.m_sprY; }
		        // ANGLE adds the particle's angle to the destination's start angle, e.g. 30 with a
		        // start of 90 gives 120; without ANGLE only the start angle is used.
		        if((_mask & (int)MSK_RECURS.ANGLE) != 0)
			        newGen.m_genAngCur = _angle + _generateurDst.m_genAngStart;
		        else newGen.m_genAngCur = _generateurDst.m_genAngStart;
                if ((_mask & (int)MSK_RECURS.SPEED) != 0)
		        {
			        newGen.m_genSpeedMin = _generateurSrc.m_genSpeedMin;
			        newGen.m_genSpeedMax = _generateurSrc.m_genSpeedMax;
			        newGen.m_genSpeedInc = _generateurSrc.m_genSpeedInc;
		        }
		        if((_mask & (int)MSK_RECURS.SCALE) != 0)
		        {
			        newGen.m_genScaleXMin = _generateurSrc.m_genScaleXMin;
			        newGen.m_genScaleXMax = _generateurSrc.m_genScaleXMax;
			        newGen.m_genScaleYMin = _generateurSrc.m_genScaleYMin;
			        newGen.m_genScaleYMax = _generateurSrc.m_genScaleYMax;
			        newGen.m_genScaleIn = _generateurSrc.m_genScaleIn;
			        newGen.m_genScaleOut = _generateurSrc.m_genScaleOut;
		        }
		        if((_mask & (int)MSK_RECURS.ALPHA) != 0)
		        {
			        newGen.m_genAlphaMin = _generateurSrc.m_genAlphaMin;
			        newGen.m_genAlphaMax = _generateurSrc.m_genAlphaMax;
			        newGen.m_genFadeIn = _generateurSrc.m_genFadeIn;
			        newGen.m_genFadeOut = _generateurSrc.m_genFadeOut;
		        }
		        // FLAG replaces the whole flag word with the source's, including the ACTIVE and
		        // SEQSENS bits set when a clone is started.
		        if((_mask & (int)MSK_RECURS.FLAG) != 0)
		        {
			        newGen.m_genFlg = _generateurSrc.m_genFlg;
		        }
		        if((_mask & (int)MSK_RECURS.FRAME) != 0)
			        newGen.m_genFrmCur = _generateurSrc.m_genFrmCur;
		        // Without GEN, newGen is the destination itself, so the copies above change that
		        // generator and it emits m_genBoulItNb particles at once.
		        if((_mask & (int)MSK_RECURS.GEN) == 0)
			        newGen.Ark_GenCreateBoul(newGen.m_genBoulItNb);
	        }
	        return newGen;
        }

        //_____________________________________________________________________________//
        public static void Ark_PartKillAllGenerator()
        {
            int i;
	        // Kills each slot in the used prefix, then empties the prefix; the slot objects stay
	        // for reuse.
	        for(i = 0; i < m_partGeneratorHeapNb; ++i)
	        {
		        m_partGeneratorClone[i].Ark_GenKill();
	        }
	        m_partGeneratorHeapNb = 0;
        }

        //_____________________________________________________________________________//
        public static void Ark_PartProcessGenerator()
        {
            int i;
	        int last;

	        last = 0;
	        // Each used clone is advanced and its particle count reset, while last tracks one past
	        // the highest slot still active.
	        for(i = 0; i < m_partGeneratorHeapNb; ++i)
	        {
		        m_partGeneratorClone[i].Ark_GenProcessGenerator();
		        m_partGeneratorClone[i].m_genBoulCount = 0;
		        if((m_partGeneratorClone[i].m_genFlg & FLG_GEN.ACTIVE) != 0)
			        last = i+1;
	        }
	        // Trims trailing inactive slots: with slots 0 and 2 active out of five, the count
	        // becomes 3 and slot 1 stays in range for reuse.
	        m_partGeneratorHeapNb = last;
        }
        //_____________________________________________________________________________//
        public static void Ark_PartProcessBoulette()
        {
            int i;

            // Walks the loaded templates, not the clone pool, and skips any whose m_genBoulNbMax
            // is 0.
            for (i = 0; i < m_partGeneratorNb; ++i)
            {
                if (m_partGenerator[i].m_genBoulNbMax > 0)
                {
                    m_partGenerator[i].m_genBoulCount = 0;
                    m_partGenerator[i].Ark_GenProcessBoulette();
                }
            }

        }
        //_____________________________________________________________________________//
        public static void Ark_PartDisplay()
        {
            int i;

            // Display also walks the templates, including ones never started.
            for (i = 0; i < m_partGeneratorNb; ++i)
            {
                    m_partGenerator[i].Ark_GenDisplay();
            }
        }
    }
}
