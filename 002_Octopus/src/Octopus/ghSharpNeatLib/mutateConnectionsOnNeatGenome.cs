using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using SharpNeatLib.NeuralNetwork;
using SharpNeatLib.NeatGenome;
using SharpNeatLib.Evolution;
using SharpNeatLib.CppnMath;
using System.Collections.Concurrent;
using Grasshopper.Kernel.Types;

namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Mutates the connection weights of a network
    /// </summary>
    public class mutateConnectionsOnNeatGenome : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the mutateConnectionsOnNeatGenome class.
        /// </summary>
        public mutateConnectionsOnNeatGenome()
            : base("Mutate Weights (oEL)", "MutW (octEvoLearn)",
                "Mutate connection weights of a Network",
                        "Octopus", "Evolutionary Learning")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Network to mutate its connections' weights", GH_ParamAccess.item);
            pManager.AddParameter(new Param_GH_CppnParameter(), "Settings", "S", "Breeder Settings", GH_ParamAccess.list);
            pManager[1].Optional = true;
            
            // A default of 3008 is supplied here, so the seed is always set when the component
            // runs.
            pManager.AddIntegerParameter("Seed", "S", "Seed for random mutation after Breeder settings", GH_ParamAccess.item, 3008);
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Mutated Network", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // network to mutate
            GH_Network network = new GH_Network();

            // Without a network the component produces no output.
            if (!DA.GetData(0, ref network)) { return; }
            NeatGenome genomeToMutate = network.Value;


            /*
             * SETTINGS for Network Mutation
             */
            Helper h = new Helper();
            List<GH_NeatParameters> neatParamList = new List<GH_NeatParameters>();
            // Default parameters are used unless settings are connected, in which case the
            // connected list is merged into one set.
            NeatParameters neatParameters = new NeatParameters();
            if (DA.GetDataList(1, neatParamList)) {
                neatParameters = h.MergeSettingsInput(neatParamList);
            }

            // mutation seed
            int seed = 3008; //default value for breeder settings etc.
            // The default 3008 stays in place if the read fails, so with equal seed and inputs the
            // mutation repeats identically.
            DA.GetData(2, ref seed);
            // The seed must be set before mutation, since the weight mutation draws from this
            // generator.
            neatParameters.fastRandom.SetSeed((Int32)seed); //for NG mutation


            /*
             * Mutate Weights
             */
            //copy the network first, to avoid breaking references for non-explicit
            NeatGenome genomeMutant = new NeatGenome(genomeToMutate, genomeToMutate.GenomeId+1);
            //mutate NG copy
            genomeMutant.Mutate_ConnectionWeights(neatParameters);

            // Output
            GH_Network mutatedNetwork = new GH_Network(genomeMutant);

            // formulate Output
            DA.SetData(0, mutatedNetwork);
        }
        
        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources._160107__31; }
        }

        public override GH_Exposure Exposure {
            get { return GH_Exposure.secondary; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies saved components by this id, so changing it breaks existing
            // definitions.
            get { return new Guid("{8EF5F164-42B9-4659-A51D-4F3E62FFAB46}"); }
        }
    }
}
