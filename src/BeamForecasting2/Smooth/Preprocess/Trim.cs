/*
 * Removes leading zeros from a series and remembers how many were removed, so per-point outlier
 * flags can be padded back to full length. The one-argument Init computes the trim itself; the
 * three-argument Init records counts for data the caller already trimmed, which stops Prepare from
 * skipping again. Process, Reverse and Weights leave values unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BeamForecasting2.Smooth.Preprocess
{
   [Serializable]
   public class Trim : Filter, ISerializable
   {
      private bool alreadyTrimmed = false;
      private int trimmed = 0;
      private int fullLength = 0;

      public int Trimmed { get { return trimmed; } }

      public int FullLength { get { return fullLength; } }

      public 
      IEnumerable<double> Init(IEnumerable<double> Y, int fullLength, int trimmed)
      {
         this.trimmed = trimmed;
         this.fullLength = fullLength;
         this.alreadyTrimmed = true;
         return Y;
      }

      public
      IEnumerable<double> Init(IEnumerable<double> Y)
      {
         fullLength = Y.Count();
         // Only leading zeros go; for 0, 0, 5, 0, 3 the result is 5, 0, 3 with trimmed 2 and
         // fullLength 5, and the inner zero stays.
         var newY = Y.SkipWhile(a => a == 0);
         trimmed = Y.Count() - newY.Count();
         alreadyTrimmed = false;
         return newY;
      }

      public 
      IEnumerable<double> Process(IEnumerable<double> Y, out List<double> history)
      {
         history = null;
         return Y;
      }

      public
      IEnumerable<double> Reverse(IEnumerable<double> Y, List<double> history = null)
      {
         return Y;
      }

      public
      IEnumerable<double> Prepare(IEnumerable<double> Y)
      {
         // Data given through the three-argument Init is already trimmed, so it is returned as is.
         if (alreadyTrimmed)
            return Y;

         return Y.Skip(trimmed);
      }

      public
      IEnumerable<bool> Outliers(IEnumerable<bool> input)
      {
         // Prepends false for each trimmed position, so three flags in the example become five,
         // aligned with the full series.
         return Enumerable.Repeat(false, trimmed).Concat(input);
      }

      public
      IEnumerable<double> Weights(IEnumerable<double> weights)
      {
         return weights;
      }

      #region ISerializable Members
      public
      Trim()
      {

      }

      protected
      Trim(SerializationInfo info, StreamingContext context)
      {
         fullLength = info.GetInt32("fullLength");
         trimmed = info.GetInt32("trimmed");
         alreadyTrimmed = info.GetBoolean("alreadyTrimmed");
      }

      [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
      public
      virtual
      void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("fullLength", fullLength);
         info.AddValue("trimmed", trimmed);
         info.AddValue("alreadyTrimmed", alreadyTrimmed);
      }
      #endregion
   }
}
