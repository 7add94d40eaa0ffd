/*
 * Copies a whole Grasshopper document, a set of objects, or a single object by writing it into a
 * GH_Archive and reading that archive back into a fresh GH_Document. duplicateObjects then matches
 * each copy to its original by InstanceGuid. It prunes every source wire that leads outside the
 * copied set and resets data. duplicateObject removes all wires from its copy, and duplicateNode
 * wraps that copy in a new IterNode. All members are static, and the constructor is private.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using GH_IO.Serialization;

namespace iterator.graph
{
    public class NetworkDuplicator
    {
        private NetworkDuplicator()
        {

        }

        /// <summary>
        /// Duplicates an entire document
        /// </summary>
        public static GH_Document duplicateDocument(GH_Document doc)
        {
            /// Serialize....
            GH_Archive arch = new GH_Archive();
            // The top-level node name only has to match the one passed to ExtractObject below.
            GH_IO.Serialization.GH_IWriter writer = arch.CreateTopLevelNode("dummy");
            doc.Write(writer);

            // Binary round trip: serialize to bytes, deserialize into a second archive, then fill
            // an empty document from it.
            byte[] doc_dat = arch.Serialize_Binary();

            GH_Document new_doc = new GH_Document();
            /// Serailize return... 
            GH_Archive arch_dup = new GH_Archive();
            arch_dup.Deserialize_Binary(doc_dat);
            arch_dup.ExtractObject(new_doc, "dummy");

            return new_doc;
        }

        /// <summary>
        /// Duplicates a set of objects
        /// </summary>
        public static GH_Document duplicateObjects(List<IGH_DocumentObject> objs)
        {
            /// Remove repeated objects...
            System.Collections.Generic.Dictionary<Guid, IGH_DocumentObject> geom_map = new Dictionary<Guid, IGH_DocumentObject>();
            /// Lost of unique objects (objects cannot repeat on a serialization)
            System.Collections.Generic.List<IGH_DocumentObject> geom = new List<IGH_DocumentObject>();

            // Removes duplicates by InstanceGuid, keeping the first occurrence and the input
            // order. For example, [A, B, A] gives geom [A, B] and a map of two entries. The map is
            // reused below to decide which wires stay inside the copy.
            for (int i = 0; i < objs.Count; i++)
            {
                IGH_DocumentObject obj_i = objs[i];
                if (geom_map.ContainsKey(obj_i.InstanceGuid)==false)
                {
                    geom_map.Add(obj_i.InstanceGuid, obj_i);
                    geom.Add(obj_i);
                }
            }

            /// Serialize....
            GH_Archive arch = new GH_Archive();
            // The writer is created on arch, but the data is read back through arch_dup after the
            // binary round trip.
            GH_IWriter writer = arch.CreateTopLevelNode("dummy");
        

            /// Serailize return... 
            GH_Archive arch_dup = new GH_Archive();

            GH_Document writer_doc = new GH_Document();
            // Writes only the listed objects, through a scratch document that holds none of them.
            writer_doc.Write(writer, geom);

            byte[] writer_dat = arch.Serialize_Binary();
            GH_Document doc = new GH_Document();

            arch_dup.Deserialize_Binary(writer_dat);
            arch_dup.ExtractObject(doc, "dummy");

            /// Toggle those pointers that point to nodes that don't exist.

            IList<IGH_DocumentObject> obj_list = doc.Objects;


            // The check compares against objs.Count rather than the deduplicated count, so
            // repeated input objects also trigger this log line. Processing continues either way.
            if (obj_list.Count != objs.Count)
            {
                Rhino.RhinoApp.WriteLine("duplicateObjects: objects duplicated doesn't match original size.");
            }

            for (int i = 0; i < obj_list.Count; i++)
            {
                IGH_DocumentObject new_obj = obj_list[i];

                IGH_DocumentObject old_obj = null;
                // Finds each copy's original by InstanceGuid. A copy with no original aborts the
                // whole call with null.
                geom_map.TryGetValue(new_obj.InstanceGuid, out old_obj);

                if (old_obj == null)
                {
                    Rhino.RhinoApp.WriteLine("duplicateObjects: object thas was duplicated but not found after duplication");
                    return null;
                }

                if (new_obj is GH_Component)
                {
                    GH_Component comp = (GH_Component)new_obj;
                    // For each input, only sources whose owning object is in the copied set are
                    // kept, and sources with no resolvable parent are dropped. The kept sources
                    // are gathered first and the list is then cleared and refilled, so the loop
                    // never edits the list it is reading.
                    for (int j = 0; j < comp.Params.Input.Count; j++)
                    {
                        List<IGH_Param> sources = new List<IGH_Param>();
                        IList<IGH_Param> param_sources = comp.Params.Input[j].Sources;
                        for (int k = 0; k < param_sources.Count; k++)
                        {
                            IGH_DocumentObject par_i = GrasshopperGraphUtils.getParameterParent(param_sources[k]);
                            if (par_i != null && geom_map.ContainsKey(par_i.InstanceGuid))
                            {
                                sources.Add(param_sources[k]);
                            }
                        }
                        comp.Params.Input[j].Sources.Clear();
                        for (int k = 0; k < sources.Count; k++)
                        {
                            comp.Params.Input[j].Sources.Add(sources[k]);
                        }

                        int s_count = comp.Params.Input[j].Sources.Count;
                    }

                    for (int j = 0; j < comp.Params.Output.Count; j++)
                    {
                        // Output data is cleared. Recipients are left as they are, and those
                        // leading outside the set are only logged.
                        comp.Params.Output[j].ClearData();
                        IList<IGH_Param> param_recipients = comp.Params.Output[j].Recipients;
                        for (int k = 0; k < param_recipients.Count; k++)
                        {
                            IGH_DocumentObject par_i = GrasshopperGraphUtils.getParameterParent(param_recipients[k]);
                            if (par_i == null || geom_map.ContainsKey(par_i.InstanceGuid) == false)
                            {
                                Rhino.RhinoApp.WriteLine("invalid out edge found.");
                            }
                        }

                    }
                }else
                    if (new_obj is IGH_Param)
                    {
                        /// duplicate input links
                        IGH_Param param_i = (IGH_Param)new_obj;
                        List<IGH_Param> sources = new List<IGH_Param>();

                        // Applies the same filter to a floating parameter's sources: keep those
                        // whose parent is inside the copied set.
                        for (int j = 0; j < param_i.Sources.Count; j++)
                        {
                            IGH_DocumentObject par_j = GrasshopperGraphUtils.getParameterParent(param_i.Sources[j]);
                            /// Parameter is within this duplicate set
                            if ((par_j != null) && (geom_map.ContainsKey(par_j.InstanceGuid)))
                            {
                                sources.Add(param_i.Sources[j]);
                            }
                        }
                        param_i.Sources.Clear();
                        for (int k = 0; k < sources.Count; k++)
                        {
                            param_i.Sources.Add(sources[k]);
                        }

                        /// duplicate output links
                        for (int j = 0; j < param_i.Recipients.Count; j++)
                        {
                            IGH_DocumentObject par_j = GrasshopperGraphUtils.getParameterParent(param_i.Recipients[j]);
                            if ((par_j == null) || (geom_map.ContainsKey(par_j.InstanceGuid) == false))
                            {
                                Rhino.RhinoApp.WriteLine("invalid out edge found.");
                            }

                        }


                        /// If the parameter has sources, clear data.
                        /// If not, collect data.
                        if (sources.Count > 0)
                        {
                            param_i.ClearData();
                        }
                        else
                        {
                            param_i.CollectData();
                        }
                    }
            }

            return doc;
        }

        /// <summary>
        /// Duplicates a single object
        /// </summary>
        public static IGH_DocumentObject duplicateObject(IGH_DocumentObject obj)
        {
            // Uses the same round trip as duplicateObjects, but through XML text and for one
            // object.
            List<IGH_DocumentObject> obj_l = new List<IGH_DocumentObject>();
            obj_l.Add(obj);
            /// Duplicate...
            GH_Archive arch = new GH_Archive();
            GH_IWriter writer = arch.CreateTopLevelNode("dummy");
            GH_Document new_doc = new GH_Document();
            GH_Document writer_doc = new GH_Document();
            writer_doc.Write(writer, obj_l);
            string ss = arch.Serialize_Xml();

            GH_Archive arch_dup = new GH_Archive();
            arch_dup.Deserialize_Xml(ss);
            arch_dup.ExtractObject(new_doc, "dummy");

            // The copy is the only object in new_doc, so it sits at index 0.
            IGH_DocumentObject new_obj = new_doc.Objects[0];
            // Removes all wires in both directions, leaving a disconnected copy; data is not
            // cleared.
            if (new_obj is GH_Component)
            {
                GH_Component comp = (GH_Component)new_obj;
                for (int i = 0; i < comp.Params.Input.Count; i++)
                {
                    comp.Params.Input[i].Sources.Clear();
                }
                for (int i = 0; i < comp.Params.Output.Count; i++)
                {
                    comp.Params.Output[i].Recipients.Clear();
                }
            }
            else if (new_obj is IGH_Param)
            {
                IGH_Param param = (IGH_Param)new_obj;
                param.Sources.Clear();
                param.Recipients.Clear();
            }

            return new_obj;
        }

        /// <summary>
        /// Duplicates a node --> returns a new node with a new grasshopper object.
        /// NOTE: the graph connections of the node are omitted
        /// </summary>
        public static IterNode duplicateNode(IterNode n)
        {
            // The cast requires the copy to derive from GH_ActiveObject. The new node keeps the
            // old node's id and rebuilds its parameters and layout from the copy.
            GH_ActiveObject obj = (GH_ActiveObject)duplicateObject(n.GHObject);
            return new IterNode(n.Id, obj);
        }

    }
}
