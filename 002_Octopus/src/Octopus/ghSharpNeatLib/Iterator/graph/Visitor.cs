namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    public abstract class Visitor
    {
        /// <summary>
        /// Called the first time a node is reached; onVisitNode is for later visits.
        /// </summary>
        public abstract void onFirstVisitNode(IterNode n);
        
        public abstract void onVisitNode(IterNode n);
    }
}
