/*
 * Builds autoregressive covariates from the target series itself, one per lag k times distance,
 * for k from 1 to order. Initialize records order and distance, keeps a tail of Y as History and
 * returns one column per lag through SkipEnd. Prepare repeats that column step on new Y. Generate
 * reverses History plus new values and reads each lag back from the latest point, giving zero for
 * inactive lags. History, order and distance are serialized, so Generate also works on a restored
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using BeamCommon;

namespace BeamForecasting2.Smooth.CovariateGenerator
{
    [Serializable]
    class LaggedY: Generator, ISerializable
    {
        private int order;
        private int distance;
        private IEnumerable<double> History;

        public int Order => order;
        public int Distance => distance;
        public int Size => order;

        public IEnumerable<IEnumerable<double>> Initialize(IEnumerable<double> Y, int order, int distance = 1)
        {
            this.order = order;
            this.distance = distance;
            // The tail is order * distance long, which is as far back as Generate's deepest lag
            // reaches when no new values are given; for example, order 2 and distance 7 need 14
            // values.
            History = Y.Last(order * distance);
            List<IEnumerable<double>> result = new List<IEnumerable<double>>();
            for (int item = 1; item <= order; item++)
            {
                result.Add(Y.SkipEnd(item * distance));
            }
            return result;
        }

        public IEnumerable<IEnumerable<double>> Prepare(IEnumerable<double> Y, IEnumerable<IEnumerable<double>> X)
        {
            List<IEnumerable<double>> result = new List<IEnumerable<double>>();
            for (int item = 1; item <= order; item++)
            {
                result.Add(Y.SkipEnd(item * distance));
            }
            return result;
        }

        public bool Group => false;

        public IEnumerable<double> Generate(IEnumerable<double> newY, IEnumerable<IEnumerable<double>> newX, IEnumerable<bool> active)
        {
            newY = History.Concat(newY).Reverse();
            IEnumerator<bool> activeEnum = active.GetEnumerator();
            // skip starts at -1 and grows by distance, giving reversed positions distance-1,
            // 2*distance-1 and so on. With distance 1 and order 3, these are the latest,
            // second-latest and third-latest values.
            for (int index = 0, skip = -1; index < order; index++)
            {
                // active is read one flag per lag, so it must hold at least order items.
                activeEnum.MoveNext();
                skip += distance;
                if (activeEnum.Current)
                    yield return newY.ElementAt(skip);
                else
                    yield return 0;
            }
        }

        #region Serialization
        public LaggedY()
        {
        }

        protected LaggedY(SerializationInfo info, StreamingContext context)
        {
            order = info.GetInt32("order");
            distance = info.GetInt32("distance");
            History = info.GetValue("history", typeof(IEnumerable<double>)) as IEnumerable<double>;
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("order", order);
            info.AddValue("distance", distance);
            // Converted to a list so the stored history is a concrete collection rather than a
            // deferred query.
            info.AddValue("history", History.ToList(), typeof(IEnumerable<double>));
        }
        #endregion
    }
}
