/*
 * Runs one of two evaluation units, "True" or "False", depending on a boolean Condition input, and
 * defines a small expression tree for checking constraints. IfComponent's behaviour delegate
 * checks that both units are Ready and error-free. It reads the condition, builds a query from the
 * chosen unit, feeds every dynamic input tree into that query, executes it, and copies the result
 * trees to outputs. Each dynamic input added at runtime registers a pair of propagate parameters
 * and a pair of receiver parameters, one of each per unit, plus one matching output. In the
 * constraint namespace, leaf expressions evaluate to themselves, while NotOp and ConnectOp return
 * a Constant or null on failure.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Octopus.ghSharpNeatLib.Iterator
{
public class IfComponent : IteratorComponent, IGH_VariableParameterComponent
{
    /// <summary>
    /// Input 0 is Condition, so dynamic input i feeds query tree i - 1.
    /// </summary>
    const int NUM_STATIC_INPUT_PARMS = 1;
    const int NUM_STATIC_OUTPUT_PARMS = 0;

    /// <summary>
    /// Added to the output index derived from an input index; at zero, dynamic input k pairs with
    /// output k - 1.
    /// </summary>
    const int PROPAGATE_OFFSET = 0;

    /// <summary>
    /// These names both register the units and look them up in CreateBehavior, so each must match
    /// in both places.
    /// </summary>
    const string UNIT_NAME_IF = "True";
    const string UNIT_NAME_ELSE = "False";

    public IfComponent() : base("If", "If", "If component", "Awesome", "Test") { }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    public override Guid ComponentGuid => new Guid("32347028-9921-4d74-a789-f8e4620cb657");

    /// <summary>
    /// The checks run in order, and the first failure adds an error and returns without setting any
    /// output.
    /// </summary>
    public override Action<IGH_DataAccess> CreateBehavior()
    {
        return DA =>
        {
            EvaluationUnit ev_if = GetEvalUnit(UNIT_NAME_IF);
            EvaluationUnit ev_else = GetEvalUnit(UNIT_NAME_ELSE);

            if (ev_if == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "If evaluation unit is invalid");
                return;
            }
            // A unit that exists but is not Ready, or that carries an error message, is refused
            // just like a missing one.
            if (ev_if.State != EvaluationUnit.UnitState.Ready || ev_if.Messages.ContainsError)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "If evaluation contains errors an cannot be executed");
                return;
            }

            if (ev_else == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Else evaluation unit is invalid");
                return;
            }

            if (ev_else.State != EvaluationUnit.UnitState.Ready || ev_else.Messages.ContainsError)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Else evaluation contains errors an cannot be executed");
                return;
            }

            GH_Boolean cond = new GH_Boolean();
            // With no condition value the solve stops here and no query is built.
            if (!DA.GetData(0, ref cond)) return;

            Query query = null;

            // Only the chosen unit's query is built and executed; the other unit is not run in
            // this solve.
            if (cond.Value)
            {
                query = ev_if.fabricateQuery();
            }
            else
            {
                query = ev_else.fabricateQuery();
            }

            // Example: with Condition plus two dynamic inputs, inputs 1 and 2 fill query trees 0
            // and 1; an input with no tree leaves its slot unset.
            for (int i = NUM_STATIC_INPUT_PARMS; i < Params.Input.Count; ++i)
            {
                GH_Structure<IGH_Goo> input;
                if (DA.GetDataTree(i, out input))
                {
                    query.setDataTree(i - NUM_STATIC_INPUT_PARMS, input);
                }
            }

            Execute(query);
            var results = query.Results;
            // Output i receives query tree i, and a tree that getDataTree does not deliver leaves
            // that output unset.
            for (int i = 0; i < results.Length; ++i)
            {
                GH_Structure<IGH_Goo> output;
                if (query.getDataTree(i, out output))
                {
                    DA.SetDataTree(i + NUM_STATIC_OUTPUT_PARMS, output);
                }
            }
        };
    }

    /// <summary>
    /// Only the condition is static; dynamic inputs are appended after it by CreateParameter.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // non-propagated parameters
        pManager.AddBooleanParameter("Condition", "cond", "If condition", GH_ParamAccess.item);
    }
    /// <summary>
    /// There are no static outputs; each output is created together with a dynamic input.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
    }

    public override void RegisterPropagates(ExternalParameterManager propManager)
    {
        // static propagate params
    }

    public override void RegisterRecievers(ExternalParameterManager propManager)
    {
        // static receiver params
    }
    public override void RegisterControllers(ControllerManager contrManager)
    {
        // static controller params
    }

    /// <summary>
    /// Both units start with empty parameter lists; CreateParameter adds one propagate and one
    /// receiver parameter to each unit per dynamic input.
    /// </summary>
    public override void RegisterEvaluationUnits(EvaluationUnitManager eval)
    {
        eval.RegisterUnit(UNIT_NAME_IF, "Gets evaluated when condition is true", new string[] { }, new string[] { }, new string[] { }, true);
        eval.RegisterUnit(UNIT_NAME_ELSE, "Gets evaluated when condition is false", new string[] { }, new string[] { }, new string[] { }, true);
    }

    public override GH_Solve SetupSolver()
    {
        var solver = new GH_Solve();
        return solver;
    }

    public override void Execute()
    {
    }

    /// <summary>
    /// Accepts only input-side indices from 1 up to Input.Count inclusive, so index Count appends.
    /// Example: Condition plus two dynamic inputs gives Count 3 and valid indices 1 to 3; index 0
    /// would displace Condition.
    /// </summary>
    private bool ParamterValidInsert(GH_ParameterSide side, int index)
    {
        if (side == GH_ParameterSide.Input)
        {
            if (index < 0 || index > Params.Input.Count || index < NUM_STATIC_INPUT_PARMS)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same bounds as insertion, so Condition at index 0 and every output-side index are
    /// refused.
    /// </summary>
    private bool ParamterValidRemove(GH_ParameterSide side, int index)
    {
        if (side == GH_ParameterSide.Input)
        {
            if (index < 0 || index > Params.Input.Count || index < NUM_STATIC_INPUT_PARMS)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    public bool CanInsertParameter(GH_ParameterSide side, int index)
    {
        return ParamterValidInsert(side, index);
    }

    public bool CanRemoveParameter(GH_ParameterSide side, int index)
    {
        return ParamterValidRemove(side, index);
    }

    /// <summary>
    /// The pair slot pindex is (index - 1) * 2, so the True unit's parameters sit at even slots and
    /// the False unit's at the following odd slot. Example: index 2 gives slots 2 and 3.
    /// </summary>
    public IGH_Param CreateParameter(GH_ParameterSide side, int index)
    {
        bool success = true;
        string if_inParamId = "";
        string if_outParamId = "";
        string else_inParamId = "";
        string else_outParamId = "";

        try {
            if (side == GH_ParameterSide.Input)
            {
                // If input
                int pindex = (index - NUM_STATIC_INPUT_PARMS) * 2;
                // The ids take the first number from Propagate.ParamCount upwards that no existing
                // propagate id uses, so they stay distinct after inputs are removed.
                int idNumber = NextFreeParamNumber();
                // All four ids share one number, which ties the True and False propagate and
                // receiver parameters of this input together.
                if_inParamId = "II" + idNumber;
                if_outParamId = "IO" + idNumber;
                else_inParamId = "EI" + idNumber;
                else_outParamId = "EO" + idNumber;
                // The delegates capture the ids and pindex, so the two inputs go to the propagate
                // side and the two outputs to the receiver side at the same slots.
                RegisterPropagate((ExternalParameterManager mngr) => 
                {
                    mngr.RegisterParameter(if_inParamId, pindex, if_inParamId, if_inParamId, "Runtime propagate parameter", true);
                    mngr.RegisterParameter(else_inParamId, pindex + 1, else_inParamId, else_inParamId, "Runtime propagate parameter", true);
                });
                RegisterReceiver((ExternalParameterManager mngr) => 
                {
                    mngr.RegisterParameter(if_outParamId, pindex, if_outParamId, if_outParamId, "Runtime receiver parameter", true);
                    mngr.RegisterParameter(else_outParamId, pindex + 1, else_outParamId, else_outParamId, "Runtime receiver parameter", true);
                });

                // Within each unit, the new parameters take position index - 1, matching the query
                // tree index used in CreateBehavior.
                AddPrameterToUnit(if_inParamId, ParamSide.Propagate, UNIT_NAME_IF, index - NUM_STATIC_INPUT_PARMS);
                AddPrameterToUnit(if_outParamId, ParamSide.Receiver, UNIT_NAME_IF, index - NUM_STATIC_INPUT_PARMS + PROPAGATE_OFFSET);
                AddPrameterToUnit(else_inParamId, ParamSide.Propagate, UNIT_NAME_ELSE, index - NUM_STATIC_INPUT_PARMS);
                AddPrameterToUnit(else_outParamId, ParamSide.Receiver, UNIT_NAME_ELSE, index - NUM_STATIC_INPUT_PARMS + PROPAGATE_OFFSET);
            }
            else if (side == GH_ParameterSide.Output)
            {
                // This throw is caught below, so requesting an output parameter ends in a runtime
                // error and a null return.
                throw new InvalidOperationException("Cannot add or remove output parameters");
            }
        }
        catch (Exception ex)
        {
            // A failure reports the exception text and skips the parameter and output creation
            // that follows.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            success = false;
        }

        Param_GenericObject param_generic_object = null;
        if (success)
        {
            param_generic_object = new Param_GenericObject();

            // The visible input is named after the True propagate id, and its output is named
            // after the True receiver id; both take lists.
            param_generic_object.Name = if_inParamId;
            param_generic_object.NickName = if_inParamId;
            param_generic_object.Access = GH_ParamAccess.list;

            var receiver = new Param_GenericObject();
            receiver.Name = if_outParamId;
            receiver.NickName = if_outParamId;
            receiver.Access = GH_ParamAccess.list;

            // register output using appropriate propagate and receive offsets
            Params.RegisterOutputParam(receiver, index - NUM_STATIC_INPUT_PARMS + PROPAGATE_OFFSET);
        }

        return param_generic_object;
    }
    public bool DestroyParameter(GH_ParameterSide side, int index)
    {
        bool success = true;
        try
        {
            if (side == GH_ParameterSide.Input)
            {
                // If input
                int pindex = (index - NUM_STATIC_INPUT_PARMS) * 2;
                // Looks the parameters up by position, so removal depends on the even and odd slot
                // layout that CreateParameter produced.
                var if_prop_param = Propagate.Params[pindex];
                var else_prop_param = Propagate.Params[pindex + 1];
                var if_rec_param = receiver.Params[pindex];
                var else_rec_param = receiver.Params[pindex + 1];

                UnregisterParameter(if_prop_param.Id, ParamSide.Propagate);
                UnregisterParameter(else_prop_param.Id, ParamSide.Propagate);
                UnregisterParameter(if_rec_param.Id, ParamSide.Receiver);
                UnregisterParameter(else_rec_param.Id, ParamSide.Receiver);
                // Example: removing dynamic input 1 removes output 0.
                Params.UnregisterOutputParameter(Params.Output[index - NUM_STATIC_INPUT_PARMS + PROPAGATE_OFFSET]);
            }
            else if (side == GH_ParameterSide.Output)
            {
                throw new InvalidOperationException("Cannot add or remove output parameters");
            }
        }
        catch (Exception ex)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            success = false;
        }
        // False only when an exception was caught above.
        return success;
    }

    private int NextFreeParamNumber()
    {
        // Starts at Propagate.ParamCount and steps up while an II or EI id with that number
        // exists. Example: if the only propagate ids are II2 and EI2, n starts at 2, finds it
        // taken, and returns 3.
        int n = Propagate.ParamCount;
        while (Propagate.Params.Exists(p => p.Id == "II" + n || p.Id == "EI" + n))
            ++n;
        return n;
    }

    public void VariableParameterMaintenance()
    {

    }

}
}
namespace Octopus.ghSharpNeatLib.Iterator.constraint
{
/// <summary>
/// Carries the EvaluationContext that ConnectOp uses to look up receiver data.
/// </summary>
public class ConstraintContext
{
    private EvaluationContext eval_ctx;

    public ConstraintContext() { }

    public EvaluationContext EvalContext { get => eval_ctx; set => eval_ctx = value; }
}

/// <summary>
/// output selects which side of a connection the parameter id names; evaluating returns the same
/// instance.
/// </summary>
public class ParameterVar : Expression
{
    public bool output;
    public string paramId;

    public ParameterVar(bool output, string id)
    {
        this.output = output;
        paramId = id;
    }
    public Expression evaluate(ConstraintContext ctx) {
        return this;
    }
}

public class Constant : Expression
{
    public object value;

    public Constant(object value)
    {
        this.value = value;
    }

    /// <summary>
    /// True only when the stored object is a bool at runtime; NotOp relies on this before casting.
    /// </summary>
    public bool isBoolean()
    {
        return value is bool;
    }

    public Expression evaluate(ConstraintContext ctx) {
        return this;
    }

    public override string ToString() 
    {
        return value.ToString();
    }
}

/// <summary>
/// Evaluates to itself; the name is not looked up in the context.
/// </summary>
public class Variable : Expression
{
    public object value;
    public string name;

    public Variable(string name, object value)
    {
        this.name = name;
        this.value = value;
    }

    public Expression evaluate(ConstraintContext ctx) {
        return this;
    }
}

public abstract class Operator : Expression
{
    protected Operator() { }

    public abstract Expression evaluate(ConstraintContext ctx);
}

public abstract class BinaryOperator : Operator
{
    public Expression operand1;
    public Expression operand2;

    public BinaryOperator(Expression op1, Expression op2)
    {
        operand1 = op1;
        operand2 = op2;
    }
}

public abstract class UnaryOperator : Operator
{
    public Expression operand;

    public UnaryOperator(Expression op)
    {
        operand = op;
    }
}

/// <summary>
/// Example: an operand evaluating to Constant(true) yields Constant(false); a non-Constant or
/// non-boolean result yields null.
/// </summary>
public class NotOp : UnaryOperator
{
    public NotOp(Expression op) : base(op) { }

    public override Expression evaluate(ConstraintContext ctx)
    {
        Expression eval_op = operand.evaluate(ctx);
        if (!(eval_op is Constant))
        {
            return null;
        }
        Constant cop = ((Constant)eval_op);
        if (!cop.isBoolean())
        {
            return null;
        }
        return new Constant(!(bool)cop.value);
    }
}

public class ConnectOp : BinaryOperator
{
    private bool exclusive;

    public ConnectOp(ParameterVar p1, ParameterVar p2, bool exclusive) : base(p1, p2)
    {
        this.exclusive = exclusive;
    }

    /// <summary>
    /// The operands are public fields that can be reassigned after construction, so their types are
    /// checked again here.
    /// </summary>
    public override Expression evaluate(ConstraintContext ctx)
    {
        if (!(operand1 is ParameterVar))
        {
            return null;
        }
        if (!(operand2 is ParameterVar))
        {
            return null;
        }
        ParameterVar o1 = (ParameterVar)operand1;
        ParameterVar o2 = (ParameterVar)operand2;
        // Two parameters on the same side cannot form a connection, so null signals an invalid
        // expression.
        if (o1.output == o2.output)
        {
            // logical error
            return null;
        }
        // The non-output operand names the receiver, and the output operand's id is checked among
        // its connections; the two branches mirror each other with the roles swapped.
        if (o1.output)
        {
            var rec_data = ctx.EvalContext.GetReceiver(o2.paramId);
            // In exclusive mode the receiver must have exactly one plug. Example: a receiver with
            // two plugs, one of them o1, yields false even though it is connected.
            if (exclusive)
            {
                if (rec_data.Plugs.Count != 1) {
                    return new Constant(false);
                }
            }
            bool connected = rec_data.isConnectedTo(o1.paramId);
            return new Constant(connected);
        }
        else
        {
            var rec_data = ctx.EvalContext.GetReceiver(o1.paramId);
            if (exclusive)
            {
                if (rec_data.Plugs.Count != 1) {
                    return new Constant(false);
                }
            }
            bool connected = rec_data.isConnectedTo(o2.paramId);
            return new Constant(connected);
        }
    }
}
}
