/*
 * An exception that carries a message and an index, which is -1 when none is given.
 */
using System;

namespace BeamForecasting2.Smooth.CovariateGenerator {
    public class CovariatesDataException : Exception {
        private int index;

        public int Index {
            get {
                return index;
            }
        }

        public CovariatesDataException(string message, int index =-1)
            : base(message) {
                this.index=index;
            }
    }
}
