using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using SharpNeatLib.NeuralNetwork;
using SharpNeatLib.NeatGenome;
using SharpNeatLib.Evolution;
using System.Collections.Concurrent;

namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Modifies the connection weights of a network.
    /// </summary>
    public class modifyNGWeights : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the modifyNGWeights class.
        /// </summary>
        public modifyNGWeights()
            : base("Modify Weights (oEL)", "Crossover (octEvoLearn)",
                "Takes a pool of Networks and produces offspring by crossover mating",
                        "Octopus", "Evolutionary Learning")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Network to modify", GH_ParamAccess.item);
            pManager.AddNumberParameter("W", "W", "New Connection Weights, rescaling is applied assuming normalized weights between -1 and 1 being supplied here; if none supplied the old ones are used.", GH_ParamAccess.list); //generic List
            pManager.AddNumberParameter("T", "T", "Threshold for deleting connections with weight between +T and -T, measured against the full range of connectionWeightRange, the remaining weights are re-scaled to the full range from 0 to +-ConnectionWeightRange in the end", GH_ParamAccess.item, 0.0d);
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Modified Network", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            NeatGenome genomeToModifyCopy = null;

            // network being modified
            GH_Network geneticNetwork = new GH_Network();
            if (!DA.GetData(0, ref geneticNetwork)) { return; }

            // The output is a copy with the next genome id, so the upstream network stays
            // unchanged when its connections are removed or reweighted below.
            genomeToModifyCopy = new NeatGenome(geneticNetwork.Value, geneticNetwork.Value.GenomeId + 1);

            List<double> weights = new List<double>();
            // When no weights are supplied the copy's own weights are used, so only the threshold
            // pruning has any effect.
            if (!DA.GetDataList(1, weights)) {
                // use copy's weights
                for (int i = 0; i < genomeToModifyCopy.ConnectionGeneList.Count; i++)
                    weights.Add(genomeToModifyCopy.ConnectionGeneList[i].Weight);
            }

            //default threshold is 0.0
            double threshold = 0.0;
            // A failed read leaves the threshold at 0.0, and since no absolute value is below zero
            // nothing is pruned.
            DA.GetData(2, ref threshold);

            //check that dimensions match, else generate runtime message
            if (weights.Count != genomeToModifyCopy.ConnectionGeneList.Count) {
                // A mismatch is only a warning: surplus weights are ignored and surplus
                // connections keep their old weights.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Number of weights supplied does not match number of connections in NeatGenome");
            }

            // Only the overlapping prefix is checked, e.g. 5 weights against 8 connections tests
            // only connections 0 to 4.
            int numVectorValues = Math.Min(weights.Count, genomeToModifyCopy.ConnectionGeneList.Count);
            //delete redundant connections
            for (int connIndex = numVectorValues - 1; connIndex >= 0; connIndex--) {
                // The loop runs backwards so each removal leaves the lower indices, still to be
                // visited, pointing at the same weight and connection.
                if (Math.Abs(weights[connIndex]) < threshold) {
                    //kill connection and weight
                    weights.RemoveAt(connIndex);
                    // The weight list and connection list must both shrink at the same index, or
                    // later weights would land on the wrong connections.
                    deleteConnection(connIndex, genomeToModifyCopy);
                }
            }

            //set New Weights
            numVectorValues = Math.Min(weights.Count, genomeToModifyCopy.ConnectionGeneList.Count);
            //set weights
            for (int i = 0; i < numVectorValues; i++) {
                // Weights are written as given, with no rescaling, in connection list order.
                genomeToModifyCopy.ConnectionGeneList[i].Weight = weights[i];
            }

            DA.SetData(0, new GH_Network(genomeToModifyCopy));
        }

        /// <summary>
        /// Removes one connection, then drops its source and target neurons if the genome reports
        /// them redundant after the removal.
        /// </summary>
        private void deleteConnection(int connectionToDeleteIdx, NeatGenome ng) {
            ConnectionGene c = ng.ConnectionGeneList[connectionToDeleteIdx];

            //kill connection
            ng.ConnectionGeneList.RemoveAt(connectionToDeleteIdx);

            //remove neurons only connected to that connection
            if (ng.IsNeuronRedundant(c.SourceNeuronId)) {
                // Redundancy is tested after the connection is gone, so a neuron whose only link
                // was this connection is removed.
                ng.NeuronGeneList.Remove(c.SourceNeuronId); //only remove the id
            }

            // A self-loop has the same source and target, so the target is skipped to avoid
            // removing the same neuron twice.
            if (c.SourceNeuronId != c.TargetNeuronId && ng.IsNeuronRedundant(c.TargetNeuronId)) {
                ng.NeuronGeneList.Remove(c.TargetNeuronId);
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon {
            get { return Properties.Resources._160107__30; }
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
            get { return new Guid("{18d95402-09d7-4ecf-8252-5de9192756ec}"); }
        }
    }
}
