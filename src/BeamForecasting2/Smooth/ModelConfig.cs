/*
 * Describes one model's setup and renders it as a short label. d and D default to -1 and are
 * printed only when positive. Intercept, AR and SAR lags and ModelData follow the type name inside
 * parentheses, separated by semicolons. For example, D 1, d 1, type T, intercept, ar {1, 2} and
 * sar {12} give D1d1T(1;AR:1,2; SAR:12).
 */
using System;
using System.Linq;
using System.Text;
using BeamForecasting2.Smooth.Models;
using BeamForecasting2.Smooth.ParameterElimination;
using BeamCommon;

namespace BeamForecasting2.Smooth
{
    /// <summary>
    /// Hodnota jako -1 resi pouziti vychozi hodnoty v ModelBuilderu
    /// </summary>
    public class ModelConfig
    {
        public const int UNSPECIFIED_INT = -1;
        /// <summary>
        /// Shared empty jagged array, the default for xar.
        /// </summary>
        public static readonly int[][] UNSPECIFIED_INT_JAM = new int[0][];
        public const int[] UNSPECIFIED_INT_ARRAY = null;

        public int d = UNSPECIFIED_INT;
        public int D = UNSPECIFIED_INT;

        public Type ModelType;

        public bool intercept;
        public int[] ar;
        public int[] sar;

        public object ModelData;
        public int[][] xar = UNSPECIFIED_INT_JAM;

        public SamplingEnum sampling;

        /// <summary>
        /// Null and empty both count as absent.
        /// </summary>
        private bool HasSAR()
        {
            return sar != null && sar.Length > 0;
        }

        private bool HasAR()
        {
            return ar != null && ar.Length > 0;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (D > 0)
                sb.Append("D").Append(D);

            if (d > 0)
                sb.Append("d").Append(d);

            // ModelType must be set; a null one throws here.
            sb.Append(ModelType.Name);
            sb.Append("(");
            bool containsPrevious = false;
            if (intercept)
            {
                sb.Append("1");
                containsPrevious = true;
            }
            if (HasAR())
            {
                if (containsPrevious)
                    sb.Append(";");
                sb.Append("AR:").Append(string.Join(",", ar));
                containsPrevious = true;
            }
            if (HasSAR())
            {
                if (containsPrevious)
                    sb.Append(";");
                sb.Append(" SAR:").Append(string.Join(",", sar));
                containsPrevious = true;
            }
            if (ModelData != null)
            {
                if (containsPrevious)
                    sb.Append(";");
                sb.Append(ModelData.ToString());
                containsPrevious = true;
            }
            sb.Append(")");
            return sb.ToString();
        }
    }
}
