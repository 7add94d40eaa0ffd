using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using SharpNeatLib;
using SharpNeatLib.NeatGenome;
using SharpNeatLib.CppnMath;
using SharpNeatLib.Experiments;
using SharpNeatLib.Evolution;
using SharpNeatLib.MaxMin;

namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Generates a random network
    /// </summary>
    public class RandomNeatGenome : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the RandomNeatGenome class.
        /// </summary>
        public RandomNeatGenome()
            : base("Random Network (oEL)", "RN (octEvoLearn)",
                "Generate a random network",
                        "Octopus", "Evolutionary Learning")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Each entry is a function name followed by its selection probability; the twelve
            // defaults weigh every function equally at .1.
            List<string> defaultActivations = new List<string>{ "SteepenedSigmoid .1\n",
                                                        "BipolarSigmoid .1\n",
                                                        "Gaussian .1\n",
                                                        "Linear .1\n",
                                                        "Sine .1\n",
                                                        "Cosine .1\n",
                                                        "Ramp .1\n",
                                                        "Spike .1\n",
                                                        "Step .1\n",
                                                        "Tangent .1\n",
                                                        "HyperbolicTangent .1\n",
                                                        "Modulus .1\n"};

            // Inputs registered with a default value still return data when left unconnected, so
            // the early returns below only trigger on unreadable input.
            pManager.AddIntegerParameter("#Inputs", "I", "Number of input nodes", GH_ParamAccess.item, 4);
            pManager[0].Optional = true;
            pManager.AddIntegerParameter("#Outputs", "O", "Number of output nodes", GH_ParamAccess.item, 2);
            pManager[1].Optional = true;
            pManager.AddTextParameter("Functions", "F", "List of activation functions and the probabilities to use them", GH_ParamAccess.list, defaultActivations);
            pManager[2].Optional = true;
            
            pManager.AddIntegerParameter("#Hidden", "H", "Number of hidden nodes", GH_ParamAccess.item, 5);
            pManager[3].Optional = true;
            
            pManager.AddIntegerParameter("Seed", "S", "Seed of random engine", GH_ParamAccess.item, 3008);
            pManager[4].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Random Network", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int inputNodeCount = 0;
            // Missing or unreadable counts stop the solve with no output.
            if (!DA.GetData(0, ref inputNodeCount)) { return; }

            int outputNodeCount = 0;
            if (!DA.GetData(1, ref outputNodeCount)) { return; }

            GH_NeatParameters defaultGHNeatParams = new GH_NeatParameters();
            NeatParameters defaultNeatParams = new NeatParameters();

            List<string> functionList = new List<string>();
            if (!DA.GetDataList(2, functionList)) { return; }

            // Reversing, appending and reversing again puts the start marker first; the end marker
            // then goes last, framing the list for setParameters.
            functionList.Reverse();
            functionList.Add("StartActivationFunctions");
            functionList.Reverse();
            functionList.Add("EndActivationFunctions");

            int nHidden = 0;
            if (!DA.GetData(3, ref nHidden)) { return; }

            int seed = 1234;
            // Without a seed the parameters keep their own generator, so results may differ
            // between runs.
            if (DA.GetData(4, ref seed))
                defaultNeatParams.fastRandom = new MersenneTwisterFast((Int32)seed);

            //Set Activation Functions, has to happen after setting seed
            new HyperNEATParameters().setParameters(functionList, ref defaultNeatParams);

            // The same id generator is given to the population below so node ids added later do
            // not clash with the factory's ids.
            IdGenerator innovationIDGenerator = new IdGenerator();
            //Random Generator for genome structure, single threaded here
            NeatGenome genome = (NeatGenome)GenomeFactory.CreateGenome( defaultNeatParams, innovationIDGenerator,inputNodeCount, outputNodeCount, defaultNeatParams.pInitialPopulationInterconnections);


            /*
             * add hidden nodes, 
             * 
             * hack to get the genomefactories mutate add node function in here
             * 
             */
            if (nHidden > 0) {
                //create population
                GenomeList genomeList = new GenomeList();
                // The population holds only this genome, so the breeder built from it mutates this
                // genome.
                genomeList.Add(genome);
                Population po = new Population(innovationIDGenerator, genomeList, 0);


                //hidden nodes
                int nHiddenNodes = nHidden;
                // Each pass calls the add-node mutation once, so nHidden passes ask for nHidden
                // hidden nodes.
                for (int mutCounter = 0; mutCounter < nHiddenNodes; mutCounter++) {
                    //ea = breeder, with self reference as genome list to mutate
                    EvolutionAlgorithm ea = new EvolutionAlgorithm(po, null, defaultNeatParams);
                    genome.Mutate_AddNode(ea);
                }
            }
            
            NeatGenome genomeToProduce = genome;

            //Check if Genome is OK, for now let's ignore the issue of repairing
            //if recursivty conditions are violated etc
            if (!genomeToProduce.PerformIntegrityCheck()) {
                // A genome that fails the integrity check produces no output and no runtime
                // message.
                return;
            }


            /*
             * Wrap genome for output
             */
            GH_Network genome2 = new GH_Network(genomeToProduce);


            // Return Result of Network to Grasshopper
            DA.SetData(0, genome2);
        }
       
        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources._160107__33; }
        }

        public override GH_Exposure Exposure {
            get { return GH_Exposure.primary; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies saved components by this id, so changing it breaks existing
            // definitions.
            get { return new Guid("{e4ec9a34-3638-469f-9b44-9ed318f7c94f}"); }
        }
    }
}
