/*
 * Describes one named evaluation unit: three ordered, duplicate-free lists of string identifiers
 * for propagates, receivers and controllers, plus a display colour, a readiness state, a runtime
 * message container and an async flag fixed at construction. Callers change the lists only through
 * the Add/Remove methods and read them back as array copies. Assigning an EvaluationContext
 * immediately rebuilds a per-node table of debug messages from that context's empty parameters, so
 * the table reflects the most recently assigned context. The ExecutionContext is only stored here,
 * not computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Grasshopper.Kernel.Special;
using Octopus.Loop.graph;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Rhino;
using System.Runtime.Serialization.Formatters.Binary;
using Octopus.Loop.ViewModel;
using Octopus.Loop.ga;
using Octopus.Loop.pso;
using Octopus.Loop.bml;
using Encog.Neural.Networks.Training;

using Octopus.Loop.QueryStructure;

namespace Octopus.Loop
{
    public class EvaluationUnit
    {
        /// <summary>
        /// Readiness of the unit; a new unit starts as NotReady and only the State setter changes
        /// it afterwards.
        /// </summary>
        public enum UnitState
        {
            Ready,
            NotReady,
            Warning,
            Error
        }

        private String name;
        private String description;
        private List<string> propagates;
        private List<string> receivers;
        private List<string> controllers;

        private EvaluationContext eval_ctx;
        private ExecutionContext exec_ctx;
        private Color color;
        private UnitState unit_state;
        /// <summary>
        /// Keyed by the owning node's Id; filled only by BuildPerNodeMessages and replaced
        /// wholesale on each EvaluationContext assignment.
        /// </summary>
        private Dictionary<long, List<string>> per_node_messages;
        RuntimeMessageContainer messages;

        bool async;

        /// <summary>
        /// The three arrays are copied into new lists, so later changes to the caller's arrays do
        /// not reach the unit; duplicates inside them are not checked here, unlike in the Add
        /// methods.
        /// </summary>
        public EvaluationUnit(string name, string description, bool async, Color color, string[] props, string[] recs, string[] ctrs)
        {
            this.name = name;
            this.description = description;
            this.propagates = new List<string>(props);
            this.receivers = new List<string>(recs);
            this.controllers = new List<string>(ctrs);
            this.color = color;
            this.messages = new RuntimeMessageContainer();
            this.State = UnitState.NotReady;
            this.eval_ctx = null;
            per_node_messages = new Dictionary<long, List<string>>();
            this.async = async;
        }

        /// <summary>
        /// Each call creates a new Query bound to this unit.
        /// </summary>
        public Query fabricateQuery()
        {
            return new Query(this);
        }

        public Query fabricateVectorQuery()
        {
            return null;
        }

        public RuntimeMessageContainer Messages
        {
            set { messages = value; }
            get { return messages; }
        }

        public void AddPropagate(string propagate)
        {
            AddPropagate(propagate, this.propagates.Count);
        }

        /// <summary>
        /// A duplicate throws ArgumentException before anything changes. The index is clamped: a
        /// negative value inserts at the front and a value at or past Count appends, so with [a, b]
        /// adding c at index 5 gives [a, b, c] and at index -3 gives [c, a, b].
        /// </summary>
        public void AddPropagate(string propagate, int index)
        {
            if (this.propagates.Contains(propagate))
            {
                throw new System.ArgumentException("Evaluation unit already contains propagate[" + propagate + "]");
            }

            if (index < 0)
            {
                this.propagates.Insert(0, propagate);
            }
            else if (index >= this.propagates.Count)
            {
                this.propagates.Add(propagate);
            }
            else
            {
                this.propagates.Insert(index, propagate);
            }
        }

        /// <summary>
        /// Removing an identifier that is not present leaves the list unchanged without error.
        /// </summary>
        public void RemovePropagate(string propagate)
        {
            this.propagates.Remove(propagate);
        }

        public void AddReceiver(string receiver)
        {
            AddReceiver(receiver, this.receivers.Count);
        }

        /// <summary>
        /// Same clamping and duplicate rules as AddPropagate(string, int), applied to the receiver
        /// list.
        /// </summary>
        public void AddReceiver(string receiver, int index)
        {
            if (this.receivers.Contains(receiver))
            {
                throw new System.ArgumentException("Evaluation unit already contains receiver[" + receiver + "]");
            }

            if (index < 0)
            {
                this.receivers.Insert(0, receiver);
            }
            else if (index >= this.receivers.Count)
            {
                this.receivers.Add(receiver);
            }
            else
            {
                this.receivers.Insert(index, receiver);
            }
        }

        public void RemoveReceiver(string receiver)
        {
            this.receivers.Remove(receiver);
        }

        /// <summary>
        /// Controllers have no position argument and are always appended; a duplicate throws
        /// ArgumentException.
        /// </summary>
        public void AddController(string controller)
        {
            if (this.controllers.Contains(controller))
            {
                throw new System.ArgumentException("Evaluation unit already contains controller[" + controller + "]");
            }
            this.controllers.Add(controller);
        }

        public void RemoveController(string controller)
        {
            this.controllers.Remove(controller);
        }

        public string Name
        {
            get { return name; }
            set { this.name = value; }
        }

        public String Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public bool Async
        {
            get { return async; }
        }

        /// <summary>
        /// Each getter returns a fresh array, so modifying the result does not change the unit.
        /// </summary>
        public String[] Propagates
        {
            get { return propagates.ToArray(); } 
        }
        public String[] Receivers
        {
            get { return receivers.ToArray(); }
        }
        public String[] Controllers
        {
            get { return controllers.ToArray(); }
        }

        public Color UnitColor
        {
            get { return color; }
            set { color = value; }
        }

        public UnitState State
        {
            get { return unit_state; }
            set {unit_state = value;   }
        }

        /// <summary>
        /// Returns the live dictionary; since BuildPerNodeMessages replaces it, a reference held
        /// across an EvaluationContext assignment keeps the old messages.
        /// </summary>
        public Dictionary<long, List<string>> NodeDebugData
        {
            get { return per_node_messages; }
        }

        public EvaluationContext EvaluationContext
        {
            get { return eval_ctx; }
            // Every assignment, including null, rebuilds the per-node messages as a side effect.
            set { eval_ctx = value;
                    BuildPerNodeMessages(eval_ctx);
            }
        }

        /// <summary>
        /// Starts from an empty table, then files one message per empty parameter under its owner
        /// node's Id. A node gets an entry even when its parameter has no GHParam, so its list may
        /// stay empty. Example: two empty inputs with GHParams on node 7 yield a single key 7
        /// holding two messages.
        /// </summary>
        private void BuildPerNodeMessages( EvaluationContext eval)
        {
            per_node_messages = new Dictionary<long, List<string>>();
            if (eval == null)
            {
                return;
            }

            List<NodeParameter> empty_params = eval.EmptyParameters;
            for (int i = 0; i < empty_params.Count; i++)
            {
                NodeParameter empty_param = empty_params[i];
                List<string> messages = null;
                per_node_messages.TryGetValue(empty_param.Owner.Id, out messages);
                if (messages == null)
                {
                    messages = new List<string>();
                    per_node_messages.Add(empty_param.Owner.Id, messages);
                }

                if (empty_param.GHParam != null)
                {
                    messages.Add("Input parameter " + empty_param.GHParam.NickName +"(" + empty_param.Name + ") does not contain data.");
                }
            }



        }

        public ExecutionContext ExecutionContext
        {
            get { return exec_ctx; }
            set { exec_ctx = value; }
        }


    }
}
