// Stand-in for the Extreme Optimization library (Extreme.Statistics): descriptive statistics,
// variables and the weighted least-squares regression that BeamForecasting2 calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extreme.Mathematics;
using Extreme.Mathematics.LinearAlgebra;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;

namespace Extreme.Statistics
{
    public static class Stats
    {
        public static double Variance(IEnumerable<double> values) => MathNet.Numerics.Statistics.Statistics.Variance(values);

        public static double StandardDeviation(IEnumerable<double> values) => MathNet.Numerics.Statistics.Statistics.StandardDeviation(values);

        public static double Correlation(double[] x, double[] y) => MathNet.Numerics.Statistics.Correlation.Pearson(x, y);
    }

    public class InsufficientDataException : Exception
    {
        public InsufficientDataException(string message) : base(message) { }
    }

    public class Variable : IEnumerable
    {
        protected readonly double[] values;

        protected Variable(string name, double[] values)
        {
            Name = name;
            this.values = values;
        }

        public string Name { get; set; }

        IEnumerator IEnumerable.GetEnumerator() => values.GetEnumerator();
    }

    public class NumericalVariable : Variable, IEnumerable<double>
    {
        public NumericalVariable(double[] values) : base(null, values) { }

        public NumericalVariable(string name, double[] values) : base(name, values) { }

        public int CountValid => values.Count(v => !double.IsNaN(v));

        /// <summary>The items [start, end).</summary>
        public NumericalVariable CreateView(int start, int end) => new NumericalVariable(Name, values[start..end]);

        /// <summary>The items [start..end], both included.</summary>
        public NumericalVariable CreateSubset(int start, int end) => new NumericalVariable(Name, values[start..(end + 1)]);

        public double GetCorrelation(NumericalVariable other) => Stats.Correlation(values, other.values);

        public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)values).GetEnumerator();
    }

    public class Parameter
    {
        internal Parameter(Variable variable, double value, double statistic, double pValue)
        {
            Variable = variable;
            Value = value;
            Statistic = statistic;
            PValue = pValue;
        }

        public Variable Variable { get; }

        public double Value { get; }

        /// <summary>The t value of the estimate.</summary>
        public double Statistic { get; }

        public double PValue { get; }
    }

    /// <summary>
    /// Weighted least squares of the dependent variable on the independent ones.
    /// A row of weight 0 is left out of the fit but keeps its residual.
    /// </summary>
    public class LinearRegressionModel
    {
        private bool computed;
        private Matrix<double> design;
        private Matrix<double> inverse;
        private double[] weightsUsed;

        public LinearRegressionModel(NumericalVariable dependent, NumericalVariable[] independents)
        {
            DependentVariable = dependent;
            IndependentVariables = independents;
        }

        public bool NoIntercept { get; set; }

        public NumericalVariable DependentVariable { get; }

        public Variable[] IndependentVariables { get; }

        public DenseVector WeightVector { get; set; }

        public List<Parameter> Parameters { get; private set; }

        public Vector BestFitParameters { get; private set; }

        public Vector Residuals { get; private set; }

        public void ResetComputation()
        {
            computed = false;
        }

        public void Compute()
        {
            if (computed)
                return;
            var columns = IndependentVariables.Cast<NumericalVariable>().Select(x => x.ToArray()).ToList();
            if (!NoIntercept)
                columns.Insert(0, Enumerable.Repeat(1.0, DependentVariable.Count()).ToArray());
            int rows = DependentVariable.Count(), p = columns.Count;
            double[] weights = WeightVector?.ToArray() ?? Enumerable.Repeat(1.0, rows).ToArray();
            int used = weights.Count(w => w != 0);
            if (used <= p)
                throw new InsufficientDataException("Only " + used + " observations for " + p + " variables.");

            design = Matrix<double>.Build.DenseOfColumnArrays(columns);
            var y = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.DenseOfEnumerable(DependentVariable);
            var weightedDesign = Matrix<double>.Build.DiagonalOfDiagonalArray(weights) * design;
            inverse = (design.TransposeThisAndMultiply(weightedDesign)).Inverse();
            var b = inverse * weightedDesign.TransposeThisAndMultiply(y);
            var residuals = y - design * b;

            double sigma2 = residuals.PointwiseMultiply(residuals).DotProduct(MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(weights)) / (used - p);
            var names = NoIntercept ? IndependentVariables : IndependentVariables.Prepend(null).ToArray();
            Parameters = new List<Parameter>(p);
            for (int j = 0; j < p; j++)
            {
                double t = b[j] / Math.Sqrt(sigma2 * inverse[j, j]);
                double pValue = 2 * (1 - StudentT.CDF(0, 1, used - p, Math.Abs(t)));
                Parameters.Add(new Parameter(names[j], b[j], t, pValue));
            }
            BestFitParameters = new Vector(b.ToArray());
            Residuals = new Vector(residuals.ToArray());
            weightsUsed = weights;
            computed = true;
        }

        /// <summary>The diagonal of the hat matrix, one value a row.</summary>
        public Vector GetLeverage()
        {
            var leverage = new double[design.RowCount];
            for (int i = 0; i < leverage.Length; i++)
            {
                var x = design.Row(i);
                leverage[i] = weightsUsed[i] * x.DotProduct(inverse * x);
            }
            return new Vector(leverage);
        }
    }
}
