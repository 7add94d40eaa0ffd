/*
 * Holds the definition of a query to be run repeatedly: ordered lists of propagate, receiver and
 * controller names, plus display color, state and an async flag fixed at construction. The Add
 * methods reject names already present, and the lists are exposed only as array copies. Assigning
 * an EvaluationContext rebuilds a per-node table of messages about input parameters that hold no
 * data, which callers read through NodeDebugData. The ExecutionContext is only stored here for
 * other code to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace iterator
{
    /// <summary>
    /// Execution Unit represents current Query that we want to execute multiple times.
    /// It contains information about input and output parameters, event generators and event receivers.
    /// </summary>
    public class EvaluationUnit
    {
        /// <summary>
        /// Each call builds a new Query bound to this unit.
        /// </summary>
        public Query fabricateQuery() { return new Query(this); }
        public Query fabricateVectorQuery() { return null; }

        public enum UnitState { Ready, NotReady, Warning, Error };

        private string name;
        private string description;
        private System.Collections.Generic.List<string> propagates;
        private System.Collections.Generic.List<string> receivers;
        private System.Collections.Generic.List<string> controllers;

        private EvaluationContext eval_ctx;
        private ExecutionContext exec_ctx;

        private System.Drawing.Color color;

        private UnitState unit_state;

        /// <summary>
        /// Keyed by the Id of the owning graph node; replaced by a fresh dictionary whenever
        /// EvaluationContext is assigned.
        /// </summary>
        private System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<string>> per_node_messages;
        private RuntimeMessageContainer messages;

        private bool async;

        /// <summary>
        /// The three arrays are copied into new lists, so later changes to the caller's arrays do
        /// not reach the unit; a null array makes the List constructor throw ArgumentNullException.
        /// The unit starts NotReady, with no evaluation context and an empty message table.
        /// </summary>
        public EvaluationUnit(string name, string description, bool async, System.Drawing.Color color, string[] props, string[] recs, string[] ctrs)
        {
            this.name = name;
            this.description = description;
            this.propagates = new List<string>(props);
            this.receivers = new List<string>(recs);
            this.controllers = new List<string>(ctrs);

            this.color = color;

            this.messages = new RuntimeMessageContainer();

            this.State = EvaluationUnit.UnitState.NotReady;
            eval_ctx = null;

            per_node_messages = new Dictionary<long, List<string>>();

            this.async = async;
        }

        public void AddPropagate(string propagate)
        {
            this.AddPropagate(propagate, propagates.Count);
        }

        /// <summary>
        /// The index is clamped rather than rejected: with propagates [a, b], adding c at index -1
        /// gives [c, a, b], at index 1 gives [a, c, b], and at index 5 gives [a, b, c]. A name
        /// already present throws ArgumentException before the list changes.
        /// </summary>
        public void AddPropagate(string propagate, int index)
        {
            if (propagates.Contains(propagate))
                throw new ArgumentException("Evaluation unit already contains " + "propagate[" + propagate + "]");

            if (index < 0)
                propagates.Insert(0, propagate);
            else if (index >= this.propagates.Count)
                propagates.Add(propagate);
            else
                propagates.Insert(index, propagate);
        }

        /// <summary>
        /// Removing a name that is not present leaves the list unchanged and raises no error.
        /// </summary>
        public void RemovePropagate(string propagate)
        {
            propagates.Remove(propagate);
        }

        public void AddReceiver(string receiver)
        {
            AddReceiver(receiver, receivers.Count);
        }

        /// <summary>
        /// Same clamping and duplicate rule as AddPropagate, applied to the receiver list.
        /// </summary>
        public void AddReceiver(string receiver, int index)
        {
            if (receivers.Contains(receiver))
                throw new ArgumentException("Evaluation unit already contains " + "receiver[" + receiver + "]");

            if (index < 0)
                receivers.Insert(0, receiver);
            else if (index >= this.receivers.Count)
                receivers.Add(receiver);
            else
                receivers.Insert(index, receiver);
        }

        public void RemoveReceiver(string receiver)
        {
            receivers.Remove(receiver);
        }

        /// <summary>
        /// Controllers take no position; new names always go to the end, and duplicates throw.
        /// </summary>
        public void AddController(string controller)
        {
            if (controllers.Contains(controller))
                throw new ArgumentException("Evaluation unit already contains " + "controller[" + controller + "]");

            controllers.Add(controller);
        }

        public void RemoveController(string controller)
        {
            controllers.Remove(controller);
        }

        // logging messages
        public RuntimeMessageContainer Messages
        {
            get
            {
                return messages;
            }
            set
            {
                messages = value;
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool Async
        {
            get { return this.async; }
        }

        public string[] Propagates
        {
            // Returns a new array on each read, so editing it does not change the unit; the Add
            // and Remove methods are the way to change the list.
            get { return this.propagates.ToArray(); }
        }

        public string[] Receivers
        {
            get { return this.receivers.ToArray(); }
        }

        public string[] Controllers
        {
            get { return this.controllers.ToArray(); }
        }

        public System.Drawing.Color UnitColor
        {
            get { return color; }
            set
            {
                color = value;
            }
        }

        /// <summary>
        /// Debug data are messages that are dependend on each node.
        /// For example 10th parameter does not contain data...
        /// </summary>
        public System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<string>> NodeDebugData
        {
            // Returns the live dictionary; because each EvaluationContext assignment replaces it,
            // a reference taken earlier does not show messages for later contexts.
            get
            {
                return per_node_messages;
            }
        }

        public UnitState State
        {
            get { return this.unit_state; }
            set
            {
                this.unit_state = value;
            }
        }

        public EvaluationContext EvaluationContext
        {
            get { return this.eval_ctx; }
            // Setting the context, including to null, rebuilds the per-node messages at once and
            // discards the previous table.
            set { this.eval_ctx = value;
                BuildPerNodeMessages(this.eval_ctx);
            }
        }

        private void BuildPerNodeMessages(EvaluationContext eval)
        {
            // The new dictionary is made before the null check, so a null context leaves an empty
            // table rather than stale entries.
            per_node_messages = new System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<string>>();

            if (eval == null) return;

            // get all non contained input parameters
            var empty_params = eval.EmptyParameters;
            for (int i = 0; i < empty_params.Count; ++i)
            {
                var param = empty_params[i];
                List<string> messages = null;
                // Groups messages by owning node: two empty inputs on the same node end up as two
                // strings in one list.
                per_node_messages.TryGetValue(param.Owner.Id, out messages);
                if (messages == null)
                {
                    messages = new List<string>();
                    per_node_messages.Add(param.Owner.Id, messages);
                }

                // The node still gets an entry, possibly an empty list, when the empty parameter
                // has no Grasshopper parameter to name.
                if (param.GHParam != null)
                    messages.Add("Input parameter " + param.GHParam.NickName + "(" + param.Name + ") does not contain data.");
            }
        }

        public ExecutionContext ExecutionContext
        {
            get { return exec_ctx; }
            set { exec_ctx = value; }
        }
    }
}
