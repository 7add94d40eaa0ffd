/*
 * Bundles a Grasshopper document with lookup tables: active objects by numeric id, and propagate
 * and receiver parameters by string id. The maps passed to the four-argument constructor are
 * stored as given, not copied. Lookups use the dictionary indexer, so an unknown key throws
 * KeyNotFoundException. The parameterless constructor leaves both parameter maps unset, so
 * getPropagate and getReceiver need the four-argument constructor.
 */
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Octopus.ghSharpNeatLib.Iterator.graph;


namespace Octopus.ghSharpNeatLib.Iterator
{
	public class LightWeightDocument
	{
        GH_Document gh_doc;
        Dictionary<long, IGH_ActiveObject> object_map;

        Dictionary<string, IGH_Param> propagates;
        Dictionary<string, IGH_Param> receivers;

        public LightWeightDocument()
		{
            gh_doc = null;
            object_map = new Dictionary<long, IGH_ActiveObject>();
        }

        public LightWeightDocument(GH_Document doc, Dictionary<long, IGH_ActiveObject> objs, Dictionary<string, IGH_Param> propagates, Dictionary<string, IGH_Param> receivers) {
            gh_doc = doc;
            object_map = objs;
            this.propagates = propagates;
            this.receivers = receivers;
        }

        public Dictionary<long, IGH_ActiveObject> Objects
        {
            get { return object_map; }
            set { object_map = value;}
        }

        public IGH_Param getPropagate( string id ){
        return propagates[id];
        }

         public IGH_Param getReceiver( string id ){
        return receivers[id];
        }
        
        public IGH_ActiveObject getObject(long id) {
            return object_map[id];
        }


    }
}
