using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MeldeTix.Logic
{
    /// <summary>사망 위치 하나. 좌표는 XZ 평면.</summary>
    public struct DeathMark
    {
        public float X;
        public float Z;
        public long  Utc;   // 사망 기록 시각 (UTC 초).
    }

    /// <summary>
    /// 마지막 사망 N곳. 최근 것이 맨 앞(인덱스 0). Unity/IO 의존 없음, 테스트 대상.
    /// 형식: 줄마다 "x|z|utc" (invariant 숫자), 관대한 파싱.
    /// </summary>
    public sealed class DeathMarkBook
    {
        public const int Capacity = 3;   // 최근 사망 N곳 저장 (FIFO)

        private readonly List<DeathMark> _items = new List<DeathMark>();

        public IReadOnlyList<DeathMark> Items { get { return _items; } }

        /// <summary>새 사망을 맨 앞에 추가하고 용량을 넘으면 오래된 것부터 제거.</summary>
        public void Add(float x, float z, long utc)
        {
            // Newest goes to index 0, so trimming from the end always drops the oldest.
            _items.Insert(0, new DeathMark { X = x, Z = z, Utc = utc });
            while (_items.Count > Capacity) _items.RemoveAt(_items.Count - 1);
        }

        public void Clear() { _items.Clear(); }

        /// <summary>(x,z)에서 radius 안의 가장 가까운 마커를 하나 제거. 제거하면 true.</summary>
        public bool RemoveNearest(float x, float z, float radius)
        {
            int best = -1;
            float bestD = float.MaxValue;
            for (int i = 0; i < _items.Count; i++)
            {
                float dx = _items[i].X - x, dz = _items[i].Z - z;
                float d = (float)Math.Sqrt(dx * dx + dz * dz);
                // Strict < keeps the lower index on equal distance, which is the more recent
                // marker.
                if (d <= radius && d < bestD) { best = i; bestD = d; }
            }
            if (best < 0) return false;
            _items.RemoveAt(best);
            return true;
        }

        public string Serialize()
        {
            var sb = new StringBuilder();
            // "R" writes a float that parses back to the same value, and the invariant culture
            // keeps '.' as the decimal separator whatever the user's locale.
            foreach (var d in _items)
                sb.Append(d.X.ToString("R", CultureInfo.InvariantCulture))
                  .Append('|')
                  .Append(d.Z.ToString("R", CultureInfo.InvariantCulture))
                  .Append('|')
                  .Append(d.Utc.ToString(CultureInfo.InvariantCulture))
                  .Append('\n');
            return sb.ToString();
        }

        public static DeathMarkBook Parse(string text)
        {
            var b = new DeathMarkBook();
            if (string.IsNullOrEmpty(text)) return b;
            foreach (string raw in text.Split('\n'))
            {
                // Trim strips a trailing '\r', so "\r\n" line endings still parse. Blank lines
                // fail the 3-part check and are skipped.
                string[] p = raw.Trim().Split('|');
                if (p.Length != 3) continue;
                if (!float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) continue;
                if (!float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float z)) continue;
                // float.TryParse accepts NaN and Infinity, which are rejected here.
                if (float.IsNaN(x) || float.IsInfinity(x) || float.IsNaN(z) || float.IsInfinity(z)) continue;
                if (!long.TryParse(p[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out long utc)) continue;
                // File order is kept as is, so the first valid lines count as newest. Valid lines
                // beyond Capacity are ignored.
                if (b._items.Count >= Capacity) break;
                b._items.Add(new DeathMark { X = x, Z = z, Utc = utc });
            }
            return b;
        }
    }
}
