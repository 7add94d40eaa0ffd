using System;
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    // Provides naming for generic typed Node, results in less code
    // View class Node<TEDGE> for further documentation
    public abstract class INode
    {
        /// <summary>
        /// Id is the graph key; changing it after insertion leaves the node under its old key in
        /// the graph dictionary.
        /// </summary>
        private long id;
        private Object data;

        public abstract List<INode> getPredecessors();
        public abstract List<INode> getSuccessors();

        public INode(long id, Object data)
        {
            this.id = id;
            this.data = data;
        }

        public long Id { get { return id; } set { id = value; } }
        public Object Data { get { return data; } set { data = value; } }
    }
}
