/*
 * Takes a network and draws its genome as a fixed diagram, in the reverse direction from the
 * construct component. Bias and input neurons sit on the row y = 100, hidden neurons on y = 50 and
 * outputs on y = 0, each group spaced along x within about 100 units. Neuron points and innovation
 * ids are recorded in one pass in list order, so each connection's source and target ids can be
 * looked up as points. Each connection becomes a straight segment, or a small loop when it
 * connects a neuron to itself, and its weight is output in the same order. The eight outputs line
 * up with the first eight inputs of the construct component.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using	Grasshopper.Kernel;
using	Rhino.Geometry;
using GalapagosComponents;


using	SharpNeatLib;
using	SharpNeatLib.NeatGenome;
using	SharpNeatLib.NeuralNetwork;
using	SharpNeatLib.Evolution;


namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Grasshopper component that turns a network into points, activation function ids, curves and
    /// weights.
    /// </summary>
    public class deconstructNeatGenome : GH_Component
    {
        public deconstructNeatGenome() : base("Deconstruct Network (oEL)", "DeconN (octEvoLearn)", "Deconstruct a network into its nodes, connections, weights, functions and metadata like performance data.", "Octopus", "Evolutionary Learning") { }
        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Network to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("InputNodes", "I", "The input nodes of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddPointParameter("HiddenNodes", "H", "The hidden nodes of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddPointParameter("OutputNodes", "O", "The output nodes of the genome's CPPN", GH_ParamAccess.list);

            pManager.AddTextParameter("InputNodeType", "IF", "Activation Functions of the input nodes", GH_ParamAccess.list);
            pManager.AddTextParameter("HiddenNodeType", "HF", "Activation Functions of the hidden nodes", GH_ParamAccess.list);
            pManager.AddTextParameter("OutputNodeType", "OF", "Activation Functions of the output nodes", GH_ParamAccess.list);

            pManager.AddCurveParameter("Connections", "C", "The connections between the nodes of the genome's CPPN", GH_ParamAccess.list);
            pManager.AddNumberParameter("Connection Weights", "W", "The connections' weights", GH_ParamAccess.list);
        }
        
         /// <summary>
         /// Lays out the neurons, then the connections, then writes the outputs by index.
         /// </summary>
         protected override void SolveInstance(IGH_DataAccess DA)
        {
            SharpNeatLib.NeatGenome.NeatGenome myNNiNT = null;
            GH_Network inNetwork = new GH_Network();
            // Nothing is output when no network is connected.
            if (!DA.GetData(0, ref inNetwork)) return;
            myNNiNT = inNetwork.Value;


            string rl = "";
            int hiddenCount = myNNiNT.NeuronGeneList.Count - myNNiNT.InputNeuronCount - myNNiNT.OutputNeuronCount;
            rl += "Tag: " + myNNiNT.Tag
              + "\nInputNeuronCount: " + myNNiNT.InputNeuronCount
              + "\nHiddenNeuronCount: " + hiddenCount
              + "\nOutputNeuronCount: " + myNNiNT.OutputNeuronCount
              + "\nConnectionCount: " + myNNiNT.ConnectionGeneList.Count
              + "\nFitness: " + myNNiNT.Fitness
              + "\nTotalFitness: " + myNNiNT.TotalFitness
              + "\nRealFitness: " + myNNiNT.RealFitness

              + "\nGenomeAge: " + myNNiNT.GenomeAge
              + "\nGenomeId: " + myNNiNT.GenomeId
              + "\nlocality: " + myNNiNT.locality
              + "\nSpeciesId: " + myNNiNT.SpeciesId
              + "\nParentSpeciesId1: " + myNNiNT.ParentSpeciesId1
              + "\nParentSpeciesId2: " + myNNiNT.ParentSpeciesId2
              + "\nModuleGeneListCount: " + myNNiNT.ModuleGeneList.Count;

            // Filled in step with nodesPts, so the index of an innovation id in this list is also
            // the index of that neuron's point.
            List<int> myNodesInnoIDs = new List<int>();

            List<Point3d> nodesPts = new List<Point3d>();
            List<Point3d> inputNodesPts = new List<Point3d>();
            List<Point3d> outputNodesPts = new List<Point3d>();
            List<Point3d> hiddenNodePts = new List<Point3d>();

            List<string> inputNodesTypes = new List<string>();
            List<string> outputNodesTypes = new List<string>();
            List<string> hiddenNodeTypes = new List<string>();



            int inputNeuronCount = 0;
            int outputNodeCount = 0;
            int hiddenNodeCount = 0;
            // With InputNeuronCount 3 the spacing is 25, so the bias and input neurons, in list
            // order, land at x = 0, 25, 50, 75.
            double inputNodeDist = (double)100 / (double)(myNNiNT.InputNeuronCount + 1);
            // Max(..., 1) keeps the division defined when there are no hidden neurons. With 4
            // hidden neurons the spacing is 25.
            double hiddenNodeDist = (double)100 / (double)Math.Max(myNNiNT.NeuronGeneList.Count - myNNiNT.InputNeuronCount - myNNiNT.OutputNeuronCount, 1);
            // This is integer division before the value becomes a double: 3 outputs give 33, not
            // 33.33.
            double outputNodeDist = 100 / myNNiNT.OutputNeuronCount;

            foreach (NeuronGene neuron in myNNiNT.NeuronGeneList)
            {
                Point3d nodePt = new Point3d();
                // Bias and input neurons share one row and one counter, so they are placed in the
                // order they appear in the gene list.
                if (neuron.NeuronType == NeuronType.Bias || neuron.NeuronType == NeuronType.Input)
                {
                    switch (neuron.NeuronType)
                    {
                        case NeuronType.Bias:
                            nodePt = new Point3d((double)inputNeuronCount * inputNodeDist, 100, 0);
                            break;
                        case NeuronType.Input:
                            nodePt = new Point3d((double)inputNeuronCount * inputNodeDist, 100, 0);
                            break;
                    }
                    inputNodesPts.Add(nodePt);
                    inputNodesTypes.Add(neuron.ActivationFunction.FunctionId);

                    inputNeuronCount++;
                }

                if (neuron.NeuronType == NeuronType.Output)
                {
                    nodePt = new Point3d((double)outputNodeCount * outputNodeDist, 0, 0);
                    outputNodesPts.Add(nodePt);
                    outputNodesTypes.Add(neuron.ActivationFunction.FunctionId);

                    outputNodeCount++;
                }

                if (neuron.NeuronType == NeuronType.Hidden)
                {
                    // A single hidden neuron is centred at x = 50 instead of being placed at x =
                    // 0.
                    if (hiddenCount == 1)
                    {
                        nodePt = new Point3d(50, 50, 0);
                    }
                    else
                    {
                        nodePt = new Point3d((double)hiddenNodeCount * hiddenNodeDist, 50, 0);
                    }
                    hiddenNodePts.Add(nodePt);
                    hiddenNodeTypes.Add(neuron.ActivationFunction.FunctionId);

                    hiddenNodeCount++;
                }

                // nodePt is added for every neuron, including any type not matched above, which
                // stays at the origin, so indexes stay aligned with myNodesInnoIDs.
                nodesPts.Add(nodePt);

                myNodesInnoIDs.Add((int)neuron.InnovationId);
            }

            List<Curve> conCrvs = new List<Curve>();
            List<double> conWeights = new List<double>();

            foreach (ConnectionGene con in myNNiNT.ConnectionGeneList)
            {
                // IndexOf returns the first neuron carrying this innovation id.
                int iS = myNodesInnoIDs.IndexOf((int)con.SourceNeuronId);
                int iT = myNodesInnoIDs.IndexOf((int)con.TargetNeuronId);

                Point3d sP = nodesPts[iS];
                Point3d tP = nodesPts[iT];

                List<Point3d> nPts = new List<Point3d>();
                NurbsCurve nC = null;
                // Distinct endpoints give a degree-1 curve, a straight segment from source to
                // target.
                if (iS != iT) //not a recursive network
                {
                    nPts.Add(sP);
                    nPts.Add(tP);
                    nC = NurbsCurve.Create(false, 1, nPts);
                }
                else
                {
                    // For a self-connection the loop runs through points 10 units above and to the
                    // left of the neuron and returns to it, drawn as a degree-3 curve.
                    nPts.Add(sP);
                    nPts.Add(sP + new Point3d(0, 10, 0));
                    nPts.Add(sP + new Point3d(-10, 10, 0));
                    nPts.Add(sP + new Point3d(-10, 0, 0));
                    nPts.Add(tP);
                    nC = NurbsCurve.Create(false, 3, nPts);
                }
                conCrvs.Add(nC);
                conWeights.Add(con.Weight);
            }

            List<object> phenotypes = new List<object>();
            if(myNNiNT.Phenotype != null)
            {
                foreach (object iEl in myNNiNT.Phenotype)
                {
                    phenotypes.Add(iEl);
                }
            }

            // Output indices follow the registration order in RegisterOutputParams.
            DA.SetDataList(0, inputNodesPts);
            DA.SetDataList(1, hiddenNodePts);
            DA.SetDataList(2, outputNodesPts);

            DA.SetDataList(3, inputNodesTypes);
            DA.SetDataList(4, hiddenNodeTypes);
            DA.SetDataList(5, outputNodesTypes);

            DA.SetDataList(6, conCrvs);
            DA.SetDataList(7, conWeights);
        }

         /// <summary>
         /// Secondary exposure places the component in the panel's second group.
         /// </summary>
         public override GH_Exposure Exposure
         {
             get { return GH_Exposure.secondary; }
         }

         protected override System.Drawing.Bitmap Icon
         {
             get
             {
                 return Octopus.Properties.Resources._160107__27;
             }
         }

         /// <summary>
         /// Saved Grasshopper files find this component by the GUID, so it must not change.
         /// </summary>
         public override Guid ComponentGuid
         {
             get { return new Guid("{3B31238B-832E-438C-A70C-0961DCE3D8A0}"); }
         }
    }
}
