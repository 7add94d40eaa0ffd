/*
 * Bundles a Grasshopper document with lookup tables for its active objects by numeric id and for
 * its propagate and receiver parameters by string id. Each getter uses the dictionary indexer, so
 * an unknown id throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace iterator
{
    public class LightWeightDocument
    {
        private GH_Document gh_doc;
        private Dictionary<long, IGH_ActiveObject> object_map;
        private Dictionary<String, IGH_Param> propagates;
        private Dictionary<String, IGH_Param> receivers;

        /// <summary>
        /// Only the object map is created here; the propagate and receiver maps are set only by the
        /// other constructor.
        /// </summary>
        public LightWeightDocument() {
            gh_doc = null;
            object_map = new Dictionary<long, IGH_ActiveObject>();
        }

        public LightWeightDocument(GH_Document doc, Dictionary<long, IGH_ActiveObject> objs, 
            Dictionary<String,IGH_Param> propagates,
            Dictionary<String,IGH_Param> receivers) {
            gh_doc = doc;
            object_map = objs;
            this.propagates = propagates;
            this.receivers = receivers;
        }

        public IGH_Param getPropagate(String id) {
            return propagates[id];
        }

        public IGH_Param getReceiver(String id) {
            return receivers[id];
        }

        public IGH_ActiveObject getObject(long id) {
            return object_map[id];
        }


        public Dictionary<long, IGH_ActiveObject> Objects {
            get { return object_map; }
            set { object_map = value; }
        }
    }
}
