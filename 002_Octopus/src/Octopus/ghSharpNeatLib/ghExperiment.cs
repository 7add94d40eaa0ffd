using Galapagos;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Octopus.ghSharpNeatLib.Iterator;
using SharpNeatLib;
using SharpNeatLib.Evolution;
using SharpNeatLib.Experiments;
using SharpNeatLib.NeatGenome;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Octopus.ghSharpNeatLib
{
    public class ghExperiment
    {

        //Meta-Settings
        bool multibrain;
        bool evolveSubstrate;
        bool homogeneousTeam;
        string explanatoryText;

        //Custom Behavior Functors
        string fitnessFunctionName;
        string behaviorCharacterizationName;
        string robotModelName;

        private bool initialized;
        private bool running;

        //holder for the iterator query object
        private Query q;
        //holder for the parent component, so we can call Execute
        private Octopus_ANN_Breeder parent;
        //holder for the NEAT parameters
        private NeatParameters neatPar;


        //custom constructor to pass across needed information
        public ghExperiment(Query q_, Octopus_ANN_Breeder parent_, NeatParameters neatPar_)
        {
            q = q_; parent = parent_;
            neatPar = neatPar_;
            construct();
        }
        /// <summary>
        /// This constructor leaves q, parent and neatPar null. evaluateNetwork dereferences all
        /// three and will throw if it is called on such an instance.
        /// </summary>
        public ghExperiment()
        {
            construct();
        }

        private void construct()
        {
            //default settings
            multibrain = false;
            evolveSubstrate = true;
            homogeneousTeam = false;
            explanatoryText = "gh Experiment";
            //custom function names
            fitnessFunctionName = "ghEval";
            behaviorCharacterizationName = "geometryOfANN";
            robotModelName = "ghDef";
            //just setup the initalized value
            initialized = false;
            running = false;
        }

        /// <summary>
        /// setupVariables is empty, so initialize only marks the experiment as initialised.
        /// </summary>
        public void initialize()
        {
            //setup the variables
            setupVariables(); 
            initialized = true;
        }

        protected void setupVariables()
        {
        }

        //this is the main custom evaluation function
        public double evaluateNetwork(IGenome Genome, out BehaviorType behavior, out List<object> phenotype)
        {

            //cast the genome
            NeatGenome g = (NeatGenome)Genome;
            //make a blank behavior
            behavior = new BehaviorType();
            //double value to hold fitness
            double result = 0.0000001;
            //default result if invalid value found in grasshopper
            double defaultResult = 0.0000001;

            //as the genomes come in we store them in a list since we have to build the
            //expression tree in grasshopper anyway
            GH_Network network = new GH_Network(g);

            //store both the network AND the current generation number as a GH_Number
            q.setData(0, network);
            GH_Number num = new GH_Number(parent.genIndex);
            q.setData(1, num);

            //Compute the network structure and calculate the fitness
            parent.Execute(q);
            
            //setup the Behavior
            phenotype = new List<object>();
            List<GH_Number> fitnesses_gh = new List<GH_Number>();
            List<GH_Number> behavior_gh = new List<GH_Number>();

            //check for intialization check, and return the default if found
            bool init = false;
            // Slot 3 is an initialisation flag. When it reads true, the run returns at once with
            // the tiny default objective, skipping fitness, behaviour, phenotype and stop checks.
            if (q.getDataItem<bool>(3, ref init))
            {
                if (init)
                {
                    behavior.objectives = new double[1];
                    behavior.objectives[0] = 0.0000001;
                    return defaultResult;
                }
            }

            //so we are all sane, make a check boolean for making the objective array
            bool isObjectiveArray = false;

            //if no fitness list can be read, the objectives are taken from the behavior list later
            if (q.getDataList<GH_Number>(0, fitnesses_gh))
            {
                try 
                {
                    //either get the fitness values, or set a single impossibly low objective
                    if (fitnesses_gh.Count > 0)
                    {
                        // Initialize objective array to correct length
                        behavior.objectives = new double[fitnesses_gh.Count];
                        for (int i = 0; i < fitnesses_gh.Count; i++)
                        {
                            // Null or NaN entries get the tiny default, so every objective slot
                            // holds a number and the array length matches the Grasshopper list.
                            if (fitnesses_gh[i] == null || double.IsNaN(fitnesses_gh[i].Value))
                                 behavior.objectives[i] = 0.0000001;
                            else
                            {
                                // Add additional behaviour objectives if they exist
                                behavior.objectives[i] = fitnesses_gh[i].Value;

                                // Always use the absolute value for novelty search
                                if(neatPar.noveltySearch)
                                {
                                    // Under novelty search the sign is dropped. For example, -3.5
                                    // becomes 3.5, so only magnitude feeds the objective.
                                    behavior.objectives[i] = Math.Abs(fitnesses_gh[i].Value);
                                }
                            }
                                
                                
                        }

                        // The scalar fitness returned to SharpNEAT is only the first objective.
                        // Any further values travel in behavior.objectives alone.
                        result = behavior.objectives[0];
                    }
                    else
                    {
                        //if we find no fitness value, set it to an inpossibly low number
                        behavior.objectives = new double[1];
                        behavior.objectives[0] = 0.0000001;
                    }
                }
                catch
                {
                    // Any exception while reading the fitness list falls back to one tiny
                    // objective and the default result, so a failed value never ends the run.
                    behavior.objectives = new double[1];
                    behavior.objectives[0] = 0.0000001;
                    result = defaultResult;
                }
            }
            else isObjectiveArray = true;

            //grab the behavior characterization if we can
            behavior.behaviorList = new List<double>();
            if(q.getDataList<GH_Number>(1, behavior_gh))
            {
                foreach(GH_Number n in behavior_gh)
                {
                    // Unlike the fitness loop, a null entry is not checked here, only NaN.
                    if(double.IsNaN(n.Value))
                    {
                        behavior.behaviorList.Add(0.0000001);
                    }
                    else
                    {
                        behavior.behaviorList.Add(n.Value);
                    }
                }
            }
            else
            {
                // When no behaviour list is supplied, the objectives are copied in, so the
                // behaviour characterisation is never left empty after valid fitness.
                if (behavior.objectives != null)
                foreach(var v in behavior.objectives)
                {
                    behavior.behaviorList.Add(v);
                }
            }
            
            //if no fitness is set, then use the behavior list as objectives
            if(isObjectiveArray)
            {
                if (behavior.behaviorList.Count > 0)
                {
                    behavior.objectives = new double[behavior.behaviorList.Count];

                    for (int i = 0; i < behavior.behaviorList.Count; i++)
                    {
                        behavior.objectives[i] = behavior.behaviorList[i];
                    }
                    result = behavior.objectives[0];
                }
                else {
                    // An empty behaviour list still yields one tiny objective, so objectives[0]
                    // always exists for callers.
                    behavior.objectives = new double[1];
                    behavior.objectives[0] = 0.0000001;
                }
            }

            GH_Structure<IGH_Goo> phenoTree = new GH_Structure<IGH_Goo>();
            //grab the list of phenos if we can
            if(q.getDataTree<IGH_Goo>(2, out phenoTree))
            {
                // Flattening drops branch paths, so the phenotype is a single ordered list
                // regardless of how the definition structured its output tree.
                phenoTree.Flatten(null);
                foreach(var p in phenoTree)
                {
                    phenotype.Add(p);
                }
            }

            //check if we need to stop the running of the grasshopper
            bool stopCheck = false;
            // Slot 4 lets the definition halt the breeding run. It only clears the parent's
            // running flag, and the current genome's evaluation still returns normally.
            if(q.getDataItem<bool>(4, ref stopCheck))
            {
                if(stopCheck)
                {
                    parent.running = false;
                }
            }

            // These are final guards so that callers never receive a null objective array or
            // behaviour list.
            if (behavior.objectives == null) behavior.objectives = new double[1];
            if (behavior.behaviorList == null) 
            {
                behavior.behaviorList = new List<double>();
                behavior.behaviorList.Add(defaultResult);
            }
            // Zero and negative fitness are replaced with the tiny positive default. Only strictly
            // positive values pass through, so a fitness of -2 returns 0.0000001.
            if (result <= 0.0) result = defaultResult;

            //return the final value
            return (result);
        }

        //this was used to easily calculate the variance of an array
        private double variance(double[] x)
        {
            double sum = 0;
            double mean, sd, variance;
            mean = sd = variance = 0.00;

            foreach (double v in x) { sum += v; }

            // An empty array divides by zero here and yields NaN.
            mean = sum / x.Length;

            foreach (double v in x)
            {
                sd = v - mean;
                variance += sd * sd;
            }
               
            // This is the population variance, dividing by n rather than n-1. For example, {1, 3}
            // gives a mean of 2 and a variance of 1.
            return variance/(x.Length);
        }

        //returns the file name of the default seed genome
        public string defaultSeedGenome()
        {
            if(homogeneousTeam)
            {
                return "seedGenome2x.xml";
            }
            else
            {
                return "seedGenomeHomo.xml";
            }
        }
    }

    //this class just implements the interface that is required for it to run with SharpNeat
    public class ghNetworkEvaluator : INetworkEvaluator 
    {
        public ghExperiment exp;

        //pass the experiment in
        public ghNetworkEvaluator(ghExperiment e) { exp = e; }
   
        //mandatory function that returns the evaluation
        public double EvaluateNetwork(IGenome Genome, out BehaviorType behavior, out List<object> phenotype)
        {
            return exp.evaluateNetwork(Genome, out behavior, out phenotype);
        }
        //thread-safe variant, evaluates the same way
        public double threadSafeEvaluateNetwork(IGenome Genome, Semaphore sem, out BehaviorType behavior, int thread, out List<object> phenotype)
        { 
            // The semaphore and thread index are ignored. Evaluation goes through the same shared
            // query and parent as the single-threaded call.
            return exp.evaluateNetwork(Genome, out behavior, out phenotype);
        }

        //state message required by the interface
        public string EvaluatorStateMessage
        {
            get { return ""; }
        }
    }

}
