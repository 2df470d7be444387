/*
 * Base for strategies that pick which regression variable to drop next during elimination, keeping
 * correlation scores and lock groups per covariate. Initialize must run first to size the arrays,
 * then Lock for each group, then PostInit. Removed keeps group survivor counts current as
 * variables go. A variable counts as locked only while its group's Survivors is at most 1, so the
 * last member of a group is never chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extreme.Statistics;
using Extreme.Mathematics.LinearAlgebra;

namespace BeamForecasting2.Smooth.ParameterElimination
{
	public abstract class EliminationStrategy
	{
		private double[] scores;
		public bool KeepIntercept;
        private IEnumerable<double> Y;
        private List<IEnumerable<double>> X;
		private CovariateUsage[] locked;
		private int LockCount = 0;

		public abstract Variable GetLoser(LinearRegressionModel model, bool[] active);

		public void Initialize(IEnumerable<double> Y, List<IEnumerable<double>> X)
		{
			this.X = X;
			this.Y = Y;
			// NegativeInfinity marks a score not yet computed; GetCorrelationLoserFull fills each
			// score once and reuses it.
			scores = Enumerable.Repeat(double.NegativeInfinity, X.Count()).ToArray();
			locked = new CovariateUsage[X.Count()];
			LockCount = 0;
		}

		public void Lock(int from, int size)
		{
			// All covariates in the range share one CovariateUsage, so removing any of them lowers
			// the count for the whole group.
			CovariateUsage us = new CovariateUsage(size);
			for(int i = from; i < from + size; i ++)
			{
				locked[i] = us;
			}
			LockCount ++;
		}

		/// <summary>
		/// With KeepIntercept, covariate 0 is locked alone unless it already belongs to a group.
		/// Otherwise, when no locks exist, locked is set to null so each IsLocked check returns
		/// false.
		/// </summary>
		public void PostInit()
		{
			// Lock the intercept
			if(KeepIntercept && locked[0] == null)
			{
				Lock(0, 1);
				return;
			}
			if(LockCount == 0)
			{
				locked = null;
			}
		}

		public void Removed(int index)
		{
			if(locked != null && locked[index] != null)
			{
				var use = locked[index];
				use.Survivors --;
			}
		}

        protected Variable GetCorrelationLoser(LinearRegressionModel model, bool[] active)
        {
            return GetCorrelationLoserModel(model, active);
        }

        protected Variable GetCorrelationLoserFull(LinearRegressionModel model, bool[] active)
        {
   	        double minimum = double.PositiveInfinity;
	        int loserIndex = -1;
            // active_index counts only active covariates, matching the positions in
            // model.IndependentVariables. Example: active [T,F,T] with the lowest score at
            // covariate 2 gives model variable 1.
            int active_index = 0;
            for (int iact = 0; iact < X.Count(); iact++)
            {
                if (active[iact] && !IsLocked(iact))
                {
                    if (double.IsNegativeInfinity(scores[iact]))
                    {
                        var x = X[iact];
                        // Both series are cut to their shared tail length before the correlation
                        // is taken.
                        int length = Math.Min(x.Count(), Y.Count());

                        var ytemp = Y.Skip(Y.Count() - length).ToArray();
                        var xtemp = x.Skip(x.Count() - length);

                        double cor = Math.Abs(Stats.Correlation(ytemp, xtemp.ToArray()));
                        scores[iact] = cor;
                    }
                    if (minimum > scores[iact])
                    {
                        minimum = scores[iact];
                        loserIndex = active_index;
                    }
                }
                if (active[iact])
                    active_index++;
            }
            return loserIndex < 0 ? null : model.IndependentVariables[loserIndex];
        }

        protected Variable GetCorrelationLoserModel(LinearRegressionModel model, bool[] active)
        {
            double minCorel = double.PositiveInfinity;
            Variable loser = null;
            foreach (Variable v in model.IndependentVariables)
            {
                if (!IsLocked(model, v))
                {
                    // NaN correlations are skipped, so null comes back when every unlocked
                    // variable gives NaN or all variables are locked.
                    double corr = Math.Abs(model.DependentVariable.GetCorrelation(v as NumericalVariable));
                    if (!double.IsNaN(corr) && minCorel > corr)
                    {
                        minCorel = corr;
                        loser = v;
                    }
                }
            }
            return loser;
        }

        public Variable GetAlternateLoser(LinearRegressionModel model, bool[] active)
        {        
            Variable loser = GetCorrelationLoser(model, active);
            // Emergency scape: this may add a collinear variable to the model.
            if (loser == null)
            {
                // Fallback when no correlation pick exists: the last unlocked variable in model
                // order.
                loser = model.IndependentVariables.Last(p => !IsLocked(model, p));
            }
            return loser;
        }

		protected bool IsLocked(LinearRegressionModel model, Variable parameter)
		{
			if(locked == null)
			{
				return false;
			}
			// Variable names must parse as the covariate index, which maps a model variable back
			// to its slot in locked.
			int index = short.Parse(parameter.Name);
            return IsLocked(index);
		}

        protected bool IsLocked(int index)
        {
			if(locked != null && locked[index] != null && locked[index].Survivors <= 1)
			{
				return true;
			}
			return false;
		}

	}
}
