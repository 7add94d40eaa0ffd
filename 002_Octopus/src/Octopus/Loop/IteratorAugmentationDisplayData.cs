using System.Collections.Generic;

namespace Octopus.Loop
{
    /// <summary>
    /// Pairs a document object with an integer state used when drawing it.
    /// </summary>
    public class GHObjectStateData
    {
        public Grasshopper.Kernel.IGH_DocumentObject doc_obj;
        public int state;
    }
    public class AugmentationDisplayData
    {
        /// <summary>
        /// Contains bounding box information about objects being regenerated
        /// </summary>
        public List<GHObjectStateData> bounds;
        /// <summary>
        /// Parameters with no geometry
        /// </summary>
        public List<Grasshopper.Kernel.IGH_Param> empty_paramters;
        /// <summary>
        /// Both lists start empty, never null, so callers can add to them without checks.
        /// </summary>
        public AugmentationDisplayData() 
        { 
            this.bounds = new List<GHObjectStateData>();
            empty_paramters = new List<Grasshopper.Kernel.IGH_Param>();
        }
    }
} 
