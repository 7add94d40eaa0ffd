using Octopus.Loop.graph;

namespace Octopus.Loop.Iterator.traverse
{
    /// <summary>
    /// This class compare a network to another and finds the necessary correspondences to clone
    /// boths structures.
    /// </summary>
    public class NetworkMapper
    {

        /// <summary>
        /// This class holds no state.
        /// </summary>
        public NetworkMapper()
        {
        }

        

    }
     
}
