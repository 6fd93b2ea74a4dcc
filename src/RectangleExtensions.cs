/*
 * Rectangle helpers used for collision response and entity placement: how deep two rectangles
 * overlap, and where an entity should stand on a tile.
 */
using System;
using Microsoft.Xna.Framework;

namespace SimpleSeriesPlateformer
{
    internal static class RectangleExtensions
    {
        /// <summary>
        /// Returns the signed depth on each axis. A (0,0,10,10) against B (6,0,10,10) gives (-4,
        /// -10); rectangles that do not overlap give zero.
        /// </summary>
        public static Vector2 GetIntersectionDepth(this Rectangle rectA, Rectangle rectB)
        {
            // Calculate half sizes.
            float halfWidthA = rectA.Width / 2.0f;
            float halfHeightA = rectA.Height / 2.0f;
            float halfWidthB = rectB.Width / 2.0f;
            float halfHeightB = rectB.Height / 2.0f;

            // Calculate centers.
            Vector2 centerA = new Vector2(rectA.Left + halfWidthA, rectA.Top + halfHeightA);
            Vector2 centerB = new Vector2(rectB.Left + halfWidthB, rectB.Top + halfHeightB);

            // Calculate current and minimum-non-intersecting distances between centers.
            float distanceX = centerA.X - centerB.X;
            float distanceY = centerA.Y - centerB.Y;
            float minDistanceX = halfWidthA + halfWidthB;
            float minDistanceY = halfHeightA + halfHeightB;

            // If we are not intersecting at all, return (0, 0).
            if (Math.Abs(distanceX) >= minDistanceX || Math.Abs(distanceY) >= minDistanceY)
                return Vector2.Zero;

            // Calculate and return intersection depths.
            float depthX = distanceX > 0 ? minDistanceX - distanceX : -minDistanceX - distanceX;
            float depthY = distanceY > 0 ? minDistanceY - distanceY : -minDistanceY - distanceY;
            return new Vector2(depthX, depthY);
        }

        public static Vector2 GetBottomCenter(this Rectangle rectangle)
        {
            // Bottom edge midpoint, using float division so odd widths keep the half pixel.
            return new Vector2(rectangle.X + rectangle.Width / 2.0f,
                rectangle.Y + rectangle.Height);
        }
    }
}
