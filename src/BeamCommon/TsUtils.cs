using System.Collections.Generic;
using System.Linq;

namespace BeamCommon
{
    public static class TsUtils
    {
        /// <summary>The last n items, all of them when there are fewer.</summary>
        public static IEnumerable<double> Last(this IEnumerable<double> series, int n)
        {
            return series.TakeLast(n).ToArray();
        }

        /// <summary>All but the last n items.</summary>
        public static IEnumerable<double> SkipEnd(this IEnumerable<double> series, int n)
        {
            return series.SkipLast(n).ToArray();
        }

        /// <summary>n items, repeating the series from its start.</summary>
        public static IEnumerable<double> LoopTake(this IEnumerable<double> series, int n)
        {
            double[] values = series.ToArray();
            return Enumerable.Range(0, n).Select(i => values[i % values.Length]).ToArray();
        }
    }
}
