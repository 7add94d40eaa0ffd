/*
 * Evolves neural networks with NEAT as a Grasshopper loop component. Each solve runs the delegate
 * from CreateBehavior, which reads the inputs, builds a starting population and hands each genome
 * to the "Eval" evaluation unit through ghExperiment. Generations are bred until the generation
 * count is reached, the running flag is cleared or free memory drops too low. An optional stop
 * dialog runs on its own STA thread and only receives updates through BeginInvoke. At the end,
 * sorted copies go to the outputs and into the static lastResults, which a later run can reuse as
 * seeds.
 */
#region
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Octopus.ghSharpNeatLib.Iterator;
using Rhino;
using SharpNeatLib;
using SharpNeatLib.Evolution;
using SharpNeatLib.Experiments;
using SharpNeatLib.NeatGenome;
using SharpNeatLib.NeuralNetwork;

#endregion

namespace Octopus.ghSharpNeatLib
{
    public class Octopus_ANN_Breeder : IteratorComponent
    {
        /// <summary>
        /// Static, so every instance of this component shares it. It is refilled with clones of the
        /// final population at the end of each run and reused as the seed population when
        /// resetComponentOnStart is false.
        /// </summary>
        private static List<NeatGenome> lastResults = new List<NeatGenome>();
        /// <summary>
        /// Set true just before the generation loop. The loop checks it at the start of each
        /// generation and breaks once it is false; the closing of the dialog at the end is also
        /// skipped then.
        /// </summary>
        public bool running;
        /// <summary>
        /// Read only after running has gone false, to decide whether to report that the End
        /// receiver stopped the evolution.
        /// </summary>
        public bool stoppedByEndOfEvolutionFlag;
        /// <summary>
        /// Index of the current generation. It feeds the status text, the save interval check and
        /// the history branch path (genIndex + 1).
        /// </summary>
        public int genIndex;
        /// <summary>
        /// Background STA thread that hosts the stop dialog and its message loop.
        /// </summary>
        Thread newWindowThread;
        /// <summary>
        /// Created on newWindowThread, so the generation loop touches it only through BeginInvoke.
        /// </summary>
        StopDialog interfaceWindow_par;
        /// <summary>
        /// Serialises creating the dialog in ThreadStartingPoint with closing it at the end of the
        /// behavior.
        /// </summary>
        private object locker = new object();

        public Octopus_ANN_Breeder()
            : base(
                "Breeder (oEL)", "NEAT (octEvoLearn)",
                "Evolves artificial neural networks with the NEAT algorithm, using SharpNeatLib by Jordan Vale",
                "Octopus", "Evolutionary Learning")
        {
        }

        /// <summary>
        /// Fixed identity of the component type; Grasshopper matches saved documents to the
        /// component by this value, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{44072550-f841-427e-a06a-d5ec954f5592}");

        /// <summary>
        /// Output indices matter: the behavior writes evolved networks to 0, failed networks to 1,
        /// the info text to 2 and stored intermediate genomes to 3.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_GH_Network(), "Evolved Networks", "Evolved Networks",
                "The evolved Network Solutions");
            pManager.RegisterParam(new Param_GH_Network(), "Failed Networks", "Failed Networks",
                "Network Solutions which failed evaluation");
            pManager.Register_StringParam("Info", "Info", "Info");
            pManager.RegisterParam(new Param_GH_Network(), "Saved Networks", "Saved Networks",
                "NeatGenomes which have been stored in the component on intermediate saves during an evolution");
        }

        /// <summary>
        /// Input indices 0 to 6 are read by position in CreateBehavior, so this registration order
        /// must stay in step with the GetData calls there.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Default activation function list, one name with a weight per entry. Every entry but
            // the last ends in a newline. The list is later wrapped in start and end markers and
            // parsed by HyperNEATParameters.setParameters.
            var list = new List<string>(new[]
            {
                "SteepenedSigmoid .1" + "\n",
                "BipolarSigmoid .1" + "\n",
                "Gaussian .1" + "\n",
                "Linear .1" + "\n",
                "Sine .1" + "\n",
                "Cosine .1" + "\n",
                "Ramp .1" + "\n",
                "Spike .1" + "\n",
                "Step .1" + "\n",
                "Tangent .1" + "\n",
                "HyperbolicTangent .1" + "\n",
                "Modulus .1"
            });
            // Defaults to four input neurons; the bias neuron is not part of this count.
            pManager.AddIntegerParameter("#Inputs", "#Inputs",
                "noOfInputNeurons [Bias Neuron does not count; Supply the number of dimensions you want to sample]",
                GH_ParamAccess.item, 4);
            pManager[0].Optional = true;
            pManager.AddIntegerParameter("#Outputs", "#Outputs",
                "noOfOutputNeurons [The number of outputs you get per sample vector]", GH_ParamAccess.item, 2);
            pManager[1].Optional = true;
            pManager.AddIntegerParameter("Generations", "Generations", "number of generations", GH_ParamAccess.item,
                100);
            pManager[2].Optional = true;
            pManager.AddTextParameter("Functions", "Functions",
                "Functions and their probabilities to use in the network", GH_ParamAccess.list, list);
            pManager[3].Optional = true;
            pManager.AddParameter(new Param_GH_CppnParameter(), "Settings", "Settings", "Evolution parameters",
                GH_ParamAccess.list);
            pManager[4].Optional = true;
            pManager.AddParameter(new Param_GH_Network(), "Seed Networks", "Seed Networks",
                "Seeding Network Solutions; will be duplicated until population size is reached, duplicates will have mutated connection weights with the given neat parameters",
                GH_ParamAccess.list);
            pManager[5].Optional = true;
            pManager.AddBooleanParameter("Run", "Run", "Run Flag - Set to true to run", GH_ParamAccess.item, false);
            pManager[6].Optional = true;
        }

        public override void RegisterPropagates(ExternalParameterManager propManager)
        {
            // N carries the network under evaluation and C the generation counter, out to the
            // looped definition.
            propManager.RegisterParameter("N", "Network", "Network", "Network to evaluate", 2, false);
            propManager.RegisterParameter("C", "Counter", "Counter", "Generation Counter starting with zero", 0, true);
        }

        public override void RegisterRecievers(ExternalParameterManager propManager)
        {
            // Values read back from the looped definition after each network evaluation:
            // objectives, behaviour for novelty search, phenotype data, constraint flag and end
            // flag.
            propManager.RegisterParameter("Obj", "Objectives", "Obj", "List of objectives to maximize", 1, false);
            propManager.RegisterParameter("B", "Behaviour", "Behav",
                "List of numbers to diversify in novelty search", 1, true);
            propManager.RegisterParameter("P", "Phenotype", "Pheno",
                "Any data to store in the Network Solution as its phenotype", 100, true);
            propManager.RegisterParameter("Cons", "Constraint", "Constr",
                "Flag for hard constraints, set to true to immediately throw away a solution", 3, true);
            propManager.RegisterParameter("E", "End", "End",
                "Boolean flag to end evolution, set to true to end the breeding after the current population has been evaluated",
                3, true);
        }

        public override void RegisterControllers(ControllerManager contrManager)
        {
            contrManager.RegisterController("PX", "PY", "PZ", "Parameter connections",
                new IterControllerPool("controllerPool1"));
        }

        public override void RegisterEvaluationUnits(EvaluationUnitManager eval)
        {
            // Ties the propagated N and C to the five receivers as one unit named "Eval";
            // CreateBehavior looks it up by that name, so the strings here must match the
            // registrations above.
            eval.RegisterUnit("Eval", "Evaluate Network Solutions", new[] {"N", "C"},
                new[] {"Obj", "B", "P", "Cons", "E"}, new string[] {}, true);
        }

        protected override Bitmap Icon => Properties.Resources._160107__23;

        /// <summary>
        /// Starts the dialog thread. STA is required for Windows UI, and IsBackground keeps the
        /// thread from holding the process open. Any failure to start is swallowed, and evolution
        /// then runs without a window.
        /// </summary>
        void parallelInterfaceWindow()
        {
            try
            {
                newWindowThread = new Thread(ThreadStartingPoint);
                newWindowThread.SetApartmentState(ApartmentState.STA);
                newWindowThread.IsBackground = true;
                newWindowThread.Start();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Entry point of the dialog thread. The window is created and shown under the lock, and
        /// then Dispatcher.Run pumps this thread's messages so the window stays responsive and can
        /// run the actions queued by BeginInvoke.
        /// </summary>
        void ThreadStartingPoint()
        {
            lock (locker)
            {
                interfaceWindow_par = new StopDialog(this);
                interfaceWindow_par.Show();
            }
            try
            {
                System.Windows.Threading.Dispatcher.Run();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Returns the delegate run on each solve, which does all the work from reading inputs to
        /// writing outputs.
        /// </summary>
        public override Action<IGH_DataAccess> CreateBehavior()
        {
            return DA =>
            {
                var hlp = new Helper();
                var targetPath = DA.ParameterTargetPath(0);

                // run starts true, so the delegate returns early only when the Run input is read
                // and is false.
                var run = true;
                if (DA.GetData(6, ref run) && !run) return;
                var noOfInputNeurons = 0;
                // Input, output and generation counts are all required; if any cannot be read, the
                // delegate returns with no outputs and no message.
                if (!DA.GetData(0, ref noOfInputNeurons)) return; //kein rechtes Eingabeargument
                var noOfOutputNeurons = 0;
                if (!DA.GetData(1, ref noOfOutputNeurons)) return; //kein rechtes Eingabeargument
                var noOfGenerations = 0;
                if (!DA.GetData(2, ref noOfGenerations)) return; //kein rechtes Eingabeargument
                List<GH_NeatParameters> neatParsDa = new List<GH_NeatParameters>();
                NeatParameters neatPar = new NeatParameters();

                // With no Settings input, default NeatParameters are used; otherwise all supplied
                // settings are merged into one set.
                var b = DA.GetDataList(4, neatParsDa);
                if (b)
                    neatPar = hlp.MergeSettingsInput(neatParsDa);
                // Novelty search with neither histogram nor fixed mode chosen falls back to float
                // mode.
                if (neatPar.noveltySearch && !neatPar.noveltyHistogram && !neatPar.noveltyFixed)
                    neatPar.noveltyFloat = true;
                var neuroFunctions = new List<string>();
                // Unlike Seed Networks and Settings, the function list is required.
                if (!DA.GetDataList(3, neuroFunctions))
                    return;
                // Reverse, add, reverse puts the start marker first. For example, ["Sine .1",
                // "Linear .1"] becomes ["StartActivationFunctions", "Sine .1", "Linear .1",
                // "EndActivationFunctions"].
                neuroFunctions.Reverse();
                neuroFunctions.Add("StartActivationFunctions");
                neuroFunctions.Reverse();
                neuroFunctions.Add("EndActivationFunctions");

                List<GH_Network> seedNetworks = new List<GH_Network>();
                DA.GetDataList(5, seedNetworks);

                // Only seeds that are non-null and have exactly the requested input and output
                // neuron counts are kept. Each other seed, or an exception while checking, adds a
                // warning.
                List<GH_Network> seedSafe = new List<GH_Network>();
                try
                {
                    foreach (GH_Network n in seedNetworks)
                    {
                        if (n != null && n.Value != null && n.Value.InputNeuronCount == noOfInputNeurons)
                            if (n.Value.OutputNeuronCount == noOfOutputNeurons)
                            {seedSafe.Add(n);
                        continue;
                                }
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Faulty Seed Genome Found. Omitting.");
                    }
                }
                catch {AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Faulty Seed Genome Found. Omitting."); }


                // A save interval of -1 discards any genomes stored by earlier intermediate saves.
                if (neatPar.saveInterval == -1)
                {
                    NeatGenomesToSerialize = new List<NeatGenome>();
                }
                // Stored genomes are sent to the Saved Networks output before evolution starts, so
                // they reflect the last intermediate save and not this run.
                if (NeatGenomesToSerialize.Count > 0)
                {
                    List<GH_Network> outie=new List<GH_Network>();
                    foreach (NeatGenome ng in NeatGenomesToSerialize)
                    {  
                            outie.Add(new GH_Network(ng));
                    }
                    DA.SetDataList(3,outie);
                }

                // Checked in order: the unit must exist (error), be in the Ready state (blank
                // message) and have no error messages. Any failure ends the solve before evolution
                // starts.
                var ghEval = GetEvalUnit("Eval");

                if (ghEval == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loop's main evaluation unit is invalid");
                    return;
                }
                if (ghEval.State != EvaluationUnit.UnitState.Ready)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank,
                        "Loop's evaluation unit is not ready to execute");
                    return;
                }

                if (ghEval.State != EvaluationUnit.UnitState.Ready || ghEval.Messages.ContainsError)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Loop's main evaluation contains errors an cannot be executed");
                    return;
                }
                if (ghEval.Messages.ContainsError)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Evaluation unit not ready");
                    return;
                }

                // Query used by ghExperiment to push each network through the Grasshopper loop and
                // collect its receiver values.
                var solving = ghEval.fabricateQuery();


                // setParameters takes neatPar by reference, so the function list can change the
                // parameters used from here on.
                var hyperPars = new HyperNEATParameters();
                hyperPars.setParameters(neuroFunctions, ref neatPar);

                //Seed networks for EA starting point

                List<NeatGenome> seedNets = new List<NeatGenome>();
                // The previous run's final population is preferred over the Seed Networks input.
                // The same list object is used, not a copy.
                if (!neatPar.resetComponentOnStart && lastResults.Count > 0) seedNets = lastResults;

                // now turn GH-Networks into SharpNeatLib.NeatGenome.NeatGenome-Networks
                if ((seedNets.Count == 0) && seedSafe.Count > 0)
                    foreach (GH_Network n in seedSafe)
                        seedNets.Add(new NeatGenome(n.Value, n.Value.GenomeId));

                // Default id generator for a fresh random population; it is replaced below when
                // seeds are used.
                IdGenerator idgen = new IdGenerator();
                GenomeList genomeList = new GenomeList();
                // Seed path: validate seeds, then fill part of the population with weight-mutated
                // copies of them.
                if (seedNets.Count != 0)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    // evaluate Ids
                    uint maxGenomeId = 0;
                    uint maxInnovationId = 0;
                    // Seeds that pass the integrity check and match the neuron counts are added,
                    // and their genome id and the innovation ids of all neuron, module and
                    // connection genes are tracked. Failing seeds are removed, and i-- keeps the
                    // index on the element that moved into the freed slot.
                    for (int i = 0; i < seedNets.Count;i++)
                    {
                        if (seedNets[i].PerformIntegrityCheck() && seedNets[i].InputNeuronCount == noOfInputNeurons &&
                            seedNets[i].OutputNeuronCount == noOfOutputNeurons)
                        {
                            genomeList.Add(seedNets[i]);
                        maxGenomeId = Math.Max(seedNets[i].GenomeId, maxGenomeId);
                        for (int n = 0; n < seedNets[i].NeuronGeneList.Count; n++)
                        {
                            maxInnovationId = Math.Max(maxInnovationId, seedNets[i].NeuronGeneList[n].InnovationId);
                        }
                        for (int n = 0; n < seedNets[i].ModuleGeneList.Count; n++)
                        {
                            maxInnovationId = Math.Max(maxInnovationId, seedNets[i].ModuleGeneList[n].InnovationId);
                        }
                        for (int n = 0; n < seedNets[i].ConnectionGeneList.Count; n++)
                        {
                            maxInnovationId = Math.Max(maxInnovationId, seedNets[i].ConnectionGeneList[n].InnovationId);
                        }
                    }
                        else
                        {
                            seedNets.RemoveAt(i);
                            i--;
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Faulty seed genome found, omitting");
                        }
                    }
                    if (genomeList.Count > 0)
                    {
                        // Starting the generator one above the highest ids in use keeps new
                        // genomes and genes from colliding with the seeds' ids.
                        idgen = new IdGenerator(maxGenomeId + 1, maxInnovationId + 1);
                        double relativeOffspringCount = neatPar.pOffspringSexual + neatPar.pOffspringAsexual;
                        int offspringNeeded = neatPar.populationSize - genomeList.Count;
                        // Only the asexual share of the missing slots is filled here. For example,
                        // populationSize 150, 10 seeds, pOffspringSexual 0.5 and pOffspringAsexual
                        // 0.5 give 140 needed and floor(0.5 / 1.0 * 140) = 70 asexual copies.
                        int offspringNeededAsexual = (int)Math.Floor(neatPar.pOffspringAsexual / relativeOffspringCount * offspringNeeded);
                        int trials = 0;
                        int successful = 0;
                        // Keeps going until enough copies pass the integrity check, or three times
                        // that many tries have been made (210 in the example). The do-while always
                        // makes at least one attempt.
                        do
                        {
                            trials++;
                            // NextDouble is below 1, so the index falls in 0 to seedNets.Count -
                            // 1.
                            int parent = (int)(neatPar.fastRandom.NextDouble() * seedNets.Count);
                            NeatGenome newGenome = new NeatGenome(seedNets[parent], idgen.NextGenomeId);
                            newGenome.Mutate_ConnectionWeights(neatPar);
                            if (newGenome.PerformIntegrityCheck())
                            {
                            genomeList.Add(newGenome);
                                successful++;
                            }
                            else
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Faulty genome produced when mutating from seed genomes, attempting to replace");
                        } while (trials < offspringNeededAsexual * 3 && successful < offspringNeededAsexual);
                    }
                    sw.Stop();
                }
                // With no usable seed, a random population of populationSize is created with the
                // given initial connection probability.
                if (genomeList.Count == 0)
                    genomeList = GenomeFactory.CreateGenomeList(neatPar, idgen, noOfInputNeurons, noOfOutputNeurons,
                       neatPar.pInitialPopulationInterconnections, neatPar.populationSize);
                              

                var pop = new Population(idgen, genomeList, neatPar.recordFailedMode);

                // Each genome is decoded and evaluated through ghExperiment, which runs the
                // Grasshopper loop for it.
                IPopulationEvaluator evaluator = new SingleFilePopulationEvaluator(
                    new ghNetworkEvaluator(new ghExperiment(solving, this, neatPar)), null);

                var getSeedTime = new Stopwatch();
                getSeedTime.Start();

                // Set before the dialog opens, so the dialog can clear it at any point during the
                // run.
                running = true;
                if (OpenDialogWindow)
                {
                    try
                    {
                        parallelInterfaceWindow();
                    }
                    catch (Exception e)
                    {

                    }
                }
                getSeedTime.Stop();
                var t = getSeedTime.ElapsedMilliseconds;

                var ghEA = new EvolutionAlgorithm(pop, evaluator, neatPar);

                var dirtyFlag = false;
                // Any slots still empty up to populationSize are filled with sexual offspring of
                // the first two genomes in genomeList. In the seed example, 80 genomes become 150
                // with 70 such offspring. The population is initialised again only if something
                // was added.
                for (int i = ghEA.Population.GenomeList.Count; i < neatPar.populationSize; i++)
                {
                    var offspring = (genomeList[0].CreateOffspring_Sexual(ghEA, genomeList[1])) as NeatGenome;
                    ghEA.Population.AddGenomeToPopulation(ghEA, offspring);
                    dirtyFlag = true;
                }
                if (dirtyFlag)
                    ghEA.InitialisePopulation();


                //create history of evolution:
                // create GH structure with history of evolution
                GH_Structure<GH_Network> structie = new GH_Structure<GH_Network>();
                // Modes 3 to 5 also record the starting population as branch 0: the best genome
                // for modes 3 and 4, the whole population for mode 5. Throughout the file, index 0
                // after Sort is taken as the best genome.
                if (neatPar.recordHistoryMode > 2)
                {
                    List<GH_Network> eaGenerationYieldPopulationStorageX = new List<GH_Network>();
                    GenomeList copyFromGNL = new GenomeList();
                    foreach (NeatGenome genly in ghEA.Population.GenomeList)
                        copyFromGNL.Add(genly.Clone(ghEA));
                    copyFromGNL.Sort();
                    foreach (NeatGenome g in copyFromGNL)
                        eaGenerationYieldPopulationStorageX.Add(new GH_Network(g));
                    GH_Path path = targetPath.AppendElement(0);
                    if (neatPar.recordHistoryMode == 3)
                        structie.Append(eaGenerationYieldPopulationStorageX[0], path);
                    if (neatPar.recordHistoryMode == 4)
                        structie.Append(eaGenerationYieldPopulationStorageX[0], path);
                    if (neatPar.recordHistoryMode == 5)
                        structie.AppendRange(eaGenerationYieldPopulationStorageX, path);
                }
                var doc = OnPingDocument();
                string filename = Path.GetFileName(doc.FilePath);
                // Sum of the fitness of every population member. It starts with the initial
                // population and adds the whole population after each generation; it is reported
                // in Info.
                double fitnessChecksum = 0;
                foreach (NeatGenome genome in ghEA.Population.GenomeList)
                    fitnessChecksum += genome.Fitness;

                var lastgen = 0;
                

                var timer1 = new Stopwatch();
                timer1.Start();
                var timer2 = new Stopwatch();
                var timer3 = new Stopwatch();
                timer3.Reset();
                var lasttime = 0l;
                double freePercent = 1.0;
                List<double> fitnessHistory = new List<double>();
                List<double> fitnessHistoryLowerBound = new List<double>();
                List<List<double>> moFitnessHistory = new List<List<double>>();
                List<List<double>> moFitnessHistoryLowerBound = new List<List<double>>();
                // One pass per generation. Each pass checks for a stop, records fitness
                // statistics, updates the dialog if due, breeds one generation, records history,
                // checks memory and performs intermediate saves.
                for (int generation = 0; generation < noOfGenerations; generation++)
                {
                    genIndex = generation;

                    if (!running)
                    {
                        if (stoppedByEndOfEvolutionFlag)
                        {
                        
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Evolution has been ended by setting the End-Flag-Receiver while evaluating a Genome");
                            //just break; the last state of the GH_Network out params will be the one given
                        }

                        break;
                    }

                    // timer3 holds the duration of the previous generation; it was started just
                    // before PerformOneGeneration and stopped after the saves. A generation taking
                    // under half the time of the one before it prints a note to the Rhino command
                    // line.
                    timer3.Stop();
                    var elapsedTimer3 = timer3.ElapsedMilliseconds;
                    if (elapsedTimer3<lasttime/2) Rhino.RhinoApp.WriteLine("very fast");
                    lasttime = elapsedTimer3;

                    var lowfits = hlp.checkPopulationForLowFitnessIndividuals(ghEA.Population);

                    // One entry per generation in each history: the best fitness, and the
                    // population minimum as the lower bound. minFit stays at Double.MaxValue for
                    // an empty population.
                    if (ghEA.BestGenome != null)
                    {
                        fitnessHistory.Add(ghEA.BestGenome.Fitness);
                    }
                    double minFit = Double.MaxValue;
                    foreach (NeatGenome genome in ghEA.Population.GenomeList)
                        if (genome.Fitness < minFit)
                            minFit = genome.Fitness;

                    fitnessHistoryLowerBound.Add(minFit);

                    var MOfitnesses = "";
                    // For multi-objective runs, each objective's min-to-max range goes into the
                    // status text and forms one row of the histories: one row per generation, one
                    // column per objective.
                    if (neatPar.multiobjective)
                    {
                        List<double> maxMOFit = new List<double>();
                        List<double> minMOFit = new List<double>();
                        if (ghEA.multiobjective.maxObj.Count > 0)
                        {
                            MOfitnesses = "\r\n\r\nMulti-Objective Fitnesses:";
                            for (int i = 0; i < ghEA.multiobjective.maxObj.Count; i++)
                            {
                                double maxedfit = ghEA.multiobjective.maxObj[i];
                                double minfit = ghEA.multiobjective.minObj[i];
                                MOfitnesses += ("\r\n" + minfit + " to " + maxedfit);
                                maxMOFit.Add(maxedfit);
                                minMOFit.Add(minfit);
                            }
                            moFitnessHistory.Add(maxMOFit);
                            moFitnessHistoryLowerBound.Add(minMOFit);
                            
                            

                        }


                    }
                    var NoveltyFitness = "";
                    if (neatPar.noveltySearch)
                    {                    
                        NoveltyFitness = "\r\n\r\nNovelty Search On";
                    }
                    // The multi-objective novelty message replaces the plain novelty message when
                    // both apply.
                    if (ghEA.multiobjective != null)
                    if (ghEA.multiobjective.doNovelty)
                    {
                            NoveltyFitness = "\r\n\r\nMulti Objective Novelty Search On; last fitness is Novelty";

                    }
                    // The dialog is refreshed only after more than 200 ms of wall time, so fast
                    // generations do not flood its thread with queued updates.
                    if (timer1.ElapsedMilliseconds>200)
                    {

                        timer1.Reset();
                        timer1.Start();


                        if (OpenDialogWindow)
                        if (running) 
                        {

                            try
                            {
                                // The dialog lives on its own STA thread with its own Dispatcher,
                                // so it is updated only through BeginInvoke. The status text and
                                // copies of the history lists are taken here, so the UI thread
                                // never reads data this loop keeps changing.
                                var fitnessHistorySnapshot = new List<double>(fitnessHistory);
                                var fitnessHistoryLowerBoundSnapshot = new List<double>(fitnessHistoryLowerBound);
                                // A shallow copy of the outer list is enough, because each inner
                                // list is built fresh for its generation and never changed after
                                // being added.
                                var moFitnessHistorySnapshot = new List<List<double>>(moFitnessHistory);
                                var moFitnessHistoryLowerBoundSnapshot = new List<List<double>>(moFitnessHistoryLowerBound);
                                string statusText =
                                        "Evolutionary Learning" +
                                        "\r\n" +
                                        "\r\nFile: " + filename + "" +
                                        "\r\n" +
                                        "\r\nGeneration " + genIndex + "" +
                                        "\r\n" +
                                        "\r\nTime per generation: " + elapsedTimer3 + " ms" +
                                        "\r\n" +
                                        "\r\nCurrent fitness: " + ghEA.BestGenome.Fitness + "" +
                                        "\r\nReal Fitness: " + ghEA.BestGenome.RealFitness +
                                        MOfitnesses +
                                        NoveltyFitness +
                                        "\r\n" +
                                        "\r\nSpecies count: " + ghEA.Population.SpeciesTable.Count + "" +
                                        "\r\nIs pruning networks: " + ghEA.IsInPruningMode +
                                        "\r\nAvg. complexity: " + ghEA.Population.AvgComplexity +
                                        "\r\n# Invalid evalulations: " + ghEA.Population.TimesOfGeneratingARetryForFailedGenomes +
                                        "\r\n# Retries failed: " + ghEA.Population.TimesOfGeneratingARetryForFailedGenomesFailed +
                                        "\r\nPopulation Size: " +
                                        ghEA.Population.GenomeList.Count + "" +
                                        "\r\nof which with low fitness: " + lowfits + "" +
                                        "\r\nMemory available: " + freePercent + ""
                                        ;
                                interfaceWindow_par.BeginInvoke(new Action(() => {

                                    // The status text box is looked up by its control name.
                                    interfaceWindow_par.Controls["parWindowStatusTextBox"].Text = statusText;


                                    if (neatPar.multiobjective)
                                    { //multiple fitnesses in population

                                        if (moFitnessHistorySnapshot.Count > 0)//save fitness over time for each fitness in the population at given time
                                        {
                                            // Transposes the history so that each objective gets
                                            // one series over all generations. The first objective
                                            // replaces the graph and the others are added to it.
                                            // For example, 3 generations with 2 objectives give
                                            // two graphs of 3 points each.
                                            for (int multiFitnessID = 0; multiFitnessID < moFitnessHistorySnapshot[0].Count; multiFitnessID++)
                                            {
                                                //save fitness selection
                                                List<double> hiNfitnessInSituation = new List<double>();
                                                List<double> loNfitnessInSituation = new List<double>();
                                                for (int situation = 0; situation < moFitnessHistorySnapshot.Count; situation++)
                                                {
                                                    hiNfitnessInSituation.Add(moFitnessHistorySnapshot[situation][multiFitnessID]);
                                                    loNfitnessInSituation.Add(moFitnessHistoryLowerBoundSnapshot[situation][multiFitnessID]);
                                                }
                                                if (multiFitnessID == 0)
                                                {
                                                interfaceWindow_par.setGraph(hiNfitnessInSituation, loNfitnessInSituation);
                                                }
                                                else
                                                {
                                                interfaceWindow_par.addGraph(hiNfitnessInSituation, loNfitnessInSituation);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (neatPar.noveltySearch)
                                        {
                                            interfaceWindow_par.setGraph(fitnessHistorySnapshot,fitnessHistoryLowerBoundSnapshot);
                                        }
                                        else
                                        { //save fitness as history
                                            interfaceWindow_par.setGraph(fitnessHistorySnapshot, fitnessHistoryLowerBoundSnapshot);
                                        }

                                    }
    
                                    }));
                            }
                            catch { }

                            
                        }

                    }
                    timer2.Start();
                    timer2.Stop();
                    // Restarted here so timer3 covers this generation's breeding, history
                    // recording, memory check and save.
                    timer3.Reset();
                    timer3.Start();
                    // Evaluates and breeds one generation; evaluation runs each genome through the
                    // Grasshopper loop, so this is where most of the time goes.
                    ghEA.PerformOneGeneration();
                    // save generations of population in GH Structure
                    if (neatPar.recordHistoryMode != 0) // only do this, if user needs it
                    {
                        // Mode 3 records the best genome, mode 4 the best genome of each species
                        // sorted again, and mode 5 the whole population. Other modes add an empty
                        // list. The branch is genIndex + 1 because branch 0 holds the starting
                        // population.
                        List<GH_Network> eaGenerationYieldPopulationStorageX = new List<GH_Network>();
                        GenomeList copyFromGNL = new GenomeList();
                        foreach (NeatGenome genly in ghEA.Population.GenomeList)
                            copyFromGNL.Add(genly.Clone(ghEA));
                        copyFromGNL.Sort();
                        if (neatPar.recordHistoryMode == 3)
                        {
                            eaGenerationYieldPopulationStorageX.Add(new GH_Network((NeatGenome) copyFromGNL[0]));
                        }
                        if (neatPar.recordHistoryMode == 4)
                        {
                            GenomeList best = new GenomeList();
                            foreach (object sike in ghEA.Population.SpeciesTable.Values)
                            {
                                GenomeList speciesMembers = ((Species) sike).Members;
                                GenomeList copySpeciesMembers = new GenomeList();
                                foreach (NeatGenome genly in speciesMembers)
                                    copySpeciesMembers.Add(genly.Clone(ghEA));
                                copySpeciesMembers.Sort();
                                best.Add((NeatGenome) copySpeciesMembers[0].Clone(ghEA));
                            }
                            best.Sort();
                            foreach (NeatGenome g in best)
                                eaGenerationYieldPopulationStorageX.Add(new GH_Network(g));
                        }
                        if (neatPar.recordHistoryMode == 5)
                            foreach (NeatGenome g in copyFromGNL)
                                eaGenerationYieldPopulationStorageX.Add(new GH_Network((NeatGenome) g.Clone(ghEA)));
                        GH_Path path = targetPath.AppendElement(genIndex + 1);
                        structie.AppendRange(eaGenerationYieldPopulationStorageX, path);
                    }
                    foreach (NeatGenome genome in ghEA.Population.GenomeList)
                        fitnessChecksum += genome.Fitness;

                    timer3.Stop();

                    // Checked at generations 0, 10, 20 and so on. freePercent is a fraction, not a
                    // percentage. For example, 2048 MB available of 16384 MB gives 0.125, which
                    // stops evolution if requiredFreeMemoryPercentage is 0.2.
                    if ((genIndex % 10) == 0)
                     {
                    var totalMem = new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory / 1048576;
                    var availMem = new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory / 1048576;
                    freePercent = (double)availMem / (double)totalMem;
                    
                        if (freePercent < neatPar.requiredFreeMemoryPercentage)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Evolution has been stopped because the computer runs out of memory. Results so far are given");
                            break;
                        }
                    }

                    // Every saveInterval generations, skipping generation 0, the population is
                    // cloned into NeatGenomesToSerialize and the document is saved to its file.
                    // With interval 5, this happens at generations 5, 10, 15 and so on. The next
                    // solve emits these genomes on output 3.
                    if (neatPar.saveInterval > 0) //save every n generations...
                        if (genIndex%neatPar.saveInterval == 0)
                            if (genIndex > 0)
                                if (neatPar.saveInterval > 0)
                                {
                                    NeatGenomesToSerialize.Clear();
                                    foreach (NeatGenome g in ghEA.Population.GenomeList)
                                        NeatGenomesToSerialize.Add((NeatGenome) g.Clone(ghEA));

                                    var doc2 = OnPingDocument();
                                    if (doc2 != null)
                                    {
                                        GH_DocumentIO docIO = new GH_DocumentIO(doc2);
                                        docIO.Save();
                                    }
                                }
                    // Index of the last generation that ran to the end of the loop body; Info
                    // reports it plus one.
                    lastgen = genIndex;
                    if (ghEA.Population.FailedGenomeList.Count > 0)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Blank,
                            "Some NeatGenomes could not be evaluated correctly");
                }

                var tEnd = new Stopwatch();
                tEnd.Start();
                try
                {
                    // Closes the dialog on its own thread only if the run was not stopped by
                    // clearing running. Any exception here is swallowed.
                    lock (locker)
                    {

                        if (running)
                            if (OpenDialogWindow)
                            interfaceWindow_par.BeginInvoke(new Action(() => { interfaceWindow_par.Close(); }));
                    }
                }
                catch (Exception e)
                {


                }
                tEnd.Stop();
                var t3 = tEnd.ElapsedMilliseconds;
                // Keeps clones of the final population for seeding the next run; see the check at
                // the seed selection above.
                lastResults.Clear();
                foreach (NeatGenome genie in ghEA.Population.GenomeList)
                    lastResults.Add((NeatGenome) genie.Clone(ghEA));


                GenomeList copyGNL = new GenomeList();
                foreach (NeatGenome genly in ghEA.Population.GenomeList)
                    copyGNL.Add(genly.Clone(ghEA));
                copyGNL.Sort();

                // Output 0 depends on recordHistoryMode: 0 is the single best genome, 1 the best
                // of each species, 2 the whole final population, 3 and 4 the history tree, 5 the
                // history tree unchanged.
                if (neatPar.recordHistoryMode == 0)
                {
                    DA.SetData(0, new GH_Network((NeatGenome) copyGNL[0].Clone(ghEA)));
                }
                else if (neatPar.recordHistoryMode == 1)
                {
                    GenomeList best = new GenomeList();
                    foreach (object sike in ghEA.Population.SpeciesTable.Values)
                    {
                        GenomeList speciesMembers = ((Species) sike).Members;
                        GenomeList copySpeciesMembers = new GenomeList();
                        foreach (NeatGenome genly in speciesMembers)
                            copySpeciesMembers.Add(genly.Clone(ghEA));
                        copySpeciesMembers.Sort();
                        best.Add((NeatGenome) copySpeciesMembers[0].Clone(ghEA));
                    }
                    best.Sort();
                    List<GH_Network> topGenomePerSpecies = new List<GH_Network>();
                    foreach (NeatGenome g in best)
                        topGenomePerSpecies.Add(new GH_Network(g));
                    DA.SetDataList(0, topGenomePerSpecies);
                }
                else if (neatPar.recordHistoryMode == 2)
                {
                    List<GH_Network> eaGenerationYieldPopulationStorageX = new List<GH_Network>();
                    foreach (NeatGenome genly in copyGNL)
                        eaGenerationYieldPopulationStorageX.Add(new GH_Network((NeatGenome) genly.Clone(ghEA)));
                    DA.SetDataList(0, eaGenerationYieldPopulationStorageX);
                }
                else if (neatPar.recordHistoryMode == 3 ||
                         neatPar.recordHistoryMode == 4) //clean GH structure of unnecessary data in case only the best-gen networks are to be saved
                {
                    // The last branch is the final generation. With 100 generations there are
                    // branches 0 to 100, so Count - 1 = 100, and that branch is replaced by the
                    // whole sorted final population.
                    GH_Path path = targetPath.AppendElement(structie.Branches.Count - 1);
                    structie.RemovePath(path);
                    List<GH_Network> eaGenerationYieldPopulationStorageX = new List<GH_Network>();
                    List<NeatGenome> eaGenerationYieldPopulationStorageSortie = new List<NeatGenome>();
                    foreach (NeatGenome genly in copyGNL)
                        eaGenerationYieldPopulationStorageSortie.Add((NeatGenome) genly.Clone(ghEA));
                    eaGenerationYieldPopulationStorageSortie.Sort();
                    foreach (NeatGenome g in eaGenerationYieldPopulationStorageSortie)
                        eaGenerationYieldPopulationStorageX.Add(new GH_Network(g));
                    structie.AppendRange(eaGenerationYieldPopulationStorageX, path);
                    DA.SetDataTree(0, structie);
                }
                else if (neatPar.recordHistoryMode == 5)
                {
                    DA.SetDataTree(0, structie);
                }
                List<GH_Network> eaGenerationYieldPopulationStorageY = new List<GH_Network>();
                // Genomes the population recorded as failed go to output 1, whatever the history
                // mode.
                foreach (NeatGenome genly in ghEA.Population.FailedGenomeList)
                    eaGenerationYieldPopulationStorageY.Add(new GH_Network((NeatGenome) genly.Clone(ghEA)));
                DA.SetDataList(1, eaGenerationYieldPopulationStorageY);


                string info = "";
                info += "species table length: " + ghEA.Population.SpeciesTable.Count;
                // lastgen is zero-based, so a full run of 100 generations ends with lastgen 99 and
                // reports 100.
                info += "\ngenerations evolved: " + (lastgen + 1);
                info += "\naverage complexity: " + ghEA.Population.AvgComplexity;

                if (ghEA.multiobjective != null)
                    if (ghEA.multiobjective.doNovelty)
                        info += "\nMulti Objective Novelty Search was on";
                if (neatPar.noveltySearch)
                    info += "\nNovelty Search was on";
                if (neatPar.multiobjective)
                    info += "\nMulti Objective Search was on";
                info += "\nchecksum over all evaluated fitnesses: " + fitnessChecksum;

                DA.SetData(2, info);
            };
        }

        public override GH_Solve SetupSolver()
        {
            // A plain solver; this component does its work in the delegate from CreateBehavior.
            return new GH_Solve();
        }

        /// <summary>
        /// Left empty, since each run happens inside the CreateBehavior delegate.
        /// </summary>
        public override void Execute() {}
    }
}
