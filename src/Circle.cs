using Microsoft.Xna.Framework;

namespace SimpleSeriesPlateformer
{
    struct Circle
    {
        public Vector2 Center;

        public float Radius;

        public Circle(Vector2 position, float radius)
        {
            Center = position;
            Radius = radius;
        }

        /// <summary>
        /// True when the closest point of the rectangle lies strictly within Radius of the centre,
        /// which holds for a centre inside or on the rectangle too.
        /// </summary>
        public bool Intersects(Rectangle rectangle)
        {
            // Point of the rectangle closest to the center.
            Vector2 closestPoint = new Vector2(MathHelper.Clamp(Center.X, rectangle.Left, rectangle.Right),
                                               MathHelper.Clamp(Center.Y, rectangle.Top, rectangle.Bottom));

            Vector2 offset = Center - closestPoint;
            float distSquared = offset.LengthSquared();

            return distSquared < Radius * Radius;
        }
    }
}
