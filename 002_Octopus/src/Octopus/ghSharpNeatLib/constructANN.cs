/*
 * Builds a NeatGenome from per-role neuron point lists, activation-function names, connection
 * index pairs, weights, optional biases and optional phenotype objects, then outputs it wrapped in
 * GH_Network. Neurons are numbered in one combined order: inputs, then outputs, then hidden. The
 * first input becomes the bias neuron. Connection start and end indices refer to that combined
 * numbering. Connection gene IDs continue after the last neuron ID, and the genome's next ID
 * follows the last connection.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel;
using SharpNeatLib.NeuralNetwork;
using SharpNeatLib.NeatGenome;
using Grasshopper.Kernel.Types;
using Octopus.Properties;

namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Component to CtreateANN
    /// </summary>
    public class constructANN : GH_Component
    {
        #region Constructor

        public constructANN()
            : base("Construct Network (oEL)", "ConsN (octEvoLearn)",
            "Create a Network by node-points, connection-indices and weights.", "Octopus", "Evolutionary Learning")
        {
        }

        #endregion Constructor

        #region Methods

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Only the number of points in each neuron list matters; their positions are never
            // read.
            pManager.AddPointParameter("InputNeurons", "I", "The input neurons of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddPointParameter("HiddenNeurons", "H", "The hidden neurons of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddPointParameter("OutputNeurons", "O", "The output neurons of the genome's CPPN", GH_ParamAccess.list);
            // Each type list must end up the same length as its point list, or SolveInstance stops
            // with an error.
            pManager.AddTextParameter("InputNeuronType", "IF", "Activation Functions of the input neurons", GH_ParamAccess.list, "NullFn");
            pManager.AddTextParameter("HiddenNeuronType", "HF", "Activation Functions of the hidden neurons", GH_ParamAccess.list, "SteepenedSigmoid");
            pManager.AddTextParameter("OutputNeuronType", "OF", "Activation Functions of the output neurons", GH_ParamAccess.list, "SteepenedSigmoid");
            pManager.AddIntegerParameter("Connection Start", "CS", "The start index of a connection between the neurons of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Connection End", "CE", "The end index of a connection between the neurons of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddNumberParameter("Connection Weights", "W", "The connections' weights", GH_ParamAccess.list);
            pManager.AddNumberParameter("Biases", "B", "The neuron's bias values", GH_ParamAccess.list);
            pManager.AddGenericParameter("Phenotype", "Ph", "Any objects that represent the individual solution (e.g. geometry)", GH_ParamAccess.list);

            // Hidden points and hidden types are optional, so a network with no hidden layer is
            // allowed.
            pManager[1].Optional = true;
            pManager[4].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;
            pManager[10].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "NG", "NG", "Constructed NeatGenome", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            //Prepare NEAT-classes
            List<Point3d> allNeurons = new List<Point3d>();
            List<Point3d> iNodes = new List<Point3d>();
            List<Point3d> oNodes = new List<Point3d>();
            List<Point3d> hNodes = new List<Point3d>();
            List<string> neuronTypes = new List<string>();
            List<string> iNodesTypes = new List<string>();
            List<string> hNodesTypes = new List<string>();
            List<string> oNodesTypes = new List<string>();
            List<int> csL = new List<int>();
            List<int> ceL = new List<int>();
            List<double> weights = new List<double>();
            List<double> biases = new List<double>();
            List<object> phenotype = new List<object>();


            //get Data from Inputs; First trio: Neurons; Second trio: Neuron Types; Trio: Connections; Pair: Weights and Bias; one list: Phenotype
            if (!DA.GetDataList(0, iNodes)) return;
            // The hidden lists are read without checking the result, so they may stay empty.
            DA.GetDataList(1, hNodes);
            if (!DA.GetDataList(2, oNodes)) return;

            if (!DA.GetDataList(3, iNodesTypes)) return;
            DA.GetDataList(4, hNodesTypes);
            if (!DA.GetDataList(5, oNodesTypes)) return;

            // The solve ends quietly if any required list yields no data.
            if (!DA.GetDataList(6, csL)) return;
            if (!DA.GetDataList(7, ceL)) return;
            if (!DA.GetDataList(8, weights)) return;

            DA.GetDataList(9, biases);
            DA.GetDataList(10, phenotype);

            //check inputs
            if (csL.Count != weights.Count) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of connection start indices does not match the number of connection weights");
            if (ceL.Count != weights.Count) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of connection end indices does not match the number of connection weights"); ;
            if (csL.Count != ceL.Count) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of connection start indices does not match the number of connection end indices"); ;

            // A neuron whose type is missing would break the combined indexing below, so any
            // mismatch stops the solve.
            if (iNodes.Count != iNodesTypes.Count) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of input neurons does not match the number of input neuron types"); return; }
            if (oNodes.Count != oNodesTypes.Count) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of output neurons does not match the number of output neuron types"); return; }
            if (hNodes.Count != hNodesTypes.Count) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of hidden neurons does not match the number of hidden neuron types"); return; }

            //combine neurons and types lists
            allNeurons.AddRange(iNodes);
            allNeurons.AddRange(oNodes);
            allNeurons.AddRange(hNodes);

            // Types are combined in the same order as the points, so neuronTypes[i] belongs to
            // neuron i.
            neuronTypes.AddRange(iNodesTypes);
            neuronTypes.AddRange(oNodesTypes);
            neuronTypes.AddRange(hNodesTypes);

            //Set up guy classes
            NeuronGeneList neuronGenes = new NeuronGeneList();
            ConnectionGeneList connectionGenes = new ConnectionGeneList();
            ActivationFunctionFactory activationFunctionFactory = new ActivationFunctionFactory();

            //Create Dummies, here, start from human readable nodes.
            for (int i = 0; i < allNeurons.Count; i++)
            {
                //First create neuron gene of type N
                IActivationFunction activationFunction = activationFunctionFactory.GetActivationFunction(neuronTypes[i]);

                //First point in list I points towards bias node
                if (i == 0) neuronGenes.Add(new NeuronGene((uint)i, NeuronType.Bias, activationFunction));
                //First section references input node
                else if (i < iNodes.Count) neuronGenes.Add(new NeuronGene((uint)i, NeuronType.Input, activationFunction));
                //Second secion references output node
                else if (i < iNodes.Count + oNodes.Count) neuronGenes.Add(new NeuronGene((uint)i, NeuronType.Output, activationFunction));
                else neuronGenes.Add(new NeuronGene((uint)i, NeuronType.Hidden, activationFunction));

                // Biases follow the combined neuron order. A shorter bias list leaves the
                // remaining neurons with their default bias.
                if (biases.Count > i)
                {
                    neuronGenes[i].Bias = (float)biases[i];
                }

            }

            //Create dummie connections
            int helpCount = 0;
            for (int i = 0; i < csL.Count; i++)
            {
                // Connection IDs start right after the neuron IDs. With 6 neurons, connection 0
                // gets ID 6 and connection 1 gets ID 7.
                helpCount = allNeurons.Count + i;

                int sourceNeuron = csL[i];
                int targetNeuron = ceL[i];

                // If there are fewer weights than connections, the index is clamped so the last
                // weight is reused for the remaining connections.
                ConnectionGene cg = new ConnectionGene((uint)helpCount, (uint)sourceNeuron, (uint)targetNeuron, weights[Math.Min(i, weights.Count - 1)]);

                connectionGenes.Add(cg);
            }

            // The next free ID is neuron count plus connection count. The input count excludes the
            // bias neuron, hence iNodes.Count - 1.
            NeatGenome ng = new NeatGenome((uint)(allNeurons.Count + csL.Count), neuronGenes, connectionGenes, iNodes.Count - 1, oNodes.Count);
            foreach (object obj in phenotype)
            {
                // Null phenotype entries are skipped, so only real objects are attached to the
                // genome.
                if (obj != null)
                {
                    ng.Phenotype.Add(obj);
                }
            }
            GH_Network gh_ng = new GH_Network(ng);
            DA.SetData(0, gh_ng);
        }

        #endregion 

        #region Icon and GUID

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources._160107__28; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this GUID; changing it
            // breaks existing files that use it.
            get { return new Guid("{ea388934-b69c-4a70-92bb-8d76b2356c6b}"); }
        }


        #endregion
    }
}
