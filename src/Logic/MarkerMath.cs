using System;

namespace MeldeTix.Logic
{
    /// <summary>바 위의 마커 위치. PinnedToEdge면 범위 밖이라 양 끝에 고정됨.</summary>
    public struct BarPlacement
    {
        public float Offset;
        public bool PinnedToEdge;
    }

    /// <summary>마커 거리·방위·핀(양 끝 고정). Unity 타입 금지.</summary>
    public static class MarkerMath
    {
        public static float Bearing(float fromX, float fromZ, float toX, float toZ)
        {
            // Atan2(dx, dz) puts +Z at 0° and +X at 90°; a target at (1, 0) seen from the origin
            // gives 90.
            return CompassMath.Normalize(
                (float)(Math.Atan2(toX - fromX, toZ - fromZ) * 180.0 / Math.PI));
        }

        public static float Distance(float fromX, float fromZ, float toX, float toZ)
        {
            float dx = toX - fromX, dz = toZ - fromZ;
            return (float)Math.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>
        /// heading을 보는 사용자 기준 bearing 방향의 BarPlacement.
        /// 클램프 없이 계산한 델타가 halfSpan을 넘으면 양 끝에 핀.
        /// </summary>
        public static BarPlacement Place(float heading, float bearing, float halfSpan)
        {
            // Delta is in (-180, 180], so a marker directly behind gives 180 and pins to the right
            // edge.
            float delta = CompassMath.Delta(heading, bearing);
            if (delta > halfSpan)  return new BarPlacement { Offset = halfSpan,  PinnedToEdge = true  };
            if (delta < -halfSpan) return new BarPlacement { Offset = -halfSpan, PinnedToEdge = true  };
            return new BarPlacement { Offset = delta, PinnedToEdge = false };
        }
    }
}
