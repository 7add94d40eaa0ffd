namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    public class DijkstraAlgorithm
    {
        public DijkstraAlgorithm()
        {

        }

        /// <summary>
        /// Has no body; calling it does nothing.
        /// </summary>
        public void getShortestPath(IGraph g)
        {



        }
    }
}
