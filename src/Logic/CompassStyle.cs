/*
 * Cycles the three display styles and turns a dial offset angle into a point, with 0° straight up
 * and positive angles turning clockwise.
 */
using System;

namespace MeldeTix.Logic
{
    public enum CompassStyle { Bar = 0, Dial = 1, Text = 2 }

    public static class CompassStyles
    {
        public static CompassStyle Next(CompassStyle s)
        {
            // Text wraps back to Bar.
            return (CompassStyle)(((int)s + 1) % 3);
        }

        /// <summary>다이얼: offsetDeg가 오른쪽이면 right>0, up>0이면 위쪽.</summary>
        public static void DialPoint(float offsetDeg, float radius,
            out float right, out float up)
        {
            double rad = offsetDeg * Math.PI / 180.0;
            right = (float)(Math.Sin(rad) * radius);
            up = (float)(Math.Cos(rad) * radius);
        }
    }
}
