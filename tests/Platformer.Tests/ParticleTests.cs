/*
 * Exercises the particle engine the started game loaded: templates in
 * CLASS_PARTICULE.m_partGenerator, generators started from them, and particles (CLASS_BOUL) pooled
 * in each template's m_genBoul. The engine's state is static and shared by every test in the
 * class. The constructor therefore kills every generator and runs 300 frames, so the live counts
 * each test checks start from what is left after that. Frames advances generators before
 * particles, one pass per frame.
 */
using Microsoft.Xna.Framework.Graphics;
using SimpleSeriesPlateformer.LowLevel;
using Xunit;

namespace SimpleSeriesPlateformer.Tests
{
    public class ParticleTests : IClassFixture<StartedGame>
    {
        readonly GameHarness h;

        public ParticleTests(StartedGame game)
        {
            h = game.Harness;
            // Generators left running by an earlier test would otherwise keep filling the pools
            // these tests count.
            CLASS_PARTICULE.Ark_PartKillAllGenerator();
            Frames(300);
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                CLASS_PARTICULE.Ark_PartProcessGenerator();
                CLASS_PARTICULE.Ark_PartProcessBoulette();
            }
        }

        /// <summary>
        /// Counts the active particles in one template's pool, found by template index.
        /// </summary>
        static int Live(int template)
        {
            int live = 0;
            foreach (CLASS_BOUL boul in CLASS_PARTICULE.m_partGenerator[template].m_genBoul)
                if (boul.m_boulActive)
                    live++;
            return live;
        }

        static CLASS_GEN Start(int template)
        {
            CLASS_GEN gen = CLASS_PARTICULE.Ark_PartStartGenerator(template);
            gen.Ark_GenSetCoordXY(300, 200);
            return gen;
        }

        [Fact]
        public void TheFileLoadsATemplateWithParticlesForEveryIndexTheGameStarts()
        {
            // 34 templates are loaded from the file, and each one has a particle pool.
            Assert.Equal(34, CLASS_PARTICULE.m_partGeneratorNb);
            for (int i = 0; i < 34; i++)
                Assert.NotNull(CLASS_PARTICULE.m_partGenerator[i].m_genBoul);
        }

        [Fact]
        public void ABurstCreatesParticlesThatMoveAndThenDie()
        {
            // Live(0) is used to count COIN_COLLECT's particles. After one frame several particles
            // live and the generator is already inactive. Five frames later they have moved but
            // none were added, and after 120 more frames all have died.
            CLASS_GEN gen = Start((int)PARTICLE_LIST.COIN_COLLECT);
            Frames(1);
            int burst = Live(0);
            Assert.True(burst > 1);
            CLASS_SPR first = null;
            foreach (CLASS_BOUL boul in CLASS_PARTICULE.m_partGenerator[0].m_genBoul)
                if (boul.m_boulActive && first == null)
                    first = boul.m_boulSpr;
            float x = first.m_sprX, y = first.m_sprY;
            Frames(5);
            Assert.True(first.m_sprX != x || first.m_sprY != y);
            Assert.Equal(0, (int)(gen.m_genFlg & FLG_GEN.ACTIVE));
            Assert.Equal(burst, Live(0));
            Frames(120);
            Assert.Equal(0, Live(0));
        }

        [Fact]
        public void ARunningGeneratorEmitsUntilKilledThenStopsAndItsSlotIsReused()
        {
            // DIAMOND_RUN's particles are counted in pool 16. Its generator keeps emitting over
            // two seconds until killed, and kill clears ACTIVE on the next frame. Once its
            // particles die, starting TILE_BREAK returns the very same CLASS_GEN object, so
            // generator objects are reused.
            CLASS_GEN gen = Start((int)PARTICLE_LIST.DIAMOND_RUN);
            Frames(60);
            int live = Live(16);
            Assert.True(live > 2);
            Frames(60);
            Assert.True(Live(16) > 2);
            gen.Ark_GenKill();
            Frames(1);
            Assert.Equal(0, (int)(gen.m_genFlg & FLG_GEN.ACTIVE));
            Frames(100);
            Assert.Equal(0, Live(16));
            Assert.Same(gen, Start((int)PARTICLE_LIST.TILE_BREAK));
        }

        [Fact]
        public void ARecursiveTemplateStartsItsChildAtTheEndOfEachParticle()
        {
            // BOMB_EXPLODE's particles are counted in pool 24 and the child's in pool 25. At 10
            // frames only the parent's are alive, and by 50 frames the child's have appeared.
            Start((int)PARTICLE_LIST.BOMB_EXPLODE);
            Frames(10);
            Assert.True(Live(24) > 0);
            Assert.Equal(0, Live(25));
            Frames(40);
            Assert.True(Live(25) > 0);
        }

        [Fact]
        public void StartingBeyondTheLoadedTemplatesOrOnAFullPoolGivesNull()
        {
            // 34 is one past the last loaded template and -1 is below the first; both give null
            // instead of throwing.
            Assert.Null(CLASS_PARTICULE.Ark_PartStartGenerator(34));
            Assert.Null(CLASS_PARTICULE.Ark_PartStartGenerator(-1));
            SpriteBatch spriteBatch = (SpriteBatch)h["spriteBatch"];
            try
            {
                // After reinitializing with 2 as the second argument and reloading, exactly two
                // generators start and the third gives null. The finally block restores 1000 and
                // reloads, so later tests and the shared game find the usual setup.
                CLASS_PARTICULE.Ark_PartInit(100, 2);
                CLASS_PARTICULE.Ark_PartLoad("Particules/", "part_platformer.wiipart", h.Game.Content, spriteBatch);
                Assert.NotNull(CLASS_PARTICULE.Ark_PartStartGenerator(1));
                Assert.NotNull(CLASS_PARTICULE.Ark_PartStartGenerator(1));
                Assert.Null(CLASS_PARTICULE.Ark_PartStartGenerator(1));
            }
            finally
            {
                CLASS_PARTICULE.Ark_PartInit(100, 1000);
                CLASS_PARTICULE.Ark_PartLoad("Particules/", "part_platformer.wiipart", h.Game.Content, spriteBatch);
            }
        }
    }
}
