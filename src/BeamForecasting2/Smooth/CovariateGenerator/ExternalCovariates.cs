/*
 * Turns external covariate series into shifted regression columns, and later into the matching
 * forecast row. Initialize picks a lag count and a forward count for each covariate and returns 1
 * + lag + forward prefix columns for it. It also keeps the last lag training values in memory.
 * Prepare rebuilds the same column layout from supplied series, and Generate joins memory with new
 * values to fill the row. The lagged and forward arrays fix the layout, so Initialize or
 * deserialization must run before Prepare, Generate, GetOffset or GetSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamCommon;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BeamForecasting2.Smooth.CovariateGenerator
{
    [Serializable]
    class ExternalCovariates : Generator, ISerializable
    {
        /// <summary>
        /// Total column count, the sum over all covariates of 1 + lag + forward; it is set at the
        /// end of Initialize.
        /// </summary>
        private int size;
        private int trimmed;
        private int length;
        /// <summary>
        /// Number of columns per covariate that reach past the training length; GetMaxForward caps
        /// it at 2.
        /// </summary>
        private short[] forward;
        /// <summary>
        /// Per covariate, the last lag values inside the training length; Generate puts them before
        /// the new values so that lagged entries can reach back into training data.
        /// </summary>
        private double[][] memory;
        private short[] lagged;

        public int Size => size;

        private int GetMaxShift(SamplingEnum sampling)
        {
            const int MaxShift = 2;
            return MaxShift;
        }

        public int GetOffset(int covariate)
        {
            // Index of a covariate's first column, found by adding the column counts of all
            // covariates before it. For example, with forward {2,1} and lagged {1,0}, covariate 1
            // starts at 1 + 2 + 1 = 4, just after covariate 0's four columns.
            return covariate + forward.Take(covariate).Concat(lagged.Take(covariate)).Aggregate(0, (tot, v) => tot + v);
        }

        public int GetSize(int covariate)
        {
            // For example, lag 2 and forward 1 give 4 columns for that covariate.
            return 1 + forward[covariate] + lagged[covariate];
        }

        public int GetCovariatesCount()
        {
            return forward.Length;
        }

        private int GetMaxForward(IEnumerable<double> X, int trimmed, int fulllength, SamplingEnum sampling)
        {
            int MaxShift = GetMaxShift(sampling);
            // Limited by how many values the covariate has past the training length: 101 values
            // against a length of 100 gives min(1, 2) = 1.
            return Math.Min(X.Count() - fulllength, MaxShift);
        }

        private int GetMaxLagged(IEnumerable<double> X, int trimmed, int fulllength, SamplingEnum sampling, int userMax)
        {
            int FixedLag = 7;
            // Keeps FixedLag values back on top of userMax. For example, length 100, trimmed 10
            // and userMax 5 give min(78, 5) = 5, while length 20 gives -2, which is clamped to 0.
            int res = Math.Max(0, Math.Min(fulllength - trimmed - userMax - FixedLag, userMax));
            return res;
        }

        public bool Group => false;

        public IEnumerable<IEnumerable<double>> Initialize(IEnumerable<IEnumerable<double>> X, SamplingEnum sampling, int fulllength, int trimmedlength, IEnumerable<int> maxLag)
        {
            length = fulllength;
            trimmed = trimmedlength;
            int k = X.Count();
            memory = new double[k][];
            forward = new short[k];
            lagged = new short[k];
            int i = 0;
            List<IEnumerable<double>> result = new List<IEnumerable<double>>();
            // Read in step with X, one user maximum per covariate, so maxLag must hold at least as
            // many items as X.
            IEnumerator<int> lagenum = maxLag.GetEnumerator();
            foreach (var x in X)
            {
                lagenum.MoveNext();
                // Every covariate must cover the full training length; if one does not, the
                // exception carries its index.
                if (x.Count() < fulllength) throw new CovariatesDataException("The Covariate is to short", i);
                short lag = lagged[i] = (short)GetMaxLagged(x, trimmedlength, fulllength, sampling, lagenum.Current);
                short fow = forward[i] = (short)GetMaxForward(x, trimmedlength, fulllength, sampling);
                // Keeps the final lag values of the training part; for example, length 100 and lag
                // 2 keep items 98 and 99.
                memory[i] = x.Skip(fulllength - lag).Take(lag).ToArray();
                // j runs from -lag to forward, so each column is a prefix of length fulllength +
                // j. For example, length 100, lag 1 and forward 2 give columns of lengths 99, 100,
                // 101 and 102.
                for (int j = -lag; j <= fow; j++)
                {
                    result.Add(x.Take(fulllength + j).ToArray());
                }
                i++;
            }
            size = result.Count;
            return result;
        }

        public IEnumerable<double> Generate(IEnumerable<double> newY, IEnumerable<IEnumerable<double>> newX, IEnumerable<bool> active)
        {
            int newlength = newY.Count();
            List<double> result = new List<double>(size);
            int counter = 0;
            // The row layout depends on the covariate count, so a different count is refused
            // before any values are read.
            if (newX.Count() != lagged.Length) throw new CovariatesDataException("There is a missmatch in the number of covariates between the training and the forecast.", -1);
            foreach (var X in newX)
            {
                int lag = lagged[counter];
                int forw = forward[counter];
                // Memory is placed ahead of the new series so that lagged positions can draw on
                // the training tail.
                var fullx = memory[counter].Concat(X);
                // After skipping as many values as newY holds, the next lag + forward + 1 values
                // form this covariate's part of the row. For example, with lag 2, forward 1 and
                // three newY values, fullx needs at least 7 items and items 3 to 6 are taken.
                if (fullx.Count() - newlength < lag + forw + 1) throw new CovariatesDataException("The Covariate is too short", counter);
                result.AddRange(fullx.Skip(newlength).Take(lag + forw + 1));
                counter++;
            }
            return result;
        }

        public IEnumerable<IEnumerable<double>> Prepare(IEnumerable<double> Y, IEnumerable<IEnumerable<double>> X)
        {
            if (X.Count() != forward.Length) throw new CovariatesDataException("Wrong number of covariates provided.", -1);
            int counter = 0;
            List<IEnumerable<double>> result = new List<IEnumerable<double>>();
            foreach (var x in X)
            {
                int lag = lagged[counter];
                int forw = forward[counter];
                // Same loop as Initialize, but lengths use the stored training length rather than
                // Y, so the columns match the training layout.
                for (int k = -lag; k <= forw; k++)
                {
                    result.Add(x.Take(length+ k));
                }
                counter++;
            }
            return result;
        }

        #region Serialization
        public ExternalCovariates()
        {
        }

        protected ExternalCovariates(SerializationInfo info, StreamingContext context)
        {
            size = info.GetInt32("size");
            trimmed = info.GetInt32("trimmed");
            length = info.GetInt32("length");
            lagged = (short[])info.GetValue("lagged", typeof(short[]));
            forward = (short[])info.GetValue("forward", typeof(short[]));
            // Memory is restored along with the shift arrays, so Generate still has the training
            // tail after a reload.
            memory = (double[][])info.GetValue("memory", typeof(double[][]));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("size", size);
            info.AddValue("trimmed", trimmed);
            info.AddValue("length", length);
            info.AddValue("lagged", lagged, typeof(short[]));
            info.AddValue("forward", forward, typeof(short[]));
            info.AddValue("memory", memory, typeof(double[][]));
        }
        #endregion
    }
}
