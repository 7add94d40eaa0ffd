/*
 * Holds one serializable input parameter: its kind, pool index, slider bounds and current value,
 * plus an unserialized link to the live object. The constructor builds a display name from the
 * kind and copies both bounds into their working and set copies.
 */
using System;
using System.Linq;

namespace Octopus.OctopusOriginal
{
    [Serializable()]
    public class GHGA_ParameterWrapper
    {
        public int ParamType { get; set; }
        public int PoolIndex { get; set; } 
        /// <summary>
        /// Binary serialization skips this field, so it is null after deserialization.
        /// </summary>
        [NonSerialized()]
        public object ParamObject;
        public Guid ID { get; set; }
        public string Name { get; set; }
        public bool Modify { get; set; }
        public double MinSlider { get; set; }
        public double MinSliderSet { get; set; }
        public double Value { get; set; }
        public double MaxSlider { get; set; }
        public double MaxSliderSet { get; set; }
        
        public GHGA_ParameterWrapper(int type, int PoolIndex_, object pO, Guid id, string name, double from, double to, double val)
        {
            this.ParamType = type;
            // A negative index leaves PoolIndex at its default of 0.
            if(PoolIndex_ >= 0) this.PoolIndex = PoolIndex_;
            this.ID = id;

            if (type == 0) this.Name = "Number Slider: " + name;
            // Because this reads the property, index -1 shows as "[0]". Types other than 0 or 1
            // leave Name null.
            if (type == 1) this.Name = "Gene Pool [" + PoolIndex + "]: "  + name;

            this.MinSlider = from;
            // Each bound and its "Set" copy start equal.
            this.MinSliderSet = from;
            this.Value = val;
            this.MaxSlider = to;
            this.MaxSliderSet = to;
            this.ParamObject = pO;
            this.Modify = true;
        }

    }

}
