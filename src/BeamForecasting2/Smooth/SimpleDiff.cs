using System.Collections.Generic;
using BeamCommon;

namespace BeamForecasting2.Smooth
{
    /// <summary>
    /// This class holds some diferenciation predefined tests
    /// </summary>
    public class SimpleDiff
    {
        /// <summary>
        /// Diferenciation as long as the KPSS test asks for it
        /// </summary>
        public static Preprocess.DiffTest KPSS = (IEnumerable< double> data, int order) => 
        {
            double pval = Tests.KPSS(data);
            // A NaN p-value never asks for differencing. Otherwise differencing is asked for only
            // when the p-value is above 0.463.
            return !double.IsNaN(pval) && pval > 0.463;
        };
        /// <summary>
        /// One level of diferenciation if needed
        /// </summary>
        public static Preprocess.DiffTest KPSS1 = (IEnumerable<double> data, int order) =>
        {
            // When order is above 1 the test is not run, which caps this at one level.
            if (order > 1) return false;
            double pval = Tests.KPSS(data);
            return !double.IsNaN(pval) && pval > 0.463;
        };

        /// <summary>
        /// Do not preserform diferenciation
        /// </summary>
        public static Preprocess.DiffTest NEVER = (IEnumerable<double> data, int order) => false;
        /// <summary>
        /// Perform one diferenciation
        /// </summary>
        public static Preprocess.DiffTest ONCE = (IEnumerable<double> data, int order) => order <= 1;
        /// <summary>
        /// Force two levels of diferenciation
        /// </summary>
        public static Preprocess.DiffTest TWICE = (IEnumerable<double> data, int order) => order <= 2;
    }
}
