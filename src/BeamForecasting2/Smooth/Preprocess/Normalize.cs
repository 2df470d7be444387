/*
 * Standardizes a series to zero mean and unit standard deviation with statistics fixed by
 * Initialize, and maps values back with Reverse; Process and Prepare apply the same stored scaling
 * to new data, while outlier flags and weights pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BeamForecasting2.Smooth.Preprocess
{
   [Serializable]
   public class Normalize : Filter, ISerializable
   {
      private double mean = 0;
      private double std = 1;
       
      internal 
      IEnumerable<double> Initialize(IEnumerable<double> series)
      {
         mean = series.Average();
         // Population standard deviation, dividing by the count; for 2 and 4 the mean is 3 and std
         // 1, so Prepare gives -1 and 1. An empty series makes Average throw.
         std = Math.Sqrt(series.Select(a => a - mean).Select(a => a * a).Average());
         // A constant series cannot be scaled, so the identity mean 0 and std 1 is kept and the
         // series is returned as is.
         if (std == 0)
         {
            mean = 0;
            std = 1;
            return series;
         }
         return Prepare(series);
      }
         
      public 
      IEnumerable<double> Prepare(IEnumerable<double> Y)
      {
         return 
            Y.Select(a => (a - mean) / std);
      }

      public 
      IEnumerable<double> Process(IEnumerable<double> series, out List<double> last)
      {
         last = null;
         return Prepare(series);
      }

      public 
      IEnumerable<double> Reverse(IEnumerable<double> delta, List<double> last = null)
      {
         // Identity parameters skip the mapping; otherwise, in the example above, 1 maps back to 1
         // * 1 + 3 = 4.
         if (mean == 0 && std == 1)
            return delta;

         return delta.Select(a => a * std + mean);
      }

      public
      IEnumerable<bool> Outliers(IEnumerable<bool> input)
      {
         return input;
      }

      public
      IEnumerable<double> Weights(IEnumerable<double> weights)
      {
         return weights;
      }

      #region ISerializable Members
      public
      Normalize()
      {

      }

      protected
      Normalize(SerializationInfo info, StreamingContext context)
      {
         mean = info.GetDouble("mean");
         std = info.GetDouble("std");
      }

      [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
      public
      virtual
      void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("mean", mean);
         info.AddValue("std", std);
      }
      #endregion
   }
}
