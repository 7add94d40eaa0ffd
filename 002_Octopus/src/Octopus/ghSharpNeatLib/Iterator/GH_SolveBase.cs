using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper;

using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator
{
    ///<summary>
    /// Python components put all the frosting on the user queries and prepare
    /// the data for a direct Solve executions. This means that parameter values and the
    /// execution order  is already prepared for the solving process. 
    /// This alleviates the need for recalculation of componnts/objects, which is a big
    /// bottleneck in the evaluation process.
    ///</summary>
    public abstract class GH_SolveBase
    {
        #region Constructors
        protected GH_SolveBase ()
        {}  

        #endregion
     }

    /// <summary>
    /// Carries no data.
    /// </summary>
    public class CodeData
    {

        public CodeData()
        {
        }
    }
}
