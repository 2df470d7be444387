/*
 * Packs a model's kind and differencing orders into one byte. The low bits are 3 for SBAModel, 2
 * for a linear model unless its only active covariate is the first, 1 for a seasonal naive model,
 * and 0 otherwise. For Smooth.Model types, d is added at bit 3 and D at bit 5, so d=1 and D=1 add
 * 8+32=40. ActiveExternalCovariates returns a linear model's used-covariate flags, or null.
 */
using System;
using System.Linq;
using BeamForecasting2.Smooth;
using BeamForecasting2.Smooth.Models;
using BeamForecasting2.Intermittent;

namespace BeamForecasting2 {
    public class ModelInfo {
        public static byte GetModelInfo(IModel model) {
            byte ret = 0;

            if (model is SBAModel)
                ret |= 3;
            else if (model is LinearModelMultiLoo) {
                LinearModelMultiLoo modelCast = (LinearModelMultiLoo)model;

                if (!((modelCast.ActiveCovariate.Count(a => a)==1) && (modelCast.ActiveCovariate.ElementAt(0))))
                    ret |= 2;
            }
            else if (model is Smooth.Models.Naive) {
                Smooth.Models.Naive naiveModel = model as Smooth.Models.Naive;
                if (naiveModel.IsSeasonal)
                    ret |= 1;
            }

            if (model is BeamForecasting2.Smooth.Model) {
                Model arima = model as Model;
                ret |= (byte)(arima.Preprocess.d << 3);
                ret |= (byte)(arima.Preprocess.D << 5);
            }

            return ret;
        }

        public static bool[] ActiveExternalCovariates(IModel model) {
            if (model is LinearModelMultiLoo) {
                var casted = model as LinearModelMultiLoo;
                var retVal = casted.UsedX.ToArray();
                // An empty flag array is reported as null, the same as for any non-linear model.
                if (retVal!=null && retVal.Count() > 0) {
                    return retVal;
                }
            }
            return null;
        }
    }
}
