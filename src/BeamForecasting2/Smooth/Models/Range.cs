/*
 * Holds two integer bounds; Size is To minus From, e.g. Range(3, 8) has Size 5, and nothing checks
 * their order.
 */
using System;
using System.Linq;

namespace BeamForecasting2.Smooth.Models
{
    class Range
    {
        int from;
        int to;

        public int From { get { return from; } }
        public int To { get { return to; } }
        public int Size { get { return to - from; } }

        public Range(int from, int to)
        {
            this.from = from;
            this.to = to;
        }
    }
}
