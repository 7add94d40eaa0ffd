using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using SharpNeatLib.NeuralNetwork;
using SharpNeatLib.Evolution;
using SharpNeatLib.MaxMin;
using System.Collections.Concurrent;
using System.Diagnostics;
using SharpNeatLib;

namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Takes a NeatGenome (Network) and evaluates it with given InputVectors.
    /// </summary>
    public class EvaluateNetwork : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the EvaluateNetwork class.
        /// </summary>
        public EvaluateNetwork()
            : base("Evaluate Network (oEL)", "EvalN (octEvoLearn)",
                "Forward-Pass through the Network: Takes values for the input nodes and calculates the outputs.",
                        "Octopus", "Evolutionary Learning")
        {
        }

        #region I/O
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Network to evaluate with a set of input values", GH_ParamAccess.item);
            pManager.AddNumberParameter("Input", "I", "Input for the Network, " +
                "as a list of numbers, where one number corresponds to one input node", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_DoubleParam("Output", "O", "Output Vector");
        }
        #endregion

        #region Main
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // THE NETWORK
            ModularNetwork mn = null;
            GH_Network geneticNetwork = new GH_Network();
            if (!DA.GetData(0, ref geneticNetwork)) { return; }
            
            //input node values
            List<double> inputNodeValues = new List<double>();
            // An empty or missing input list stops the solve with no output.
            if (!DA.GetDataList(1, inputNodeValues)) { return; }

            // Both flags are constants here: the modulo step never runs and non-finite outputs are
            // always replaced by 0.
            bool mod = false; //bool to activate modulo function on values, !!!always skipped now, should be solved elsewhere, not when calculating
            bool naNTeste = true;

            //build network
            mn = (ModularNetwork)geneticNetwork.Value.Decode(null);

            // A count mismatch only warns; evaluation still runs with the values supplied.
            if (mn.InputNeuronCount != inputNodeValues.Count) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The dimensionality of sample vectors is " +
                    "not matching the number of input nodes. Evaluation might " +
                    "lead to unexpected results");
            }

            List<double> outputFromNode = new List<double>();

            Stopwatch stopWatch = new Stopwatch();


            stopWatch.Start();
            int outputNodeCount = mn.OutputNeuronCount;
            int numVectorValues = inputNodeValues.Count;
            // The check stays for safety although the early return above already ensures values
            // are present.
            if (numVectorValues > 0) {
                //convert from double to float
                float[] inputSignals = new float[numVectorValues];
                for (int i = 0; i < numVectorValues; i++) {
                    inputSignals[i] = (float)inputNodeValues[i];
                }
                // Signals are cleared first so activations left from an earlier evaluation do not
                // mix into this pass.
                mn.ClearSignals();
                mn.SetInputSignals(inputSignals);
                mn.RecursiveActivation();
                for (int outputSignalCount = 0; outputSignalCount < outputNodeCount; outputSignalCount++) {
                    // There is one output value per output neuron, in neuron order, whatever the
                    // input count.
                    double actualOutput = mn.GetOutputSignal(outputSignalCount);
                    //MinimalCriteriaChecks
                    if (naNTeste)
                        if (Double.IsNaN(actualOutput) || Double.IsInfinity(actualOutput))
                            actualOutput = 0;
                    if (mod)
                        actualOutput = actualOutput % 1;
                    outputFromNode.Add(actualOutput);
                }
            }

            // The measured time is not reported anywhere.
            stopWatch.Stop();

            DA.SetDataList(0, outputFromNode);
        }
        #endregion

        #region Rhino
        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources._160107__21; }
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
            get { return new Guid("{116924DB-FEEA-47B2-B2CB-98C51F6916F3}"); }
        }
        #endregion
    }
}
