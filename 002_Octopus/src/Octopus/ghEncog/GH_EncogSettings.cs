/*
 * Grasshopper goo wrapper that carries an EncogSettings value between components. It always
 * reports itself as valid. CastFrom refuses every source, so nothing converts into this type
 * automatically. Read and Write both return false, so the settings are not stored with a saved
 * file. Duplicate builds a new wrapper around the same Value through the copy constructor, and
 * EmitProxy wraps the instance in the nested proxy class.
 */
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;
using Grasshopper.GUI.HTML;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;



using Octopus.Properties;






namespace Octopus.ghEncog
{
    public class GH_EncogSettings : GH_Goo<EncogSettings>
    {
        public override bool IsValid => true;
        public override string TypeDescription => "Settings for Supervised Learning of an ANN with RPROP and Encog";
        public override string TypeName => "RPROP Learning Settings";
      
        public GH_EncogSettings() : base()
        {
        }
        /// <summary>
        /// Duplicate relies on this constructor. It passes the other wrapper's Value to the base
        /// rather than building new settings.
        /// </summary>
        public GH_EncogSettings(GH_EncogSettings other)
          : base(other.Value)
        {
        }
        public GH_EncogSettings(EncogSettings gr):base (gr)
        {
        }

       
        public override bool CastFrom(object source)
        {


            return false;
        }
        public override IGH_Goo Duplicate()
        {
            return new GH_EncogSettings(this);
        }
        public override IGH_GooProxy EmitProxy()
        {
            return new GH_EncogSettingsProxy(this);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Read and Write both return false, which reports to Grasshopper that serialization
            // did not take place.
            return false;
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return false;
        }
        public override string ToString()
        {


            return "RPROP ANN Supervised Learning Settings";
        }

        /// <summary>
        /// This is a proxy for Grasshopper's goo-proxy mechanism. It adds no members beyond the
        /// base constructor.
        /// </summary>
        public class GH_EncogSettingsProxy : GH_GooProxy<GH_EncogSettings>
        {
            public GH_EncogSettingsProxy(GH_EncogSettings Value)
              : base(Value)
            {
            }
        }
    }
}
