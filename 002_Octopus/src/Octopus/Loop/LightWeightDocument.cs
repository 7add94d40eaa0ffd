/*
 * Bundles a Grasshopper document with lookup tables from numeric ids to active objects and from
 * string ids to propagate and receiver parameters. The getters index the dictionaries directly, so
 * an unknown id throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

namespace Octopus.Loop
{
    public class LightWeightDocument
    {
        GH_Document gh_doc;
        Dictionary<long, IGH_ActiveObject> object_map;
        Dictionary<String, IGH_Param> propagates, receivers;

        /// <summary>
        /// Leaves the document and both parameter maps null and creates only the object map, so
        /// getPropagate and getReceiver need the other constructor.
        /// </summary>
        public LightWeightDocument()
        {
            gh_doc = null;
            object_map = new Dictionary<long, IGH_ActiveObject>();
        }

        public LightWeightDocument(GH_Document doc, Dictionary<long, IGH_ActiveObject> objs, Dictionary<String, IGH_Param> propagates, Dictionary<String, IGH_Param> receivers)
        {
            this.gh_doc = doc;
            this.object_map = objs;

            this.propagates = propagates;
            this.receivers = receivers;
        }

        public IGH_Param getPropagate(String id)
        {
            return propagates[id];
        }

        public IGH_Param getReceiver(String id)
        {
            return receivers[id];
        }

        public IGH_ActiveObject getObject(long id)
        {
            return object_map[id];
        }

        public Dictionary<long,IGH_ActiveObject> Objects
        {
            get
            {
                return object_map;
            }
            set
            {
                object_map = value;
            }
        }

    }
}
