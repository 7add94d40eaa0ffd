/*
 * Models external sources in an iteration graph. Each source has a role, a list of nodes and a
 * list of plugs to other sources, and subclasses take their Id from a wrapped parameter or
 * controller. addPlug links sources in one direction only, and getNodes uses these links to find
 * which of this source's nodes are shared with connected sources of another role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Loop.graph;

namespace Octopus.Loop
{
    public abstract class ExternalSourceData
    {
        /// <summary>
        /// Nodes that belong to this source; getNodes indexes them by Id.
        /// </summary>
        private List< IterNode > nodes;
        /// <summary>
        /// Sources this one is linked to; isConnectedTo compares against their Ids.
        /// </summary>
        private List<ExternalSourceData> plugs;
        private SourceType type;
        public ExternalSourceData( SourceType side)
        {
            this.type = side;
            nodes = new List<IterNode>();
            plugs = new List<ExternalSourceData>();
        }

        public void addNode(IterNode node)
        {
            nodes.Add(node);
        }


        /// <summary>
        /// Returns the nodes of this source that also appear in any candidate from the given list,
        /// where a candidate must have a different role and be in this source's own plugs. For
        /// example, with own nodes 1, 2, 3 and one qualifying plug holding nodes 2 and 4, the
        /// result holds only node 2. The argument hides the plugs field inside this method.
        /// </summary>
        public List<IterNode> getNodes(List<ExternalSourceData> plugs)
        {
            Dictionary<Int64, IterNode > dicNodes = new Dictionary<long, IterNode>();
            for (int i = 0; i < nodes.Count; i++)
            {
                // Add throws on repeated Ids, so the node Ids in this source must be unique.
                dicNodes.Add(nodes[i].Id, nodes[i]);
            }
            Dictionary<Int64, IterNode> connectedNodes = new Dictionary<long, IterNode>();

            List<ExternalSourceData> newPlugsList = new List<ExternalSourceData>();

            for (int i = 0; i < plugs.Count; i++)
            {
                // Sources with the same role are never matched.
                if (plugs[i].type != type)
                {
                    if (isConnectedTo(plugs[i].Id))
                    {
                        List<IterNode> transmittedNodes = plugs[i].nodes;

                        for (int j = 0; j < transmittedNodes.Count; j++)
                        {
                            IterNode node = transmittedNodes[j];
                            // Keeps only nodes this source also holds, and skips any node Id
                            // already collected from an earlier plug.
                            if (dicNodes.ContainsKey(node.Id) && !connectedNodes.ContainsKey(node.Id))
                            {
                                connectedNodes.Add(node.Id, node);
                            }
                        }
                    }
                }
            }

            return connectedNodes.Values.ToList<IterNode>();
        }

        public void addPlug(ExternalSourceData src)
        {
            plugs.Add(src);

        }

        /// <summary>
        /// Linear scan of this source's plugs, compared by Id string; links added only on the other
        /// source are not seen.
        /// </summary>
        public bool isConnectedTo(string id)
        {
            for (int i = 0; i < this.plugs.Count; i++)
            {
                if (this.plugs[i].Id == id)
                {
                    return true;
                }
            }
            return false;
        }


        public SourceType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// The setter replaces the list, and later addNode calls append to the new list.
        /// </summary>
        public List<IterNode> Nodes { get { return nodes; } set { this.nodes = value; }  }
        public List<ExternalSourceData> Plugs
        {
            get { return plugs; }
        }

        /// <summary>
        /// For example, a propagating source "a" plugged to "b" and "c" gives " PROP[a]{[b][c]}",
        /// with a leading space.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            if (type == SourceType.Propagate)
            {
                str = " PROP[" + Id + "]";
            }
            else if (type == SourceType.Receiver)
            {
                str = " REC[" + Id + "]";
            }
            else if (type == SourceType.Controller)
            {
                str = " CTRL[" + Id + "]";
            }
            str += "{";

            for (int i = 0; i < plugs.Count; i++)
            {
                str += "[" + plugs[i].Id + "]";
            }

            str += "}";

            return str;
        }

        /// <summary>
        /// Used as the identity for connection checks in isConnectedTo and getNodes.
        /// </summary>
        public abstract String Id
        {
            get ;
        }
        public enum SourceType { Propagate, Receiver, Controller }

    }

    public class ExternalParameterSourceData : ExternalSourceData
    {
        ExternalParameter parameter;

        public ExternalParameterSourceData(ExternalParameter parameter, SourceType type) : base(type)
        {
            this.parameter = parameter;
        }
        public ExternalParameter Parameter
        {
            get
            {
                return this.parameter;
            }
        }

        /// <summary>
        /// The Id comes from the wrapped parameter, so two sources wrapping the same parameter
        /// match as connected.
        /// </summary>
        public override string Id { get { return parameter.Id; } }
    }

    public class ExternalControllerSourceData : ExternalSourceData
    {
        IterController controller;

        public ExternalControllerSourceData(IterController controller, SourceType type)
            : base(type)
        {
            this.controller = controller;
        }

        public IterController Controller
        {
            get
            {
                return this.controller;
            }
        }

        /// <summary>
        /// The Id comes from the wrapped controller.
        /// </summary>
        public override string Id { get { return controller.Id; } }

    }
}
