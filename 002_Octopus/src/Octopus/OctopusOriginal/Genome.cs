using System;
using System.Collections.Generic;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// One solution of the optimiser: its genes (the values of the linked sliders and gene pool genes, in the
    /// order of GA.Inputs) and its objectives (minimised, in the order of GA.Outputs).
    /// </summary>
    [Serializable]
    public class Genome
    {
        public List<Gene> m_genes;
        public List<Objective> _objectives;
        public bool evaluated;
        /// <summary>Its Pareto rank in its generation (0: non-dominated) and its hypervolume fitness.</summary>
        public int rank;
        public double HypeFitness;
        /// <summary>The objectives of its parents (children of crossover).</summary>
        public List<double> parentGenome1, parentGenome2;
        /// <summary>Where the view draws it (three coordinates, size and fitness) and its line in the multi-axis view.</summary>
        public double[] displayPos;
        [NonSerialized] public List<System.Windows.Media.Media3D.Point3D> MultiAxeTubePts;
        /// <summary>The phenotype mesh recorded when it was evaluated, and whether the view shows it.</summary>
        [NonSerialized] public Rhino.Geometry.Mesh solutionMesh;
        public bool showSolutionMesh = true, showSolutionMeshByDistanceFactor = true;

        public Genome(int genes, int objectives)
        {
            m_genes = new List<Gene>();
            for (int i = 0; i < genes; i++) m_genes.Add(new Gene());
            _objectives = new List<Objective>();
            for (int i = 0; i < objectives; i++) _objectives.Add(new Objective());
        }

        /// <summary>A copy with its own genes and objectives.</summary>
        public Genome Copy()
        {
            Genome copy = new Genome(0, 0);
            foreach (Gene g in m_genes) copy.m_genes.Add(new Gene(g.ParamType, g.PoolIndex, null, g.ID, g.Name, 0, 0, g.value));
            foreach (Objective o in _objectives) copy._objectives.Add(new Objective(o.value, o.Name, o.objType));
            copy.evaluated = evaluated;
            copy.rank = rank;
            copy.HypeFitness = HypeFitness;
            copy.parentGenome1 = parentGenome1;
            copy.parentGenome2 = parentGenome2;
            copy.solutionMesh = solutionMesh;
            copy.showSolutionMesh = showSolutionMesh;
            copy.showSolutionMeshByDistanceFactor = showSolutionMeshByDistanceFactor;
            return copy;
        }
    }
}
