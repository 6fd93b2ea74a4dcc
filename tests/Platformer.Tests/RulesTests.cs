/*
 * Tests helpers that need no running game. It covers the save round trip on a storage device,
 * rectangle intersection depth and bottom centre, circle-to-rectangle intersection, and the
 * byte-order swaps in CLASS_TOOLS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using SimpleSeriesPlateformer.LowLevel;
using Xunit;

namespace SimpleSeriesPlateformer.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// XDG_DATA_HOME is set before the device is chosen, so the save lands in the test's
        /// folder. The Begin and End calls run back to back with no callback or state.
        /// </summary>
        static StorageDevice Device(string folder)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            return Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null));
        }

        [Fact]
        public void SaveIsCreatedEmptyWrittenAndReadBackAndMissingGivesNull()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            StorageDevice device = Device(folder);
            // Before DoCreate there is no save file, and loading gives null.
            Assert.Null(Save.DoLoadGame(device, PlayerIndex.One));

            Save.DoCreate(device, PlayerIndex.One);
            List<Save.SaveGameData> data = Save.DoLoadGame(device, PlayerIndex.One);
            Assert.Equal(31, data.Count);
            Assert.All(data, entry => Assert.False(entry.levelCompleted || entry.gatheringCompleted));

            // Two far-apart flags are set, saved and reloaded. Room 6 staying false shows the
            // flags did not spread to other entries.
            data[7].levelCompleted = true;
            data[30].gatheringCompleted = true;
            Save.DoSaveGame(device, data, PlayerIndex.One);
            data = Save.DoLoadGame(device, PlayerIndex.One);
            Assert.True(data[7].levelCompleted && data[30].gatheringCompleted);
            Assert.False(data[6].levelCompleted);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void IntersectionDepthPushesAwayOnEachSideAndTouchingEdgesGiveZero()
        {
            // Worked example for the first case: the centres are (-18, 44) and (32, 24). The x
            // distance is -50 against a minimum of 64, so the depth is -64 + 50 = -14. The y
            // distance is 20 against a minimum of 48, so the depth is 48 - 20 = 28. Rectangles
            // that only touch (distance exactly 64 or 48) give zero.
            Rectangle tile = new Rectangle(0, 0, 64, 48);
            Assert.Equal(new Vector2(-14, 28), new Rectangle(-50, 20, 64, 48).GetIntersectionDepth(tile));
            Assert.Equal(new Vector2(14, -28), new Rectangle(50, -20, 64, 48).GetIntersectionDepth(tile));
            Assert.Equal(new Vector2(54, -8), new Rectangle(10, -40, 64, 48).GetIntersectionDepth(tile));
            Assert.Equal(Vector2.Zero, new Rectangle(64, 0, 64, 48).GetIntersectionDepth(tile));
            Assert.Equal(Vector2.Zero, new Rectangle(0, 48, 64, 48).GetIntersectionDepth(tile));
            Assert.Equal(new Vector2(32, 48), tile.GetBottomCenter());
        }

        [Fact]
        public void CircleIntersectsOnlyStrictlyWithinItsRadiusOrFromInside()
        {
            Rectangle rect = new Rectangle(0, 0, 40, 40);
            // The circle's centre lies 10 from the right edge: radius 11 intersects, but radius 10
            // does not, since equality does not count. A centre inside the rectangle, or on its
            // edge, intersects whatever the radius.
            Assert.True(new Circle(new Vector2(50, 20), 11).Intersects(rect));
            Assert.False(new Circle(new Vector2(50, 20), 10).Intersects(rect));
            Assert.True(new Circle(new Vector2(20, 20), 100).Intersects(rect));
            Assert.True(new Circle(new Vector2(40, 20), 1).Intersects(rect));
        }

        [Fact]
        public void ByteSwapsReverseEveryWidthNegativesIncluded()
        {
            // Each width has its byte order reversed as a bit pattern, so negatives such as
            // 0x80FFFFFF become 0xFFFFFF80 without sign extension, and -1 stays -1. The float case
            // reverses -2.5's bytes and expects the swap to restore it.
            Assert.Equal(0x3412, CLASS_TOOLS.Ark_ToolsConvertEndianInt16(0x1234));
            Assert.Equal(unchecked((short)0xFFFE), CLASS_TOOLS.Ark_ToolsConvertEndianInt16(unchecked((short)0xFEFF)));
            Assert.Equal(-1, CLASS_TOOLS.Ark_ToolsConvertEndianInt16(-1));
            Assert.Equal((ushort)0xCDAB, CLASS_TOOLS.Ark_ToolsConvertEndianUInt16(0xABCD));
            Assert.Equal(0x44332211, CLASS_TOOLS.Ark_ToolsConvertEndianInt32(0x11223344));
            Assert.Equal(unchecked((int)0xFFFFFF80), CLASS_TOOLS.Ark_ToolsConvertEndianInt32(unchecked((int)0x80FFFFFF)));
            Assert.Equal(0x78563412u, CLASS_TOOLS.Ark_ToolsConvertEndianUInt32(0x12345678u));
            byte[] bytes = BitConverter.GetBytes(-2.5f);
            Array.Reverse(bytes);
            Assert.Equal(-2.5f, CLASS_TOOLS.Ark_ToolsConvertEndianFloat32(BitConverter.ToSingle(bytes, 0)));
        }
    }
}
