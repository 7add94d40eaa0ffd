/*
 * A Grasshopper component that repeats an iterator evaluation unit a chosen number of times,
 * feeding each round's results back in as the next round's inputs. Inputs 0 to 2 are fixed (repeat
 * count, trigger, history switch); every further input is a data tree paired with an output and
 * with a propagate and receiver in the "IO" unit, all added together by CreateParameter and
 * removed together by DestroyParameter. The delegate from CreateBehavior keeps every round's trees
 * in loopData and times each round. It either rebuilds from the current inputs or, in incremental
 * mode, resumes after the rounds already stored. Output 0 lists round times in ms; outputs 1 and
 * up give the last round or the full history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Toolbar;
using Param = Grasshopper.Kernel.Parameters;

using Octopus.ghSharpNeatLib.Iterator;

namespace Octopus.Loop
{
    public class LoopCompoent : IteratorComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Inputs 0, 1 and 2 are fixed; input k from 3 on maps to output k-2, propagate and
        /// receiver slot k-2, and loopData column k-3.
        /// </summary>
        const int NUM_STATIC_INPUT_PARAMS = 3;
        const string UNIT_NAME1 = "IO";
        const int NUM_STATIC_OUTPUT_PARAMS = 1;
        const int PROPAGATE_OFFSET = 1;
        const int RECEIVER_OFFSET = 1;
        /// <summary>
        /// When true, outputs are rewritten and the UI pumped after every round instead of once at
        /// the end; it starts false and outputSwitch flips it.
        /// </summary>
        bool constantOutput;
        /// <summary>
        /// When false, every solve with a positive count rebuilds the history from the current
        /// inputs; the context menu toggles it.
        /// </summary>
        bool solveIncremental;
        /// <summary>
        /// Round count from the last solve; zero or negative makes the next incremental run
        /// restart.
        /// </summary>
        int lastNoOfIterations;

        //last results
        List<List<GH_Structure<IGH_Goo>>> loopData;
        /// <summary>
        /// loopData[k] holds the trees fed into round k: entry 0 is the raw data inputs and each
        /// finished round appends one entry. lastTriggerData is the previous trigger tree, compared
        /// with the new one by isTreeDifferent.
        /// </summary>
        GH_Structure<IGH_Goo> lastTriggerData;
        /// <summary>
        /// One elapsed time per finished round, so loopTimes[k] belongs to the round that produced
        /// loopData[k+1].
        /// </summary>
        List<int> loopTimes;

        public LoopCompoent()
            : base("Octopus Loop", "Octopus Loop", "Octopus Loop", "Octopus", "Loop")
        {
            lastNoOfIterations = 0;
            loopData = new List<List<GH_Structure<IGH_Goo>>>();
            lastTriggerData = new GH_Structure<IGH_Goo>();
            loopTimes = new List<int>();
            solveIncremental = false;
        }


        //ID
        public override Guid ComponentGuid
        {
            get
            {
                // Fixed id by which Grasshopper recognises this component in saved definitions;
                // changing it stops existing files from finding it.
                return new Guid("{64d13548-e68a-4688-a491-a56fe99353bd}");
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.loop;
            }
        }
                
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // With the default of 0 repeats the solve passes the data inputs straight through.
            pManager.AddIntegerParameter("Repeat", "N", "Number of repeats; does only calculate increments from the last run. Use the trigger input to refresh everything.", GH_ParamAccess.item, 0);
            pManager.AddGenericParameter("Trigger", "T", "If you want trigger loop to restart; compares the data to the last trigger input, so do not feed in excessive amounts of data since the code-reflection needed takes some time.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("History Record", "R", "True if the history should be given out, false if just the result of the last iteration should be given. Toggling does not cause a recomputation.", GH_ParamAccess.item, false);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_IntegerParam("Timer", "T", "Execution time per iteration (in ms)");
        }

        //##################VARIABLE AMOUNT OF DATA REGISTRATION#################
        public override void RegisterPropagates(ExternalParameterManager propManager)
        {
            // C is propagate slot 0 and gets the round index through query.setData(0, iters)
            // before each round.
            propManager.RegisterParameter("C", new Param.Param_Integer(), "C", "C", "Loop counter (starting from 0 in first iteration)", false);
        }

        public override void RegisterRecievers(ExternalParameterManager propManager)
        {
            // E is receiver slot 0; the loop reads it with getDataItem(0) after each round.
            propManager.RegisterParameter("E", new Param.Param_Boolean(), "E", "E", "Set to true to exit the loop", true);
        }

        public override void RegisterControllers(ControllerManager contrManager)
        {
        }

        public override void RegisterEvaluationUnits(EvaluationUnitManager eval)
        {
            // The unit starts with C as its propagate and E as its receiver; the CreateParameter
            // call adds the first data pair at input 3 and output 1.
            eval.RegisterUnit(UNIT_NAME1, "Loop evaluation unit", new string[] { "C" }, new string[] { "E" }, new string[0], true);
            Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, NUM_STATIC_INPUT_PARAMS));
        }

        public override Action<IGH_DataAccess> CreateBehavior()
        {
            return (IGH_DataAccess DA) =>
            {

                //retrieve inputs
                int noOfIterations = 0;
                // Stays 0 when the input has no data, which selects the pass-through branch.
                DA.GetData(0, ref noOfIterations);

                //input data
                List<GH_Structure<IGH_Goo>> inputData = new List<GH_Structure<IGH_Goo>>();
                // Each data input is simplified and, when a single branch remains, flattened, then
                // copied into a new structure before it is kept.
                for (int i = NUM_STATIC_INPUT_PARAMS; i < Params.Input.Count; i++)
                {
                    GH_Structure<IGH_Goo> gh_structure = new GH_Structure<IGH_Goo>();
                    DA.GetDataTree<IGH_Goo>(i, out gh_structure);
                    gh_structure.Simplify(GH_SimplificationMode.CollapseLowest);
                    if (gh_structure.Branches.Count == 1)
                    {
                        gh_structure.Flatten(null);
                    }
                    inputData.Add(new GH_Structure<IGH_Goo>(gh_structure, false));
                }

                //reset trigger
                GH_Structure<IGH_Goo> input_trigger = new GH_Structure<IGH_Goo>();
                // The whole trigger tree is read so it can be compared item by item with the last
                // one.
                DA.GetDataTree<IGH_Goo>(1, out input_trigger);

                //show history
                bool history = false;
                DA.GetData(2, ref history);

                //#####################MAIN COMPONENT LOGIC START###########################
                List<GH_Structure<IGH_Goo>> partOfloopData = new List<GH_Structure<IGH_Goo>>();
                List<GH_Structure<IGH_Goo>> endData = new List<GH_Structure<IGH_Goo>>();                

                //run the evaluation
                if (noOfIterations > 0)
                {                    
                    // The three checks stop the solve before any round runs: no unit, a unit not
                    // ready, or a ready unit whose messages hold an error.
                    EvaluationUnit mainEUnit = GetEvalUnit(UNIT_NAME1);
                    if (mainEUnit == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loop's main evaluation unit is invalid");
                        return;
                    }
                    else if (mainEUnit.State != EvaluationUnit.UnitState.Ready)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Loop's evaluation unit is not ready to execute");
                        return;
                    }
                    else if (mainEUnit.State != EvaluationUnit.UnitState.Ready || mainEUnit.Messages.ContainsError)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loop's main evaluation contains errors an cannot be executed");
                        return;
                    }
                    else
                    {
                        if (solveIncremental)
                        {
                            // The history is reset, or the old count kept, when the count did not
                            // grow, there is no history or the trigger changed. When the count grew
                            // alone, the loop resumes from lastNoOfIterations over the existing loopData.
                            bool restart = lastNoOfIterations <= 0 || isTreeDifferent(input_trigger, lastTriggerData);
                            // Example: after a 5-round run (loopData has 6 entries), a request for
                            // 8 with the same trigger passes none of these tests, so rounds 5 to 7
                            // run on top; a request for 3 sets the count back to 5, the loop runs
                            // nothing and the stored result is output again.
                            if (lastNoOfIterations >= noOfIterations || restart || noOfIterations < loopData.Count)
                            {
                                if (restart)
                                {
                                    //restart for changes in the data intree
                                    loopData.Clear();
                                    // Entry 0 is reseeded with the current inputs and the history
                                    // restarts from round 0.
                                    loopData.Add(inputData);
                                    lastNoOfIterations = 0;
                                    loopTimes.Clear();
                                }
                                else
                                {
                                    //performance increment
                                    noOfIterations = lastNoOfIterations;
                                }
                            }
                        }
                        else
                        {
                            // Non-incremental mode starts over from the current inputs on every
                            // solve, whatever ran before.
                            loopData.Clear();
                            loopData.Add(inputData);
                            lastNoOfIterations = 0;
                            loopTimes.Clear();
                        }

                        if (mainEUnit.Messages.ContainsError)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error evaluation units");
                        }

                        //reuse main eval unit for all iterations
                        Query query = mainEUnit.fabricateQuery();
                        // One stopwatch is reset at the start of each round, so each time covers
                        // setting the query, executing it and copying its results.
                        System.Diagnostics.Stopwatch wtimer = new System.Diagnostics.Stopwatch();
                        // Rounds start from the count already stored, so a fresh start runs 0 to
                        // N-1 and an incremental run only the missing rounds.
                        for (int iters = lastNoOfIterations; iters < noOfIterations; iters++)
                        {
                            wtimer.Reset();
                            wtimer.Start();
                            partOfloopData.Clear();
                            query.setData(0, iters);
                            // Data slots in the query start at 1, slot 0 being the counter; with 5
                            // inputs, slots 1 and 2 take loopData[iters][0] and
                            // loopData[iters][1].
                            for (int inp = 1; inp < Params.Input.Count - NUM_STATIC_INPUT_PARAMS+1; inp++)
                            {
                                query.setDataTree(inp, loopData[iters][inp - 1]);
                            }

                            //execute
                            try
                            {
                                Execute(query);
                            }
                            catch (Exception e)
                            {
                                // Returning here skips the bookkeeping at the end, so
                                // lastNoOfIterations and lastTriggerData keep their earlier values
                                // while loopData keeps the rounds already added.
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error during execution in iteration " + iters + "    " + e.Message);
                                return;
                            }
                            for (int inp = 1; inp < Params.Input.Count - NUM_STATIC_INPUT_PARAMS+1; inp++)
                            {
                                GH_Structure<IGH_Goo> inputTree = new GH_Structure<IGH_Goo>();
                                // A receiver tree that cannot be read ends the solve without a
                                // message and without setting outputs.
                                if (!query.getDataTree<IGH_Goo>(inp, out inputTree))
                                {
                                    return; //ERROR
                                }
                                // Receiver trees get the same simplify-and-flatten step as the
                                // inputs, so every loopData entry has the same shape from round to
                                // round.
                                inputTree.Simplify(GH_SimplificationMode.CollapseLowest);
                                if (inputTree.Branches.Count == 1)
                                {
                                    inputTree.Flatten(null);
                                }
                                partOfloopData.Add(new GH_Structure<IGH_Goo>(inputTree, false));
                            }

                            //save data for next run
                            loopData.Add(new List<GH_Structure<IGH_Goo>>(partOfloopData));
                            loopTimes.Add((int) wtimer.ElapsedMilliseconds);
                            if (constantOutput)
                            {                                
                                // Outputs are cleared and set again after each round, so the
                                // canvas always shows the rounds finished so far.
                                endData.Clear();
                                for (int i = 0; i < Params.Output.Count; i++)
                                {
                                    Params.Output[i].ClearData();
                                }
                                buildEndData(ref endData, history);
                                setOutputs(DA, endData, loopTimes);
                                //update the user interface
                                System.Windows.Forms.Application.DoEvents();
                            }

                            //break if receiver parameter say exit
                            bool exitLoop = false;
                            // A true E ends the loop after this round's results are already
                            // stored.
                            query.getDataItem(0, ref exitLoop);
                            if(exitLoop){
                                // The rounds run are recorded, so an incremental run resumes after them.
                                noOfIterations = iters + 1;
                                break;
                            }
                        }
                        wtimer.Stop();
                        // Otherwise the outputs are built once, after the last round.
                        if (!constantOutput)
                        {
                            buildEndData(ref endData, history);
                            setOutputs(DA, endData, loopTimes);
                        }
                    }
                }
                else
                {
                    //passthrough
                    for (int inp = 0; inp < Params.Input.Count-NUM_STATIC_INPUT_PARAMS; inp++)
                    {
                        // Pass-through when N is zero or negative: data input k goes straight to
                        // output k-2, Timer gets null, and loopData is left untouched.
                        DA.SetDataTree(inp + 1, inputData[inp]);
                    }
                    DA.SetData(0, null);

                }
                // Storing a zero or negative pass-through count makes the next incremental run
                // restart from fresh inputs.
                lastNoOfIterations = noOfIterations;
                // The trigger is copied so the next solve compares against this solve's data.
                lastTriggerData = new GH_Structure<IGH_Goo>(input_trigger, false);
            };
        }

        void setOutputs(IGH_DataAccess DA, List<GH_Structure<IGH_Goo>> endData, List<int> loopTimes)
        {
            // endData must hold one tree per data input, in input order; output 0 gets the timing
            // list.
            for (int out1 = 0; out1 < Params.Input.Count - NUM_STATIC_INPUT_PARAMS; out1++)
            {
                DA.SetDataTree(out1 + 1, endData[out1]);
            }
            DA.SetDataList(0, loopTimes);
        }

        void buildEndData(ref List<GH_Structure<IGH_Goo>> endData, bool record)
        {
            if (record)
            {
                if (loopData.Count > 0)
                {
                    // With history on, each data slot becomes one tree whose paths start with the
                    // loopData index: a branch {0;1} from entry 2 lands at {2;0;1}, and entry 0
                    // holds the unprocessed inputs.
                    for (int data = 0; data < loopData[0].Count; data++)
                    {
                        GH_Structure<IGH_Goo> dtree = new GH_Structure<IGH_Goo>();
                        List<int> path = new List<int>();

                        for (int iter = 0; iter < loopData.Count; iter++)
                        {
                            for (int branch = 0; branch < loopData[iter][data].PathCount; branch++)
                            {
                                path.Clear();
                                path.Add(iter);
                                // The stored tree is simplified in place before its paths are
                                // read, so loopData itself changes.
                                loopData[iter][data].Simplify(GH_SimplificationMode.CollapseLowest);
                                foreach (int value in loopData[iter][data].Paths[branch].Indices)
                                {
                                    path.Add(value);
                                }
                                dtree.AppendRange(loopData[iter][data].Branches[branch], new GH_Path(path.ToArray()));
                            }
                        }
                        endData.Add(dtree);
                    }
                }
            }
            else
            {
                // Without history, each slot gives its tree from the last loopData entry, which is
                // the result of the last round run.
                for (int i = 0; i < Params.Input.Count-NUM_STATIC_INPUT_PARAMS; i++)
                {
                    endData.Add(loopData[loopData.Count - 1][i]);//last entry
                }
            }
        }

        private bool isTreeDifferent(GH_Structure<IGH_Goo> tree1, GH_Structure<IGH_Goo> tree2)
        {
            // Trees differ when their item counts differ or when any pair at the same position
            // holds unequal values in the private m_value field read by reflection; every item
            // type must declare that field. Example: items {1,2} against {1,3} give true.
            bool returnValue = false;
            if (tree1.DataCount != tree2.DataCount)
            {
                returnValue = true;
            }
            else
            {
                for (int i = 0; i < tree1.DataCount; i++)
                {
                    IGH_Goo goo2 = tree2.ElementAt(i);
                    IGH_Goo goo1 = tree1.ElementAt(i);
                    System.Reflection.FieldInfo fieldinfo2 = goo2.GetType().GetField("m_value", 
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance);
                    System.Reflection.FieldInfo fieldinfo1 = goo1.GetType().GetField("m_value",
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance);
                    object value2 = fieldinfo2.GetValue(goo2);
                    object value1 = fieldinfo1.GetValue(goo1);
                    if (!value2.Equals(value1))
                    {
                        returnValue = true;
                    }
                }
            }
            return returnValue;
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // The entry shows solveIncremental as its check state and flips it through
            // solveIncrementalSwitch.
            Menu_AppendItem(menu, "Solve On Trigger or Increments only", new EventHandler(solveIncrementalSwitch), true, solveIncremental);
        }

        private void outputSwitch(Object sender, EventArgs e)
        {
            constantOutput = !constantOutput;
            OnDisplayExpired(true);
        }

        private void solveIncrementalSwitch(Object sender, EventArgs e)
        {
            solveIncremental = !solveIncremental;
            // The redraw request makes the new menu state visible on the component.
            OnDisplayExpired(true);
        }

        public override GH_Solve SetupSolver()
        {
            return new GH_Solve();
        }

        public override void Execute() { }                

        //GH_VARIABLE_PARAM Management
        bool ParamterValidInsert(GH_ParameterSide side, Int32 index)
        {
            // The test holds only for an index equal to the current input count and at 3 or above,
            // so data inputs can only be appended at the end; with 4 inputs only index 4 passes.
            if (side == GH_ParameterSide.Input && index >= 0 && index <= Params.Input.Count &&
                !(index >= 0 && index < NUM_STATIC_INPUT_PARAMS) && index >= Params.Input.Count)
            {
                return true;
            }
            return false;
        }
        bool ParamterValidRemove(GH_ParameterSide side, Int32 index)
        {
            // Removal needs an index of Count-1 or Count, at 3 or above; with 5 inputs indices 4
            // and 5 pass, so input 3 stays while input 4 exists.
            if (side == GH_ParameterSide.Input && index >= 0 && index <= Params.Input.Count &&
                !(index >= 0 && index < NUM_STATIC_INPUT_PARAMS) && index >= Params.Input.Count-1)
            {
                return true;
            }
            return false;
        }
        public bool CanInsertParameter(GH_ParameterSide side, Int32 index)
        {
            return ParamterValidInsert(side, index);
        }

        public bool CanRemoveParameter(GH_ParameterSide side, Int32 index)
        {
            return ParamterValidRemove(side, index);
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, Int32 index)
        {
            bool correctRegistration = true;
            string inParamId = "";
            string outParamId = "";

            try
            {
                if(side == GH_ParameterSide.Input){                    
                    // The id comes from the propagate count before this pair is added, and the
                    // same id names the propagate, the receiver, the new input and its output.
                    inParamId = "D" + (Propagate.ParamCount-1);
                    outParamId = "D" + (Propagate.ParamCount - 1);
                    RegisterPropagate(delegate(ExternalParameterManager mngr)
                    {
                        // index - 3 + 1 is the slot after the counter: input 3 maps to propagate,
                        // receiver and output slot 1, input 4 to slot 2.
                        mngr.RegisterParameter(inParamId, index - 3 + 1, inParamId, inParamId, "Runtime propagate parameter", true);
                    });
                    RegisterReceiver(delegate(ExternalParameterManager mngr)
                    {
                        mngr.RegisterParameter(outParamId, index - 3 + 1, outParamId, outParamId, "Runtime receiver parameter", true);
                    });
                    AddPrameterToUnit(inParamId, IteratorComponent.ParamSide.Propagate, UNIT_NAME1, index - 3 + 1);
                    AddPrameterToUnit(outParamId, IteratorComponent.ParamSide.Receiver, UNIT_NAME1, index -3  + 1);
                }
                else if (side == GH_ParameterSide.Output)
                {
                    // The throw is caught below, so a request for an output returns null with an
                    // error message.
                    throw new InvalidOperationException("Cannot add or remove output parameters");
                }
            }
            catch (Exception e)
            {
                // Any failure is written to the Rhino command line and shown as a component error;
                // the method then returns null and adds no output.
                Rhino.RhinoApp.WriteLine(e.StackTrace);
                Rhino.RhinoApp.WriteLine(e.Message);
                if (e.InnerException != null)
                {
                    Rhino.RhinoApp.WriteLine(e.InnerException.ToString());
                }
                Rhino.RhinoApp.WriteLine(e.Source);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                correctRegistration = false;
            }
            Param.Param_GenericObject newParam = null;
            if (correctRegistration)
            {
                newParam = new Param.Param_GenericObject();
                newParam.Name = inParamId;
                newParam.NickName = inParamId;
                newParam.Access = GH_ParamAccess.tree;
                newParam.Optional = true;
                Param.Param_GenericObject newOutputParam = new Param.Param_GenericObject();
                newOutputParam.Name = outParamId;                
                newOutputParam.NickName = outParamId;
                newOutputParam.Access = GH_ParamAccess.tree;
                // The matching output is registered here directly, while the input is returned for
                // the caller to insert.
                Params.RegisterOutputParam(newOutputParam, index -3  + 1);
            }
            return newParam;            
        }
    
        public bool DestroyParameter(GH_ParameterSide side, Int32 index)
        {
            bool correctRegistration = true;
            try
            {
                if (side == GH_ParameterSide.Input)
                {
                    // Same mapping as CreateParameter: removing input 3 removes propagate,
                    // receiver and output slot 1.
                    ParameterWrapper wrap1 = this.Propagate.Params[index - NUM_STATIC_INPUT_PARAMS +1];
                    ParameterWrapper wrap2 = this.receiver.Params[index - NUM_STATIC_INPUT_PARAMS + 1];
                    this.UnregisterParameter(wrap1.Id, IteratorComponent.ParamSide.Propagate);
                    this.UnregisterParameter(wrap2.Id, IteratorComponent.ParamSide.Receiver);
                    Params.UnregisterOutputParameter(Params.Output[index - NUM_STATIC_INPUT_PARAMS + 1]);
                }
                else if (side == GH_ParameterSide.Output)
                {
                    throw new InvalidOperationException("Cannot add or remove output parameters");
                }
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine(e.StackTrace);
                Rhino.RhinoApp.WriteLine(e.Message);
                if (e.InnerException != null)
                {
                    Rhino.RhinoApp.WriteLine(e.InnerException.ToString());
                }
                Rhino.RhinoApp.WriteLine(e.Source);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                correctRegistration = false;
            }
            // False only when an exception was caught above.
            return correctRegistration;
        }

        public void VariableParameterMaintenance()
        {
        }

        //GH_VARIABLE_PARAMETER END
    }
}
