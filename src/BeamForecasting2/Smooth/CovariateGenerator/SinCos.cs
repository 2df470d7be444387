/*
 * Produces Fourier seasonal covariates: a sine and a cosine column for each selected harmonic h,
 * with value sin or cos of 2πht/Period at time index t. Initialize takes either an explicit
 * harmonic list or every harmonic from 1 to max. It marks the chosen ones in a per-harmonic flag
 * list and remembers the training length. Prepare rebuilds the active columns from t = 0 for a new
 * Y. Generate evaluates them at the step just after the training data plus the new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamCommon;

namespace BeamForecasting2.Smooth.CovariateGenerator
{
    class SinCos: Generator
    {
        int maxHarmonic;        
        IEnumerable<bool> active;
        SamplingEnum sampling;
        int count;

        /// <summary>
        /// Two columns per active harmonic; for example, harmonics {1,3} give 4.
        /// </summary>
        public int Size => active.Count(a => a) * 2;

        public IEnumerable<IEnumerable<double>> Initialize(IEnumerable<double> Y, SamplingEnum sampling, int[] harmonics)
        {
            // Sorting lets the loop below walk the list once, in step with index; Array.Sort
            // reorders the caller's array in place.
            Array.Sort(harmonics);
            maxHarmonic = harmonics.Max();
            this.sampling = sampling;
            List<IEnumerable< double>> result = new List<IEnumerable<double>>();
            IEnumerator<int> ie = ((IEnumerable<int>)harmonics).GetEnumerator();
            // One flag per harmonic from 1 to max, stored at position h-1; for example, {1,3}
            // gives true, false, true.
            bool[] act = new bool[maxHarmonic];
            ie.MoveNext();
            count = Y.Count();
            for (int index = 1; index <= maxHarmonic; index++)
            {
                // Moves past harmonics below index. The largest harmonic equals maxHarmonic, so
                // the enumerator is never run past it. Repeated values give a single pair, so
                // {1,1,3} activates 1 and 3.
                while (ie.Current < index)
                    ie.MoveNext();
                if (index == ie.Current)
                {                    
                    act[index - 1] = true;
                    result.Add(GenSin(0,count, index));
                    result.Add(GenCos(0, count, index));
                }
            }
            active = act;
            return result;
        }

        public IEnumerable<IEnumerable<double>> Initialize(IEnumerable<double> Y, SamplingEnum sampling, int max)
        {
            this.sampling = sampling;
            maxHarmonic = max;
            active = Enumerable.Repeat(true, maxHarmonic);
            count = Y.Count();
            List<IEnumerable<double>> result = new List<IEnumerable<double>>();
            for (int index = 1; index <= maxHarmonic; index++)
            {                
                result.Add(GenSin(0, count, index));
                result.Add(GenCos(0, count, index));
            }
            return result;
        }

        public IEnumerable<IEnumerable<double>> Prepare(IEnumerable<double> Y, IEnumerable<IEnumerable<double>> X)
        {
            int count = Y.Count();
            List<IEnumerable<double>> result = new List<IEnumerable<double>>();
            for (int index = 1; index <= maxHarmonic; index++)
            {
                // Skipping inactive harmonics keeps Prepare's columns in the same order as
                // Initialize's.
                if (!this.active.ElementAt(index - 1)) continue;
                result.Add(GenSin(0, count, index));
                result.Add(GenCos(0, count, index));
            }
            return result;
        }

        public bool Group => false;

        public IEnumerable<double> Generate(IEnumerable<double> newY, IEnumerable<IEnumerable<double>> newX, IEnumerable<bool> active)
        {
            // Time index of the step to forecast. For example, 48 training points and 2 new ones
            // give t = 50, continuing from Initialize's t = 0 to 47.
            int next = count + newY.Count();
            // This argument is a separate flag list with one item per sine or cosine value; a
            // false item turns that value into 0, so the list must hold at least Size items.
            IEnumerator<bool> activeEnum = active.GetEnumerator();
            for (int index = 1; index <= maxHarmonic; index++)
            {
                if (!this.active.ElementAt(index - 1)) continue;
                foreach (double value in GenSin(next, next + 1, index).Concat(GenCos(next, next + 1, index)))
                {
                    activeEnum.MoveNext();
                    yield return activeEnum.Current ? value : 0;
                }
            }
        }

        IEnumerable<double> GenSin(int start, int end, int harmonic)
        {
            // sampling.Period sets the base cycle, and harmonic h completes h cycles per period.
            return Enumerable.Range(start, end - start).Select(t => Math.Sin(2 * Math.PI * harmonic * t / sampling.Period));
        }

        IEnumerable<double> GenCos(int start, int end, int harmonic)
        {
            return Enumerable.Range(start, end - start).Select(t => Math.Cos(2 * Math.PI * harmonic * t / sampling.Period));
        }
    }
}
