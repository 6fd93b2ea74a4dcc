using Microsoft.Xna.Framework;

namespace SimpleSeriesPlateformer
{
    internal static class RectangleExtensions
    {
        /// <summary>
        /// A 64 by 48 rectangle at the origin gives (32, 48).
        /// </summary>
        public static Vector2 GetBottomCenter(this Rectangle rectangle)
        {
            return new Vector2(rectangle.X + rectangle.Width / 2.0f,
                rectangle.Y + rectangle.Height);
        }
    }
}
