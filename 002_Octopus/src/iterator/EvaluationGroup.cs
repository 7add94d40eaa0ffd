/*
 * Holds the external sources of an evaluation group in three lists and defines the data each
 * source carries: its kind, the graph nodes it reaches and the sources it is plugged to. getNodes
 * intersects a source's own nodes with those of connected sources of another kind.
 * ExternalParameterSourceData takes its id from a wrapped ExternalParameter.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace iterator
{
    public class EvaluationGroup
    {
        public List<ExternalSourceData> propagates;
        public List<ExternalSourceData> receiver;
        public List<ExternalSourceData> controllers;

        public EvaluationGroup()
        {
            propagates = new List<ExternalSourceData>();
            receiver = new List<ExternalSourceData>();
            controllers = new List<ExternalSourceData>();
        }
    }

    public abstract class ExternalSourceData
    {
        public enum SourceType
        {
            Propagate,
            Receiver,
            Controller
        }

        public abstract string Id { get; }
        /// <summary>
        /// Graph nodes recorded through addNode; getNodes indexes them by Id with Dictionary.Add,
        /// so each id must appear once.
        /// </summary>
        private List<iterator.graph.IterNode> nodes;
        /// <summary>
        /// Sources this one is connected to; isConnectedTo and ToString read this list.
        /// </summary>
        private List<ExternalSourceData> plugs;
        private SourceType type;

        public ExternalSourceData(SourceType side)
        {
            type = side;
            nodes = new List<iterator.graph.IterNode>();
            plugs = new List<ExternalSourceData>();
        }

        public void addNode(iterator.graph.IterNode node)
        {
            nodes.Add(node);
        }

        /// <summary>
        /// The parameter plugs hides the field of the same name: candidates come from the argument,
        /// while isConnectedTo checks the field. A candidate counts only if its kind differs from
        /// this one and its id is among this source's plugs. Its nodes that also appear in this
        /// source's nodes are returned once each. For example, own nodes {1,2,3}, a connected
        /// receiver with {2,3,4} and another with {3,5} give {2,3}.
        /// </summary>
        public List<iterator.graph.IterNode> getNodes(List<ExternalSourceData> plugs)
        {
            Dictionary<long, iterator.graph.IterNode> localNodes = new Dictionary<long, iterator.graph.IterNode>();
            for (int i = 0; i < nodes.Count; i++)
            {
                localNodes.Add(nodes[i].Id, nodes[i]);
            }

            Dictionary<long, iterator.graph.IterNode> nodeSet =
                new Dictionary<long, iterator.graph.IterNode>();

            for (int i = 0; i < plugs.Count; i++)
            {
                if (plugs[i].type != this.type &&
                   this.isConnectedTo(plugs[i].Id))
                {
                    List<iterator.graph.IterNode> list = plugs[i].nodes;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (localNodes.ContainsKey(list[j].Id)
                            && !nodeSet.ContainsKey(list[j].Id))
                            nodeSet.Add(list[j].Id, list[j]);
                    }
                }
            }

            return nodeSet.Values.ToList();
        }

        public void addPlug(ExternalSourceData src)
        {
            plugs.Add(src);
        }

        /// <summary>
        /// Ids are compared by string equality, so two distinct sources with the same id are
        /// treated as the same connection.
        /// </summary>
        public bool isConnectedTo( string id )
        {
            for (int i = 0; i < plugs.Count; i++)
            {
                if (plugs[i].Id == id) return true;
            }
            return false;
        }

        #region properties
        public SourceType Type
        {
            get { return type;  }
        }

        public List<iterator.graph.IterNode> Nodes
        {
             get { return nodes; }
             // The setter replaces the list that addNode appends to.
             set { this.nodes = value; }
        }

        public List<ExternalSourceData> Plugs
        {
            get { return plugs; }
        }

        #endregion properties

        /// <summary>
        /// Produces text such as PROP[a]{[b][c]}, with a leading space and each plug id in
        /// brackets.
        /// </summary>
        public override String ToString()
        {
            String str = "";
            if (type == SourceType.Propagate)
                str = " PROP[" + Id + "]";
            else if (type == SourceType.Receiver)
                str = " REC[" + Id + "]";
            else if (type == SourceType.Controller)
                str = " CTRL[" + Id + "]";

            str += "{";
            for (int i = 0; i < plugs.Count; i++)
            {
                str += "[" + plugs[i].Id + "]";
            }
            str += "}";

            return str; 
        }
    }

    public class ExternalParameterSourceData : ExternalSourceData
    {
        private ExternalParameter parameter;

        public ExternalParameterSourceData(ExternalParameter parameter, SourceType type) : base(type)
        {   
            this.parameter = parameter;
        }

        #region properties

        public ExternalParameter Parameter
        {
            get { return parameter; }
        }

        public override string Id
        {
            get
            {
                return parameter.Id;
            }
        }

        #endregion properties

    }
}
