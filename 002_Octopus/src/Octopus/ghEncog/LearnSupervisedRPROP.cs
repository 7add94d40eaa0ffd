/*
 * Trains a feed-forward neural network on sample input and output trees using Encog's resilient
 * propagation. It reports the best network, the error after each batch, optional per-batch network
 * clones, the batch count and the elapsed time. SolveInstance first checks that every value lies
 * in [-1, 1] and packs matching branches into arrays. It then picks the starting network: a clone
 * of SeedNet, else the model kept in internalStaticModel when Reset is off, else a freshly built
 * network. Training runs in batches of 100 iterations until an error, step, time, memory or
 * divergence limit is hit, or until running turns false while the dialog option is on. The dialog
 * runs on its own STA thread. The best network is stored back in internalStaticModel for the next
 * solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Encog.ML; 
using Encog.Neural.Networks;
using Encog.Neural.Networks.Layers;
using Encog.Neural.Networks.Training;
using Encog.Engine.Network.Activation;
using Encog.ML.Data.Basic;
using Encog.ML.Data;
using Encog.Neural.Networks.Training.Propagation.Resilient;
using Encog.Neural.Networks.Structure;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using GH_IO.Serialization;

namespace Octopus.ghEncog
{
    public class LearnSupervisedRPROP : GH_Component
    {
        /// <summary>
        /// Set true just before the dialog is opened. While the dialog option is on, the loop ends
        /// as soon as it sees this flag false, and dialog updates and closing happen only while it
        /// is true.
        /// </summary>
        public bool running = false;
        /// <summary>
        /// Toggled from the context menu, saved by Write and restored by Read; it decides whether a
        /// solution opens the stop dialog.
        /// </summary>
        public Boolean dialogWindowSpawningOn = false;

        /// <summary>
        /// Best network of the last solution, kept only in memory. It is reused as the starting
        /// point when Reset is false and no SeedNet is given.
        /// </summary>
        public BasicNetwork internalStaticModel = null;
        private Thread newWindowThread;
        /// <summary>
        /// Created on the dialog thread inside locker; the solver thread reaches it only through
        /// BeginInvoke.
        /// </summary>
        private StopDialog interfaceWindow_par;
        /// <summary>
        /// Guards the creation and closing of the dialog so the two threads do not touch
        /// interfaceWindow_par at the same moment.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Initializes a new instance of the LearnSupervisedRPROP class.
        /// </summary>
        public LearnSupervisedRPROP()
            : base("Network Learning (oSL)", "NetLearn (octSupervLearn)", "Supervised example training of a Network by multi-core resilient propagation algorithm, using the Encog library by Jordan Example", "Octopus", "Supervised Learning")
        {


            // Matches the initial false value of dialogWindowSpawningOn until Read or the menu
            // changes it.
            Message = "Dialogue Window Off";
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Each branch is one sample, and branch i of Input pairs with branch i of Output.
            pManager.AddNumberParameter("Input", "Input", "Input Values [x lists (x = number of training samples) of y numbers (y = dimensionality of sample input); Input and Output can be one or many dimensional, and the number of dimensions can be different]", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Output", "Output", "Output Values [x lists (x = number of training samples) of z numbers (z = dimensionality of sample output); Input and Output can be one or many dimensional, and the number of dimensions can be different]", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Layers", "Layers", "Hidden Layer Count", GH_ParamAccess.item, 2);
            pManager.AddIntegerParameter("Nodes", "Nodes", "Node Count per Hidden Layer, 0 = Maximum of Input and Output Dimensionality", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Seed", "Seed", "Random Seed", GH_ParamAccess.item, 3008);
            pManager.AddParameter(new Param_GH_EncogANN(), "SeedNet", "SeedNet", "Seed Network to continue training on it; a seed model overrides the internal model which is saved between updates of the component if 'reset' is false.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("On", "On", "Switch Off to not calculate anything.", GH_ParamAccess.item, true);
            pManager.AddParameter(new Param_GH_EncogSettings(), "Settings", "Settings", "Settings for the Learning process", GH_ParamAccess.item);
            // Input and Output stay required; the other inputs fall back to their registered
            // defaults, or give no data in the case of SeedNet and Settings.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

            // Output indices 0 to 4 are the ones the final SetData calls write to.
            pManager.AddParameter(new Param_GH_EncogANN(), "Network", "Network", "Trained Network", GH_ParamAccess.item);

            pManager.AddNumberParameter("Err", "Err", "Error rates during the history of Learning Steps", GH_ParamAccess.list);
            pManager.AddParameter(new Param_GH_EncogANN(), "Hist", "Hist", "History of Networks during Learning",GH_ParamAccess.list);
            pManager.AddIntegerParameter("Iter", "Iter", "Iteration Count", GH_ParamAccess.item);
            pManager.AddNumberParameter("Time", "Time", "Total time spent on learning in milliseconds", GH_ParamAccess.item);
       
        }


        /// <summary>
        /// Restores the flag saved by Write and sets Message to match it. If reading the key
        /// throws, the catch leaves the flag and Message unchanged, and base.Read still restores
        /// the rest of the component.
        /// </summary>
        public override bool Read(GH_IReader reader) {

            try {

                dialogWindowSpawningOn = reader.GetBoolean("dialogWindowSpawningOn");
                if (dialogWindowSpawningOn) {
                    this.Message = "Dialogue Window On";
                } else {
                    this.Message = "Dialogue Window Off";
                }

            } catch {

            }


            return base.Read(reader);
        }


        public override bool Write(GH_IWriter writer) {
        
            // Stored under the same key that Read looks up, ahead of the base data.
            writer.SetBoolean("dialogWindowSpawningOn", dialogWindowSpawningOn);



            return base.Write(writer);
        }

        
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) {
            
            base.AppendAdditionalComponentMenuItems(menu);

            // The last argument shows a check mark while the option is on; clicking the item calls
            // dialogueSwitch.
            GH_DocumentObject.Menu_AppendItem(menu, "Open a dialogue window", dialogueSwitch, true, dialogWindowSpawningOn);
            
            Message = "Dialogue Window Off";
            base.AppendAdditionalComponentMenuItems(menu);
        }
        private void dialogueSwitch(Object sender, EventArgs e) {
            dialogWindowSpawningOn = !dialogWindowSpawningOn;
            if (dialogWindowSpawningOn) {
                Message = "Dialogue Window On";
            } else {
                Message = "Dialogue Window Off";
            }
            
            // Redraws the canvas so the new Message shows at once, without starting a new
            // solution.
            OnDisplayExpired(true);
        }


        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // timeKeeper spans the whole solution and feeds the Time output, while sw_s below
            // drives the MaxTime limit.
            Stopwatch timeKeeper = new Stopwatch();
            timeKeeper.Start();

            // retrieve data from GH
            Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number> inp;
            if (!DA.GetDataTree(0, out inp))
            {
                return;
            }

            Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number> outp;
            if (!DA.GetDataTree(1, out outp))
            {
                return;
            }
            // check if all values are valid
            List<Grasshopper.Kernel.Types.GH_Number> numbers = inp.FlattenData();
            // Both trees are checked together: one value outside [-1, 1] in either tree ends the
            // solution with an error. The bipolar sigmoid layers built below produce values only
            // in that range.
            numbers.AddRange(outp.FlattenData());
            bool notValidRange = false;

            foreach (Grasshopper.Kernel.Types.GH_Number value in numbers)
            {
                if (value.Value > 1 || value.Value < -1)
                {
                    notValidRange = true;
                }
            }
            if (notValidRange)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input and output values must be between -1 and 1 for learning to work well.");
                return;
            }

            // retrieve more data
            int setLayerCount = 2;
            DA.GetData(2, ref setLayerCount);
            int setNodeCount = 10;
            DA.GetData(3, ref setNodeCount);

            int seed = 3008;
            DA.GetData(4, ref seed);

            // A null Value here means no seed network, which leads to one of the other two start
            // cases below.
            GH_EncogANN seedNetwork = new GH_EncogANN(); DA.GetData(5, ref seedNetwork); BasicNetwork network_seed = seedNetwork.Value;

            Boolean on = true;
            DA.GetData(6, ref on);


            GH_EncogSettings trainingSettings = new GH_EncogSettings(); DA.GetData(7, ref trainingSettings); EncogSettings et = trainingSettings.Value;
            // Without a Settings input, the EncogSettings constructor defaults apply.
            if (et == null) et = new EncogSettings();





            // start the learning time limit
            Stopwatch sw_s = new Stopwatch();
            sw_s.Start();

            // piece everything together in arrays
            int count = Math.Min(inp.Branches.Count, outp.Branches.Count);

            // This check comes before Branches[0] is read below, which needs at least one branch
            // in each tree.
            if (inp.DataCount == 0 || outp.DataCount == 0) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No Samples prodived");
                return;
            }

            if(inp.Branches.Count != outp.Branches.Count) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Different number of input and output vectors supplied, will take the least");

            // The On switch is checked only after validation, so range and sample errors still
            // show while the component is switched off.
            if (!on) {
                return;
            }



            double[][] segInp = new double[count][];
            double[][] segOut = new double[count][];



            // determine dimensionalities of the input and output vectors / matrices / tensors
            int inDims = inp.Branches[0].Count;
            // Dimensions come from the first branch of each tree. Every later branch must hold at
            // least that many values, and any extra values are ignored.
            int outDims = outp.Branches[0].Count;

			List<double> inpDat = new List<double> (); List<double> outDat = new List<double> ();
            // Example: Input branches {0.1, 0.2} and {0.3, 0.4} with Output branches {1} and {-1}
            // give segInp [[0.1, 0.2], [0.3, 0.4]] and segOut [[1], [-1]].
            for (int i = 0; i < count; i++) {
				
                // The lists are reused for every sample, but ToArray makes a separate array each
                // time, so clearing them does not alter rows already stored.
                inpDat.Clear();
                for (int inVal = 0; inVal < inDims; inVal++) {
                    inpDat.Add(inp.Branches[i][inVal].Value);
                }
				segInp [i] = inpDat.ToArray();

				outDat.Clear();
                for (int outVal = 0; outVal < outDims; outVal++) {
                    outDat.Add(outp.Branches[i][outVal].Value);
                }
                segOut [i] = outDat.ToArray();
            } 

            // begin encog learning

            bool resetNetwork = et.reset;

            // check if there are parameters for node count and layer count
            if (setNodeCount == 0) {
                // Example: 3 input and 5 output dimensions with Nodes set to 0 give 5 nodes per
                // hidden layer.
                setNodeCount = Math.Max(inDims, outDims);
            }

            // create encog structures
            BasicNetwork network = new BasicNetwork(seed);
            // Example: Input dimension 3, Layers 2, Nodes 10 and Output dimension 1 give layers of
            // 3, 10, 10 and 1 neurons, with a bias neuron on each of the first three.
            if (network_seed == null && (internalStaticModel == null || resetNetwork)) {

                // create network with input layer neurons with an input bias neuron
                network.AddLayer(new BasicLayer(null, true, inDims));

                // create hidden layers, the layers also can have bias neurons (first argument is the activation function, second is a bool to define if there is the extra bias neuron)
                for (int i = 0; i < setLayerCount; i++) {
                    network.AddLayer(new BasicLayer(new ActivationBipolarSteepenedSigmoid(), true, setNodeCount));
                }

                // create output layer
                network.AddLayer(new BasicLayer(new ActivationBipolarSteepenedSigmoid(), false, outDims));
                // FinalizeStructure must come before Reset, which randomizes the weights of the
                // finalized structure.
                network.Structure.FinalizeStructure();
                network.Reset();

            } else if (network_seed != null) {
                // use the network from the input stream
                network = (BasicNetwork)network_seed.Clone();
                resetNetwork = false; // this is equivalent as the former one

            } else if (internalStaticModel != null && !resetNetwork) {

                // use the network from the last run
                network = (BasicNetwork)internalStaticModel.Clone();


            }

            Encog.ML.Data.Basic.BasicMLDataSet trainingSet
                = new BasicMLDataSet(segInp, segOut);

            ResilientPropagation train;


			// retrieve RPROP parameters from GH
			train = new ResilientPropagation(network, trainingSet,et.initUpdate,et.maxStep);
            // type is clamped before the cast, so 7 becomes 3 (iRPROPm) and -2 becomes 0 (RPROPp),
            // following the order given in the Type input description.
            train.RType = (RPROPType)Math.Max(Math.Min(et.type,3),0);

            // The resolved count is written back into et itself.
            if (et.processorCores == 0) et.processorCores = Environment.ProcessorCount;
            train.NumThreads = et.processorCores;



            bool resumed = false;
            // Resume is tried only when the start network carries a state from an earlier Pause
            // and IsValidResume accepts that state for this trainer.
            if (!resetNetwork && network.LastTrainingState != null) {
                resumed = train.IsValidResume(network.LastTrainingState);
            }

            if (!resetNetwork && resumed) {
                train.Resume(network.LastTrainingState);
            }


            // Counts batches of 100 iterations. It starts at 1 and rises after each batch, so
            // after k batches it is k + 1, and the Iter output reports that value.
            int epoch = 1;

            List<Double> error = new List<double>();
            List<GH_EncogANN> netHistory = new List<GH_EncogANN>();





            // interface stuff
            GH_Document gh_doc = this.OnPingDocument();
            String filename = Path.GetFileName(gh_doc.FilePath);
            if (dialogWindowSpawningOn) {
                // Training runs until the window's Stop button clears the flag.
                running = true;
                try {

                    // Starts the window on another thread and returns at once. Because the window
                    // may not exist during the first batches, early BeginInvoke calls can fail,
                    // and their catch skips them.
                    parallelInterfaceWindow();

                } catch (Exception) {

                }
            }


            // learning history

            network = (BasicNetwork)((BasicNetwork)train.Network).Clone();
            // Starting at Double.MaxValue, the first batch with a finite error becomes the best.
            // The clone taken just before this point is returned only if no batch ever does.
            double minError = Double.MaxValue;
            int minErrorEpoch = 0;


            // Shown in the dialog; it stays at 1.0 until the first memory check at epoch 10.
            double freePercent = 1.0;
            Boolean divergence = false;
            Stopwatch sw_render = new Stopwatch();


            do {

                sw_render.Restart();

                // Each pass runs 100 RPROP iterations, so MaxSteps, DivS, the history and the
                // error list all count in units of 100.
                train.Iteration(100);


                BasicNetwork network_low = (BasicNetwork)train.Network;
                // Pause stores the RPROP state in LastTrainingState, which is the value the resume
                // check above reads from a network passed in.
                network_low.LastTrainingState = train.Pause();


                if (et.recordHistory) {
                    // Adds one clone per batch, so with Hist on, memory use grows with the number
                    // of batches.
                    netHistory.Add(new GH_EncogANN((BasicNetwork)network_low.Clone()));
                }

                double err = train.Error;
                error.Add(err);



                // Only a strictly lower error replaces the best network, so a tie keeps the
                // earlier epoch.
                if (err < minError) {
                    network = (BasicNetwork)network_low.Clone();
                    minError = err;
                    minErrorEpoch = epoch;
                } else if (et.divergenceSteps < epoch - minErrorEpoch && et.divergenceSteps > 0) {
                    // Example: with DivS 10 and the best error at epoch 5, a non-improving batch
                    // at epoch 16 gives 16 - 5 = 11, which exceeds 10, so the loop ends after this
                    // batch. DivS 0 disables the check.
                    divergence = true;

                }


                epoch++;

                sw_render.Stop();
                // Covers the batch plus its history clone, and is shown as the time per 100
                // learning units.
                Double timePerTrainingUnits = sw_render.ElapsedMilliseconds;




                if (running && dialogWindowSpawningOn) {
                    try {
                        // BeginInvoke runs the update on the thread that created the dialog, which
                        // is the only thread allowed to touch its controls; the solver does not
                        // wait for it to finish.
                        interfaceWindow_par.BeginInvoke(
                    (Action)(() => {

                        // Looks up the status control by name, so StopDialog must contain a
                        // control called parWindowStatusTextBox. The step shown has already been
                        // raised past the batch just finished.
                        interfaceWindow_par.Controls["parWindowStatusTextBox"].Text =
                            "Supervised Learning with Network\r\n" +
                            "\r\nFile: " + filename +
                            "\r\n\r\nClick to stop after step " + epoch +
                            "\r\n\r\ntime per 100 learning units: " + timePerTrainingUnits + " ms" +
                            "\r\n\r\ncurrent error: " + train.Error +
                            "\r\nMemory available: " + freePercent;
                        interfaceWindow_par.setGraph(error);




                    }));
                    } catch {

                    }
                }


                // memory measurement (slow)
                if (epoch % 10 == 0) {
                    // Runs only when epoch is a multiple of 10. Example: 16384 MB total and 2048
                    // MB available give 0.125, which is below the default 0.2, so training stops
                    // and the results so far are returned.
                    double memTotal = new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory / (1024 * 1024);
                    double memAvailable = new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory / (1024 * 1024);
                    freePercent = memAvailable / memTotal;
                    if (freePercent < et.memLimit) {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Evolution has been stopped because the computer runs out of memory. Results so far are given");
                        // This break skips the limit checks below but still reaches the clean-up
                        // and output steps after the loop.
                        break;
                    }


                }




                // epoch, error and time limit checks

                if (divergence || (!(train.Error > et.maxError) && et.maxError != 0) || (epoch >= et.maxSteps && et.maxSteps != 0) || (!running && dialogWindowSpawningOn)) {
                    // Ends on divergence; on an error at or below MinErr when MinErr is not 0 (a
                    // NaN error also passes that test); on reaching MaxSteps when it is not 0; or
                    // when the dialog option is on and running is false. The while condition then
                    // applies MaxTime, unless it is 0, between batches only.
                    break;
                }

            } while (sw_s.ElapsedMilliseconds < et.timeLimit || et.timeLimit == 0);
            // stop learning when policies are met




            internalStaticModel = (BasicNetwork)network.Clone();




            sw_s.Stop();


            Encog.EncogFramework.Instance.Shutdown();




            try {


                // Taken so that closing cannot interleave with OpenStopDialog creating the window
                // on the other thread.
                lock (locker) {


                    // Skipped once running is false, which is also the state in which the loop
                    // ends through the dialog.
                    if (running && dialogWindowSpawningOn) {

                        interfaceWindow_par.BeginInvoke(
                (Action)(() => {
                    interfaceWindow_par.Close();
                }));
                    }



                }
            } catch (Exception) {

            }


            // Example: after 50 batches epoch is 51; if the lowest error came in batch 42, then 42
            // is less than 50 and this note is shown.
            if (minErrorEpoch < epoch - 1) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "The best network was not found in the end, but in epoch " + minErrorEpoch + " and is given out.");
            }

            DA.SetData(0, new GH_EncogANN(network));
            DA.SetDataList(1, error);
            DA.SetDataList(2, netHistory);
            DA.SetData(3, epoch);
            // Reports timeKeeper, so Time also includes validation and data packing, not only the
            // training loop.
            timeKeeper.Stop(); DA.SetData(4, timeKeeper.ElapsedMilliseconds);






        }



        private void parallelInterfaceWindow() {

            try {
                // The thread is STA, as WinForms windows need, and it is a background thread, so
                // it does not keep the process alive.
                newWindowThread = new Thread(new ThreadStart(ThreadStartingPoint));
                newWindowThread.SetApartmentState(ApartmentState.STA);
                newWindowThread.IsBackground = true;
                newWindowThread.Start();



            } catch (Exception e) {
                Rhino.RhinoApp.WriteLine("Error: " + e.Message + "   " + e.InnerException);
            }
        }

        private void ThreadStartingPoint() {
            try {
                // A window that cannot be created only leaves training without its dialog.
                OpenStopDialog();
                // Keeps a message loop running on this thread so the window stays responsive and
                // the posted BeginInvoke calls are carried out.
                Dispatcher.Run();
            } catch {

            }
        }

        private void OpenStopDialog() {
            lock (locker) {
                // Assigned under locker, the same lock the closing step in SolveInstance takes.
                interfaceWindow_par = new StopDialog(this);
                interfaceWindow_par.Show();
            }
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
                return Properties.Resources._160107__20;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{24CA1697-5A4D-4E3D-8FCD-507744501328}"); }
        }
    }
}
