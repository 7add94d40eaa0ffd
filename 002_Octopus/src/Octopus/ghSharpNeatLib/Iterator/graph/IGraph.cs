/*
 * Declares the non-generic graph contract that Graph<TNODE, TEDGE, TLABEL> implements, so callers
 * can add and remove nodes and edges, query neighbours and create markers without naming type
 * parameters. Nodes are looked up either by numeric id or by their data object.
 */
using Octopus.ghSharpNeatLib.Iterator.graph.marker;
using System;
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    // Provides naming for generic typed Graph, results in less code
    // View class Graph<TNODE, TEDGE, TLABEL> for further documentation
    public abstract class IGraph
    {
        public abstract int nodeCount();
        public abstract bool addNode(INode n);
        public abstract bool removeNode(INode n);
        public abstract bool removeNode(long id);
        public abstract bool removeNodes(List<long> ids);
        public abstract bool addEdge(IEdge e);
        public abstract INode[] getNodes();
        public abstract List<INode> getNodePredecessors(long n);
        public abstract List<INode> getNodeSuccessors(long n);
        public abstract INode getNode(long id);
        public abstract INode getNode(Object data);
        public abstract IGraph duplicate();
        public abstract GraphMarker<TAGTYPE> createMarker<TAGTYPE>(TAGTYPE not_marked_tag);
    }
}
