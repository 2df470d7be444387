/*
 * Applies repeated lag differencing of a given order and distance to a series and undoes it.
 * Initialize fixes order and distance, or picks up to two orders via a test, and stores each
 * level's tail in history. Process differences new data continuing from that history and returns
 * new tails, which Reverse uses to integrate deltas back. Outliers and Weights map per-point
 * values from differenced to original length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeamCommon;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BeamForecasting2.Smooth.Preprocess
{
   /// <summary>
   /// Receives the current, possibly already differenced, series and the order under consideration;
   /// returning false stops further differencing.
   /// </summary>
   public delegate bool DiffTest(IEnumerable<double> data, int order);

   [Serializable]
   internal class Diff : Filter, ISerializable
   {
      /// <summary>
      /// Zero order makes every method pass data through unchanged.
      /// </summary>
      private int order = 0;
      private int distance = 1;

      internal int Order { get { return order; } }

      internal int Distance { get { return distance; } }

      /// <summary>
      /// The last distance values before each differencing step, level by level; Reverse requires
      /// its length to be order times distance.
      /// </summary>
      private List<double> history = null;

      internal
      IEnumerable<double> Initialize(IEnumerable<double> series, int order, int distance = 1)
      {
         this.order = order;
         this.distance = distance;
         if (order == 0)
            return series;

         // we need them to undo diff.
         history = new List<double>(order * distance);
         IEnumerable<double> newSeries = series;
         for (int i = 0; i < this.order; ++i)
         {
            history.AddRange(TsUtils.Last(newSeries, distance));
            // Each pass turns y into y[t] - y[t-distance], shortening it by distance; for 1, 4, 9,
            // 16 with order 1 and distance 1, history becomes 16 and the result 3, 5, 7.
            newSeries =
                newSeries.Skip(distance).Zip(newSeries, (yt, yt_1) => yt - yt_1).ToArray();
         }

         history.TrimExcess();
         return newSeries;
      }

      internal
      IEnumerable<double> Initialize(IEnumerable<double> series, DiffTest Test)
      {
         history = new List<double>();
         IEnumerable<double> newSeries = series.ToArray();
         order = 0;
         distance = 1;
         // At most two orders are tried with distance 1, stopping at the first order the test
         // rejects.
         for (int i = 0; i < 2; ++i)
         {
            if (!Test(newSeries, i + 1))
               break;
            history.Add(newSeries.Last());
            newSeries =
                newSeries.Skip(1).Zip(newSeries, (yt, yt_1) => yt - yt_1).ToArray();
            order++;
         }

         history.TrimExcess();
         if (order > 0)
            return newSeries;

         return series;
      }

      /// <summary>
      /// Differences without history, so the output is order times distance shorter than Y.
      /// </summary>
      public
      IEnumerable<double> Prepare(IEnumerable<double> Y)
      {
         IEnumerable<double> newSeries = Y;
         for (int i = 0; i < order; ++i)
            newSeries =
                newSeries.Skip(distance).Zip(newSeries, (yt, yt_1) => yt - yt_1).ToArray();

         return newSeries;
      }

      public
      IEnumerable<double> Process(IEnumerable<double> series, out List<double> last)
      {
         last = null;
         if (order == 0)
            return series;

         // we need them to undo diff.
         last = new List<double>();
         IEnumerable<double> newSeries = series;
         for (int i = 0; i < order; ++i)
         {
            // Prepending this level's stored tail lets the first new value be differenced against
            // the last training value, so no points are lost; last collects the new tail for
            // Reverse.
            IEnumerable<double> temp = history.Skip(i * distance).Take(distance).Concat(newSeries);
            last.AddRange(TsUtils.Last(temp, distance));
            newSeries = temp.Skip(distance).Zip(temp, (yt, yt_1) => yt - yt_1);
         }

         return newSeries;
      }

      public
      IEnumerable<double> Reverse(IEnumerable<double> delta, List<double> last = null)
      {
         if (order == 0)
            return delta;

         // Works on a copy, so neither history nor the passed list changes.
         double[] H = (last ?? history).ToArray();
         if (H.Length != order * distance)
            throw new ArgumentException("Wrong size must be equal to order * dist");

         List<double> series =
            new List<double>(delta.Count());

         int d = 0;
         foreach (double _d in delta)
         {
            double curr = _d;
            // Integrates from the highest level down, adding each stored value and saving the sum
            // as that level's tail; with order 2, history 16, 7 and deltas 2, 2 this gives 25 then
            // 36.
            for (int i = order - 1; i >= 0; --i)
            {
               int index = d + i * distance;
               double y = H[index];
               curr = curr + y;
               H[index] = curr;
            }
            series.Add(curr);
            d = (d + 1) % distance;
         }
         return series;
      }

      /// <summary>
      /// Per order, an original point is flagged when either difference that uses it, at its own
      /// index or distance earlier, is flagged; the result grows by distance each pass.
      /// </summary>
      public
      IEnumerable<bool> Outliers(IEnumerable<bool> input)
      {
         var result = input;
         for (int i = 0; i < order; ++i)
         {
            var a1 = Enumerable.Repeat(false, distance).Concat(result);
            var a2 = result.Concat(Enumerable.Repeat(false, distance));
            result = a1.Zip(a2, (a, b) => a || b);
         }
         return result;
      }

      /// <summary>
      /// Same expansion for weights, multiplying the two weights that touch each point.
      /// </summary>
      public
      IEnumerable<double> Weights(IEnumerable<double> weights)
      {
         var result = weights;
         for (int i = 0; i < order; ++i)
         {
            var a1 = Enumerable.Repeat(1.0, distance).Concat(result);
            var a2 = result.Concat(Enumerable.Repeat(1.0, distance));
            result = a1.Zip(a2, (a, b) => a * b);
         }
         return result;
      }

      #region ISerializable Members
      public
      Diff()
      {

      }

      protected
      Diff(SerializationInfo info, StreamingContext context)
      {
         order = info.GetInt32("order");
         distance = info.GetInt32("distance");
         history = (List<double>)info.GetValue("history", typeof(List<double>));
      }

      [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
      public
      virtual
      void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("order", order);
         info.AddValue("distance", distance);
         info.AddValue("history", history, typeof(List<double>));
      }
      #endregion

      internal IEnumerable<double> History { get { return history; } }
   }
}
