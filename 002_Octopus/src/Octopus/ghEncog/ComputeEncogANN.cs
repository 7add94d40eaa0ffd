using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Encog;
using Encog.ML;
using Encog.Neural.Networks;
using Encog.ML.Data.Basic;
using Encog.ML.Data; 

namespace Octopus.ghEncog{
    public class ComputeEncogANN : GH_Component {
        /// <summary>
        /// Initializes a new instance of the ComputeEncogANN class.
        /// </summary>
        public ComputeEncogANN()
            : base("Network Evaluate (oSL)", "EvalN (octSupervLearn)", "Evaluate a network for some input values", "Octopus", "Supervised Learning"){
               
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager){
            pManager.AddParameter(new Param_GH_EncogANN(),"Network","Network","Artificial neural network to compute with the given input values", GH_ParamAccess.item);
            pManager.AddNumberParameter("Input", "I", "Input Values", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager){
          
            pManager.AddNumberParameter("Output", "O", "output vector", GH_ParamAccess.list);

            
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA){

			
            //in data

            GH_EncogANN ghNetwork = new GH_EncogANN();
            // If no network is connected, the wrapper stays empty and its null Value leads to the
            // warning below.
            DA.GetData(0, ref ghNetwork); BasicNetwork network = ghNetwork.Value;
            if (network == null) {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,"No valid network supplied"); return;
            }


            List<double> input = new List<double>();
            DA.GetDataList(1, input);
            // The true flag makes the data copy the array. The input list length should match the
            // network's input layer size for Compute.
            BasicMLData data = new BasicMLData(input.ToArray(),true);




            //out data
            IMLData outputData = network.Compute(data);
            List<double> output = new List<double>();
            // The output length is whatever the network's output layer defines, independent of the
            // input count.
            for (int i = 0; i < outputData.Count; i++) {
                output.Add(outputData[i]);
            }

            // An empty input list still reaches Compute. Only a missing network stops the solve
            // early.
            DA.SetDataList(0, output); 
        }


        public override GH_Exposure Exposure {
            get { return GH_Exposure.primary; }
        }


        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon {
            get {
                return Properties.Resources._160107__21;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid {
            // Saved files reference the component by this id, so it must stay unchanged.
            get { return new Guid("{73FDD396-6B3C-4790-BECB-CD31F8FD6C40}"); }
        }
    }
}
