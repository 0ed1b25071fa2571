/*
 * Computes compass angles: Normalize wraps degrees into [0,360), which Delta, Cardinal and Ticks
 * build on; Ticks labels step multiples that fall on 45° boundaries with a direction name.
 */
using System;
using System.Collections.Generic;

namespace MeldeTix.Logic
{
    /// <summary>나침반 눈금 하나. Offset은 현재 헤딩 기준 각.</summary>
    public struct CompassTick
    {
        public float Offset;
        public string Label;
        public bool Major;
    }

    /// <summary>헤딩/높이 계산. Unity·Valheim 타입 금지.</summary>
    public static class CompassMath
    {
        private static readonly string[] Names =
            { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };

        public static float Normalize(float deg)
        {
            // C# % keeps the sign of the dividend, so -30 stays -30 here and the next line turns
            // it into 330.
            deg %= 360f;
            return deg < 0f ? deg + 360f : deg;
        }

        /// <summary>from → target의 부호 있는 최단 각 (-180..180]</summary>
        public static float Delta(float from, float target)
        {
            float d = Normalize(target - from);
            return d > 180f ? d - 360f : d;
        }

        public static string Cardinal(float deg)
        {
            // 350/45 rounds to 8, and % 8 wraps it to index 0, "N".
            int seg = (int)Math.Round(Normalize(deg) / 45f) % 8;
            return Names[seg];
        }

        /// <summary>heading 둘레 halfSpan 안에 들어오는 step 배수 각마다 눈금.</summary>
        public static List<CompassTick> Ticks(float heading, float halfSpan, float step)
        {
            var result = new List<CompassTick>();
            // First step multiple at or past the left edge: heading 10, halfSpan 30 and step 15
            // give ceil(-20/15) * 15 = -15.
            float start = (float)Math.Ceiling((heading - halfSpan) / step) * step;
            // The slack keeps an end tick that float sums push slightly past the edge.
            for (float az = start; az <= heading + halfSpan + 0.001f; az += step)
            {
                float norm = Normalize(az);
                // This second test catches remainders that float error leaves just below 45.
                bool major = Math.Abs(norm % 45f) < 0.001f ||
                             Math.Abs((norm % 45f) - 45f) < 0.001f;
                result.Add(new CompassTick
                {
                    Offset = az - heading,
                    Label  = major ? Cardinal(norm) : "",
                    Major  = major,
                });
            }
            return result;
        }
    }
}
