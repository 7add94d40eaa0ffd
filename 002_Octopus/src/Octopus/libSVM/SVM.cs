/*
 * Grasshopper components that train and evaluate libSVM regression models, plus the goo and
 * parameter types that carry a trained model between components and store it in documents.
 * TrainSVM turns a data tree of input vectors and a list of target values into a libSVM Problem
 * with 1-based feature indices. It can run a grid search for C and Gamma, then trains an RBF
 * model, and it can show a stop dialog on its own thread that shares a State object with the
 * search. SVMPredict builds a node vector with the same indexing and calls Prediction.Predict.
 * GH_SVM wraps the Model and saves it as Base64 binary text, reading it back through a binder that
 * only admits a fixed set of types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;

using System.Windows.Threading;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.GUI.HTML;
using Grasshopper.GUI;
using System.Drawing;
using System.Windows.Forms;
using Octopus.libSVM;

using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Octopus.Utilities;

namespace Octopus.libSVM
{
    /// <summary>
    /// Evaluates one input vector against a trained model and outputs a single number per solve.
    /// </summary>
    public class SVMPredict : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the SVMPredict class.
        /// </summary>
        public SVMPredict()
            : base("SVM Evaluate (oSL)", "SVMEval (octSupervLearn)", "Evaluate the learnt SVM function", "Octopus", "Supervised Learning")
        {
        }


        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Item access, so each solve receives one model.
            pManager.AddParameter(new Param_GH_SVM(), "SVM", "SVM", "Trained Support Vector Machine", GH_ParamAccess.item);
            // The numbers must come in the same order as the training vectors, because position i
            // becomes feature index i + 1 in both components.
            pManager.AddNumberParameter("Input", "I", "Input Vector, as a list of numbers", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Output", "O", "Output Value of SVM function", GH_ParamAccess.item);
        }

        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            GH_SVM svm = new GH_SVM();
            DA.GetData(0, ref svm);

            libSVM.Model model = svm.Value;

            List<double> inputVec = new List<double>();
            DA.GetDataList(1, inputVec);

            double output = 0.0;

            // Dense vector: every input number becomes a node, zeros included. For example, input
            // [0.5, 2] gives the nodes (1, 0.5) and (2, 2).
            Node[] nodes = new Node[inputVec.Count];

            for (int i = 0; i < inputVec.Count; i++)
            {
                nodes[i] = new Node();
                // libSVM feature indices start at 1, matching the j + 1 numbering used by
                // TrainSVM.
                nodes[i].Index = i + 1;
                nodes[i].Value = inputVec[i];
            }

            output = Prediction.Predict(model, nodes);

            DA.SetData(0, output);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Octopus.Properties.Resources._160107__35;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{A8B94ACB-14B9-4366-80D7-23D558C3B47F}"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }
    }


    /// <summary>
    /// Builds a libSVM Problem from Grasshopper data, can estimate C and Gamma by grid search,
    /// trains the model and outputs it together with the C and Gamma actually used.
    /// </summary>
    public class TrainSVM : GH_Component
    {

        /// <summary>
        /// Initializes a new instance of the TrainSVM class.
        /// </summary>
        public TrainSVM()
            : base("SVM Learning (oSL)", "SVMLearn (octSupervLearn)", "Train SVM and optionally estimate parameters using grid search and cross validation", "Octopus", "Supervised Learning")
        {
            // The canvas message mirrors dialogWindowSpawningOn and is updated wherever the flag
            // changes.
            this.Message = "Dialogue Window Off";
        }

        /// <summary>
        /// Created anew on each solve and passed both to the stop dialog and to
        /// ParameterSelection.Grid, so the dialog and the search share one State; it also carries
        /// the time limit.
        /// </summary>
        public State stateObj;
        /// <summary>
        /// Saved with the document under the key dialogWindowSpawningOn and toggled from the
        /// context menu.
        /// </summary>
        public bool dialogWindowSpawningOn;
        private Thread newWindowThread;
        /// <summary>
        /// Created on the dialog thread and closed from the solve thread; both accesses happen
        /// under locker.
        /// </summary>
        private StopDialog interfaceWindow_par;

        /// <summary>
        /// Orders the dialog's creation on its thread against the attempt to close it at the end of
        /// SolveInstance.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// If reading the flag throws, the exception is discarded, the flag and message stay as
        /// they were, and base.Read still runs.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            try
            {
                this.dialogWindowSpawningOn = reader.GetBoolean("dialogWindowSpawningOn");
                if (dialogWindowSpawningOn)
                {
                    this.Message = "Dialogue Window On";
                }
                else
                    this.Message = "Dialogue Window Off";
            }
            catch
            {
            }

            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The key must match the one Read looks up, or the flag is not restored on load.
            writer.SetBoolean("dialogWindowSpawningOn", dialogWindowSpawningOn);
            return base.Write(writer);
        }


        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            // The item is drawn checked when dialogWindowSpawningOn is true, and clicking it calls
            // dialogueSwitch.
            GH_DocumentObject.Menu_AppendItem(menu, "Open a dialogue window", new System.EventHandler(dialogueSwitch), true, dialogWindowSpawningOn);

            this.Message = "Dialogue Window Off";
            base.AppendAdditionalComponentMenuItems(menu);
        }


        /// <summary>
        /// Flips the flag, updates the message to match, and asks for a redraw so the new message
        /// shows at once.
        /// </summary>
        private void dialogueSwitch(object sender, EventArgs e)
        {
            dialogWindowSpawningOn = !dialogWindowSpawningOn;

            if (dialogWindowSpawningOn)
            {
                this.Message = "Dialogue Window On";
            }
            else
                this.Message = "Dialogue Window Off";

            base.OnDisplayExpired(true);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Tree access: each branch is one training sample, and branches may hold different
            // counts of numbers.
            pManager.AddNumberParameter("Input", "Input", "Training Sample Vectors, as list of list of numbers", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Output", "Output", "Training Objective Values", GH_ParamAccess.list);
            // Default C is 2^15 = 32768.
            pManager.AddNumberParameter("C", "C", "C Parameter, can be estimated by setting PE input", GH_ParamAccess.item, Math.Pow(2, 15));
            pManager.AddNumberParameter("G", "G", "Gamma Parameter, can be estimated by setting PE input", GH_ParamAccess.item, 8);
            pManager.AddIntegerParameter("Type", "Type", "Type of SVM: 0=EPSILON-Regression 1=NU-Regression", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("ParamEstimate", "ParEst", "Perform Parameter Estimation using Grid Search, Cross Validation and Parallel Computation - ATTENTION CAN TAKE A LOT OF TIME", GH_ParamAccess.item, false);
            // Not marked optional but has a default, so an unconnected input yields 1000 ms.
            pManager.AddNumberParameter("TimeLim", "TimeLim", "Approximate Time Limit for Parameter Estimation in milliseconds, 0 for no limit", GH_ParamAccess.item, 1000.0);

            // Marks C, G, Type and ParamEstimate optional; the defaults given at registration
            // apply when they are unconnected.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_SVM(), "SVM", "SVM", "Trained Support Vector Machine", GH_ParamAccess.item);
            pManager.AddNumberParameter("C", "C", "Used C Parameter", GH_ParamAccess.item);
            pManager.AddNumberParameter("G", "G", "Used G Parameter", GH_ParamAccess.item);
        }




        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            libSVM.Problem problem = new Problem();

            List<double> obj = new List<double>(); //objective values - training samples
            // Stops before any training when the target list cannot be read.
            if (!DA.GetDataList(1, obj))
                return;

            GH_Structure<GH_Number> inVectors = new GH_Structure<GH_Number>(); //input for training
            if (!DA.GetDataTree(0, out inVectors))
                return;

            //parameters

            double C = 2.0;
            // These initial values are overwritten by the GetData calls below, since every one of
            // those inputs has a registered default.
            double G = 1.0;
            int Type = 3;
            bool parameterEstimate = false;
            double timeLim = 0.0;
            // Passed unchanged as the fifth argument of ParameterSelection.Grid.
            bool PE = true;

            DA.GetData(2, ref C);
            DA.GetData(3, ref G);
            DA.GetData(4, ref Type);
            DA.GetData(5, ref parameterEstimate);
            DA.GetData(6, ref timeLim);

            // Extra samples on the longer side are dropped. With 10 targets and 8 branches, 8
            // samples are used and targets 8 and 9 are ignored.
            int numberOfTrainingSamples = Math.Min(obj.Count, inVectors.Branches.Count);

            List<double> obj_corr = new List<double>(); //correct objective values - in case input and output tree contains different amounts of samples
            List<Node[]> iv_corr = new List<Node[]>();
            int maxIndex = 0;

            if (obj.Count != inVectors.Branches.Count)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Different number of obj and training vectors supplied, will take the least");

            for (int i = 0; i < numberOfTrainingSamples; i++)
            {
                obj_corr.Add(obj[i]);

                // Each sample becomes a dense node array with indices 1 to its branch length.
                int IndexNum = inVectors.Branches[i].Count;
                Node[] iv = new Node[IndexNum];

                for (int j = 0; j < IndexNum; j++)
                {
                    iv[j] = new Node();
                    iv[j].Index = j + 1;

                    iv[j].Value = inVectors.Branches[i].ElementAt(j).Value;
                }
                // The last node's index equals the branch length, so maxIndex ends as the longest
                // branch. Lengths 3, 5 and 4 give 5; empty branches are skipped.
                if (IndexNum > 0)
                    maxIndex = Math.Max(maxIndex, iv[IndexNum - 1].Index);

                iv_corr.Add(iv);
            }

            // Replaces the empty Problem created at the top of the method with one built from the
            // trimmed targets and vectors.
            problem = new Problem(numberOfTrainingSamples, obj_corr.ToArray(), iv_corr.ToArray(), maxIndex); //libSVM Problem Object

            Parameter parameter = new Parameter();

            // Type is clamped to 0 or 1 and shifted by 3, selecting EPSILON regression or NU
            // regression in libSVM's SvmType order. For example, Type -2 gives 3, and Type 1 or 7
            // gives 4.
            parameter.SvmType = (SvmType)(3 + Math.Max(0, Math.Min(1, Type)));
            parameter.C = C;
            parameter.Gamma = G;
            parameter.KernelType = KernelType.RBF;

            double optC = 0.0;
            double optG = 0.0;

            stateObj = new State();
            // The cast truncates fractional milliseconds, so 1500.9 becomes 1500.
            stateObj.runtimeLimitInMs = (long)timeLim;

            // The dialog is started before the grid search so that it can be shown while the
            // search runs.
            if (this.dialogWindowSpawningOn)
                parallelInterfaceWindow();

            if (parameterEstimate)
            {
                // The estimated C and Gamma replace the input values, and these are the ones
                // reported on outputs 1 and 2.
                ParameterSelection.Grid(problem, parameter, "params.txt", out optC, out optG, PE, stateObj);
                parameter.C = optC;
                parameter.Gamma = optG;
            }

            Model model;
            model = Training.Train(problem, parameter);

            // Only an error message is added here; the code below still runs and wraps the null
            // model in the output.
            if (model == null)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Training failed, see Rhino Command Line for details");

            try
            {
                // Taking the lock means the close is not issued while the dialog thread is still
                // constructing the window.
                lock (this.locker)
                {
                    if (stateObj.running)
                    {
                        // BeginInvoke queues Close on the dialog's own thread instead of calling
                        // it from the solve thread.
                        interfaceWindow_par.BeginInvoke(new Action(() =>
                        {
                            interfaceWindow_par.Close();
                        }));
                    }
                }
            }
            catch (Exception) { }


            // C and G outputs report the parameter values training used, whether these came from
            // the inputs or from the grid search.
            DA.SetData(0, new GH_SVM(model));
            DA.SetData(1, new GH_Number(parameter.C));
            DA.SetData(2, new GH_Number(parameter.Gamma));

        }

        /// <summary>
        /// Opens the stop dialog on its own background thread so the solve thread can continue into
        /// training. IsBackground keeps the thread from holding the process open.
        /// </summary>
        private void parallelInterfaceWindow()
        {
            try
            {
                newWindowThread = new Thread(this.ThreadStartingPoint);
                newWindowThread.SetApartmentState(ApartmentState.MTA);
                newWindowThread.IsBackground = true;
                newWindowThread.Start();
            }
            catch (Exception exp)
            {
                Rhino.RhinoApp.WriteLine("Error: " + exp.Message + "   " + exp.InnerException);
            }
        }

        /// <summary>
        /// Creates and shows the dialog under the lock, then Dispatcher.Run keeps processing this
        /// thread's messages until the dispatcher shuts down; exceptions from that loop are
        /// discarded.
        /// </summary>
        private void ThreadStartingPoint()
        {
            lock (locker)
            {
                interfaceWindow_par = new StopDialog(stateObj);
                interfaceWindow_par.Show();
            }

            try
            {
                Dispatcher.Run();
            }
            catch { }
        }



        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Octopus.Properties.Resources._160107__36;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{6C61725E-238F-4AD3-9E0D-55C3C7871EC2}"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }
    }




    /// <summary>
    /// Grasshopper wrapper that carries a trained libSVM Model between components and saves it in
    /// documents.
    /// </summary>
    public class GH_SVM : GH_Goo<libSVM.Model>
    {

        /// <summary>
        /// Reports valid whether or not a model is set.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Contains a trained Support Vector Machine (SVM)";
            }
        }

        public override string TypeName
        {
            get
            {
                return "SVM";
            }
        }

        /// <summary>
        /// No conversion from other data into an SVM is offered.
        /// </summary>
        public override bool CastFrom(object source)
        {
            return false;
        }

        public override IGH_Goo Duplicate()
        {
            // The new wrapper receives other.Value; the Model itself is not cloned here.
            return new GH_SVM(this);
        }

        public override IGH_GooProxy EmitProxy()
        {
            return new GH_SVMProxy(this);
        }

        public GH_SVM()
        {

        }

        public GH_SVM(GH_SVM other)
            : base(other.Value)
        {
        }

        public GH_SVM(libSVM.Model gr)
            : base(gr)
        {
        }

        public class GH_SVMProxy : GH_GooProxy<GH_SVM>
        {

            public GH_SVMProxy(GH_SVM Value) : base(Value)
            {
            }
        }

        /// <summary>
        /// Limits which types BinaryFormatter may create when a stored model is read back.
        /// </summary>
        private sealed class ModelBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                System.Reflection.Assembly own = typeof(Model).Assembly;
                Type type;
                // Types named for the assembly that holds Model are looked up directly in it; any
                // other assembly is resolved through an assembly-qualified type name.
                if (new System.Reflection.AssemblyName(assemblyName).Name == own.GetName().Name)
                    type = own.GetType(typeName, false);
                else
                    type = Type.GetType(typeName + ", " + assemblyName, false);

                // An unknown or disallowed type aborts deserialization with a
                // SerializationException, which Read then catches.
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type, and generics only when their definition is
            /// in System.Collections.Generic and all type arguments pass. Primitives, string and
            /// decimal pass, and so do types from Model's assembly in the Octopus.libSVM namespace.
            /// For example, List&lt;Node&gt; passes if Node is such a type, while
            /// Dictionary&lt;string, object&gt; fails on object.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                {
                    if (type.GetGenericTypeDefinition().Namespace != "System.Collections.Generic")
                        return false;
                    return type.GetGenericArguments().All(IsAllowed);
                }
                if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
                    return true;
                return type.Assembly == typeof(Model).Assembly && type.Namespace == "Octopus.libSVM";
            }
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            string b64 = "";

            // The Base64 text written by Write is decoded back into the bytes that BinaryFormatter
            // produced.
            if (reader.TryGetString("GH_SVM_binary", ref b64))
            {
                //Load from binary

                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new ModelBinder();
                MemoryStream ms = new MemoryStream(Convert.FromBase64String(b64));
                try
                {
                    // If deserialization throws, the exception is discarded and Value keeps its
                    // previous content.
                    this.Value = (Model)bf.Deserialize(ms);
                }
                catch (Exception)
                {
                }
            }
            else if (reader.TryGetString("GH_SVM_binary", ref b64))
            {
                DataContractSerializer s = new DataContractSerializer(typeof(Model));
                MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(b64));
                this.Value = (Model)s.ReadObject(stream);
            }

            // Base class state is read after the model, whether or not the model loaded.
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The model is stored in the binary form that Read decodes under the key
            // GH_SVM_binary.
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();

            try
            {
                bf.Serialize(ms, this.Value);
            }
            catch (Exception)
            {
            }

            // convert into Base64 so that the binary data
            // can be stored in a textfield
            String b64 = Convert.ToBase64String(ms.ToArray());
            // save as text
            writer.SetString("GH_SVM_binary", b64);

            // Base class state is written after the model string.
            return base.Write(writer);
        }

        public override string ToString()
        {
            return "Trained Support Vector Machine (SVM)";
        }
    }

    /// <summary>
    /// Persistent parameter type for SVM wires and data.
    /// </summary>
    public class Param_GH_SVM : GH_PersistentParam<GH_SVM>
    {
        public override Guid ComponentGuid
        {
            get { return new Guid("{93EC9273-29E3-4099-9A5B-F916A2996DC4}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources._160107__39;
            }
        }

        public Param_GH_SVM()
            : base(new GH_InstanceDescription("SVM (oSL)", "SVM (octSupervLearn)", "Support Vector Machine (octopus Supervised Learning)", "Octopus", "Supervised Learning"))
        {
        }

        protected override string HtmlHelp_Source()
        {
            GH_HtmlFormatter format = new GH_HtmlFormatter(this);
            format.Title = "SVM (Support Vector Machine)";
            format.Description = "Contains a trained SVM";
            format.AddRemark(String.Empty, GH_HtmlFormatterPalette.Default, GH_HtmlFormatterPalette.Pink);
            format.ContactURI = "developer@mail.example";

            return format.HtmlFormat();
        }

        /// <summary>
        /// Grasshopper asks for a new empty item through this method; the wrapper starts without a
        /// model.
        /// </summary>
        protected override GH_SVM InstantiateT()
        {
            return new GH_SVM();
        }

        protected override GH_SVM PreferredCast(object data)
        {
            // Returning null means no preferred conversion from incoming data to an SVM.
            return null;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_SVM> values)
        {
            // Reports success without changing the list, so no values are prompted for.
            return GH_GetterResult.success;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_SVM value)
        {
            // Reports success without assigning a value.
            return GH_GetterResult.success;
        }


    }
}
