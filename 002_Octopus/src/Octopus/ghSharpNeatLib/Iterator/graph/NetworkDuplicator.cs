/*
 * Copies Grasshopper documents or objects by writing them into a GH_Archive under one named
 * top-level node, serializing that archive to binary or XML, reading it into a fresh archive and
 * extracting the result into a new GH_Document. duplicateDocument copies a whole document as is.
 * duplicateObjects copies a set of objects and then prunes input wires that point outside the
 * copied set. duplicateObject copies one object and strips all its wires, so duplicateNode and
 * DuplicateParameter, which build on it, also return unwired copies. No state is shared, and all
 * public methods are static.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using GH_IO.Serialization;

namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    public class NetworkDuplicator
    {
        /// <summary>
        /// Private constructor, so the class is used only through its static methods.
        /// </summary>
        NetworkDuplicator() {
        }

        public static GH_Document duplicateDocument(GH_Document doc) {

            GH_Archive archive = new GH_Archive();

            // ExtractObject below reads the node back by this same name, so the two strings must
            // match.
            GH_IWriter top_node = archive.CreateTopLevelNode("dummy");
            doc.Write(top_node);

            // The copy is built from this serialized state rather than from the live objects of
            // doc.
            Byte[] bin_doc = archive.Serialize_Binary();
            GH_Document cpy_doc = new GH_Document();

            GH_Archive ncp_archive = new GH_Archive();
            ncp_archive.Deserialize_Binary(bin_doc);
            ncp_archive.ExtractObject(cpy_doc, "dummy");

            return cpy_doc;
        }

        public static GH_Document duplicateObjects(List<IGH_DocumentObject> objs) {

            // Deduplicates the input by InstanceGuid, keeping the first occurrence: objects A, B,
            // A give a list of A, B. The map also serves later as the set of objects that belong
            // to the copy.
            Dictionary<Guid, IGH_DocumentObject> objs_ref_map = new Dictionary<Guid, IGH_DocumentObject>();
            List<IGH_DocumentObject> objs_list = new List<IGH_DocumentObject>();

            for (int i = 0; i < objs.Count; i++) {
                if (!objs_ref_map.ContainsKey(objs[i].InstanceGuid)) {
                    objs_ref_map.Add(objs[i].InstanceGuid, objs[i]);
                    objs_list.Add(objs[i]);
                }                
            }

            GH_Archive archive = new GH_Archive();
            GH_IWriter top_node = archive.CreateTopLevelNode("dummy");
            // doc stays empty and only supplies the Write method that serializes objs_list under
            // top_node.
            GH_Document doc = new GH_Document();
            GH_Document cpy_doc = new GH_Document();
            doc.Write(top_node, objs_list);

            Byte[] bin_doc = archive.Serialize_Binary();
            GH_Archive ncp_archive = new GH_Archive();
            ncp_archive.Deserialize_Binary(bin_doc);
            ncp_archive.ExtractObject(cpy_doc, "dummy");

            // 3. Make sure edges an objects are correclty linked
            IList<IGH_DocumentObject> dupl_objs = cpy_doc.Objects;
            if (dupl_objs.Count != objs.Count){
                Rhino.RhinoApp.WriteLine("duplicateObjects: objects duplicated doesn't match original size.");
            }

            // Each copy is matched to its original by InstanceGuid, so this relies on the round
            // trip keeping the guids. If any copy has no original, the whole call returns null
            // rather than a partly fixed document.
            for (int i = 0; i < dupl_objs.Count; i++) {
                IGH_DocumentObject dupl_obj = dupl_objs[i];
                
                IGH_DocumentObject ref_obj = null;
                objs_ref_map.TryGetValue(dupl_obj.InstanceGuid, out ref_obj);
                if(ref_obj == null){
                    Rhino.RhinoApp.WriteLine("duplicateObjects: object thas was duplicated but not found after duplication");
                    return null;
                }

                // emptiy all the links
                if (dupl_obj is GH_Component)
                {
                    GH_Component comp = (GH_Component)dupl_obj;

                    // For each input, keeps only the sources whose owning object is in the
                    // duplicated set and rebuilds Sources from them in their original order. This
                    // drops wires from objects left out of the copy: sources from a copied X and
                    // an uncopied Y leave just X.
                    for (int k = 0; k < comp.Params.Input.Count; k++)
                    {
                        List<IGH_Param> valid_edges = new List<IGH_Param>();
                        IList<IGH_Param> edges = comp.Params.Input[k].Sources;
                        for (int j = 0; j < edges.Count; j++)
                        {
                            IGH_DocumentObject par_owner = GrasshopperGraphUtils.getParameterParent(edges[j]);
                            if (par_owner != null && objs_ref_map.ContainsKey(par_owner.InstanceGuid))
                            {
                                valid_edges.Add(edges[j]);
                            }
                        }

                        comp.Params.Input[k].Sources.Clear();
                        for (int j = 0; j < valid_edges.Count; j++)
                        {
                            comp.Params.Input[k].Sources.Add(valid_edges[j]);

                        }

                        int num_edges = comp.Params.Input[k].Sources.Count;
                    }

                    // Outputs have their cached data cleared, while recipients outside the set are
                    // only logged, not removed.
                    for (int j = 0; j < comp.Params.Output.Count; j++)
                    {
                        comp.Params.Output[j].ClearData(); // clean up cache. this cant be saved

                        IList<IGH_Param> edges = comp.Params.Output[j].Recipients;
                        for (int k = 0; k < edges.Count; k++)
                        {
                            IGH_DocumentObject par_owner = GrasshopperGraphUtils.getParameterParent(edges[k]);
                            if (par_owner == null || !objs_ref_map.ContainsKey(par_owner.InstanceGuid))
                            {
                                Rhino.RhinoApp.WriteLine("invalid out edge found.");
                            }
                        }
                    }
                }
                else if (dupl_obj is IGH_Param) {
                    // 1. delete non valid in and out edge links
                    //    this is important, otherwise a document
                    //    will contain params with incoming or out edges
                    //    that correspond to params that have been deleted
                    IGH_Param par = (IGH_Param)dupl_obj;
                    // Same source filtering as for component inputs, applied to the floating
                    // parameter itself.
                    List<IGH_Param> valid_sources = new List<IGH_Param>();
                    for (int j = 0; j < par.Sources.Count; j++)
                    {
                        IGH_DocumentObject par_owner = GrasshopperGraphUtils.getParameterParent(par.Sources[j]);
                        if (par_owner != null && objs_ref_map.ContainsKey(par_owner.InstanceGuid))
                        {
                            valid_sources.Add(par.Sources[j]);
                        }
                    }
                    par.Sources.Clear();
                    for (int j = 0; j < valid_sources.Count; j++)
                    {
                        par.Sources.Add(valid_sources[j]);
                    }

                    // Recipients outside the copied set are reported but kept.
                    for (int j = 0; j < par.Recipients.Count; j++)
                    {
                        IGH_DocumentObject par_owner = GrasshopperGraphUtils.getParameterParent(par.Recipients[j]);
                        if (par_owner == null || !objs_ref_map.ContainsKey(par_owner.InstanceGuid))
                        {
                            Rhino.RhinoApp.WriteLine("invalid out edge found.");
                        }
                    }

                    // 2. make sure that the outputs are populated
                    // floating params active when they are sources but not when 
                    // they are just destinations, could also collect their data
                    // each frame.
                    if (valid_sources.Count > 0) par.ClearData();
                    else par.CollectData();                    
                }
            }

            // Returned even when the count check above logged a mismatch.
            return cpy_doc;
        }

        /// <summary>
        /// Copies a single object through an XML round trip and then clears every input source and
        /// output recipient. The copy is left unwired whether it is a component or a floating
        /// parameter.
        /// </summary>
        public static IGH_DocumentObject duplicateObject(IGH_DocumentObject obj) {

            List<IGH_DocumentObject> objs_list = new List<IGH_DocumentObject>();
            objs_list.Add(obj);

            GH_Archive archive = new GH_Archive();
            GH_IWriter top_node = archive.CreateTopLevelNode("dummy");
            GH_Document doc = new GH_Document();
            GH_Document cpy_doc = new GH_Document();
            doc.Write(top_node, objs_list);

            string xml_doc = archive.Serialize_Xml();
            GH_Archive ncp_archive = new GH_Archive();
            ncp_archive.Deserialize_Xml(xml_doc);
            ncp_archive.ExtractObject(cpy_doc, "dummy");


            // set all sources and recipients of the copied obs to empty
            IGH_DocumentObject working_obj = cpy_doc.Objects[0];
            if (working_obj is GH_Component) {
                GH_Component comp = (GH_Component)working_obj;
                for (int i = 0; i < comp.Params.Input.Count; i++)
                    comp.Params.Input[i].Sources.Clear();
                for (int i = 0; i < comp.Params.Output.Count; i++)
                    comp.Params.Output[i].Recipients.Clear();
            }
            else if (working_obj is IGH_Param)
            {
                IGH_Param par = (IGH_Param)working_obj;
                par.Sources.Clear();
                par.Recipients.Clear();
            }

            // Returns the first object of the scratch document, which holds only this copy.
            return working_obj;
        }

        /// <summary>
        /// A copy of a parameter with no wires, for the private document.
        /// </summary>
        public static IGH_Param DuplicateParameter(IGH_Param p) {
            return (IGH_Param)duplicateObject(p);
        }

        public static IterNode duplicateNode(IterNode n) {
            // The copy keeps the original node's Id, so markers and lookups keyed by Id treat both
            // as the same node. The new IterNode rebuilds its parameters and layout from the
            // unwired copy.
            GH_ActiveObject obj_cpy = (GH_ActiveObject) NetworkDuplicator.duplicateObject(n.GHObject);
            return new IterNode(n.Id, obj_cpy);
        }


    }
}
