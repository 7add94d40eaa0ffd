/*
 * Builds constraint expressions as small trees. Parameter references, constants and variables
 * evaluate to themselves, while operators evaluate their operands and return a Constant or null.
 * NotOp negates a boolean constant. ConnectOp checks through the ConstraintContext whether an
 * output and an input parameter are plugged together, and can also require that link to be the
 * only plug. A null result marks an expression that could not be evaluated.
 */
using System;

namespace iterator.constraint
{
    public class ParameterVar : Expression
    {
        public bool output;
        public string paramId;

        /// <summary>
        /// output tells which side the id refers to; ConnectOp needs one of each.
        /// </summary>
        public ParameterVar(bool output, String id){
            this.output = output;
            paramId = id;
        }
        
        public Expression evaluate(ConstraintContext ctx) {
            return this;
        }
    }

    public class Constant : Expression {
        public object value;
        public Constant(object value) {
            this.value = value;
        }
        public bool isBoolean() { return value is bool; }
        public Expression evaluate(ConstraintContext ctx) {
            return this;
        }
        
        /// <summary>
        /// A null value throws NullReferenceException here.
        /// </summary>
        public override string ToString(){
            return value.ToString();
        }
    }

    public class Variable : Expression {
        public object value;
        public string name;
        public Variable(string name, object value) {
            this.name = name;
            this.value = value;
        }
        public Expression evaluate(ConstraintContext ctx) {
            return this;
        }
    }

    public abstract class Operator : Expression {
        public abstract Expression evaluate(ConstraintContext ctx);
    }

    public abstract class BinaryOperator : Operator {
        public Expression operand1;
        public Expression operand2;

        public BinaryOperator(Expression op1, Expression op2) {
            operand1 = op1;
            operand2 = op2;
        }
    }

    public abstract class UnaryOperator : Operator {
        public Expression operand;

        public UnaryOperator(Expression op) {
            operand = op;
        }
    }

    public class NotOp : UnaryOperator {
        public NotOp(Expression op) : base(op) { }
        public override Expression evaluate(ConstraintContext ctx) {
            Expression eval_op = operand.evaluate(ctx);
            // Anything but a boolean Constant, including a null from the operand, gives null
            // rather than false.
            if (!(eval_op is Constant)) return null;
            Constant eval_const = (Constant)eval_op;
            if (!eval_const.isBoolean()) return null;

            return new Constant(!(bool)eval_const.value);
        }
    }

    public class ConnectOp : BinaryOperator {
        bool exclusive;
        public ConnectOp(ParameterVar p1, ParameterVar p2, bool exclusive) : base(p1, p2) {
            this.exclusive = exclusive;
        }

        public override Expression evaluate(ConstraintContext ctx) {
            if (!(operand1 is ParameterVar)) return null;
            if (!(operand2 is ParameterVar)) return null;
            ParameterVar p1 = (ParameterVar)operand1;
            ParameterVar p2 = (ParameterVar)operand2;

            // Two outputs or two inputs cannot be connected, so the result is null, not false.
            if (p1.output == p2.output) return null;
            
            if (p1.output) {
                ExternalSourceData receiver = ctx.EvalContext.GetReceiver(p2.paramId);
                // With exclusive set, a receiver with zero plugs or with two or more plugs gives
                // false even when one of them is p1, because the plug count is checked before the
                // connection.
                if (exclusive && receiver.Plugs.Count != 1) {
                    return new Constant(false);
                }
                if (receiver.isConnectedTo(p1.paramId)) {
                    return new Constant(true);
                }
            } else {
                // Here p1 is the input and p2 the output, so the propagate is looked up by p2's id
                // and checked against p1.
                ExternalSourceData propagate = ctx.EvalContext.GetPropagate(p2.paramId);
                if (exclusive && propagate.Plugs.Count != 1) {
                    return new Constant(false);
                }
                if (propagate.isConnectedTo(p1.paramId)) {
                    return new Constant(true);
                }
            }

            // Reached when no connection to p1 is found, whether or not exclusive is set.
            return new Constant(false);
        }
    }
}
