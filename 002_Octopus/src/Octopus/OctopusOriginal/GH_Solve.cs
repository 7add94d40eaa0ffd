using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.OctopusOriginal.graph;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
namespace Octopus.OctopusOriginal
{
	/// <summary>
	/// Document traversal processor. Builds an evaluable document of the that must be the output from a data component.
	/// Based on depth first search.
	/// </summary>
	public class GH_Solve : GH_SolveBase
	{
        private IteratorDocument _eval_document;
		public GH_Solve()
		{
		}
        /// <summary>
        /// Runs once from build, after validation and after the evaluation order is computed, so
        /// the document is only prepared for a graph that passed the checks.
        /// </summary>
        public override void postTraversal()
        {
            prepare();
        }
        private void prepare()
        {
            // The evaluations run on a duplicate of the built graph, so they do not disturb the
            // traversal result held in _iter_graph.
            IteratorDocument clone = _iter_graph.duplicate();
            clone.prepareEvaluation();
            _eval_document = clone;
        }
        /// <summary>
        /// Queries are evaluated one after another in array order against the same prepared
        /// document; an empty array does nothing.
        /// </summary>
        public override void evaluate(Query[] q)
        {
            for (int i = 0; i < q.Length; i++)
            {
                _eval_document.evaluate(q[i]);
            }

        }
        public override void evaluate(Query qs)
        {
            _eval_document.evaluate(qs);
        }

	}
    public class IteratorException : Exception
    {
        public IteratorException(String msg) :
            base(msg)
        {
        }
    }
    public abstract class GH_SolveBase
    {
        /// <summary>
        /// The graph traversor used by this algorithm
        /// </summary>
        protected Iter_GraphBuilder _traverse;

        protected List<int> _evaluation_order;
        /// <summary>
        /// The input graph
        /// </summary>
        protected IteratorDocument _iter_graph;

        /// <summary>
        /// User level evaluation method that takes any number of questions
        /// </summary>
        /// <param name="qs"></param>
        public abstract void evaluate(Query[] qs);

        /// <summary>
        /// User level evaluation function the takes single question
        /// </summary>
        /// <param name="qs"></param>
        public abstract void evaluate(Query qs);

        /// <summary>
        /// Start the graph traversal treat the start node as an iterator component.
        /// Builds a graph from the spefcified iterator node.
        /// </summary>
        /// <param name="startnode"></param>
        public void build(Iterator_Component startnode)
        {
           // A fresh builder for every call to build, so no traversal state carries over from an
           // earlier graph.
           _traverse = new Iter_GraphBuilder();

            /// constructed test graph
           _iter_graph = _traverse.build(startnode);
           // Validation errors are echoed to the Rhino command line before being rethrown, so the
           // user still sees the message if the caller does not show it.
           try
           {
               this.validateGraph(_iter_graph);
           }
           catch (IteratorException ex)
           {
               //notify user about error
               Rhino.RhinoApp.WriteLine("error: " + ex.Message);

               // Rethrowing with "throw ex" resets the stack trace to this point.
               throw ex;
           }

            // Only reached when validation passes; a failed build leaves _evaluation_order and the
            // prepared document as they were.
            _evaluation_order = _iter_graph.getEvaluationOrder(false);
            postTraversal();

        }
        /// <summary>
        /// Validate the input graph to ensure that it is a proper iterator graph
        /// </summary>
        /// <param name="g"></param>
        private void validateGraph(IteratorDocument g)
        {
            Graph graph = g._g;
            List<Node> nodes = graph.Nodes;
            List<Node> external_input = g._external_input;
            //validate
            //check that external node outputs are not connect to iterator components
            List<Node> connected_sucessors = graph.getNodeSuccessors(graph.Nodes[0].id);
            // Node 0 is taken to be the iterator component itself; any successor or predecessor it
            // has in this graph is an illegal connection.
            List<Node> connected_predecessors = graph.getNodePredecessors(graph.Nodes[0].id);
            bool error = false;
            String msg = "";
            //check if there are adjecent iterator components
            if (connected_sucessors.Count != 0)
            {
                error = true;
                // The first node is added to the text as the object itself, and the ones after it
                // by id.
                msg = "Node(s)["+connected_sucessors[0];
                for (int i = 1; i < connected_sucessors.Count; i++)
                {
                    msg += ", " + connected_sucessors[i].id;
                }
                // Both messages are collected before throwing, so one exception can report illegal
                // outputs and illegal inputs together.
                msg += "] must no be connected to iterator components output(s)\n";
            }

            if (connected_predecessors.Count != 0)
            {
                error = true;
                msg += "Node(s)["+connected_predecessors[0];
                for (int i = 1; i < connected_predecessors.Count; i++)
                {
                    msg += ", " + connected_predecessors[i].id;
                }
                msg +="] must no be connected to iterator components inputs(s)\n";
            }

            if (error)
                throw new IteratorException(msg);

            //search the input graph for cycles
            error = false;
            msg = "Cycles found:";
            TarjanAlgorithm tarjan = new TarjanAlgorithm();
            // Every strongly connected component with more than one node is a cycle. For example,
            // components {2}, {3,5,7} give the message "Cycles found:\nCycle{3, 5, 7}". A
            // component of one node is skipped, so a node wired to itself is not reported here.
            List<List<int>> strconn_graph = tarjan.build(graph);
            for (int i = 0; i < strconn_graph.Count; i++)
            {
                List<int> nd = strconn_graph[i];
                if (nd.Count > 1)
                {
                    error = true;
                    msg += "\nCycle{" + nd[0];
                    for (int k = 1; k < nd.Count; k++)
                    {
                        msg += ", " + nd[k];
                    }
                    msg += "}";
                }

            }

            if (error)
                throw new IteratorException(msg);

        }
        /// <summary>
        /// Post traversal operation. Runs once after graph traversal has completed
        /// </summary>
        public virtual void postTraversal() { }
        /// <summary>
        /// Check if the provided graph is valid.
        /// </summary>
        /// <param name="nodes">Nodes of the input graph</param>
        public bool valid(List<Node> nodes)
        {
            //for each internal node check its input params
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].external_node)
                    continue;

                // The loop reads each input parameter of every internal node but checks nothing,
                // so this method returns true for any list.
                for (int h = 0; h < nodes[i].input_params.Length; h++)
                {
                    IGH_Param p = nodes[i].input_params[h].param;
                }
            }
            return true;
        }


        /// <summary>
        /// Copies by reflection on the non-public field m_data, so it relies on the parameter and
        /// its structure both keeping a private field of that name; if either is missing, GetField
        /// returns null and the call throws.
        /// </summary>
        public void dataCopy(IGH_Param source, IGH_Param target) {
            IGH_Structure i_gh_strct = (IGH_Structure)source.GetType().GetField("m_data",  System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(source);
            FieldInfo field = i_gh_strct.GetType().GetField("m_data",BindingFlags.NonPublic | BindingFlags.Instance);
            Object fieldvalue = field.GetValue(i_gh_strct);
            Type traw_type = fieldvalue.GetType().GetGenericArguments()[1].GetGenericArguments()[0];

            // The generic argument of the source structure rebuilds the closed GH_Structure<T>
            // type, so Duplicate is looked up on the same type that is then invoked.
            Type[] type_list = new Type[]{ i_gh_strct.GetType().GetGenericArguments()[0]};
            Type constructed_t = typeof(GH_Structure<>).MakeGenericType(type_list);

            MethodInfo mi = constructed_t.GetMethod("Duplicate", BindingFlags.Public | BindingFlags.Instance);
            Activator.CreateInstance(constructed_t);
            
            IGH_Structure copy = (IGH_Structure)mi.Invoke(i_gh_strct, null);
            // The target is cleared before the duplicated tree is added, so it holds only the
            // copied data and not a merge with its old data.
            target.ClearData();
            target.AddVolatileDataTree(copy);
        }
        /// <summary>
        /// Make the data holding parameter point to the data of the source parameter.
        /// </summary>
        /// <param name="out_param">Data source parameter</param>
        /// <param name="in_param">Data holding parameter</param>
        public void copyParameterDataReference(Parameter out_param, Parameter in_param)
        {
            FieldInfo out_param_field = out_param.param.GetType().GetField("m_data", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo in_param_field = in_param.param.GetType().GetField("m_data", BindingFlags.Instance | BindingFlags.NonPublic);
            IGH_Structure out_data = (IGH_Structure)out_param_field.GetValue(out_param.param);
            IGH_Structure in_data = (IGH_Structure)in_param_field.GetValue(in_param.param);
            in_param_field.SetValue(in_param.param, out_data);
        }

        /// <summary>
        /// This is the same reference swap as the overload above, but it takes the Grasshopper
        /// parameters directly.
        /// </summary>
        public void copyParameterDataReference(IGH_Param out_param, IGH_Param in_param)
        {
            FieldInfo out_param_field = out_param.GetType().GetField("m_data", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo in_param_field = in_param.GetType().GetField("m_data", BindingFlags.Instance | BindingFlags.NonPublic);
            IGH_Structure out_data = (IGH_Structure)out_param_field.GetValue(out_param);
            IGH_Structure in_data = (IGH_Structure)in_param_field.GetValue(in_param);
            in_param_field.SetValue(in_param, out_data);
        }

        /// <summary>
        /// Returns the live internal structure and not a copy, so changes made to it affect the
        /// parameter.
        /// </summary>
        public IGH_Structure getStructureReference(IGH_Param p)
        {
            return (IGH_Structure)p.GetType().GetField("m_data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p);
        }
	}
}
