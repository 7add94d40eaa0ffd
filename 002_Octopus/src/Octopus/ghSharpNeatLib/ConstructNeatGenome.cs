/*
 * Builds a NEAT genome from Grasshopper geometry and text. Neuron points are joined in the order
 * inputs, outputs, hidden, and that position becomes each neuron's id and picks its role.
 * Connection curves are turned into connection genes by snapping each curve end to the nearest
 * neuron point, so a curve only has to end near a neuron. Connection ids carry on after the last
 * neuron id, and the genome id is the total count of neurons and connections. Objectives,
 * behaviour values and phenotype objects are copied onto the genome when supplied, and the result
 * is output wrapped in a GH_Network.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using GalapagosComponents;
using SharpNeatLib.Experiments;
using SharpNeatLib.NeuralNetwork;
using SharpNeatLib.NeatGenome;
using SharpNeatLib.Maths;
using SharpNeatLib;



namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Grasshopper component that turns points, activation function names, curves and weights into
    /// a single network.
    /// </summary>
    public class constructNeatGenome : GH_Component
    {
        /// <summary>
        /// The arguments are the display name, nickname, description, tab and panel.
        /// </summary>
        public constructNeatGenome() : base("Construct Network by Geometry (octEvoLearn)", "Construct Network by Geometry (octopus Evolutionary Learning)", "Create an ANN geometrically", "Octopus", "Evolutionary Learning") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input order matters: SolveInstance reads the two inputs both named "Behaviour" by
            // their indices 9 and 10.
            pManager.AddPointParameter("InputNeurons", "I", "The input neurons of the genome's CPPN; First Input Neuron will be the BIAS neuron not counting for the number of inputs to be supplied later (for sampling the CPPN)", GH_ParamAccess.list);
            pManager.AddPointParameter("HiddenNeurons", "H", "The hidden neurons of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddPointParameter("OutputNeurons", "O", "The output neurons of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddTextParameter("InputNeuronType", "IF", "Activation Functions of the input neurons", GH_ParamAccess.list);
            pManager.AddTextParameter("HiddenNeuronType", "HF", "Activation Functions of the hidden neurons", GH_ParamAccess.list);
            pManager.AddTextParameter("OutputNeuronType", "OF", "Activation Functions of the output neurons", GH_ParamAccess.list);
            pManager.AddCurveParameter("Connections", "C", "The connections between the neurons of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddNumberParameter("Connection Weights", "W", "The connections' weights", GH_ParamAccess.list);
            pManager.AddNumberParameter("Objectives", "O", "Goal values of the solution", GH_ParamAccess.list);
            pManager.AddNumberParameter("Behaviour", "BO", "Goal values of the solution in behaviour, behaviour.objectives", GH_ParamAccess.list);
            pManager.AddNumberParameter("Behaviour", "BC", "Values describing the 'behaviour' of the solution, behaviour.behaviourList", GH_ParamAccess.list);
            pManager.AddGenericParameter("Phenotype", "Ph", "Objects that represent the individual solution (e.g. geometry)", GH_ParamAccess.list);
            // The optional inputs are hidden neurons, hidden neuron types, objectives, behaviour
            // objectives, behaviour characteristics and phenotype, so a network with no hidden
            // layer can be built from inputs and outputs alone.
            pManager[1].Optional = true;
            pManager[4].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;
            pManager[10].Optional = true;
            pManager[11].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Constructed Network", GH_ParamAccess.item);
        }
        
        /// <summary>
        /// Reads all inputs, builds neuron and connection genes, attaches the metadata and outputs
        /// one GH_Network.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> CPPNsolutionNeurons = new List<Point3d>();
            List<Point3d> CPPNinputNeurons = new List<Point3d>();
            List<Point3d> CPPNoutputNeurons = new List<Point3d>();
            List<Point3d> CPPNhiddenNeurons = new List<Point3d>();

            List<string> CPPNsolutionNT = new List<string>(); //NeuronTypes
            List<string> CPPNinputNT = new List<string>(); //NeuronTypes
            List<string> CPPNoutputNT = new List<string>(); //NeuronTypes
            List<string> CPPNhiddenNT = new List<string>(); //NeuronTypes
            List<Curve> CPPNconnectionCurves = new List<Curve>();
            List<double> CPPNconnectionWeights = new List<double>();
            List<double> objectives = new List<double>();
            List<double> behaviorList = new List<double>();
            List<double> behaviorObjectives = new List<double>();
            List<IGH_Goo> phenotypes = new List<IGH_Goo>();

            // Input and output neurons, their types, curves and weights are required, and a
            // missing one ends the solve with no output.
            if (!DA.GetDataList("InputNeurons", CPPNinputNeurons)) return;
            DA.GetDataList("HiddenNeurons", CPPNhiddenNeurons);
            if (!DA.GetDataList("OutputNeurons", CPPNoutputNeurons)) return;

            if (!DA.GetDataList("InputNeuronType", CPPNinputNT)) return;
            DA.GetDataList("HiddenNeuronType", CPPNhiddenNT);
            if (!DA.GetDataList("OutputNeuronType", CPPNoutputNT)) return;

            if (!DA.GetDataList("Connections", CPPNconnectionCurves)) return;
            if (!DA.GetDataList("Connection Weights", CPPNconnectionWeights)) return;
            DA.GetDataList("Objectives", objectives);
            // Read by index because inputs 9 and 10 share the name "Behaviour".
            DA.GetDataList(9, behaviorObjectives);
            DA.GetDataList(10, behaviorList);
            DA.GetDataList("Phenotype", phenotypes);

            // A count mismatch only raises an error message and the solve goes on; missing weights
            // are covered by clamping below.
            if (!(CPPNconnectionCurves.Count == CPPNconnectionWeights.Count)) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of connection curves does not match the number of connection weights");
            if (!(CPPNinputNeurons.Count == CPPNinputNT.Count)) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of input neurons does not match the number of input neuron types");
            if (!(CPPNoutputNeurons.Count == CPPNoutputNT.Count)) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of output neurons does not match the number of output neuron types");
            if (!(CPPNhiddenNeurons.Count == CPPNhiddenNT.Count)) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of hidden neurons does not match the number of hidden neuron types");

            // Points and types are concatenated in the same order, so index i in both lists
            // describes the same neuron and becomes its id.
            CPPNsolutionNeurons.AddRange(CPPNinputNeurons);
            CPPNsolutionNeurons.AddRange(CPPNoutputNeurons);
            CPPNsolutionNeurons.AddRange(CPPNhiddenNeurons);
            
            CPPNsolutionNT.AddRange(CPPNinputNT);
            CPPNsolutionNT.AddRange(CPPNoutputNT);
            CPPNsolutionNT.AddRange(CPPNhiddenNT);

            NeuronGeneList solutionNeurons = new NeuronGeneList();
            ConnectionGeneList connections = new ConnectionGeneList();
            ActivationFunctionFactory neuronFactory = new ActivationFunctionFactory();

            // i is declared outside the loop, so afterwards it holds the neuron count, which is
            // used as the base for the connection ids.
            int i = 0;
            // Example with 3 inputs, 2 outputs and 1 hidden: id 0 is Bias, ids 1 and 2 are Input,
            // ids 3 and 4 are Output, id 5 is Hidden.
            for (i = 0; i < CPPNsolutionNeurons.Count; i++)
            {
                IActivationFunction AF = neuronFactory.GetActivationFunction(CPPNsolutionNT[i]);
                if (i == 0) solutionNeurons.Add(new NeuronGene((uint)i, NeuronType.Bias, AF));
                else if (i < CPPNinputNeurons.Count) solutionNeurons.Add(new NeuronGene((uint)i, NeuronType.Input, AF));
                else if (i < CPPNinputNeurons.Count+CPPNoutputNeurons.Count) solutionNeurons.Add(new NeuronGene((uint)i, NeuronType.Output, AF));
                else solutionNeurons.Add(new NeuronGene((uint)i, NeuronType.Hidden, AF));
            }

            int j = 0;
            for (j = 0; j < CPPNconnectionCurves.Count; j++)
            {
                Curve crv = CPPNconnectionCurves[j];
                // The snapped index is the neuron id, since ids equal positions in
                // CPPNsolutionNeurons.
                uint sourceNeuronIndex = (uint)getCP_bruteForce(crv.PointAtStart, CPPNsolutionNeurons);
                uint targetNeuronIndex = (uint)getCP_bruteForce(crv.PointAtEnd, CPPNsolutionNeurons);
                // With 6 neurons, connections get ids 6, 7, and so on. The weight index is
                // clamped, so with 3 curves but 2 weights the third curve reuses the last weight.
                ConnectionGene cg = new ConnectionGene((uint)(i + j), sourceNeuronIndex, targetNeuronIndex, CPPNconnectionWeights[Math.Min(j, CPPNconnectionWeights.Count - 1)]);
                connections.Add(cg);
            }


            SharpNeatLib.NeatGenome.NeatGenome genome;
            // The input count passed excludes the bias neuron (Count - 1), matching the note on
            // the InputNeurons parameter; j equals the connection count here.
            genome = new SharpNeatLib.NeatGenome.NeatGenome((uint)(i + j), solutionNeurons, connections, CPPNinputNeurons.Count - 1, CPPNoutputNeurons.Count);
            // i is reused as a loop counter here; its neuron-count value was already used above.
            if (objectives.Count > 0)
            {
                genome.objectives = new double[objectives.Count];
                for (i = 0; i < objectives.Count; i++)
                {
                    genome.objectives[i] = objectives[i];
                }
            }

            // A fresh BehaviorType is assigned on each solve, and its lists are filled only when
            // values were supplied.
            genome.Behavior = new BehaviorType();

            if (behaviorObjectives != null && behaviorObjectives.Count > 0)
            {
                genome.Behavior.objectives = new double[behaviorObjectives.Count];
                for (int k = 0; k < behaviorObjectives.Count; k++)
                {
                    genome.Behavior.objectives[k] = behaviorObjectives[k];
                }
            }
            if (behaviorList != null && behaviorList.Count > 0)
            {
                genome.Behavior.behaviorList = new List<double>();
                foreach (double bl in behaviorList)
                {
                    genome.Behavior.behaviorList.Add(bl);
                }
            }

            // Null phenotype items are skipped.
            foreach (IGH_Goo phenotype in phenotypes)
            {
                if (phenotype != null)
                {
                    genome.Phenotype.Add(phenotype);
                }
            }

            GH_Network myNetwork = new GH_Network(genome);
            DA.SetData(0, myNetwork);


        }

        /// <summary>
        /// Linear search for the point nearest to sample. Because the comparison is strict, a tie
        /// goes to the lower index, and the result is -1 when cloud is empty.
        /// </summary>
        int getCP_bruteForce(Point3d sample, List<Point3d> cloud)
        {
            double distance = double.MaxValue;
            int minIdx = -1;
            for (int i = 0; i < cloud.Count; i++)
            {
                double d = sample.DistanceTo(cloud[i]);
                if (d < distance)
                {
                    distance = d;
                    minIdx = i;
                }
            }

            return minIdx;
        }

        /// <summary>
        /// Hidden exposure keeps this component off the toolbar panel.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {

                return Octopus.Properties.Resources._160107__28;
            }
        }

        /// <summary>
        /// Grasshopper identifies the component in saved documents by this GUID, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{DC1B7FD7-B3A8-43F7-A4D5-2568C0E44FAB}"); }
        }
    }
}
