using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalapagosComponents;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Octopus.Explicit;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// The optimiser behind the "Octopus" component: a genetic algorithm over the linked sliders and gene pools
    /// (Inputs) that minimises the linked objectives (Outputs). Each generation the new genomes are evaluated by
    /// setting the sliders and gene pools, solving the document and reading the objectives; genomes whose
    /// constraint flags are false, or whose objectives cannot be read, go to m_failedToEvaluate. The elite archive is
    /// selected from the last archive and the evaluated genomes by SPEA2 (GAtype 0) or by hypervolume contribution
    /// as in HypE (GAtype 1, on objectives normalised to [0, 1] against the reference coordinate bound); the next
    /// population keeps the Elitism share of the archive and breeds the rest by tournament selection, simulated
    /// binary crossover and a mutation of MutationType (0 polynomial, 1 alternative polynomial, 2 HypE's, 3 a new
    /// random value). The steps are Octopus.Explicit.Helper's, on genes normalised to [0, 1].
    /// </summary>
    [Serializable]
    public class GA
    {
        [NonSerialized] public OctopusOriginalComponent owner_;
        [NonSerialized] public List<GH_NumberSlider> geneSliders = new List<GH_NumberSlider>();
        [NonSerialized] public List<GalapagosGeneListObject> geneLists = new List<GalapagosGeneListObject>();
        [NonSerialized] public List<Param_Boolean> constraintContainers = new List<Param_Boolean>();
        [NonSerialized] public MainInteractionForm mainInteractionForm;
        /// <summary>The window's view model (the window is WPF); null while no window shows this optimiser.</summary>
        [NonSerialized] public dynamic MainViewModel1;
        [NonSerialized] public Rhino.Geometry.Mesh currentSolutionMesh;
        [NonSerialized] Random random;

        public List<GHGA_ParameterWrapper> Inputs = new List<GHGA_ParameterWrapper>();
        public List<GHGA_NumParameters> Outputs = new List<GHGA_NumParameters>();
        public int numOfGenes, numOfObj, noOfGens;
        public bool running, reinstating, GAActuallyEnded = true;
        public bool ScheduledResetMessageThere, ScheduledRecalcViewportSolutionsMessageVisible;

        // settings
        public int GAtype;
        public int PopulationSize = 50, ArchiveSize = 50, Generations = 100, MutationType, recordHistoryInterval = 1;
        public double Elitism = 0.5, CrossoverRate = 0.8, MutationProbability = 0.2, MutationRate = 0.5, bound = 1.1;
        public bool SingleStepping;

        // display settings the window keeps with the optimiser
        public double scaleActual = 1.5, ReduceMeshDisplayUniformlyPercentage;
        public double MultiAxeViewLineWidth = 1.8, MultiAxeViewLineWidthMin = 0.1, MultiAxeViewColWidth = 50, MultiAxeViewScalePower = 20,
            MultiAxeViewThicknessScalingPower = 10, MultiAxeViewPipeRes = 5;
        public bool KeepExtremes, DiversifyParameters;

        // the population, the archive and the history
        public List<Genome> m_evaluationPool = new List<Genome>();
        public List<Genome> lastEvalPool = new List<Genome>();
        public List<Genome> m_failedToEvaluate = new List<Genome>();
        public List<Genome> m_preferedCollection_genetic = new List<Genome>(), m_preferedCollection_objective = new List<Genome>(),
            m_markedCollection = new List<Genome>();
        [NonSerialized] public List<List<Genome>> m_solutionsArchive_history = new List<List<Genome>>();
        public List<List<List<double>>> m_solutionsArchive_history_genes = new List<List<List<double>>>();
        public List<List<List<double>>> m_solutionsArchive_history_objectives = new List<List<List<double>>>();
        public List<List<List<ObjectiveType>>> m_solutionsArchive_history_objectivesType = new List<List<List<ObjectiveType>>>();
        public List<int> genNo_history = new List<int>();
        public List<double[]> objRange_history_min = new List<double[]>(), objRange_history_max = new List<double[]>();
        public List<double> hv_history = new List<double>();
        List<Genome> archive = new List<Genome>();

        /// <summary>Starts over: no population, archive or history; the links stay.</summary>
        public void Reset()
        {
            running = false;
            GAActuallyEnded = true;
            noOfGens = 0;
            random = null;
            foreach (var list in new[] { m_evaluationPool, lastEvalPool, m_failedToEvaluate, archive }) list.Clear();
            m_solutionsArchive_history = new List<List<Genome>>();
            genNo_history.Clear();
            objRange_history_min.Clear();
            objRange_history_max.Clear();
            hv_history.Clear();
            RedrawSolutions(-1);
        }

        /// <summary>
        /// Runs generations until Generations are done or running is set false (the window's Stop); with SingleStepping
        /// one generation a call. The first population is random; with presets its first genome holds the linked
        /// objects' present values.
        /// </summary>
        public void Go(bool withPresets)
        {
            if (owner_ == null || Inputs.Count == 0 || Outputs.Count == 0) return;
            if (random == null) random = new Random(1);
            running = true;
            GAActuallyEnded = false;
            if (m_evaluationPool.Count == 0 && archive.Count == 0)
                for (int i = 0; i < PopulationSize; i++)
                    m_evaluationPool.Add(MakeGenome(Inputs.Select(w => withPresets && i == 0 ? w.Value : w.MinSlider + random.NextDouble() * (w.MaxSlider - w.MinSlider))));
            while (running && noOfGens < Generations)
            {
                ComputeObjectives(m_evaluationPool, false);
                var pool = archive.Concat(m_evaluationPool.Where(g => g.evaluated)).ToList();
                archive = GAtype == 1 ? SelectByHypervolume(pool) : SelectSPEA2(pool);
                if (noOfGens % Math.Max(1, recordHistoryInterval) == 0) Record(archive);
                lastEvalPool = deepCopy(m_evaluationPool);
                m_evaluationPool = Breed(archive);
                noOfGens++;
                if (SingleStepping) break;
            }
            running = false;
            GAActuallyEnded = true;
            RedrawSolutions(-1);
        }

        Genome MakeGenome(IEnumerable<double> values)
        {
            var genome = new Genome(0, 0);
            int i = 0;
            foreach (double v in values)
            {
                var w = Inputs[i++];
                genome.m_genes.Add(new Gene((ParamType)w.ParamType, w.PoolIndex, null, w.ID, w.Name, w.MinSlider, w.MaxSlider, v));
            }
            return genome;
        }

        /// <summary>
        /// Evaluates the genomes (those not evaluated yet, or all when forced): the linked sliders and gene pools take
        /// the genes, the document is solved, and the linked objectives are read. A false constraint flag or a missing
        /// objective puts the genome into m_failedToEvaluate.
        /// </summary>
        public void ComputeObjectives(List<Genome> genomes, bool force)
        {
            GH_Document doc = owner_?.OnPingDocument();
            if (doc == null) return;
            foreach (Genome genome in genomes.Where(g => force || !g.evaluated).ToList())
            {
                for (int i = 0; i < Inputs.Count; i++)
                {
                    var w = Inputs[i];
                    double value = Math.Max(w.MinSlider, Math.Min(w.MaxSlider, genome.m_genes[i].value));
                    if (w.ParamObject is GH_NumberSlider slider) slider.Slider.Value = (decimal)value;
                    else if (w.ParamObject is GalapagosGeneListObject pool && w.MaxSlider > w.MinSlider)
                        pool.set_NormalisedValue(w.PoolIndex, (decimal)((value - w.MinSlider) / (w.MaxSlider - w.MinSlider)));
                }
                doc.NewSolution(false);
                bool feasible = constraintContainers.All(c => c.VolatileData.AllGoo.OfType<GH_Boolean>().All(b => b.Value));
                genome._objectives.Clear();
                foreach (GHGA_NumParameters objective in Outputs)
                {
                    var values = (doc.FindObject(objective.ID, false) as Param_Number)?.VolatileData.AllGoo.OfType<GH_Number>().ToList();
                    if (values == null || objective.ListIndex >= values.Count || double.IsNaN(values[objective.ListIndex].Value)) { feasible = false; break; }
                    genome._objectives.Add(new Objective(values[objective.ListIndex].Value, objective.givenName, ObjectiveType.GH));
                }
                genome.evaluated = feasible;
                if (feasible) m_failedToEvaluate.Remove(genome);
                else if (!m_failedToEvaluate.Contains(genome)) m_failedToEvaluate.Add(genome);
            }
        }

        /// <summary>Splits genomes into the non-dominated ones (minimising every objective) and the dominated ones.</summary>
        public void PartitionIntoParetoFront(Genome[] genomes, List<Genome> front, List<Genome> dominated)
        {
            var helper = new Helper();
            foreach (Genome g in genomes)
            {
                if (genomes.Any(o => o != g && helper.ParetoDominates(ToSolution(o).Objectives, ToSolution(g).Objectives))) dominated.Add(g);
                else front.Add(g);
            }
        }

        public List<Genome> deepCopy(List<Genome> genomes) => genomes == null ? null : genomes.Select(g => g.Copy()).ToList();

        /// <summary>Asks the window to draw the solutions again (no window: nothing to draw).</summary>
        public void RedrawSolutions(int index)
        {
            if (MainViewModel1 != null) MainViewModel1.UpdateSolutionGraphics(index);
        }

        /// <summary>The folder of the definition's file, where exports and screenshots go.</summary>
        public string getHistoryDir()
        {
            string path = owner_?.OnPingDocument()?.FilePath;
            return string.IsNullOrEmpty(path) ? Path.GetTempPath() : Path.GetDirectoryName(path);
        }

        /// <summary>The definition's file name without its extension.</summary>
        public string getGHFilename()
        {
            string path = owner_?.OnPingDocument()?.FilePath;
            return string.IsNullOrEmpty(path) ? "unnamed" : Path.GetFileNameWithoutExtension(path);
        }

        void Record(List<Genome> generation)
        {
            m_solutionsArchive_history.Add(deepCopy(generation));
            genNo_history.Add(noOfGens);
            if (generation.Count == 0) return;
            int count = generation[0]._objectives.Count;
            objRange_history_min.Add(Enumerable.Range(0, count).Select(k => generation.Min(g => g._objectives[k].value)).ToArray());
            objRange_history_max.Add(Enumerable.Range(0, count).Select(k => generation.Max(g => g._objectives[k].value)).ToArray());
        }

        // genes normalised to [0, 1] in the helper's solutions, objectives as they are
        OctoSolution ToSolution(Genome g)
        {
            var s = new OctoSolution();
            for (int i = 0; i < g.m_genes.Count; i++)
            {
                double min = Inputs[i].MinSlider, max = Inputs[i].MaxSlider;
                s.Parameters.Add(new Explicit.Gene(max > min ? (g.m_genes[i].value - min) / (max - min) : 0));
            }
            foreach (Objective o in g._objectives) s.Objectives.Add(new Explicit.Objective(o.value));
            return s;
        }

        Genome FromSolution(OctoSolution s, bool evaluated)
        {
            var genome = MakeGenome(s.Parameters.Select((p, i) => Inputs[i].MinSlider + Math.Max(0, Math.Min(1, p.value)) * (Inputs[i].MaxSlider - Inputs[i].MinSlider)));
            if (evaluated)
            {
                for (int k = 0; k < s.Objectives.Count; k++) genome._objectives.Add(new Objective(s.Objectives[k].value, Outputs[k].givenName, ObjectiveType.GH));
                genome.evaluated = true;
            }
            return genome;
        }

        List<Genome> SelectSPEA2(List<Genome> pool)
        {
            var helper = new Helper();
            var solutions = pool.Select(ToSolution).ToArray();
            helper.ComputeSPEA2AuxiliaryData(solutions, null);
            var nonFront = new List<OctoSolution>();
            var front = new List<OctoSolution>();
            return helper.BuildSPEA2Archive(solutions, ref nonFront, ref front, Math.Min(ArchiveSize, solutions.Length)).Select(s => FromSolution(s, true)).ToList();
        }

        /// <summary>HypE's reduction: the fronts are kept whole while they fit, the last one is thinned by hypervolume
        /// contribution, on objectives normalised over the pool with the reference coordinate bound.</summary>
        List<Genome> SelectByHypervolume(List<Genome> pool)
        {
            if (pool.Count <= ArchiveSize) return pool;
            int count = pool[0]._objectives.Count;
            double[] min = Enumerable.Range(0, count).Select(k => pool.Min(g => g._objectives[k].value)).ToArray();
            double[] max = Enumerable.Range(0, count).Select(k => pool.Max(g => g._objectives[k].value)).ToArray();
            var solutions = pool.Select(g =>
            {
                var s = ToSolution(g);
                for (int k = 0; k < count; k++) s.Objectives[k].value = max[k] > min[k] ? (s.Objectives[k].value - min[k]) / (max[k] - min[k]) : 0;
                s.Phenotype.Add(g);
                return s;
            }).ToArray();
            var helper = new Helper();
            var culled = new List<OctoSolution>();
            return helper.environmentalSelection_HV(helper.PartitionIntoRanks(solutions), ArchiveSize, ref culled, bound)
                .Select(s => ((Genome)s.Phenotype[0]).Copy()).ToList();
        }

        /// <summary>The next population: the elite share of the archive, then children of tournament winners by
        /// crossover and mutation.</summary>
        List<Genome> Breed(List<Genome> parents)
        {
            var next = parents.Take((int)Math.Round(Elitism * Math.Min(PopulationSize, parents.Count))).Select(g => g.Copy()).ToList();
            if (parents.Count == 0) return next;
            var helper = new Helper();
            var pool = parents.Select(ToSolution).ToList();
            while (next.Count < PopulationSize)
            {
                OctoSolution a = pool[helper.ParetoTournamentSelection(pool, 2, random)].DeepCopy();
                OctoSolution b = pool[helper.ParetoTournamentSelection(pool, 2, random)].DeepCopy();
                if (random.NextDouble() < CrossoverRate) helper.SimulatedBinaryCrossover(random, ref a, ref b, 20, 1.0);
                foreach (OctoSolution child in new[] { a, b })
                {
                    OctoSolution c = child;
                    switch (MutationType)
                    {
                        case 0: helper.PolynomialMutate(random, ref c, MutationRate, MutationProbability, false, true, 0, 1); break;
                        case 1: helper.PolynomialMutate(random, ref c, MutationRate, MutationProbability, true, true, 0, 1); break;
                        case 2: helper.mutation_ETH_HypE(random, ref c, MutationProbability, MutationRate, 1); break;
                        default:
                            foreach (var gene in c.Parameters) if (random.NextDouble() < MutationProbability) gene.value = random.NextDouble();
                            break;
                    }
                    if (next.Count < PopulationSize) next.Add(FromSolution(c, false));
                }
            }
            return next;
        }
    }
}
