/*
 * Ties a Grasshopper parameter to its place in a graph node: its index in the owner's input or
 * output list, the owning node's id, and its direction.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;


using Grasshopper;

namespace Octopus.OctopusOriginal.graph
{
    public class Parameter
    {
        /// <summary>
        /// source_component_id holds the id of the Node that owns this plug, as passed in by the
        /// Node constructor.
        /// </summary>
        public int param_id,source_component_id;
        public Plug_Type ptype;
        public List<Parameter> out_edges;
        public IGH_Param param;

        public enum Plug_Type{INPUT,OUTPUT};


        //data stored in an input parameter -- max connections 1
        //data stored in output parmaeter -- potentially many
        public Parameter(int pid, int scid, IGH_Param parameter,Plug_Type t)
        {
            param = parameter;
            param_id = pid;
            source_component_id = scid;
            ptype = t;
            out_edges = new List<Parameter>();
        }

        /// <summary>
        /// Returns the wrapped parameter's Type property.
        /// </summary>
        public Type getDataType()
        {
           return param.Type;
        }

        public bool isOptional() { return param.Optional; }
    }
}
