/*
 * Wraps one top-level Grasshopper object as a graph vertex: its id, the object, a type, and a
 * Parameter wrapper for each input and output. Edges can then refer to a node plus a parameter
 * index. Indices follow the order of the component's Params lists, and the index lookups map a
 * Grasshopper parameter back to its index by InstanceGuid. The link helpers write connections into
 * the live Grasshopper objects, not into the graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Octopus.OctopusOriginal;

namespace Octopus.OctopusOriginal.graph
{
    public class Node
    {
        /// <summary>
        /// The graph code also uses this as an index into Graph.Nodes and into marked arrays.
        /// </summary>
        public int id;
    	public IGH_DocumentObject grasshopper_object;
        /// <summary>
        /// Set by the graph builder for nodes outside the iterator region; evaluation ordering
        /// stops at these nodes.
        /// </summary>
        public bool external_node;
        public int evaluation_id = -1;
        public NodeType type;

        public Parameter[] input_params,output_params;
        public List<Edge> in_edges, out_edges;

        public enum NodeType{PARAM,COMPONENT,AUX};

        /// <summary>
        /// An object that is neither a GH_Component nor an IGH_Param keeps type at its default
        /// PARAM and leaves both parameter arrays null.
        /// </summary>
        public Node(int indx, IGH_DocumentObject obj)
        {
            id = indx;
            grasshopper_object = obj;
            in_edges = new List<Edge>();
            out_edges = new List<Edge>();

            if (obj is GH_Component)
            {
                GH_Component comp = (GH_Component)obj;
                grasshopper_object = comp;
                type = NodeType.COMPONENT;
                input_params = new Parameter[comp.Params.Input.Count];
                output_params = new Parameter[comp.Params.Output.Count];

                //set up parameters
                for (int i = 0; i < comp.Params.Input.Count; i++)
                {
                    input_params[i] = new Parameter(i, id, comp.Params.Input[i], Parameter.Plug_Type.INPUT);
                }
                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    output_params[i] = new Parameter(i, id, comp.Params.Output[i], Parameter.Plug_Type.OUTPUT);
                }
            }

            if (obj is IGH_Param)
            {
                type = NodeType.PARAM;
                grasshopper_object = (IGH_Param)obj;
                // A free-standing parameter acts as both its own input and output, so each array
                // holds one wrapper around the same IGH_Param, and index 0 is its only plug.
                input_params = new Parameter[1];
                output_params = new Parameter[1];

                input_params[0] = new Parameter(0, id, (IGH_Param)obj, Parameter.Plug_Type.INPUT);
                output_params[0] = new Parameter(0, id, (IGH_Param)obj, Parameter.Plug_Type.OUTPUT);
            }
        }



        //recipients vs sources
        public void addOutParamLink(int p_id,IGH_Param p)
        {
            // Appends p directly to Recipients, and does so only for components; parameter nodes
            // are left unchanged.
            if (grasshopper_object is GH_Component)
            { ((GH_Component)grasshopper_object).Params.Output[p_id].Recipients.Add(p); }
        }
        //recipients vs sources
        public void addInParamLink(int p_id, IGH_Param p)
        {
            // Registers p as a source of input p_id on a component, or of the parameter itself;
            // other objects are ignored.
            if (grasshopper_object is GH_Component)
            { ((GH_Component)grasshopper_object).Params.Input[p_id].AddSource(p); }
            else if (grasshopper_object is IGH_Param)
            { ((IGH_Param)grasshopper_object).AddSource(p); }
        }

        
        /// <summary>
        /// Linear scans that compare with Edge.equals.
        /// </summary>
        public bool containsOutEdge(Edge e)
        {
            for (int i = 0; i < out_edges.Count; i++)
            {
                if (e.equals(out_edges[i])) { return true; }

            }
            return false;
        }
        public bool containsInEdge(Edge e)
        {
            for (int i = 0; i < in_edges.Count; i++)
            {
                if (e.equals(in_edges[i])) { return true; }

            }
            return false;
        }

        /// <summary>
        /// Matches by InstanceGuid and returns -1 when p is not one of this node's plugs.
        /// </summary>
        public int getInputParamIndex(IGH_Param p)
        {
            for (int i = 0; i < input_params.Length; i++)
            {
                if (input_params[i].param.InstanceGuid.Equals(p.InstanceGuid)) { return i; }
            }
            return -1;
        }
        public int getOutputParamIndex (IGH_Param p)
        {
            for (int i = 0; i < output_params.Length; i++)
            {
                if (output_params[i].param.InstanceGuid.Equals(p.InstanceGuid)) { return i; }
            }
            return -1;
        }

        /// <summary>
        /// Return the grasshopper objects connected to each of these input parameters
        /// </summary>
        /// <returns></returns>
        public List<List<IGH_DocumentObject>> getPredecessors()
        {
            // Returns one list per input, in input order, and lists each upstream top-level object
            // once even when several of its outputs feed that input.
            List<List<IGH_DocumentObject>> preds = new List<List<IGH_DocumentObject>>();
            for(int i = 0; i < input_params.Length; i++)
            {
                List<IGH_DocumentObject> tmp = new List<IGH_DocumentObject>();
                for (int j = 0; j < input_params[i].param.Sources.Count; j++ )
                {
                    IGH_DocumentObject g = input_params[i].param.Sources[j].Attributes.GetTopLevel.DocObject;
                    if(!tmp.Contains(g)){tmp.Add(g);}
                }
                preds.Add(tmp);
            }
            
            return preds;
        }

        /// <summary>
        /// Return the grasshopper objects connected to each of these output parameters
        /// </summary>
        /// <returns></returns>
        public List<List<IGH_DocumentObject>> getSuccessors()
        {
            // Returns one list per output, in output order, with each recipient top-level object
            // listed once.
            List<List<IGH_DocumentObject>> outs = new List<List<IGH_DocumentObject>>();
            for (int i = 0; i < output_params.Length; i++)
            {
                List<IGH_DocumentObject> tmp = new List<IGH_DocumentObject>();
                for (int j = 0; j < output_params[i].param.Recipients.Count; j++)
                {
                    IGH_DocumentObject g = output_params[i].param.Recipients[j].Attributes.GetTopLevel.DocObject;
                    if (!tmp.Contains(g)) { tmp.Add(g); }
                }
                outs.Add(tmp);
            }

            return outs;
        }

    }
}
