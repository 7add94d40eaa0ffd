/*
 * Defines a hidden Grasshopper component that runs a connected definition once for each branch of
 * its input tree. It registers two propagated inputs (D, OD), one receiver (R), and a single
 * evaluation unit "IO" that links them. CreateBehavior returns the solve delegate. The delegate
 * checks the unit, builds one query, and for each non-empty branch injects that branch as tree 0
 * and the optional data as tree 1, executes the query and reads back the result tree. Results are
 * gathered under each input branch's path, and the elapsed milliseconds per branch are output
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;

using Grasshopper.GUI;    //gradient colors
using Grasshopper.GUI.Canvas;    //gradient colors


using System.Drawing;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Special;
using System.Xml.Serialization;


using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas.Interaction;

using Octopus;   //for the geometry goo




using Octopus.ghSharpNeatLib.Iterator;

namespace iterator
{
    public class OctopusE_EvaluatorComponent_General : IteratorComponent
    {
        public OctopusE_EvaluatorComponent_General()
          : base("Octopus Generic Evaluator", "Octopus Generic Eval",
              "Octopus Generic Evaluator",
              "Octopus", "Loop")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{fd1ff5fb-c4ee-4e3b-b208-143d7b833ddc}"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Tree access delivers the whole structure at once, so the delegate can split it into
            // branches itself.
            pManager.AddGenericParameter("Data To Evaluate", "D", "Tree of data to evaluate, where each list is populated to the connected definition separately", GH_ParamAccess.tree);
            pManager.AddGenericParameter("OData", "OD", "Optional data which will be fed into the network for every calculation. Made to bypass the unneccessary calculatino of upstream dependencies", GH_ParamAccess.tree);
            // The delegate does not check whether reading this input succeeds, so execution
            // proceeds when it is left unconnected.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_IntegerParam("Timer", "T", "Execution time per solution (in ms)");
            pManager.Register_GenericParam("Results", "R", "Results of evaluation");
        }

        public override void RegisterPropagates(ExternalParameterManager propManager)
        {
            // The short names "D", "OD" and "R" are the same strings the "IO" unit lists as its
            // inputs and outputs.
            propManager.RegisterParameter("D", "Data", "Data", "Data Propagation", false);
            propManager.RegisterParameter("OD", "OD", "OD", "Propagation of other Data", false);
        }

        public override void RegisterRecievers(ExternalParameterManager propManager)
        {
            propManager.RegisterParameter("R", "Res", "Res", "Results Receiver", false);
        }

        public override void RegisterControllers(ControllerManager contrManager)
        {
            
        }

        public override void RegisterEvaluationUnits(EvaluationUnitManager eval)
        {
            eval.RegisterUnit("IO", "Loop evaluation unit", new string[] { "D", "OD" }, new string[] { "R" }, new string[0], true);
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden exposure keeps the component off the toolbar panels.
                return GH_Exposure.hidden;
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return Octopus.Properties.Resources.OctopusIterator;
            }
        }

        public override Action<IGH_DataAccess> CreateBehavior()
        {
            return delegate(IGH_DataAccess DA)
            {
                GH_Structure<IGH_Goo> DataTree = new GH_Structure<IGH_Goo>();
                GH_Structure<IGH_Goo> ResultsTree = new GH_Structure<IGH_Goo>();

                // Get items from trees
     

                if (!DA.GetDataTree(0, out DataTree)) return;
                GH_Structure<IGH_Goo> ODataTree = new GH_Structure<IGH_Goo>();
                DA.GetDataTree(1, out ODataTree);
                
              
                // An empty input tree produces no output at all, not even the timer list.
                if (DataTree.DataCount > 0)
                {
                    // get the evaluation unit (we may need the evaluation context here at some point)
                    EvaluationUnit eu = GetEvalUnit("IO");

                    // some checks
                    if (eu == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loop's main evaluation unit is invalid");
                        return;
                    }

                    // Checking for a ready state first returns a warning rather than an error,
                    // so the combined check below only catches the error messages.
                    if (eu.State != EvaluationUnit.UnitState.Ready)
                    {
                        // A unit that is not ready gives a warning and stops this solve.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Loop's evaluation unit is not ready to execute");
                        return;
                    }

                    // check the state flag first then the message content
                    if (eu.State != EvaluationUnit.UnitState.Ready || eu.Messages.ContainsError)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loop's main evaluation contains errors an cannot be executed");
                        return;
                    }

                    // fabricate the new query 
                    Query query = eu.fabricateQuery();

                    // save the timers

                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    // Milliseconds per branch, in branch order; each is converted from the
                    // stopwatch's long value.
                    List<double> timers = new List<double>();

                    // evaluate the system for each element of the input tree
                    for (int i = 0; i < DataTree.Branches.Count; i++)
                    {
                        // Reset before Start so each entry measures only its own branch.
                        sw.Reset();
                        sw.Start();

                        List<IGH_Goo> DataList = DataTree.Branches[i];

                        // Empty branches skip execution but still record their near-zero time.
                        if (DataList.Count > 0)
                        {
                            

                            // inject the data into the query
                            GH_Structure<IGH_Goo> DataStructure = new GH_Structure<IGH_Goo>();
                            DataStructure.AppendRange(DataList);
                            // The same query object is reused, so each branch overwrites slot 0
                            // while slot 1 gets the same optional data every time.
                            query.setDataTree(0, DataStructure);
                            query.setDataTree(1, ODataTree);
                     
                            // execute the query 
                            Execute(query);
                       
                            // recieve the output
                            GH_Structure<IGH_Goo> ResultsStructure = new GH_Structure<IGH_Goo>();
                            

                            // On failure the error names the branch index and continue skips
                            // timers.Add, so a failed branch leaves no timer entry.
                            if (!query.getDataTree(0, out ResultsStructure))
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Receiving results of solution number " + i + " failed");
                                continue;
                            }

                            GH_Path path = DataTree.get_Path(i);

                            // Results go under the input branch's path, e.g. input branch {0;2}
                            // yields output at {0;2}, keeping inputs and results matched.
                            ResultsTree.AppendRange(ResultsStructure, path);

                        }

                        timers.Add(sw.ElapsedMilliseconds);

                    }

                    sw.Stop();

                    // I stuck this at the very end, as I changed in the data protocol.
                    DA.SetDataList(0, timers);
                    // Output 0 gets the timer list and output 1 the gathered results, in the order
                    // RegisterOutputParams declares them.
                    DA.SetDataTree(1, ResultsTree);
                }
            };
        }

        public override GH_Solve SetupSolver()
        {
            return new GH_Solve();
        }

        public override void Execute()
        { 

        }
     }
}
