/*
 * Holds the chain of filters applied to a target series and the generators that derive covariates
 * from it, and moves series through that chain in both directions. Filters are added through
 * AddFilter, which requires a Trim first. PrepareY runs each filter forward and records one
 * history list per filter, and RevertY undoes them in reverse order using those lists. Prepare and
 * reprocess feed the filtered series to the generators to build covariate values. Only generators,
 * filters and sampling survive serialization, and the Trim is recovered from the first filter.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;
using BeamCommon;
using System.Linq;
using BeamForecasting2.Smooth.CovariateGenerator;
using BeamForecasting2.Smooth.Preprocess;
using Extreme.Mathematics;
using System.Runtime.Serialization;

namespace BeamForecasting2.Smooth
{
    [Serializable]
    public class DataPreprocess : ISerializable
    {
        private List<Generator> generators;
        private List<Filter> filters;
        private List<double>[] lastHistory;
	    private ModelConfig config;
	    private BeamForecasting2.Smooth.Preprocess.Trim trim;
        private SamplingEnum sampling;

        public BeamForecasting2.Smooth.Preprocess.Trim Trim
        {
            get { return trim; }
        }

	    /// <summary>
	    /// Order of the first Diff filter with Distance 1, or 0 when there is none.
	    /// </summary>
	    public int d
	    {
		    get
		    {
			    var fd = filters.Find(f => f is Diff && (f as Diff).Distance == 1);
			    if(fd != null)
			    {
				    return (fd as Diff).Order;
			    }
			    return 0;
		    }
	    }

	    /// <summary>
	    /// Order of the first Diff whose Distance equals the sampling period. A period of 1 never
	    /// matches, so non-seasonal data gives 0.
	    /// </summary>
	    public int D
	    {
		    get
		    {
                var fd = filters.Find(f => f is Diff && sampling.Period > 1 && (f as Diff).Distance == sampling.Period);
			    if (fd != null)
			    {
				    return (fd as Diff).Order;
			    }
			    return 0;
		    }
	    }
        internal SamplingEnum Sampling
	    {
		    get { return sampling; }
	    }
        internal DataPreprocess(SamplingEnum sampling)
        {
            this.sampling = sampling;
            config = new ModelConfig();
            filters = new List<Filter>();
            generators = new List<Generator>();
        }

        internal IEnumerable<Generator> Generators { get { return generators.AsReadOnly(); } }
        internal IEnumerable<Filter> Filters { get { return filters.AsReadOnly(); } }

        /// <summary>
        /// Returns the filtered Y followed by each generator's output for newX. Diff filters are
        /// skipped unless diff is true, so by default differencing is left out while the other
        /// filters still run.
        /// </summary>
        public IEnumerable<IEnumerable<double>> reprocess(IEnumerable<double> Y, IEnumerable<IEnumerable<double>> newX, bool diff = false)
        {
            List<IEnumerable<double>> preprocessedData = new List<IEnumerable<double>>();

            IEnumerable<double> output = Y;
            foreach (var filter in filters)
            {
                if ((!(filter is Diff)) || diff)
                    output = filter.Prepare(output);
            }
            preprocessedData.Add(output);
            foreach (var generator in generators)
            {
                preprocessedData.AddRange(generator.Prepare(output, newX));
            }
            return preprocessedData;
        }

        /// <summary>
        /// The first filter added must be a Trim, and a Trim is refused anywhere else, so it sits
        /// at index 0; the deserializing constructor relies on this to recover trim. A Diff with
        /// Distance 1 records its order as config.d, and any other distance records it as config.D.
        /// </summary>
        internal void AddFilter(Filter filter)
        {
            if (!filters.Any() && !(filter is Trim))
            {
                throw new Exception("Trim must be the first filter!");
            }

            if (filter is Diff)
            {
                Diff difference = filter as Diff;
                if (difference.Distance == 1)
                {
                    config.d = difference.Order;
                }
                else
                {
                    config.D = difference.Order;
                }
            }
            else
            {
                if (filter is Trim)
                {
                    if (filters.Any())
                    {
                        throw new Exception("Trim must be the first filter!");
                    }
                    trim = filter as Trim;
                }
            }
	            
            filters.Add(filter);
        }

        internal void AddGenerator(Generator generator)
        {
            generators.Add(generator);
        }

        internal IEnumerable<double> PrepareY(IEnumerable<double> Y, out List<double>[] history)
        {
            // One history slot per filter, filled in filter order, so RevertY can pair each filter
            // with its own slot counting from the end.
            history = new List<double>[filters.Count()];
            int index = 0;
            foreach (var filter in filters)
            {
                Y = filter.Process(Y, out history[index]);
                index++;
            }

            return Y;
        }

        /// <summary>
        /// Keeps the history in lastHistory, which the one-argument RevertY reads. Each call
        /// replaces the previous history, so the pair must wrap the same preparation.
        /// </summary>
        internal IEnumerable<double> PrepareY(IEnumerable<double> Y)
        {
            return PrepareY(Y, out lastHistory);
        }

        internal IEnumerable<double> RevertY(IEnumerable<double> Y, List<double>[] history)
        {
            // Filters are undone last-first while index walks history from its end, so history
            // must come from PrepareY on this same filter list.
            var reverse = Enumerable.Reverse(filters);

            int index = history.Length - 1;
            foreach (var filter in reverse)
            {
                Y = filter.Reverse(Y, history[index]);
                index--;
            }
            return Y;
        }

        internal IEnumerable<double> RevertY(IEnumerable<double> Y)
        {
            return RevertY(Y, this.lastHistory);
        }      

        /// <summary>
        /// The copy gets new lists holding the same filter and generator objects and the same trim,
        /// but a fresh config and no lastHistory.
        /// </summary>
        internal DataPreprocess Split()
        {
            DataPreprocess returned = new DataPreprocess(sampling);
            returned.filters.AddRange(this.filters);
            returned.generators.AddRange(this.generators);
			returned.trim = this.trim;
            return returned;
        }

        /// <summary>
        /// Prepares new data to be used by a model
        /// </summary>
        /// <param name="newY">The new Y series</param>
        /// <param name="newX">The corresponding X series</param>
        /// <param name="activeCovariates">An array indicating which covariate to use</param>
        /// <returns>The final X series</returns>
        internal double[] Prepare(IEnumerable<double> newY,
                                      IEnumerable<IEnumerable<double>> newX,
                                      bool[] activeCovariates)
        {
            List<double> newList = new List<double>();
            int index = 0;
            // Each generator sees activeCovariates shifted past the values already produced, so
            // its flags line up with its own outputs. Example: generators yielding 2 and then 3
            // values with flags [T,F,T,T,F] give the second generator [T,T,F], and the final Where
            // keeps positions 0, 2 and 3.
            foreach (var generator in generators)
            {
                var genX = generator.Generate(newY, newX, activeCovariates.Skip(index));
                index += genX.Count();
                newList.AddRange(genX);

            }
            return newList.Where((val, idx) => activeCovariates[idx]).ToArray();
        }
        internal IEnumerable<bool> Outliers(IEnumerable<bool> outliers)
        {
            // Filters shorten the flag series, so the front is padded with false up to
            // trim.FullLength to match the untrimmed length. trim must already be set by adding a
            // Trim filter.
            foreach (var filter in this.Filters)
            {
                outliers = filter.Outliers(outliers);
            }
            int length = outliers.Count();
            int diff = trim.FullLength - length;
            return Enumerable.Repeat(false, diff).Concat(outliers).ToArray();
        }

        public DataPreprocess() { }

        /// <summary>
        /// trim is not stored but taken from the first filter, which AddFilter keeps as the Trim.
        /// lastHistory is not restored.
        /// </summary>
        protected DataPreprocess(SerializationInfo info, StreamingContext context)
        {
            config = new ModelConfig();
            generators = (List<Generator>)info.GetValue("generators", typeof(List<Generator>)); 
            filters = (List<Filter>)info.GetValue("filters", typeof(List<Filter>));
            sampling = (SamplingEnum)info.GetValue("sampling", typeof(SamplingEnum));
            if(filters.Any())
            {
                trim = filters.First() as Trim;	
            }
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("generators", generators, generators.GetType());
            info.AddValue("filters", filters, filters.GetType());
            info.AddValue("sampling", sampling);
        }
    }
}
