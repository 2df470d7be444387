/*
 * Keeps models sorted by competition LOO, lowest first, so First gives the current best and Get
 * indexes in that order. A NaN LOO is rejected.
 */
using BeamForecasting2.Smooth.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeamForecasting2.Smooth
{
    /// <summary>
    /// Ascending by LOO; through Add, NaN never reaches it.
    /// </summary>
    class ModelCompare : IComparer<Model>
    {
        public int Compare(Model x, Model y)
        {
            return x.GetCompetitionLoo().CompareTo(y.GetCompetitionLoo());
        }
    }

    class ModelPool
    {
        ICollection<Model> models;

        public void Remove(Model model)
        {
            this.models.Remove(model);
        }

        public Model Get(int index)
        {
            return models.ElementAt(index);
        }

        public ModelPool()
        {
            models = new List<Model>();
        }

        public int Size()
        {
            return models.Count();
        }

        public bool Any()
        {
            return models.Any();
        }

        public void Add(Model model)
        {
            if (Double.IsNaN(model.GetCompetitionLoo()))
                throw new ArgumentException("LOO must be valid!");
            // After the models with the same LOO: a tie is kept, and the first of them stays first.
            ((List<Model>)models).Insert(models.Count(m => new ModelCompare().Compare(m, model) <= 0), model);
        }

        public Model First()
        {
            return models.First();
        }
    }
}
