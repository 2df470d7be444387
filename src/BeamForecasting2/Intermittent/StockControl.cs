/*
 * Simulates stock driven by given forecasts over the test period, then exposes the mean stock and
 * the final fill rate through CostMean and CslMean. croston_sba_mse seeds the error statistics
 * from the history plus the first test value. simulate updates those statistics each period, sets
 * a target with safety stock, and orders in multiples of Q that arrive after L periods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeamForecasting2.Intermittent {
    class StockControl {

        private double cost_mean;
        public double CostMean { get { return cost_mean; } }
        private double csl_mean;
        public double CslMean { get { return csl_mean; } }

        /// <summary>
        /// test and forecast need at least toBeServed entries. init is both the starting service
        /// value and the probability for the safety-stock quantile.
        /// </summary>
        public void simulate(int s0, int L, int Q, double init, double[] train, double[] test, double[] forecast, double smooth) {
            double crostonSmooth = 0.1;

            int toBeServed = test.Length;

            int[] inventory = Enumerable.Repeat(s0, toBeServed).ToArray();
            double[] outQty = new double[toBeServed];
            int[] inQty = new int[toBeServed];
            double[] demandR = new double[toBeServed];
            double[] service = new double[toBeServed];
            double[] den = new double[toBeServed];
            int[] inventory_pos = new int[toBeServed];
            double[] sigma2 = new double[toBeServed];
            double[] meanError = new double[toBeServed];

            demandR[0] = test[0];
            den[0] = inventory[0] - Q;
            service[0] = init;

            double accum;

            List<double> total = new List<double>(train);
            total.Add(test[0]);

            sigma2[0] = croston_sba_mse(total.ToArray(), smooth, crostonSmooth)[0];
            meanError[0] = croston_sba_mse(total.ToArray(), smooth, crostonSmooth)[1];

            for (int t = 1; t < toBeServed; t++) {
                // Sales are capped by stock on hand plus last period's arrival; unmet demand is
                // lost, not carried.
                demandR[t] = Math.Min(inventory[t - 1] + inQty[t - 1], test[t]);
                inventory[t] = (int)(inventory[t - 1] + inQty[t - 1] - demandR[t]);
                accum = 0;

                // The position adds orders from the last L periods, but only indices from 1 up,
                // since L_pos < t.
                for (int L_pos = 1; L_pos <= L; L_pos++) {
                    if (L_pos < t)
                        accum += outQty[t - L_pos];
                }
                inventory_pos[t] = inventory[t] + (int)accum;

                // The fill rate is cumulative served over cumulative demand, and counts as 1 while
                // no demand has occurred.
                if (test.Take(t + 1).Sum() != 0)
                    service[t] = demandR.Take(t + 1).Sum() / test.Take(t + 1).Sum();
                else {
                    service[t] = 1;
                }
                sigma2[t] = smooth * Math.Pow(test[t] - forecast[t], 2) + (1 - smooth) * sigma2[t-1];
                meanError[t] = smooth * (test[t] - forecast[t]) + (1 - smooth) * meanError[t-1];
                // The smoothed squared error minus the squared smoothed error, floored at 0, is
                // scaled by (L+1)² to cover lead time plus one period.
                double tmpVar = (sigma2[t] - Math.Pow(meanError[t], 2));
                if (tmpVar < 0)
                    tmpVar = 0;

                double var = tmpVar * (L + 1) * (L + 1);
                // The safety factor is the init quantile of a standard normal truncated at 0.
                den[t] = forecast[t] * (L + 1) + Distributions.qtnorm(init, 0, 1, 0, double.PositiveInfinity) * Math.Sqrt(var);

                if (den[t] < inventory_pos[t]) {
                    outQty[t] = 0;
                }
                else {
                    // Orders fill the gap in whole lots: target 17, position 5 and Q 5 give
                    // ceil(2.4)*5 = 15.
                    outQty[t] = Math.Ceiling((den[t]-inventory_pos[t])/Q) * Q;
                }

                // An order placed at t-L is recorded as arriving at t and can be sold from t+1.
                if(t > L) {
                    inQty[t] = (int)outQty[t - L];
                }
                
            }

            cost_mean = inventory.Average();

            csl_mean = service[toBeServed-1];
        }
       

        /// <summary>
        /// Runs Croston with crostonSmoothPara over init. At each step it compares the next value
        /// with the SBA forecast and smooths that error and its square with smoothPara. Fewer than
        /// three values return zeros.
        /// </summary>
        private double[] croston_sba_mse(double[] init, double smoothPara, double crostonSmoothPara) {
            int length_init = init.Length;
            int counter = 1;

            double forecast = 0;
            double sigma2 = 0;
            double smoothedError = 0;
            double demand_prob = 0;

            

            if (length_init > 2) {

                    for (int i = 0; i < length_init - 1; i++) {
                        if (i == 0) {

                            forecast = init[0];
                            demand_prob = 1;
                        }
                        else {
                            if (init[i] == 0) {
                                counter += 1;
                            }
                            else {
                                forecast = crostonSmoothPara * init[i] + (1 - crostonSmoothPara) * forecast;
                                demand_prob = crostonSmoothPara * counter + (1 - crostonSmoothPara) * demand_prob;
                                counter = 1;
                            }
                        }

                        sigma2 = smoothPara * Math.Pow((init[i + 1] - (1 - crostonSmoothPara / 2) * forecast / demand_prob), 2)
                            + (1 - smoothPara) * sigma2;
                        smoothedError = smoothPara * (init[i + 1] - (1 - crostonSmoothPara / 2) * forecast / demand_prob) +
                            (1 - smoothPara) * smoothedError;
                    }
            }

            return new double[] { sigma2, smoothedError };

        }
    }
}
