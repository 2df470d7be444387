// Stand-in for the Extreme Optimization library (Extreme.Mathematics): vectors, root finding and
// polynomial roots, handing the numerical work on to MathNet.Numerics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.RootFinding;

namespace Extreme.Mathematics
{
    [Serializable]
    public class Vector : IEnumerable<double>
    {
        private readonly double[] values;

        public Vector(double[] values)
        {
            this.values = values;
        }

        public static Vector Create(int length) => new Vector(new double[length]);

        public double this[int index]
        {
            get => values[index];
            set => values[index] = value;
        }

        public double DotProduct(Vector other) => values.Zip(other.values, (a, b) => a * b).Sum();

        public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)values).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => values.GetEnumerator();
    }

    public static class FunctionMath
    {
        /// <summary>A root of <paramref name="f"/> in [a, b], by Brent's method.</summary>
        public static double FindZero(Func<double, double> f, double a, double b) => Brent.FindRoot(f, a, b);
    }
}

namespace Extreme.Mathematics.LinearAlgebra
{
    [Serializable]
    public class DenseVector : Vector
    {
        public DenseVector(double[] values) : base(values) { }

        public static implicit operator DenseVector(double[] values) => new DenseVector(values);
    }
}

namespace Extreme.Mathematics.Curves
{
    public class Polynomial
    {
        private readonly double[] coefficients;

        /// <param name="coefficients">The coefficients, the constant term first.</param>
        public Polynomial(double[] coefficients)
        {
            this.coefficients = coefficients;
        }

        /// <summary>The real roots.</summary>
        public double[] FindRoots()
        {
            int degree = Array.FindLastIndex(coefficients, c => c != 0);
            if (degree < 1)
                return new double[0];
            return MathNet.Numerics.FindRoots.Polynomial(coefficients.Take(degree + 1).ToArray())
                .Where(r => Math.Abs(r.Imaginary) <= 1e-10 * Math.Max(1, r.Magnitude))
                .Select(r => r.Real).ToArray();
        }
    }
}
