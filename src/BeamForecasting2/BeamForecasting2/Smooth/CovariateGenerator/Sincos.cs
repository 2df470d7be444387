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

        public int Size => maxHarmonic*2;

        public IEnumerable<IEnumerable<double>> Initialize(IEnumerable<double> Y, SamplingEnum sampling, int[] harmonics)
        {
            Array.Sort(harmonics);
            maxHarmonic = harmonics.Max();
            this.sampling = sampling;
            List<IEnumerable< double>> result = new List<IEnumerable<double>>();
            IEnumerator<int> ie = ((IEnumerable<int>)harmonics).GetEnumerator();
            bool[] act = new bool[maxHarmonic];
            ie.MoveNext();
            int count = Y.Count();
            for (int index = 0; index < maxHarmonic; index++)
            {
                while (ie.Current < index)
                    ie.MoveNext();
                if (index == ie.Current)
                {                    
                    act[index] = true;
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
            int count = Y.Count();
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
                result.Add(GenSin(0, count, index));
                result.Add(GenCos(0, count, index));
            }
            return result;
        }

        public bool Group => false;

        IEnumerable<double> GenSin(int start, int end, int harmonic)
        {
            return null;
        }

        IEnumerable<double> GenCos(int start, int end, int harmonic)
        {
            return null;
        }
    }
}
