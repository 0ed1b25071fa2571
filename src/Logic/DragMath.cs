using System;

namespace MeldeTix.Logic
{
    /// <summary>
    /// 드래그 이동의 화면 클램프와 비율 변환. Unity 타입을 쓰지 않아 단위 테스트가 가능하다.
    /// 호출부(UI 코드)는 커서 좌표를 화면 픽셀로 바꿔 넘긴다.
    /// </summary>
    public static class DragMath
    {
        /// <summary>
        /// 요소가 화면 밖으로 나가지 않도록 변위를 잡는다.
        /// (x, y): 드래그 시작할 때의 요소 좌상단 / (w, h): 요소 크기 / screen: 화면 크기.
        /// NaN 변위는 0으로 본다.
        /// </summary>
        public static void Clamp(float x, float y, float w, float h,
            float screenW, float screenH, ref float dx, ref float dy)
        {
            float minDx = -x;              // 왼쪽 끝까지 허용되는 최소 dx
            float maxDx = screenW - w - x; // 오른쪽 끝까지 허용되는 최대 dx
            float minDy = -y;
            float maxDy = screenH - h - y;

            // 요소가 화면보다 클 때 범위가 뒤집히는 경우 정리
            if (maxDx < minDx) maxDx = minDx;
            // With y = 0, h = 800 and a 600 screen, maxDy is -200 and becomes 0, so only dy = 0 is
            // allowed.
            if (maxDy < minDy) maxDy = minDy;

            // NaN is replaced before clamping because Math.Min and Math.Max would pass NaN
            // through.
            dx = Math.Max(minDx, Math.Min(maxDx, float.IsNaN(dx) ? 0f : dx));
            dy = Math.Max(minDy, Math.Min(maxDy, float.IsNaN(dy) ? 0f : dy));
        }

        /// <summary>픽셀 좌표를 화면 대비 비율(0..1)로. screenSize가 1 미만이면 0.</summary>
        public static float ToFraction(float pixels, float screenSize)
        {
            // A screen size below one pixel yields 0 instead of a huge or infinite fraction.
            return screenSize >= 1f ? pixels / screenSize : 0f;
        }

        /// <summary>비율을 화면 픽셀 좌표로. NaN/Infinity는 0.</summary>
        public static float FromFraction(float fraction, float screenSize)
        {
            if (float.IsNaN(fraction) || float.IsInfinity(fraction)) return 0f;
            return fraction * screenSize;
        }
    }
}
