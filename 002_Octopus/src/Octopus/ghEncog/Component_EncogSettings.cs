/*
 * Collects eleven optional training inputs into an EncogSettings object and emits it, wrapped in
 * GH_EncogSettings, on the single output. SolveInstance starts from an EncogSettings whose
 * constructor fills in defaults, then each input overwrites its matching field by index. The
 * learning component reads these fields to bound steps, time, error, free memory and divergence,
 * to pick the RPROP variant and its two parameters, to set the thread count, to record history and
 * to decide whether to keep its model between solutions. The copy constructor duplicates every
 * field.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Encog.ML; 
using Encog.Neural.Networks;
using Encog.Neural.Networks.Layers;
using Encog.Neural.Networks.Training;
using Encog.Neural.Networks.Structure;




namespace Octopus.ghEncog {
    public class Component_EncogSettings : GH_Component{
        /// <summary>
        /// Initializes a new instance of the Component_EncogSettings class.
        /// </summary>
        public Component_EncogSettings()
            : base("Network Training Settings (oSL)", "NTS (octSupervLearn)", "Settings for RPROP Supervised Learning of an ANN", "Octopus", "Supervised Learning"){
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager){
            // Indices follow registration order, and SolveInstance reads each input back by that
            // same index, so inserting or reordering inputs shifts every later field. The learner
            // runs 100 RPROP iterations per step, so MaxSteps 100 ends training after 99 batches
            // of 100, when its step counter reaches 100.
            pManager.AddIntegerParameter("MaxSteps", "MaxSteps", "Maximum Steps for Learning; when reached, Learning ends. 0 for unlimited steps.", GH_ParamAccess.item,100);
            pManager[0].Optional = true;
            // The learner checks this only between batches, so a run may pass the limit by up to
            // one batch.
            pManager.AddIntegerParameter("MaxTime", "MaxTime", "Time Limit in milliseconds; 0 for no limit; when reached, Learning ends.", GH_ParamAccess.item,1000);
            pManager[1].Optional = true;
            // The learner stops once the error is at or below this value; 0 turns this check off.
            pManager.AddNumberParameter("MinErr", "MinErr", "Minimum Error between Input and Output for Learning; when reached, Learning ends.", GH_ParamAccess.item,0.00001);
            pManager[2].Optional = true;
            // Compared as a fraction of free physical memory, so 0.2 means stop when less than 20
            // percent is free; the learner checks it every tenth step.
            pManager.AddNumberParameter("Memory Limit", "MemL", "Percent of main memory to remain free; if dropping below, learning is stopped.", GH_ParamAccess.item,0.2);
            pManager[3].Optional = true;
            // Example: with 100, training ends once 101 steps have passed since the step with the
            // lowest error.
            pManager.AddIntegerParameter("Divergence Steps", "DivS", "Number of consecutive steps with worsening error after which learning is stopped. 0 to disable this check.", GH_ParamAccess.item, 100);
            pManager[4].Optional = true;
            pManager.AddBooleanParameter("Hist", "Hist", "Record History? Set to true to get an ANN for each Step of the Learning", GH_ParamAccess.item,true);
            pManager[5].Optional = true;
            // The learner clamps values outside 0..3, so 5 acts as 3 and -1 acts as 0.
            pManager.AddIntegerParameter("Type", "Type", "Type of Resilient Propagation Method [0-RPROPp | 1-RPROPm | 2-iRPROPp | 3-iRPROPm]", GH_ParamAccess.item,2);
            pManager[6].Optional = true;
            pManager.AddNumberParameter("InitUpd", "InitUpd", "Initial update Parameter for Resilient Propagation Algorithm",GH_ParamAccess.item,0.1);
            pManager[7].Optional = true;
            pManager.AddIntegerParameter("MaxStep", "MaxStep", "MaxStep Parameter for Resilient Propagation Algorithm", GH_ParamAccess.item, 50);
            pManager[8].Optional = true;
            // The learner replaces 0 with Environment.ProcessorCount.
            pManager.AddIntegerParameter("Cores", "Cores", "Number of processor cores to use; 0 to figure out the maximal optimum automatically.", GH_ParamAccess.item, 0);
            pManager[9].Optional = true; 
            // The kept model lives only in the learner's memory; its Write stores no network, so
            // it is not saved with the file.
            pManager.AddBooleanParameter("Reset", "Reset", "Switch to false to store the training model between updates of the component and continue training on it. The default resets the model on every update. If a SeedANN is supplied, training always starts from that one - then this switch does not affect anything.", GH_ParamAccess.item, true);
            pManager[10].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {

            pManager.RegisterParam(new Param_GH_EncogSettings(), "S", "S", "Settings for Supervised Example Learning of Networks using Resilient Propagation from the Encog library");
            
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA){

            // When an input yields no data, GetData returns false and leaves the field untouched,
            // so these constructor values apply; for divergenceSteps that value is 10 rather than
            // the input's 100.
            EncogSettings settings = new EncogSettings();
            DA.GetData(0, ref settings.maxSteps);
            DA.GetData(1, ref settings.timeLimit);
            DA.GetData(2, ref settings.maxError);
            DA.GetData(3, ref settings.memLimit);
            DA.GetData(4, ref settings.divergenceSteps);
            DA.GetData(5, ref settings.recordHistory);
            DA.GetData(6, ref settings.type);
            DA.GetData(7, ref settings.initUpdate);
            DA.GetData(8, ref settings.maxStep);
            DA.GetData(9, ref settings.processorCores);
            DA.GetData(10, ref settings.reset);

            // A new EncogSettings is wrapped on every solution, so downstream components never
            // receive an object left from an earlier solution.
            DA.SetData(0, new GH_EncogSettings(settings));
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
                return Properties.Resources._160107__26;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid {
            get { return new Guid("{BE389977-7021-4B20-AAB8-3480BE5014F9}"); }
        }
    }




    /// <summary>
    /// A plain mutable holder whose fields are all value types, so the copy constructor yields a
    /// fully independent object.
    /// </summary>
    public class EncogSettings {
        public int maxSteps;
        public int timeLimit;
        public double maxError;
        public double memLimit;
        public int divergenceSteps; 

        public bool recordHistory;

        public int type;
        public double initUpdate;
        public int maxStep;

        public int processorCores;


        public bool reset;



        public EncogSettings() {
            this.maxSteps = 100;
            this.timeLimit = 1000;
            this.maxError = 0.00001;
            this.memLimit = 0.2;
            this.divergenceSteps = 10;
            this.recordHistory = true;
            this.type = 2;
            this.initUpdate = 0.1;
            this.maxStep = 50;
            this.processorCores = 0;

            this.reset = true;
        }

        public EncogSettings(EncogSettings copyFrom) {
            this.maxSteps = copyFrom.maxSteps;
            this.timeLimit = copyFrom.timeLimit;
            this.maxError = copyFrom.maxError;
            this.memLimit = copyFrom.memLimit;
            this.divergenceSteps = copyFrom.divergenceSteps;
            this.recordHistory = copyFrom.recordHistory;
            this.type = copyFrom.type;
            this.initUpdate = copyFrom.initUpdate;
            this.maxStep = copyFrom.maxStep;
            this.processorCores = copyFrom.processorCores;

            this.reset = copyFrom.reset;
        }
    }
}
