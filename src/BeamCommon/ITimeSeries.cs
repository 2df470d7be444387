using System.Collections.Generic;

namespace BeamCommon
{
    /// <summary>A series handed in by the library's caller.</summary>
    public interface ITimeSeries
    {
        IEnumerable<double> Observations { get; }

        SamplingEnum Sampling { get; }

        /// <summary>The external covariates, or null.</summary>
        IEnumerable<ICovariate> Covariates { get; }

        bool PositiveForecasts { get; }

        LabelingTS.Labels TsLabel { get; }

        /// <summary>Reports an outlier: its positions in the observations and the differences taken.</summary>
        void AddOutlier(IEnumerable<int> indexes, int d, int D);
    }

    public interface ICovariate
    {
        IEnumerable<double> X { get; }

        bool Locked { get; }

        int Lag { get; }
    }
}
