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
        /// <summary>The window's view model; null while no window shows this optimiser.</summary>
        [NonSerialized] public MainViewModel MainViewModel1;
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
            MultiAxeViewThicknessScalingPower = 10;
        public int MultiAxeViewPipeRes = 5;
        public bool KeepExtremes, DiversifyParameters;
        public bool AutoAdaptR, fillByRandomTries, runWithinNetwork, minimizeRhinoOnStart, DEBUG;
        /// <summary>True: each generation is bred from the archive; false: from the marked genomes, where some are marked.</summary>
        public bool DynamicSeeding = true;
        /// <summary>The view is fed every UpdateInterval generations; the history is written to the definition's folder every
        /// writeHistoryInterval generations (0: never); a solution taking longer than timeLimitPerSolution seconds (0: no
        /// limit) counts as failed.</summary>
        public int UpdateInterval = 1, writeHistoryInterval, timeLimitPerSolution, NoOfHistorySolutions = 100, scaleTo;
        public bool MultiAxeViewOn, MultiAxeViewScaling;
        public double MultiAxeViewScaleHeight = 100;
        public double FrontTransparency = 1, NonFrontTransparency = 0.5, HistoryTransparency = 0.2;
        public bool m_showFront = true, m_showElite = true, m_showHistorySolutions = true, m_showArrows, m_showAllArrows, m_showHypEFitness,
            m_showDelaunayFrontMesh, m_show2DFrontLine, m_showMenuOnClick = true, m_zoomOnClick;
        public bool ShowSolutionsMeshes = true, RecordSolutionMeshes = true;
        public double scaleSolutionMeshes = 10, ReduceMeshDisplayByDistanceSizeFactor;
        public bool CaptureViewportToFileOnUpdate, CaptureDuringEvaluation;
        public int FramesPerGeneration = 10, FramesBeforeStart = 10, FramesAfterStop = 10;
        public int SensitivityFrom, SensitivityTo;
        // export of the history: which generations, which columns; the last export's text
        public int ExportFrom, ExportTo;
        public bool ExportParameters = true, ExportObjectives = true, ExportFront = true, ExportNonFront = true, ExportGeneration = true;
        public string ExportContent = "";
        /// <summary>The window's two status boxes.</summary>
        [NonSerialized] public object GAstat, GAstat2;

        // the population, the archive and the history
        public List<Genome> m_evaluationPool = new List<Genome>();
        public List<Genome> lastEvalPool = new List<Genome>();
        public List<Genome> m_failedToEvaluate = new List<Genome>();
        /// <summary>The generation the view shows (the timeline's, or the current one).</summary>
        public List<Genome> m_thisGeneration = new List<Genome>();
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
            foreach (var list in new[] { m_evaluationPool, lastEvalPool, m_failedToEvaluate, archive, m_thisGeneration }) list.Clear();
            m_solutionsArchive_history = new List<List<Genome>>();
            genNo_history.Clear();
            objRange_history_min.Clear();
            objRange_history_max.Clear();
            hv_history.Clear();
            RedrawSolutions(-1);
        }

        /// <summary>
        /// Runs generations until Generations are done or running is set false (the window's Stop, which takes effect
        /// after the current solution; the genomes not evaluated yet are evaluated on the next start); with SingleStepping
        /// one generation a call. The first population is random (with fillByRandomTries its failed genomes are replaced
        /// by further random ones); with presets its first genome holds the linked objects' present values.
        /// </summary>
        public void Go(bool withPresets)
        {
            if (owner_ == null || Inputs.Count == 0 || Outputs.Count == 0) return;
            if (random == null) random = new Random();
            running = true;
            GAActuallyEnded = false;
            if (m_evaluationPool.Count == 0 && archive.Count == 0)
                for (int i = 0; i < PopulationSize; i++)
                    m_evaluationPool.Add(RandomGenome(withPresets && i == 0));
            while (running && noOfGens < Generations)
            {
                ComputeObjectives(m_evaluationPool, false);
                for (int tries = 0; fillByRandomTries && noOfGens == 0 && running && tries < 10 * PopulationSize; tries++)
                {
                    int failed = m_evaluationPool.FindIndex(g => !g.evaluated);
                    if (failed < 0) break;
                    m_evaluationPool[failed] = RandomGenome(false);
                    ComputeObjectives(new List<Genome> { m_evaluationPool[failed] }, false);
                }
                if (!running) break;
                // The elite copies in the population are the archive's genomes again: each genome enters the selection once.
                var pool = archive.Concat(m_evaluationPool.Where(g => g.evaluated))
                    .GroupBy(g => string.Join(" ", g.m_genes.Select(x => x.value.ToString("R")))).Select(d => d.First()).ToList();
                ComputeDerivedObjectives(pool);
                // The reference point of normalised objectives for a front of ArchiveSize points: 1 + 1 / (size - 1).
                if (AutoAdaptR) bound = 1 + 1.0 / Math.Max(1, ArchiveSize - 1);
                archive = GAtype == 1 ? SelectByHypervolume(pool) : SelectSPEA2(pool);
                if (KeepExtremes) KeepExtremeGenomes(pool);
                if (noOfGens % Math.Max(1, recordHistoryInterval) == 0) Record(archive);
                m_thisGeneration = deepCopy(archive);
                lastEvalPool = deepCopy(m_evaluationPool);
                m_evaluationPool = Breed(DynamicSeeding || m_markedCollection.Count == 0 ? archive : m_markedCollection);
                noOfGens++;
                if (writeHistoryInterval > 0 && noOfGens % writeHistoryInterval == 0) exportHistory(false);
                if (MainViewModel1 != null && noOfGens % Math.Max(1, UpdateInterval) == 0) ShowGeneration();
                if (SingleStepping) break;
            }
            running = false;
            GAActuallyEnded = true;
            RedrawSolutions(-1);
        }

        Genome RandomGenome(bool presets) =>
            MakeGenome(Inputs.Select(w => presets ? w.Value : w.MinSlider + random.NextDouble() * (w.MaxSlider - w.MinSlider)));

        /// <summary>Keeps in the archive, first in line for elitism, the genome of the pool that is best in each objective.</summary>
        void KeepExtremeGenomes(List<Genome> pool)
        {
            for (int k = 0; pool.Count > 0 && k < pool[0]._objectives.Count; k++)
            {
                Genome best = pool.OrderBy(g => g._objectives[k].value).First();
                Genome kept = archive.FirstOrDefault(g => g._objectives[k].value <= best._objectives[k].value);
                archive.Remove(kept);
                archive.Insert(0, kept ?? best.Copy());
            }
            if (archive.Count > ArchiveSize) archive.RemoveRange(ArchiveSize, archive.Count - ArchiveSize);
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
        /// the genes, the document is solved, and the linked objectives are read. A false constraint flag, a missing
        /// objective or a solution over the time limit puts the genome into m_failedToEvaluate; a failed genome that
        /// evaluates now (the window's Restore) joins the pools.
        /// </summary>
        public void ComputeObjectives(List<Genome> genomes, bool force)
        {
            GH_Document doc = owner_?.OnPingDocument();
            if (doc == null) return;
            foreach (Genome genome in genomes.Where(g => force || !g.evaluated).ToList())
            {
                if (!GAActuallyEnded && !running) break;
                SetGenes(genome);
                var watch = System.Diagnostics.Stopwatch.StartNew();
                doc.NewSolution(false);
                if (RecordSolutionMeshes) genome.solutionMesh = currentSolutionMesh;
                bool feasible = constraintContainers.All(c => c.VolatileData.AllGoo.OfType<GH_Boolean>().All(b => b.Value));
                if (timeLimitPerSolution > 0 && watch.Elapsed.TotalSeconds > timeLimitPerSolution)
                {
                    feasible = false;
                    Rhino.RhinoApp.WriteLine("Octopus: a solution took longer than " + timeLimitPerSolution + " s and counts as failed");
                }
                genome._objectives.Clear();
                foreach (GHGA_NumParameters objective in Outputs)
                {
                    if (objective.objType == ObjectiveType.GeneticDiversity || objective.objType == ObjectiveType.GeneticSimilarity)
                    {
                        genome._objectives.Add(new Objective(0, objective.givenName, objective.objType));
                        continue;
                    }
                    var values = (doc.FindObject(objective.ID, false) as Param_Number)?.VolatileData.AllGoo.OfType<GH_Number>().ToList();
                    if (values == null || objective.ListIndex >= values.Count || double.IsNaN(values[objective.ListIndex].Value)) { feasible = false; break; }
                    genome._objectives.Add(new Objective(values[objective.ListIndex].Value, objective.givenName, ObjectiveType.GH));
                }
                genome.evaluated = feasible;
                if (feasible && m_failedToEvaluate.Remove(genome) && !m_evaluationPool.Contains(genome)) AddToPools(genome);
                else if (!feasible && !m_failedToEvaluate.Contains(genome)) m_failedToEvaluate.Add(genome);
            }
        }

        /// <summary>The linked sliders and gene pool genes take a genome's genes.</summary>
        void SetGenes(Genome genome)
        {
            for (int i = 0; i < Inputs.Count; i++)
            {
                var w = Inputs[i];
                double value = Math.Max(w.MinSlider, Math.Min(w.MaxSlider, genome.m_genes[i].value));
                if (w.ParamObject is GH_NumberSlider slider) slider.Slider.Value = (decimal)value;
                else if (w.ParamObject is GalapagosGeneListObject pool && w.MaxSlider > w.MinSlider)
                    pool.set_NormalisedValue(w.PoolIndex, (decimal)((value - w.MinSlider) / (w.MaxSlider - w.MinSlider)));
            }
        }

        /// <summary>A genome evaluated outside a generation (restored, or a test mutation): it joins the evaluation pool,
        /// for the next selection, and the generation the view shows.</summary>
        void AddToPools(Genome genome)
        {
            m_evaluationPool.Add(genome);
            m_thisGeneration.Add(genome);
            RedrawSolutions(-1);
        }

        /// <summary>The solution menu's "Reinstate Solution": the linked objects take the genome's genes and the document is
        /// solved, the component keeping the phenotype meanwhile.</summary>
        public void Reinstate(Genome genome)
        {
            reinstating = true;
            try { SetGenes(genome); owner_?.OnPingDocument()?.NewSolution(false); }
            finally { reinstating = false; }
        }

        /// <summary>The solution menu's "Prefer": the genome is preferred in objective space (the SPEA2 selection then
        /// favours solutions near it) or in its parameters (the parametric similarity objective, added with the first
        /// one, favours genes near it); a second click takes the preference back.</summary>
        public void Prefer(Genome genome, bool parameters)
        {
            var preferred = parameters ? m_preferedCollection_genetic : m_preferedCollection_objective;
            if (!preferred.Remove(genome)) preferred.Add(genome);
            if (parameters && preferred.Count > 0 && !Outputs.Any(o => o.objType == ObjectiveType.GeneticSimilarity))
            {
                Outputs.Add(new GHGA_NumParameters(Guid.Empty, "Parametric Similarity", -1, this) { objType = ObjectiveType.GeneticSimilarity });
                numOfObj = Outputs.Count;
            }
            RedrawSolutions(-1);
        }

        /// <summary>The solution menu's "Mark": marks the genome (or takes the mark back); marked genomes are bred from when
        /// DynamicSeeding is off.</summary>
        public void Mark(Genome genome)
        {
            if (!m_markedCollection.Remove(genome)) m_markedCollection.Add(genome);
            RedrawSolutions(-1);
        }

        /// <summary>Splits genomes into the non-dominated ones (minimising every objective) and the dominated ones.</summary>
        public void PartitionIntoParetoFront(Genome[] genomes, List<Genome> front, List<Genome> dominated)
        {
            var helper = new Helper();
            var objectives = genomes.Select(g => ToSolution(g).Objectives).ToArray();
            for (int i = 0; i < genomes.Length; i++)
            {
                if (Enumerable.Range(0, genomes.Length).Any(j => j != i && helper.ParetoDominates(objectives[j], objectives[i]))) dominated.Add(genomes[i]);
                else front.Add(genomes[i]);
            }
        }

        /// <summary>Adds the parameter diversity objective: minus a genome's mean gene distance to the others of its
        /// pool (and of the history generations SensitivityFrom to SensitivityTo), so diverse genomes are preferred.</summary>
        public void AddParameterDiversityObj()
        {
            if (Outputs.Any(o => o.objType == ObjectiveType.GeneticDiversity)) return;
            Outputs.Add(new GHGA_NumParameters(Guid.Empty, "Parameter Diversity", -1, this) { objType = ObjectiveType.GeneticDiversity });
            numOfObj = Outputs.Count;
        }

        public void RemoveParameterDiversityGoal() => RemoveGoals(ObjectiveType.GeneticDiversity);

        /// <summary>Removes the parametric similarity objective (the distance to the genomes marked preferred) and those
        /// marks.</summary>
        public void RemoveGeneticSimilarityGoal()
        {
            RemoveGoals(ObjectiveType.GeneticSimilarity);
            m_preferedCollection_genetic.Clear();
        }

        void RemoveGoals(ObjectiveType type)
        {
            for (int k = Outputs.Count - 1; k >= 0; k--)
                if (Outputs[k].objType == type)
                {
                    Outputs.RemoveAt(k);
                    foreach (Genome g in AllGenomes()) if (k < g._objectives.Count) g._objectives.RemoveAt(k);
                }
            numOfObj = Outputs.Count;
            RedrawSolutions(-1);
        }

        /// <summary>The objectives computed from the genes rather than read: parameter diversity and parametric
        /// similarity, in the places of their outputs.</summary>
        void ComputeDerivedObjectives(List<Genome> pool)
        {
            var others = pool.Concat(m_solutionsArchive_history.Skip(SensitivityFrom).Take(Math.Max(0, SensitivityTo - SensitivityFrom)).SelectMany(g => g)).ToList();
            foreach (Genome g in pool.Where(x => x.evaluated))
                for (int k = 0; k < Outputs.Count; k++)
                {
                    // an objective added since the genome was evaluated (derived ones are appended)
                    if (k == g._objectives.Count && Outputs[k].objType != ObjectiveType.GH) g._objectives.Add(new Objective(0, Outputs[k].givenName, Outputs[k].objType));
                    if (k >= g._objectives.Count) break;
                    if (Outputs[k].objType == ObjectiveType.GeneticDiversity)
                        g._objectives[k].value = -others.Where(o => o != g).Select(o => GeneDistance(g, o)).DefaultIfEmpty(0).Average();
                    else if (Outputs[k].objType == ObjectiveType.GeneticSimilarity)
                        g._objectives[k].value = m_preferedCollection_genetic.Select(o => GeneDistance(g, o)).DefaultIfEmpty(0).Min();
                }
        }

        /// <summary>The distance of two genomes' genes, each gene scaled to its domain.</summary>
        public double GeneDistance(Genome a, Genome b)
        {
            double sum = 0;
            for (int i = 0; i < Math.Min(Inputs.Count, Math.Min(a.m_genes.Count, b.m_genes.Count)); i++)
            {
                double range = Inputs[i].MaxSlider - Inputs[i].MinSlider;
                double d = range > 0 ? (a.m_genes[i].value - b.m_genes[i].value) / range : 0;
                sum += d * d;
            }
            return Math.Sqrt(sum);
        }

        IEnumerable<Genome> AllGenomes() => m_evaluationPool.Concat(archive).Concat(lastEvalPool).Concat(m_thisGeneration)
            .Concat(m_solutionsArchive_history.SelectMany(g => g)).Concat(m_failedToEvaluate).Distinct();

        /// <summary>Deletes solution meshes: of all genomes (0), of the hidden ones (1), or of those shown in the view (2).</summary>
        public void DeleteSolutionMeshes(int mode, Dictionary<System.Windows.Media.Media3D.ModelUIElement3D, Genome> shown)
        {
            IEnumerable<Genome> genomes = mode == 2 ? (IEnumerable<Genome>)(shown?.Values ?? Enumerable.Empty<Genome>())
                : mode == 1 ? AllGenomes().Where(g => !g.showSolutionMesh) : AllGenomes();
            foreach (Genome g in genomes.ToList()) g.solutionMesh = null;
            RedrawSolutions(-1);
        }

        /// <summary>Shows the solution meshes of all genomes (1), hides them (0) or toggles each (-1).</summary>
        public void ToggleShowSolutionMeshForAll(int mode)
        {
            foreach (Genome g in AllGenomes()) g.showSolutionMesh = mode == 1 || mode == -1 && !g.showSolutionMesh;
            RedrawSolutions(-1);
        }

        /// <summary>The Pareto ranks of the view's generation again (0 for its non-dominated genomes).</summary>
        public void RecalcFront()
        {
            var rest = m_thisGeneration.ToList();
            for (int rank = 0; rest.Count > 0; rank++)
            {
                var front = new List<Genome>();
                var dominated = new List<Genome>();
                PartitionIntoParetoFront(rest.ToArray(), front, dominated);
                foreach (Genome g in front) g.rank = rank;
                rest = dominated;
            }
        }

        /// <summary>The parameter diversity of the view's generation again, against the history generations SensitivityFrom
        /// to SensitivityTo.</summary>
        public void SensitivityAnalysis()
        {
            ComputeDerivedObjectives(m_thisGeneration);
            RedrawSolutions(-1);
        }

        /// <summary>Shows a generation of the history (after a run): it becomes the generation of the view.</summary>
        public void SetTimeLine(int generation)
        {
            if (m_solutionsArchive_history.Count == 0) return;
            m_thisGeneration = deepCopy(m_solutionsArchive_history[Math.Max(0, Math.Min(generation, m_solutionsArchive_history.Count - 1))]);
            RedrawSolutions(-1);
        }

        /// <summary>Mutates the present values of the linked objects (one gene, or all) and evaluates the result, which
        /// joins the pools.</summary>
        public void TestMutation(bool allParameters)
        {
            if (owner_ == null || Inputs.Count == 0) return;
            if (random == null) random = new Random();
            var current = MakeGenome(Inputs.Select(w => w.ParamObject is GH_NumberSlider s ? (double)s.Slider.Value
                : w.ParamObject is GalapagosGeneListObject p ? (double)p.get_Value(w.PoolIndex) : w.Value));
            var mutant = ToSolution(current);
            int only = random.Next(Inputs.Count);
            var before = mutant.Parameters.Select(p => p.value).ToList();
            Mutate(mutant);
            if (!allParameters)
                for (int i = 0; i < before.Count; i++) if (i != only) mutant.Parameters[i].value = before[i];
            Genome genome = FromSolution(mutant);
            ComputeObjectives(new List<Genome> { genome }, true);
            if (genome.evaluated) AddToPools(genome);
        }

        /// <summary>All genomes of the history become the evaluation pool.</summary>
        public void makeEvalPoolOutOfAllHistory()
        {
            m_evaluationPool = deepCopy(m_solutionsArchive_history.SelectMany(g => g).ToList());
            RedrawSolutions(-1);
        }

        /// <summary>Evaluates the evaluation pool again (all genomes, or those not evaluated yet).</summary>
        public void recalcEvalPool(bool all, bool redraw)
        {
            ComputeObjectives(m_evaluationPool, all);
            ComputeDerivedObjectives(m_evaluationPool);
            if (redraw) RedrawSolutions(-1);
        }

        /// <summary>Writes the history generations ExportFrom to ExportTo as tab-separated text (generation, front flag,
        /// parameters, objectives, as chosen) into the definition's folder, in one file or one file a generation; the text
        /// of the last export stays in ExportContent.</summary>
        public void exportHistory(bool toFiles)
        {
            var all = new System.Text.StringBuilder();
            int to = ExportTo > 0 ? Math.Min(ExportTo, m_solutionsArchive_history.Count) : m_solutionsArchive_history.Count;
            for (int gen = Math.Max(0, ExportFrom); gen < to; gen++)
            {
                var generation = m_solutionsArchive_history[gen];
                var front = new List<Genome>();
                PartitionIntoParetoFront(generation.ToArray(), front, new List<Genome>());
                var text = new System.Text.StringBuilder();
                foreach (Genome g in generation)
                {
                    bool onFront = front.Contains(g);
                    if (onFront ? !ExportFront : !ExportNonFront) continue;
                    var columns = new List<string>();
                    if (ExportGeneration) columns.Add((gen < genNo_history.Count ? genNo_history[gen] : gen).ToString());
                    columns.Add(onFront ? "front" : "dominated");
                    if (ExportParameters) columns.AddRange(g.m_genes.Select(x => x.value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    if (ExportObjectives) columns.AddRange(g._objectives.Select(x => x.value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    text.AppendLine(string.Join("\t", columns));
                }
                if (toFiles) File.WriteAllText(getGHFilename() + "_generation" + gen + ".txt", text.ToString());
                all.Append(text);
            }
            ExportContent = all.ToString();
            if (!toFiles) File.WriteAllText(getGHFilename() + "_history.txt", ExportContent);
        }

        /// <summary>Draws the genetic distances of the view's generation (to the chosen genome, or to the first) against
        /// their first objective on the window's distance canvas.</summary>
        public void UpdateGeneticDistanceGraph(Genome chosen = null)
        {
            var canvas = (mainInteractionForm?.view as UserControl2)?.GeneticDistancesCanvas;
            if (canvas == null) return;
            canvas.Children.Clear();
            var generation = m_thisGeneration.Count > 0 ? m_thisGeneration : archive;
            if (generation.Count == 0 || generation[0]._objectives.Count == 0) return;
            Genome reference = chosen ?? generation[0];
            var distances = generation.Select(g => GeneDistance(reference, g)).ToList();
            var values = generation.Select(g => g._objectives[0].value).ToList();
            double maxD = Math.Max(distances.Max(), 1e-9), minV = values.Min(), spanV = Math.Max(values.Max() - minV, 1e-9);
            double width = Math.Max(canvas.ActualWidth, 100), height = Math.Max(canvas.ActualHeight, 50);
            for (int i = 0; i < generation.Count; i++)
            {
                var dot = new System.Windows.Shapes.Ellipse { Width = 4, Height = 4, Fill = System.Windows.Media.Brushes.Black };
                System.Windows.Controls.Canvas.SetLeft(dot, distances[i] / maxD * (width - 4));
                System.Windows.Controls.Canvas.SetTop(dot, (1 - (values[i] - minV) / spanV) * (height - 4));
                canvas.Children.Add(dot);
            }
        }

        public List<Genome> deepCopy(List<Genome> genomes) => genomes == null ? null : genomes.Select(g => g.Copy()).ToList();

        /// <summary>Asks the window to draw the solutions again (no window: nothing to draw); the solution meshes keep their
        /// visibility whatever the index.</summary>
        public void RedrawSolutions(int index = -1)
        {
            if (MainViewModel1 != null) FeedView();
        }

        /// <summary>
        /// Fills the view's parallel pools as UpdateSolutionGraphics reads them, the front first: the front of the view's
        /// generation (with the Delaunay mesh and the HypE fitness), its other genomes, up to NoOfHistorySolutions recorded
        /// generations before the last, the preferred (objective, parameters) and the marked genomes; shown and scaled by the
        /// window's settings. Then it sets the count of failed solutions and redraws.
        /// </summary>
        void FeedView()
        {
            var view = MainViewModel1;
            var front = new List<Genome>();
            var rest = new List<Genome>();
            PartitionIntoParetoFront(m_thisGeneration.ToArray(), front, rest);
            ComputeHypeFitness(front);
            int older = Math.Max(0, m_solutionsArchive_history.Count - 1), shown = Math.Min(older, NoOfHistorySolutions);
            var history = m_solutionsArchive_history.GetRange(older - shown, shown);
            view.GenomesToDisplayClearPools();
            var pools = new[]
            {
                Tuple.Create(front, MainViewModel.DisplayType.Front, m_showFront, true, FrontTransparency),
                Tuple.Create(rest, MainViewModel.DisplayType.NonFront, m_showElite, scaleTo >= 1, NonFrontTransparency),
                Tuple.Create(history.SelectMany(g => g).ToList(), MainViewModel.DisplayType.History, m_showHistorySolutions, scaleTo == 2, HistoryTransparency),
                Tuple.Create(m_preferedCollection_objective, MainViewModel.DisplayType.PreferredObjective, true, false, 1.0),
                Tuple.Create(m_preferedCollection_genetic, MainViewModel.DisplayType.PreferredGenetic, true, false, 1.0),
                Tuple.Create(m_markedCollection, MainViewModel.DisplayType.Marked, true, false, 1.0),
            };
            foreach (var pool in pools)
            {
                bool isFront = pool.Item2 == MainViewModel.DisplayType.Front;
                view.GenomesToDisplay.Add(pool.Item1);
                view.GenomesDisplayType.Add(pool.Item2);
                view.GenomesDisplayShowAtAll.Add(pool.Item3);
                view.GenomesDisplayRescale.Add(pool.Item4);
                view.GenomesDisplayShowDelaunay.Add(isFront);
                view.GenomesDisplayOpacity.Add(pool.Item5);
                view.GenomesDisplayShowHypEFitness.Add(isFront);
                view.GenomesOfLastGens.Add(pool.Item2 == MainViewModel.DisplayType.History ? history : new List<List<Genome>> { pool.Item1 });
            }
            view.FailedIndexMax = m_failedToEvaluate.Count - 1;
            view.UpdateSolutionGraphics();
        }

        /// <summary>After a generation: the timeline moves to the last recorded generation, the diagrams follow, the view is
        /// fed.</summary>
        void ShowGeneration()
        {
            MainViewModel1.SetTimeLineRaw(m_solutionsArchive_history.Count);
            MainViewModel1.updateDiagrams();
            RedrawSolutions(-1);
        }

        /// <summary>The HypE fitness the view shows: each front genome's exclusive hypervolume contribution, on objectives
        /// normalised over the front, against the reference coordinate bound; 0 for the others.</summary>
        void ComputeHypeFitness(List<Genome> front)
        {
            foreach (Genome g in m_thisGeneration) g.HypeFitness = 0;
            if (front.Count == 0) return;
            int count = front[0]._objectives.Count;
            double[][] points = Normalised(front);
            double[] reference = Enumerable.Repeat(bound, count).ToArray();
            var calculator = new global::approx.HypervolumeCalculator();
            double all = calculator.op(points.ToArray(), reference, count);
            for (int i = 0; i < front.Count; i++)
                front[i].HypeFitness = all - calculator.op(points.Where((p, j) => j != i).ToArray(), reference, count);
        }

        /// <summary>The genomes' objectives, each mapped to [0, 1] over the genomes.</summary>
        static double[][] Normalised(List<Genome> genomes)
        {
            int count = genomes[0]._objectives.Count;
            double[] min = Enumerable.Range(0, count).Select(k => genomes.Min(g => g._objectives[k].value)).ToArray();
            double[] max = Enumerable.Range(0, count).Select(k => genomes.Max(g => g._objectives[k].value)).ToArray();
            return genomes.Select(g => Enumerable.Range(0, count)
                .Select(k => max[k] > min[k] ? (g._objectives[k].value - min[k]) / (max[k] - min[k]) : 0).ToArray()).ToArray();
        }

        /// <summary>The folder of the definition's file, where exports and screenshots go.</summary>
        public string getHistoryDir()
        {
            string path = owner_?.OnPingDocument()?.FilePath;
            return string.IsNullOrEmpty(path) ? Path.GetTempPath() : Path.GetDirectoryName(path);
        }

        /// <summary>The definition's file without its extension, in the definition's folder.</summary>
        public string getGHFilename()
        {
            string path = owner_?.OnPingDocument()?.FilePath;
            return Path.Combine(getHistoryDir(), string.IsNullOrEmpty(path) ? "unnamed" : Path.GetFileNameWithoutExtension(path));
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

        /// <summary>The helper's solution of a genome, carrying the genome itself, so a selection gives it back.</summary>
        OctoSolution Tagged(Genome g)
        {
            var s = ToSolution(g);
            s.Phenotype.Add(g);
            return s;
        }

        Genome FromSolution(OctoSolution s) =>
            MakeGenome(s.Parameters.Select((p, i) => Inputs[i].MinSlider + Math.Max(0, Math.Min(1, p.value)) * (Inputs[i].MaxSlider - Inputs[i].MinSlider)));

        List<Genome> SelectSPEA2(List<Genome> pool)
        {
            var helper = new Helper();
            var solutions = pool.Select(Tagged).ToArray();
            var prefs = m_preferedCollection_objective.Count > 0 ? m_preferedCollection_objective.Select(ToSolution).ToList() : null;
            helper.ComputeSPEA2AuxiliaryData(solutions, prefs);
            var nonFront = new List<OctoSolution>();
            var front = new List<OctoSolution>();
            return helper.BuildSPEA2Archive(solutions, ref nonFront, ref front, Math.Min(ArchiveSize, solutions.Length), prefs)
                .Select(s => ((Genome)s.Phenotype[0]).Copy()).ToList();
        }

        /// <summary>HypE's reduction: the fronts are kept whole while they fit, the last one is thinned by hypervolume
        /// contribution, on objectives normalised over the pool with the reference coordinate bound.</summary>
        List<Genome> SelectByHypervolume(List<Genome> pool)
        {
            if (pool.Count <= ArchiveSize) return pool;
            double[][] normalised = Normalised(pool);
            var solutions = pool.Select((g, i) =>
            {
                var s = Tagged(g);
                for (int k = 0; k < s.Objectives.Count; k++) s.Objectives[k].value = normalised[i][k];
                return s;
            }).ToArray();
            var helper = new Helper();
            var culled = new List<OctoSolution>();
            return helper.environmentalSelection_HV(helper.PartitionIntoRanks(solutions), ArchiveSize, ref culled, bound)
                .Select(s => ((Genome)s.Phenotype[0]).Copy()).ToList();
        }

        /// <summary>Mutation of MutationType on genes normalised to [0, 1].</summary>
        void Mutate(OctoSolution c)
        {
            var helper = new Helper();
            switch (MutationType)
            {
                case 0: helper.PolynomialMutate(random, ref c, MutationRate, MutationProbability, false, true, 0, 1); break;
                case 1: helper.PolynomialMutate(random, ref c, MutationRate, MutationProbability, true, true, 0, 1); break;
                case 2: helper.mutation_ETH_HypE(random, ref c, MutationProbability, MutationRate, 1); break;
                default:
                    foreach (var gene in c.Parameters) if (random.NextDouble() < MutationProbability) gene.value = random.NextDouble();
                    break;
            }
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
                OctoSolution parentA = pool[helper.ParetoTournamentSelection(pool, 2, random)];
                OctoSolution parentB = pool[helper.ParetoTournamentSelection(pool, 2, random)];
                OctoSolution a = parentA.DeepCopy(), b = parentB.DeepCopy();
                if (random.NextDouble() < CrossoverRate) helper.SimulatedBinaryCrossover(random, ref a, ref b, 20, 0.5);
                foreach (OctoSolution child in new[] { a, b })
                {
                    Mutate(child);
                    if (next.Count >= PopulationSize) break;
                    Genome genome = FromSolution(child);
                    genome.parentGenome1 = parentA.Objectives.Select(o => o.value).ToList();
                    genome.parentGenome2 = parentB.Objectives.Select(o => o.value).ToList();
                    next.Add(genome);
                }
            }
            return next;
        }
    }
}
