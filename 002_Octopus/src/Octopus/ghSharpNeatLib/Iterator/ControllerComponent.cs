/*
 * A hidden Grasshopper component that registers one propagate parameter, two receivers, one
 * controller pool and one evaluation unit ("Samples") linking them. Its behavior delegate reads a
 * repetition count and builds one Query from the unit. Each repetition feeds the controller pool's
 * current values into the query, runs it and collects the numbers from the first receiver.
 * Afterwards it pushes fixed data into the first registered controller, expires that controller's
 * targets and outputs the gathered numbers. Receivers are read by index and the controller slot is
 * set by index, so both depend on the order given in RegisterEvaluationUnits.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Octopus.ghSharpNeatLib.Iterator;
using System.Windows.Forms;
using Rhino.DocObjects;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Rhino.Display;
using System.Windows.Forms.Integration;
using System.Windows.Controls;
using Microsoft.Win32;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Attributes.Defaults;
using System.Collections.Concurrent;

using Encog.Neural.Networks;
using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class ControllerComponent : IteratorComponent
    {
        public ControllerComponent()
            : base("ControllerComponent", "CntrlComponent", "Controller test component", "Awesome", "Test")
        {
        }

        public override GH_Exposure Exposure {
            get { return GH_Exposure.hidden; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{6B159CFA-7C4B-463E-AA33-5A351B3B52D5}"); }
        }

        /// <summary>
        /// The returned delegate is the component's solve step. It reads input 0 ("Reps"), works on
        /// the "Samples" unit and the "Ctrl1" pool, and writes output 0.
        /// </summary>
        public override Action<IGH_DataAccess> CreateBehavior()
        {
            return delegate(IGH_DataAccess DA)
            {
                GH_Number reps = new GH_Number();
                DA.GetData(0, ref reps);

                EvaluationUnit unit = GetEvalUnit("Samples");

                // The cast throws InvalidCastException unless the document returns an
                // IterControllerPool for "Ctrl1". RegisterControllers installs that type under
                // this id.
                IterControllerPool ctrl = (IterControllerPool)Document.GetController("Ctrl1");
                List<decimal[]> term_vals = ctrl.GetValueData();

                // One query is reused for every repetition; each pass overwrites controller slot 0
                // before calling Execute.
                Query q = unit.fabricateQuery();

                List<GH_Number> results = new List<GH_Number>();
                // Reps is a double compared against an int counter. A value of 2.5 gives three
                // passes (i = 0, 1, 2), and 0 or a negative value gives none, so an empty list is
                // output.
                for (int i = 0; i < reps.Value; i++) {
                    // term_vals is not changed inside the loop, so every pass builds the same
                    // array.
                    double[] val = new double[term_vals.Count];
                    for ( int j = 0; j < term_vals.Count; j ++) {
                        decimal[] vls = term_vals[j];
                        // Only the first entry of each decimal array is used, so every array needs
                        // at least one element. For example, values {[0.5, 9], [2]} become val
                        // {0.5, 2.0}.
                        val[j] = (double)vls[0];
                    }
                    q.setControllerData(0, val);

                    Execute(q);

                    List<GH_Number> res = new List<GH_Number>();
                    // Receiver 0 ("Rec1") is read as numbers. On failure the delegate returns at
                    // once, so output 0 is not set and the controller update below is skipped.
                    if (!q.getDataList<GH_Number>(0, res)) {
                        RhinoApp.WriteLine("Failed query1");
                        return;
                    }

                    for (int z = 0; z < res.Count; z++) {
                        // Results from all passes are appended in pass order to one flat list.
                        results.Add(res[z]);
                    }

                    List<GH_Number> res2 = new List<GH_Number>();
                    q.getDataList<GH_Number>(1, res2);
                }


                double[] dat = new double[]{1,2,3};
                // This runs only after every pass succeeds. Controllers[0] receives {1, 2, 3}, and
                // ExpireSolution then expires each of its targets.
                Controllers[0].SetData(dat);
                Controllers[0].ExpireSolution(true);

                DA.SetDataList(0, results);
            };
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Reps", "R", "Number of repetitions.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

            pManager.Register_DoubleParam("closest point", "Cp", "sfsf");

        }

        public override void RegisterPropagates(ExternalParameterManager propManager) {
            propManager.RegisterParameter("Prop1", "Propagate1", "Prop1" , "Lalal" , false);

        }

        public override void RegisterRecievers(ExternalParameterManager propManager) {
            propManager.RegisterParameter("Rec1", "Receiver1", "Rec1" ,"Sample receiver parameter", false );
            propManager.RegisterParameter("Rec2", "Receiver2", "Rec2", "Sample receiver parameter", true);
        }

        public override void RegisterControllers(ControllerManager contrManager)
        {
            contrManager.RegisterController("Ctrl1", "Controller", "Ctrl", "A test controller", new IterControllerPool("Ctrl1"));
        }

        public override void RegisterEvaluationUnits(EvaluationUnitManager eval)
        {
            // Order sets indices: Prop1 is input 0, Rec1 and Rec2 are results 0 and 1, and Ctrl1
            // is controller 0, matching the indices used in the behavior above.
            eval.RegisterUnit("Samples", "Generate samples for calculation.", new string[] { "Prop1" }, new string[] { "Rec1", "Rec2" }, new string[] { "Ctrl1" }, true);
        }

        public override GH_Solve SetupSolver() {
            return new GH_Solve();
        }

        public override void Execute() {

        }

    }
}
