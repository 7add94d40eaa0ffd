/*
 * Bundles one model state: lists of genes, objectives and arbitrary phenotype objects, plus
 * per-solution scores (strength, fitness, distances, sparsity). Those scores are marked
 * NonSerialized, so they return to 0 after binary deserialization. The get methods flatten gene or
 * objective values into arrays or lists in list order. Clone gives a shallow copy that shares the
 * three lists with the original. DeepCopy builds new lists holding copied genes and objectives.
 */
using System;
using System.Collections.Generic;

namespace Octopus.Explicit
{
    [Serializable()]
    public class OctoSolution : ICloneable
    {
        #region Attributes
        private List<Gene> m_parameters = new List<Gene>();
        private List<Objective> m_objectives = new List<Objective>();
        private List<object> m_phenotype = new List<object>();


        /// <summary>
        /// These scores are public fields written from outside. DeepCopy does not carry them, so a
        /// copy starts with every one of them at 0.
        /// </summary>
        [NonSerialized()]
        public double strength;
        [NonSerialized()]
        public double kthNNDistance;
        [NonSerialized()]
        public double fitness;
        [NonSerialized()]
        public double DistanceToClosestPrefered;
        [NonSerialized()]
        public double sparsity;

        //should phenotype be serialized with the solution?
        public bool serializePhenotype { get; set; }
        #endregion

        #region Properties
        public List<Gene> Parameters
        {
            get
            {
                return this.m_parameters;
            }
            set
            {
                this.m_parameters = value;
            }
        }

        public List<Objective> Objectives
        {
            get
            {
                return this.m_objectives;
            }
            set
            {
                this.m_objectives = value;
            }
        }

        public List<object> Phenotype
        {
            get
            {
                return this.m_phenotype;
            }
            set
            {
                this.m_phenotype = value;
            }
        }
        #endregion

        #region IClonable Members
        /// <summary>
        /// MemberwiseClone copies the list references and the score fields. Adding or removing a
        /// gene on the clone therefore also changes the original.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion

        #region Methods
        public double[] getObjArray()
        {
            double[] objv = new double[Objectives.Count];
            for (int i = 0; i < Objectives.Count; i++)
            {
                objv[i] = Objectives[i].value;
            }
            return objv;
        }

        /// <summary>
        /// Returns the same values as getParameterArray; both read each gene's value in Parameters
        /// order.
        /// </summary>
        public double[] getParamArray()
        {
            double[] paramv = new double[Parameters.Count];
            for (int i = 0; i < Parameters.Count; i++) { paramv[i] = Parameters[i].value; }
            return paramv;
        }

        public List<double> getObjList()
        {
            //create list<double> and return
            List<double> objl = new List<double>();
            for (int i = 0; i < Objectives.Count; i++)
            {
                objl.Add(Objectives[i].value);
            }
            return objl;
        }

        public double[] getParameterArray()
        {
            double[] parameters = new double[Parameters.Count];
            for (int i = 0; i < Parameters.Count; i++)
                parameters[i] = Parameters[i].value;
            return parameters;
        }
        public List<double> getParameterList()
        {
            //create list<double> and return
            List<double> paramsl = new List<double>();
            for (int i = 0; i < Parameters.Count; i++)
                paramsl.Add(Parameters[i].value);
            return paramsl;
        }

        /// <summary>
        /// Genes and objectives are copied through their own DeepCopy, but phenotype entries are
        /// added as the same object references. serializePhenotype and the score fields stay at
        /// their defaults of false and 0.
        /// </summary>
        public OctoSolution DeepCopy()
        {
            OctoSolution r = new OctoSolution();

            foreach (Gene p in this.Parameters)
                r.Parameters.Add(p.DeepCopy());
            foreach (Objective o in this.Objectives)
                r.Objectives.Add(o.DeepCopy());
            foreach (object o in this.Phenotype)
                r.Phenotype.Add(o);

            return r;
        }
        #endregion
    }
}
