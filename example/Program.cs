// The example: the caller's part of BeamForecasting2. It reads a CSV file into an ITimeSeries,
// lets the factory pick a builder, trains, saves and loads the model, and prints its forecast.
//
//     dotnet run --project example -- FILE SAMPLING AHEAD [LABEL] [FORCED]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BeamCommon;
using BeamForecasting2;
using BeamForecasting2.Smooth.CovariateGenerator;

/// <summary>
/// Holds the series read from the file; every outlier the library reports is collected in
/// ReportedOutliers so it can be printed after the forecast.
/// </summary>
class Series : ITimeSeries
{
    public IEnumerable<double> Observations { get; init; }
    public SamplingEnum Sampling { get; init; }
    public IEnumerable<ICovariate> Covariates { get; init; }
    /// <summary>
    /// Every series built here asks for positive forecasts.
    /// </summary>
    public bool PositiveForecasts => true;
    public LabelingTS.Labels TsLabel { get; init; }
    public List<int> ReportedOutliers { get; } = new List<int>();

    /// <summary>
    /// Only the positions are kept, and the counts d and D are dropped.
    /// </summary>
    public void AddOutlier(IEnumerable<int> indexes, int d, int D) => ReportedOutliers.AddRange(indexes);
}

class Covariate : ICovariate
{
    public IEnumerable<double> X { get; init; }
    public bool Locked => false;
    public int Lag => 0;
}

static class Program
{
    static int Main(string[] args)
    {
        // The two optional arguments are positional, so FORCED can only be given together with
        // LABEL.
        if (args.Length < 3 || args.Length > 5)
            return Fail("usage: FILE SAMPLING AHEAD [LABEL] [FORCED]");
        if (!File.Exists(args[0]))
            return Fail("no such file: " + args[0]);
        if (!TryName(args[1], out SamplingEnum sampling))
            return Fail("SAMPLING must be one of " + string.Join(", ", Enum.GetNames<SamplingEnum>()) + ", not " + args[1]);
        if (!int.TryParse(args[2], out int ahead) || ahead < 1)
            return Fail("AHEAD must be a positive whole number, not " + args[2]);
        // LABEL defaults to smooth when it is not given.
        var label = LabelingTS.Labels.smooth;
        if (args.Length > 3 && !TryName(args[3], out label))
            return Fail("LABEL must be one of " + string.Join(", ", Enum.GetNames<LabelingTS.Labels>()) + ", not " + args[3]);
        // None lets the factory choose the model.
        var forced = IData.ModelsEnum.None;
        if (args.Length > 4 && !TryName(args[4], out forced))
            return Fail("FORCED must be Naive, SeasonalNaive or Smooth, not " + args[4]);

        // Blank lines are dropped before splitting, so the row numbers in the later messages count
        // non-blank lines only.
        string[][] rows = File.ReadAllLines(args[0]).Where(line => line.Trim().Length > 0).Select(line => line.Split(',')).ToArray();
        if (rows.Length == 0)
            return Fail("the file has no rows: " + args[0]);
        // The first row sets the column count: column 0 holds the observations and each further
        // column holds a covariate.
        int columns = rows[0].Length;
        var values = Enumerable.Range(0, columns).Select(_ => new List<double>()).ToArray();
        for (int r = 0; r < rows.Length; r++)
        {
            if (rows[r].Length != columns)
                return Fail($"row {r + 1} has {rows[r].Length} cells, the first row has {columns}");
            for (int c = 0; c < columns; c++)
            {
                string cell = rows[r][c].Trim();
                // With covariates, the last AHEAD rows may leave the observation cell empty to
                // carry future covariate values only. For example, with 10 rows and AHEAD 3, rows
                // 8 to 10 may do so, while an empty first cell in row 7 fails as not a number.
                if (c == 0 && cell.Length == 0 && columns > 1 && r >= rows.Length - ahead)
                    continue;
                if (!double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return Fail($"row {r + 1}, column {c + 1}: '{cell}' is not a number");
                values[c].Add(value);
            }
        }

        // Each covariate keeps all of its values, including those in rows that have no
        // observation.
        var covariates = values.Skip(1).Select(x => new Covariate { X = x }).ToArray();
        var series = new Series
        {
            Observations = values[0],
            Sampling = sampling,
            Covariates = covariates.Length > 0 ? covariates : null,
            TsLabel = label
        };
        var container = new IData.TimeSeriesContainer { ForcedModel = forced };

        IModel model;
        ForecastSeries forecast;
        try
        {
            IModelBuilder builder = ModelBuilderFactory.GetModelBuilder(container, series);
            builder.Init(series, ahead);
            // The trained model is serialized and read back, so the forecast comes from the loaded
            // copy.
            model = BinarySerialization.Deserialize(BinarySerialization.Serialize(builder.Train()));
            // The values past the observation count are the future covariates. For example, 10
            // observations and a 13-value column leave 3 future values; with every observation
            // cell filled, each future array is empty.
            var future = covariates.Select(x => new Covariate { X = x.X.Skip(values[0].Count).ToArray() }).ToArray();
            forecast = future.Length > 0 ? model.Forecast(future, Enumerable.Empty<double>()) : model.Forecast();
        }
        catch (CovariatesDataException e)
        {
            return Fail(e.Message);
        }

        Console.WriteLine("step,forecast,lower95,upper95,MASE,MAE,MAPE");
        for (int i = 0; i < ahead; i++)
        {
            // Only the first AHEAD forecasts are printed.
            double f = forecast.Forecasted.ElementAt(i);
            // The confidence values are widths, so the bounds are the forecast minus and plus
            // them, and a missing series prints NaN.
            Console.WriteLine(string.Join(",", new[] { f, f - At(forecast.LowerConfidence, i), f + At(forecast.UpperConfidence, i),
                At(forecast.MASE, i), At(forecast.MAE, i), At(forecast.MAPE, i) }.Select(v => v.ToString("0.###", CultureInfo.InvariantCulture)).Prepend((i + 1).ToString())));
        }
        Console.WriteLine("model: " + model.GetType().Name);
        Console.WriteLine("model info: " + ModelInfo.GetModelInfo(model));
        if (covariates.Length > 0)
            Console.WriteLine("active covariates: " + string.Join(",", ModelInfo.ActiveExternalCovariates(model) ?? new bool[0]));
        Console.WriteLine("warnings: " + model.Warnings);
        Console.WriteLine("outliers: " + string.Join(",", series.ReportedOutliers));
        return 0;
    }

    static double At(IEnumerable<double> values, int i) => values == null ? double.NaN : values.ElementAt(i);

    /// <summary>
    /// Enum.TryParse also accepts numbers and comma lists such as "1" or "MONTHLY,YEARLY", so the
    /// text must also equal a declared name exactly, case included.
    /// </summary>
    static bool TryName<T>(string text, out T value) where T : struct, Enum
        => Enum.TryParse(text, out value) && Enum.GetNames<T>().Contains(text);

    /// <summary>
    /// Writes the message to standard error and returns exit code 1 for Main to return.
    /// </summary>
    static int Fail(string message)
    {
        Console.Error.WriteLine(message);
        return 1;
    }
}
