/*
 * Models one side of a link between graph nodes and external sources. Each instance keeps its own
 * node list and a list of plugged-in sources, and subclasses supply the Id used to match plugs.
 * Nodes and plugs are added after construction, then getNodes intersects this side's nodes with
 * those of plugged opposite-type sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator {
    public abstract class ExternalSourceData {
        private List<IterNode> nodes;
        /// <summary>
        /// Sources registered through addPlug; isConnectedTo searches only this list, not the list
        /// passed to getNodes.
        /// </summary>
        private List<ExternalSourceData> plugs;

        public enum SourceType { Propagate, Receiver, Controller };
        private SourceType type;
        public abstract String Id { get; }

        public ExternalSourceData(SourceType side) {
            type = side;
            nodes = new List<IterNode>();
            plugs = new List<ExternalSourceData>();
        }

        public void addNode(IterNode node) {
            this.nodes.Add(node);
        }

        /// <summary>
        /// Returns the nodes found both here and in a connected source of another type, one per Id.
        /// Local Ids must be unique, since Dictionary.Add throws on a repeated key. Example: local
        /// Ids {1,2,3} and a connected plug holding {2,4} give node 2, taken from the plug's list.
        /// </summary>
        public List<IterNode> getNodes(List<ExternalSourceData> plugs) {
            // Collect the local nodes
            Dictionary<long, IterNode> nodeList = new Dictionary<long, IterNode>();
            for (int i = 0; i < nodes.Count; i++) {
                nodeList.Add(nodes[i].Id, nodes[i]);
            }

            Dictionary<long, IterNode> editedNodeList = new Dictionary<long, IterNode>();

            // Collect the external nodes (where the ExternalData plugs are of opposite sides) 
            // which know this particular receiver ID
            for (int i = 0; i < plugs.Count; i++) {
                // The parameter hides the field, so candidates come from the caller's list while
                // the connection test uses this object's own plugs.
                if (plugs[i].type != this.type && this.isConnectedTo(plugs[i].Id)) {
                    List<IterNode> tmpNodes = plugs[i].nodes;
                    for (int j = 0; j < tmpNodes.Count; j++) {
                        // When several plugs share an Id, the node seen first is kept.
                        if (nodeList.ContainsKey(tmpNodes[j].Id) && !editedNodeList.ContainsKey(tmpNodes[j].Id)) {
                            editedNodeList.Add(tmpNodes[j].Id, tmpNodes[j]);
                        }
                    }
                }
            }

            return editedNodeList.Values.ToList<IterNode>();
        }

        public void addPlug(ExternalSourceData src) {
            plugs.Add(src);
        }

        public bool isConnectedTo(String id) {
            for (int i = 0; i < plugs.Count; i++) {
                if (plugs[i].Id == id) {
                    return true;
                }
            }
            return false;
        }

        public SourceType Type {
            get {
                return this.type;
            }
        }

        public List<IterNode> Nodes {
            get {
                return nodes;
            }
            set {
                nodes = value;
            }
        }

        public List<ExternalSourceData> Plugs {
            get {
                return this.plugs;
            }
        }

        public override String ToString() {
            String s = "";
            if (type == SourceType.Propagate) {
                s = " PROP[" + Id + "]";
            } else if (type == SourceType.Receiver) {
                s = " REC[" + Id + "]";
            } else if (type == SourceType.Controller) {
                s = " CTRL[" + Id + "]";
            }

            s += "{";
            for (int i = 0; i < plugs.Count; i++) {
                s += "[" + plugs[i].Id + "]";
            }
            s += "}";

            return s;
        }
    }
}
