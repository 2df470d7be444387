/*
 * Supplies a covariate column that holds one fixed value. Initialize stores the value and returns
 * it repeated over the training length. Prepare builds one column of that value sized to the given
 * Y, and Generate emits the single value for the next step. Only the value is serialized, so a
 * restored instance reproduces the same column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BeamForecasting2.Smooth.CovariateGenerator
{
    [Serializable]
    class Constant : Generator, ISerializable
    {
        /// <summary>
        /// Set by Initialize or by deserialization, and read by Prepare and Generate, so one of
        /// those two must happen first.
        /// </summary>
        private double value;

        internal double Value => value;

        public int Size => 1;

        public IEnumerable<double> Initialize(int length, double value)
        {            
            this.value = value;
            return Enumerable.Repeat(value, length);
        }

        public IEnumerable<IEnumerable<double>> Prepare(IEnumerable<double> Y, IEnumerable<IEnumerable<double>> X)
        {
            // One column whose length follows Y; for example, a Y of 10 items gives ten copies of
            // the value.
            return new[] { Enumerable.Repeat(value, Y.Count()) };
        }

        public bool Group => false;

        public IEnumerable<double> Generate(IEnumerable<double> newY, IEnumerable<IEnumerable<double>> newX, IEnumerable<bool> active)
        {
            return Enumerable.Repeat(value, 1);
        }

        #region Serialization
        public Constant()
        {
        }

        protected Constant(SerializationInfo info, StreamingContext context)
        {
            value = info.GetDouble("value");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("value", value);
        }
        #endregion
    }
}
