/*
 * Forecasts intermittent demand by Croston's method with the SBA correction. Train runs para over
 * the history to build a SnapshotParam state and backtests from rolling origins to get per-horizon
 * MAE, MSE and RMSE. It keeps the state advanced to the last observation. Forecast replays any new
 * observations onto a copy of that state and returns a flat forecast with intervals taken from the
 * RMSE. GetObjectData and the serialization constructor write and read the state and error arrays
 * under matching keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BeamForecasting2.Intermittent;
using BeamForecasting2.Smooth;
using BeamForecasting2.Smooth.Models;
using BeamCommon;

namespace BeamForecasting2.Intermittent {
    [Serializable]
    class SBAModel : IModel, ISerializable {
        private double smoothPara;
        private int ahead;
        private bool onlyPositive;

        /// <summary>
        /// Holds the observations after the training prefix during Train. It is not serialized, so
        /// a loaded model has it null.
        /// </summary>
        IEnumerable<double> test;

        /// <summary>
        /// Backtest limits: horizons of at most MIN_SIM steps, no backtest for series of MIN_ROLL
        /// points or fewer, and at most MAX_ROLL rolling origins.
        /// </summary>
        private static int MIN_SIM = 10;
        private static int MIN_ROLL = 5;
        private static int MAX_ROLL = 30;
        /// <summary>
        /// Static, so all instances share it, and each Train call overwrites it with min(ahead,
        /// MIN_SIM).
        /// </summary>
        private static int REAL_SIM;

        /// <summary>
        /// Warnings is always 0 and MAPE always null; neither is computed.
        /// </summary>
        public uint Warnings { get { return 0; } }
        private double[] mase;
        public double[] MASE { get { return mase; } }
        private double[] rmse;
        private double[] mse;
        private double[] mae;
        public double[] MAE { get { return mae; } }
        public double[] MAPE { get { return null; } }
        public double[] MSE { get { return mse; } }

        private SnapshotParam trainParam;

        public SBAModel(double smooth = 0.25, bool positiveForecasts  = true) {
            smoothPara = smooth;
            onlyPositive = positiveForecasts;
        }

        public SBAModel() : this(0.25) {
        }

        public void Train(int ahead, IEnumerable<double> Y) {
            this.ahead = ahead;
            List<IEnumerable<double>> MAE_mat = new List<IEnumerable<double>>();
            SnapshotParam fixParam = null;
            SnapshotParam trainParamTemp = null;
            double[] fc;
            // sdY comes from the whole series before any split and later caps the extrapolated
            // errors.
            double sdY = Extreme.Statistics.Stats.StandardDeviation(Y.ToArray());
            int dataLength = Y.Count();

            REAL_SIM = Math.Min(ahead, MIN_SIM);

            if (dataLength > 0)
                trainParam = new SnapshotParam(Y.First());
            else
                trainParam = new SnapshotParam(0);

            // With five points or fewer there is no backtest. Errors assume the series' sd at
            // every horizon, MASE is 1 and MAE is NaN, and the state is simply run over all
            // points.
            if (dataLength <= MIN_ROLL) {
                rmse = Enumerable.Repeat(sdY, ahead).ToArray();
                mase = Enumerable.Repeat(1.0, ahead).ToArray();
                mse = Enumerable.Repeat(sdY*sdY, ahead).ToArray();
                mae = Enumerable.Repeat(double.NaN, ahead).ToArray();

                //not enough data: just calcultate paramters
                foreach (double item in Y.Skip(1)) {
                    trainParam = para(item, trainParam, smoothPara);
                }

                
            } else {
                //Simulation part
                int ahead_temp = 0; int limBucRoll = 0; int limBucVect = 1;
                // The four cases choose the backtest horizon ahead_temp, the origin count
                // limBucRoll and the prefix length limBucVect so that prefix, origins and final
                // horizon add up to every point. With ahead 12 (REAL_SIM 10) and 50 points, the
                // last case gives 12, 30 and 8, and 8+30+12=50. With 8 points, the first case
                // gives 3, 4 and 1.
                if (dataLength < (MIN_ROLL + REAL_SIM)) {
                    ahead_temp = dataLength - MIN_ROLL;
                    limBucRoll = MIN_ROLL - 1;
                }
                else if (dataLength < (MAX_ROLL + REAL_SIM)) {
                    ahead_temp = REAL_SIM;
                    limBucRoll = dataLength - REAL_SIM - 1;
                }
                else if (dataLength < (ahead + MAX_ROLL)) {
                    ahead_temp = dataLength - MAX_ROLL;
                    limBucRoll = MAX_ROLL - 1;
                }
                else {
                    ahead_temp = ahead;
                    limBucRoll = MAX_ROLL;
                    limBucVect = dataLength - MAX_ROLL - ahead;
                }

                var trainingSet = Y.Take(limBucVect);
                test = Y.Skip(limBucVect).ToArray();

                //Actualización de parámetros para MSA_R (sin MSA_F)
                foreach (double item in trainingSet.Skip(1)) {
                    // The first value is skipped because trainParam was already seeded with it.
                    trainParam = para(item, trainParam, smoothPara);
                }

                // fixParam advances one real observation per origin, while trainParamTemp is a
                // fresh copy used for each origin's forecasts.
                fixParam = trainParam.Clone();

                //Rolling-Origin predicitions
                
                for (int t=0; t < limBucRoll; t++) {
                    fc = new double[ahead_temp];
                    trainParamTemp = fixParam.Clone();

                    for (int i = 0; i < ahead_temp; i++) {
                        fc[i] = trainParamTemp.Croston * (1 - smoothPara / 2);

                        // Each forecast is fed back as if it had been observed. A nonzero forecast
                        // counts as a demand, and a zero one lengthens Inter.
                        trainParamTemp = para(fc[i], trainParamTemp, smoothPara);
                    }


                    //Actualizar trainParam con una observación más
                    fixParam = para(test.ElementAt(t), fixParam, smoothPara);

                    // Each row of MAE_mat holds, for one origin, forecast minus actual over the
                    // next ahead_temp test values.
                    MAE_mat.Add(fc.Zip(test.Skip(t).Take(ahead_temp), (a, b) => (a - b)).ToArray());
                }

                //Evolución <<online>> para el siguiente punto del Test
                trainParam = fixParam;

                // After the last origin the state moves over the remaining test points, so
                // trainParam ends at the last observation.
                for (int t = 0; t < ahead_temp; t++) {
                    trainParam = para(test.ElementAt(limBucRoll + t), trainParam, smoothPara);
                }

                mae = new double[ahead];
                rmse = new double[ahead];
                mse = new double[ahead];

                // For each horizon the errors of all origins are averaged: absolute for MAE,
                // squared for MSE, and the root of that for RMSE.
                for (int j = 0; j < ahead_temp; j++) {
                    for (int i = 0; i < MAE_mat.Count(); i++) {
                        var diff=MAE_mat.ElementAt(i).ElementAt(j);
                        mae[j] += Math.Abs(diff);
                        mse[j] += diff * diff;
                        rmse[j] += diff * diff;
                    }

                    mae[j] /= MAE_mat.Count();
                    rmse[j] = Math.Sqrt(rmse[j] / MAE_mat.Count());
                    mse[j] = mse[j] / MAE_mat.Count();
                }

                // Horizons past the backtest grow as the first horizon's error times sqrt(j). They
                // never fall below the previous horizon and never exceed sdY (sdY² for MSE). With
                // mae[0]=2 and sdY=5, j=4 gives max(mae[3], 4), capped at 5.
                for (int j = ahead_temp; j < ahead; j++) {
                    mae[j] = Math.Min(sdY, Math.Max(mae[j-1], mae[0] * Math.Sqrt(j)));
                    rmse[j] = Math.Min(sdY, Math.Max(rmse[j - 1], rmse[0] * Math.Sqrt(j)));
                    mse[j] = Math.Min(sdY * sdY, Math.Max(mse[j - 1], mse[0] * Math.Sqrt(j)));
                }

                // Each horizon's MAE is divided by the naive model's MAE for that horizon, and a
                // zero naive MAE gives NaN.
                mase = mae.Zip(Smooth.Models.Naive.GetMae(Y, Ahead), (x, y) => y == 0 ? double.NaN : x / y).ToArray();
            }
        }


        public BeamCommon.ForecastSeries Forecast(double level = 0.95) {
            return Forecast(Enumerable.Empty<ICovariate>(), Enumerable.Empty<double>(), level);
        }

        public BeamCommon.ForecastSeries Forecast(IEnumerable<double> newY, double level = 0.95) {
            return Forecast(Enumerable.Empty<ICovariate>(), newY, level);
        }

        public BeamCommon.ForecastSeries Forecast(IEnumerable<ICovariate> controlledX, IEnumerable<double> newY, double level = 0.95) {
            // Works on a clone, so replaying newY leaves the trained state untouched and repeated
            // calls agree.
            var sTemp = trainParam.Clone();
            int newYCount = newY.Count();

            //Actualización para MSA_F
            if (newYCount > 0) {
                foreach (double item in newY) {
                        sTemp = para(item, sTemp, smoothPara);
                }
            }

            // The SBA factor (1 - a/2) is 0.875 for a = 0.25, and the same value fills every
            // horizon.
            double[] f = Enumerable.Repeat(sTemp.Croston * (1 - smoothPara / 2),Ahead).ToArray();

            if (onlyPositive)
                f = f.Select(a => Math.Max(0, a)).ToArray();

            var retVal = new BeamCommon.ForecastSeries(f, ConfidenceInterval(level, f), mase);
            if (onlyPositive)
                retVal.LowerConfidence = f;

            return retVal;
        }

        /// <summary>
        /// One Croston step. A zero keeps Demand and InterF and adds one to Inter. A demand smooths
        /// Demand toward it, smooths InterF toward the interval just closed, and resets Inter to 1.
        /// With a=0.25, Demand 4, InterF 1 and Inter 1, a zero gives Croston 4/(0.5+0.75)=3.2. A
        /// following 8 then gives Demand 5, InterF 1.25 and Croston 5/1.1875≈4.21.
        /// </summary>
        private SnapshotParam para(double data, SnapshotParam lastParam, double smoothPara = 0.25) {
            SnapshotParam s = new SnapshotParam(data);
            
            if (s.Data == 0) {
                s.Demand = lastParam.Demand;
                s.InterF = lastParam.InterF;
                s.Inter = lastParam.Inter + 1;
            }
            else {
                s.Demand = smoothPara * s.Data + (1 - smoothPara) * lastParam.Demand;
                s.InterF = smoothPara * lastParam.Inter + (1 - smoothPara) * lastParam.InterF;
                s.Inter = 1;
            }

            // The denominator blends the open interval with the smoothed one, so a run of zeros
            // lowers Croston before the next demand arrives.
            s.Croston = s.Demand / (smoothPara * s.Inter + (1 - smoothPara) * s.InterF);

            return s;
        }

        /// <summary>
        /// Returns a half-width per horizon. With positive forecasts it is the level quantile of a
        /// normal with mean forecast and sd rmse, truncated at 0, minus the forecast. Otherwise it
        /// is the two-sided z times rmse: level 0.95 becomes 0.975, giving z≈1.96.
        /// </summary>
        private double[] ConfidenceInterval(double level, double[] forecast) {
            
            double[] percSup=new double[ahead];

            if (onlyPositive) {
                for (int i = 0; i < ahead; i++) {
                    percSup[i] = Distributions.qtnorm(level, forecast[i], rmse[i], 0, double.PositiveInfinity) - forecast[i];
                }
            }
            else {

                double alphaLevelZ = 1 - (1 - level) / 2;
                double z = Extreme.Statistics.Distributions.NormalDistribution.InverseDistributionFunction(alphaLevelZ, 0, 1);

                return rmse.Select(v=>z*v).ToArray();
            }

            return percSup;
        }

        /// <summary>
        /// Sorts the caller's array in place and picks index (int)((N-1)*level) without
        /// interpolation; N=11 and level 0.9 give index 9.
        /// </summary>
        private double Percentile(double[] sequence, double level) {
            Array.Sort(sequence);
            int N = sequence.Length;
            return sequence[(int)((N - 1) * level)];
        }

        public int Ahead {
            get {
                return ahead;
            }
        }


        public IEnumerable<bool> Outliers() {
            return Enumerable.Empty<bool>();
        }
        public BeamCommon.ForecastSeries Forecast(ITimeSeries newData, double level = 0.95) {
            return Forecast(newData.Covariates, newData.Observations, level);
        }

        /// <summary>
        /// Keys must match GetObjectData. test and the unused locals are not restored.
        /// </summary>
        protected SBAModel(SerializationInfo info, StreamingContext context) {
            ahead = info.GetInt32("ahead");
            smoothPara = info.GetDouble("smoothPara");
            trainParam = info.GetValue("trainParam",typeof(SnapshotParam)) as SnapshotParam;
            mase = info.GetValue("mase", typeof(double[])) as double[];
            rmse = info.GetValue("rmse", typeof(double[])) as double[];
            mae = info.GetValue("mae", typeof(double[])) as double[];
            mse = info.GetValue("mse", typeof(double[])) as double[];
            onlyPositive = info.GetBoolean("pos");
        }
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("ahead", ahead);
            info.AddValue("smoothPara", smoothPara);
            info.AddValue("trainParam", trainParam, typeof(SnapshotParam));
            info.AddValue("mase", mase, typeof(double[]));
            info.AddValue("rmse", rmse, typeof(double[]));
            info.AddValue("mae", mae, typeof(double[]));
            info.AddValue("mse", mse, typeof(double[]));
            info.AddValue("pos", onlyPositive);
        }
    }
    /// <summary>
    /// Croston state after one observation: Data is the value, Demand the smoothed size, Inter the
    /// periods since the last demand (1 at a demand), InterF the smoothed interval, and Croston
    /// their ratio.
    /// </summary>
    [Serializable]
    class SnapshotParam : ISerializable{
        private int inter;
        private double demand;
        private double interF;
        private double croston;
        private double data;

        /// <summary>
        /// A fresh state treats the value as a demand with interval 1, so Croston starts equal to
        /// it.
        /// </summary>
        public SnapshotParam(double data) {
            inter = 1;
            interF = 1;
            demand = data;
            croston = demand / interF;
            this.data = data;
        }

        /// <summary>
        /// Leaves every field at 0; Clone fills them all.
        /// </summary>
        public SnapshotParam() {
        }

        public SnapshotParam Clone() {
            return new SnapshotParam() { Demand = Demand, inter = inter, interF = interF, croston = croston, data = data };
        }

        public int Inter {
            get {
                return inter;
            }
            
            set {
                inter = value;
            }
        }

        public double Demand {
            get {
                return demand;
            }

            set {
                demand = value;
            }
        }

        public double InterF {
            get {
                return interF;
            }

            set {
                interF = value;
            }
        }

        public double Croston {
            get {
                return croston;
            }

            set {
                croston = value;
            }
        }

        public double Data {
            get {
                return data;
            }

            set {
                data = value;
            }
        }

        

        /// <summary>
        /// Keys must match GetObjectData below.
        /// </summary>
        protected SnapshotParam(SerializationInfo info, StreamingContext context) {
            inter = info.GetInt32("inter");
            demand = info.GetDouble("demand");
            interF = info.GetDouble("interF");
            croston = info.GetDouble("croston");
            data = info.GetDouble("data");
        }
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("inter", inter);
            info.AddValue("demand", demand);
            info.AddValue("interF", interF);
            info.AddValue("croston", croston);
            info.AddValue("data", data);
        }
    }
}
