/*
 * Runs the connected Grasshopper network once per Octopus solution and writes the resulting
 * objectives back into that solution. The behavior from CreateBehavior reads the solutions, a
 * re-evaluate flag and optional extra data, and converts the solutions. For each solution that
 * needs evaluating, it fills a query from the "IO" evaluation unit with the parameter values and
 * extra data, executes it, and reads the objectives and phenotype back. Each solution's elapsed
 * time is collected, and the times and updated solutions go to the two outputs. The propagate and
 * receiver names must match those the "IO" unit lists.
 */
using Galapagos;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Octopus.Explicit;
using Octopus.Properties;
using SharpNeat.Genomes.Neat;
using SharpNeat.Phenomes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

using Octopus.ghSharpNeatLib.Iterator;

namespace iterator
{
    public class OctopusE_EvaluatorComponent : IteratorComponent
    {

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public OctopusE_EvaluatorComponent()
          : base("Octopus Evaluator", "Octopus Eval",
              "Octopus Evaluator",
              "Octopus", "Loop")
        {
        }

        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override System.Guid ComponentGuid
        {
            // Grasshopper identifies the component by this value, so it must stay fixed for saved
            // definitions to find the component again.
            get { return new Guid("{C9F59965-296B-4D6F-A5D3-14EDC05894CC}"); }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The behavior reads inputs by index: 0 with GetDataList, 1 with GetData and 2 with
            // GetDataTree. Reordering or inserting inputs means changing those indices.
            pManager.AddParameter(new Param_OctoSolution(), "Solutions", "OS", "the solution object(s)", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Re-Evaluate", "R", "Should solutions, which already contain objective values, be re-evaluated?", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("OData", "OD", "Optional data which will be fed into the network for every calculation. Made to bypass the unneccessary calculatino of upstream dependencies", GH_ParamAccess.tree);
            // Solutions and OData may be left unconnected, and Re-Evaluate falls back to false.
            pManager[0].Optional = true;
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // SetDataList writes the timer list to output 0 and the solutions to output 1,
            // following this order.
            pManager.Register_IntegerParam("Timer", "T", "Execution time per solution (in ms)");
            pManager.RegisterParam(new Param_OctoSolution(), "Solutions", "OS", "the solution objects");
        }

        public override void RegisterPropagates(ExternalParameterManager propManager)
        {
            // "P" and "OD" are the names the "IO" unit lists as its propagates.
            propManager.RegisterParameter("P", "Par", "Par", "Parameter Propagation", false);
            propManager.RegisterParameter("OD", "OD", "OD", "Propagation of other Data", false);
        }
        public override void RegisterRecievers(ExternalParameterManager propManager)
        {
            // "O" and "P" are the unit's receivers. Only the phenotype receiver is flagged true,
            // matching its optional description.
            propManager.RegisterParameter("O", "Obj", "Obj", "Objectives Receiver", false);
            propManager.RegisterParameter("P", "Phe", "Phe", "Phenotype Receiver [optional]", true);
        }
        public override void RegisterControllers(ControllerManager contrManager)
        {

        }
        public override void RegisterEvaluationUnits(EvaluationUnitManager eval)
        {
            // The query slots follow these arrays in order: parameters go to input 0 and other
            // data to input 1, while objectives come from output 0 and phenotype from output 1.
            eval.RegisterUnit("IO", "Loop evaluation unit",
                                       new string[] { "P", "OD" },
                                       new string[] { "O", "P" },
                                       new string[] { },
                                       true);

        }
        protected override Bitmap Icon
        {
            get { return Resources.OctopusIterator; }
        }

        public override Action<IGH_DataAccess> CreateBehavior()
        {
            return delegate (IGH_DataAccess DA)
            {
                //Get parameters
                List<GH_OctoSolution> GH_Solutions = new List<GH_OctoSolution>();
                Boolean Re_Eval = false;

                //Check if we have solutions in here?
                if (!DA.GetDataList(0, GH_Solutions))
                {
                    // With nothing on the optional Solutions input, the behavior returns and no
                    // outputs are set.
                    return;
                }
                DA.GetData(1, ref Re_Eval);
                GH_Structure<IGH_Goo> OtherData = new GH_Structure<IGH_Goo>();
                // The same OtherData tree is passed unchanged into every solution's query.
                DA.GetDataTree(2, out OtherData);

                //Convert GH OctoSolution objects back to C# OctoSolution objects
                Helper HLP = new Helper();
                List<OctoSolution> OctoSolutions = HLP.convertFromGH_List(GH_Solutions, true);
                // A null result from the conversion stops the run with an error.
                if (OctoSolutions == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Octopus solutions could not be converted");
                    return;
                }

                // An empty list skips evaluation, and no outputs are set.
                if (OctoSolutions.Count > 0)
                {

                    EvaluationUnit mainEval = GetEvalUnit("IO");
                    if (mainEval == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loop's main evaluation unit is invalid");
                        return;
                    }
                    // A unit that is not Ready gets only a warning and no run. A unit with error
                    // messages gets an error message and no run.
                    if (mainEval.State != EvaluationUnit.UnitState.Ready)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Loop's evaluation unit is not ready to execute");
                        return;
                    }
                    if (mainEval.State != EvaluationUnit.UnitState.Ready || mainEval.Messages.ContainsError)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loop's main evaluation contains errors an cannot be executed");
                        return;
                    }
                    // One query serves all solutions, and both of its input slots are overwritten
                    // before each Execute.
                    Query evalQuery = mainEval.fabricateQuery();

                    //Calculate objectives of every solution in this loop
                    Stopwatch watch = new Stopwatch();
                    List<double> TimerData = new List<double>();
                    for (int i = 0; i < OctoSolutions.Count; i++)
                    {
                        //Start timer
                        watch.Reset();
                        // Resetting the watch for each solution makes each timer entry that
                        // solution's own time. Solutions skipped by the test below record only the
                        // time of the test.
                        watch.Start();

                        // Evaluates solutions that have no objectives yet, and also those that
                        // already have objectives when Re-Evaluate is true. For example, with
                        // Re_Eval false, a solution holding two objectives is passed through
                        // unchanged.
                        if ((OctoSolutions[i].Objectives.Count > 0 & Re_Eval) || OctoSolutions[i].Objectives.Count == 0)
                        {
                            //Construct a parameter set (double list) for this loop from solution object i
                            List<GH_Number> Parameters = new List<GH_Number>();
                            for (int k = 0; k < OctoSolutions[i].Parameters.Count; k++)
                            {
                                // Parameter values go into the query in the order the solution
                                // stores them.
                                double Variable = OctoSolutions[i].Parameters[k].value;
                                Parameters.Add(new GH_Number(Variable));
                            }

                            //Insert data into query
                            evalQuery.setDataList(0, Parameters);
                            evalQuery.setDataTree(1, OtherData);

                            //Evaluate evaluatino unint of the current network
                            Execute(evalQuery);

                            //Get result
                            GH_Structure<IGH_Goo> objectives;
                            // On a failed read, the solution keeps its previous objectives,
                            // because the Clear below is never reached, and the loop moves on to
                            // the next solution.
                            if (!evalQuery.getDataTree(0, out objectives))
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Receiving objectives of solution number " + i + " failed");
                                continue;
                            }

                            //Add objectives to solution i
                            OctoSolutions[i].Objectives.Clear();
                            // The new objectives replace the old ones in the order the tree
                            // enumerates its items.
                            foreach (IGH_Goo goo in objectives)
                            {
                                GH_Number val = new GH_Number();
                                try
                                {
                                    // A GH_Number is used as is, a GH_Integer is widened, and any
                                    // other type must cast through CastTo. A null or failed cast
                                    // throws into the catch below.
                                    if (goo is GH_Number)
                                    {
                                        val = goo as GH_Number;
                                    }
                                    else if (goo is GH_Integer)
                                    {
                                        val = new GH_Number((goo as GH_Integer).Value);
                                    }
                                    else
                                    {
                                        // A warning is raised whenever the cast in this branch
                                        // works.
                                        if (!goo.CastTo<GH_Number>(out val) || val == null) throw new InvalidCastException();
                                        // Each successful conversion through CastTo adds a warning
                                        // naming the solution.
                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Type conversion of collected objective-objects to a number was performed in solution number " + i + ". Please check for correctness!");
                                    }
                                }
                                catch
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Type conversion of collected objective-objects to a number failed in solution number " + i);
                                    // return leaves the whole behavior, so no outputs are set in
                                    // this run, even for solutions already updated.
                                    return;
                                }
                                OctoSolutions[i].Objectives.Add(new Objective(val.Value));
                            }

                            //Get/overwrite phenotype data
                            GH_Structure<IGH_Goo> phenotype;
                            // The phenotype is replaced only when the receiver returns a non-empty
                            // tree; otherwise the solution keeps its previous phenotype.
                            if (evalQuery.getDataTree(1, out phenotype))
                            {
                                if (phenotype.DataCount != 0)
                                {
                                    OctoSolutions[i].Phenotype.Clear();
                                    foreach (IGH_Goo goo in phenotype)
                                    {
                                        OctoSolutions[i].Phenotype.Add(goo);
                                    }
                                }
                            }
                        }

                        //Record elapsed time
                        TimerData.Add(watch.ElapsedMilliseconds);

                    }

                    //End timer
                    watch.Stop();

                    //Convert C# OctoSolution objects back to GH OctoSolution objects
                    List<GH_OctoSolution> OutputData = HLP.convertToGH_List(OctoSolutions);

                    //Assign output data
                    DA.SetDataList(0, TimerData);
                    // Output 1 receives every solution, both evaluated and skipped, converted back
                    // to the Grasshopper wrapper type.
                    DA.SetDataList(1, OutputData);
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
