using System;
using Grasshopper.Kernel;
using System.Collections.Generic;
using GH_IO.Serialization;
using GH_IO;
using Rhino;

namespace Octopus.Loop.graph
{
    /// <summary>
    /// This class provides a set of static methods to duplicate entire networks of objects.
    /// These methods DO NOT duplicate any volatile data, this includes any geometry already 
    /// referenced by these objects. Only the persistent data is duplicated.
    /// 
    /// This class was created because:
    /// 1) We need to create a new instance of the GH_Document for several activities
    /// 2) We need to call ScheduleSolution and GH_Document do not offer this method to be visible, 
    ///    but there is a call back of notification saying a new document has been created.
    /// 3) Although the GH_Document offers a method to extract objects 
    ///    (extract(List<IGH_DocumentObject>) it doesn't seem to be working.
    /// </summary>
    public class NetworkDuplicator
    {
        /// <summary>
        /// The constructor is private to make sure that all methods are static
        /// </summary>
        private NetworkDuplicator(){}


        /// <summary>
        /// Creates a copy of the given document.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static GH_Document duplicateDocument(GH_Document doc)
        {

            //serialize the document
            GH_Archive archive = new GH_Archive();
            // Reading back must use the same chunk name, "dummy", that is written here.
            GH_IWriter ghwriter = archive.CreateTopLevelNode("dummy");
            doc.Write(ghwriter);
            // A binary round trip gives a new document built from the serialized state.
            byte[] data = archive.Serialize_Binary();

            //create the duplicate documents
            GH_Document doc_dup = new GH_Document();

            GH_Archive archive_dup = new GH_Archive();
            archive_dup.Deserialize_Binary(data);
            archive_dup.ExtractObject(doc_dup, "dummy");


            return doc_dup;
        }

        /// <summary>
        /// Creates a copy of the objects given in the list. If an object reference another
        /// then the new one will be created to reference the new object.
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public static GH_Document duplicateObjects(List<IGH_DocumentObject> objs)
        {
            //we need to unique the objects through the guid, because
            //duplicated objects stop networks from being duplicated
            Dictionary<Guid, IGH_DocumentObject> duplicated = new Dictionary<Guid, IGH_DocumentObject>();

            //add all objects
            List<IGH_DocumentObject> unique_objs = new List<IGH_DocumentObject>();
            // Duplicates are collapsed by InstanceGuid, keeping the first occurrence and its
            // order.
            for (int i = 0; i < objs.Count; i++)
            {
                IGH_DocumentObject obj = objs[i];
                if (!duplicated.ContainsKey(obj.InstanceGuid))
                {
                    duplicated.Add(obj.InstanceGuid, obj);
                    unique_objs.Add(obj);
                }
            }


            //serialize the list of objects
            GH_Archive archive = new GH_Archive();
            GH_IWriter ghwriter = archive.CreateTopLevelNode("dummy");
            GH_Document doc_src = new GH_Document();
            GH_Document doc_dup = new GH_Document();
            doc_src.Write(ghwriter, unique_objs);
            byte[] data = archive.Serialize_Binary();

            GH_Archive archive_dup = new GH_Archive();
            archive_dup.Deserialize_Binary(data);
            archive_dup.ExtractObject(doc_dup, "dummy");


            //test if all objects where duplicated
            //this is also required to unlock the new duplicated objects connections, so at the end of this method
            //the duplicated objects will be valid GH objects
            IList<IGH_DocumentObject> objs_dup = doc_dup.Objects;

            // Compares against the input count, not the deduplicated count, so repeated inputs
            // also trigger this message.
            if(objs_dup.Count != objs.Count)
            {
                RhinoApp.WriteLine("duplicateObjects: objects duplicated doesn't match original size.");
            }

            for (int i = 0; i < objs_dup.Count; i++)
            {
                IGH_DocumentObject obj_dup = objs_dup[i];

                //Now lets reconnect all objects if they are components

                //get the original obj reference for this object
                IGH_DocumentObject originalObj = null;
                // The lookup assumes that deserialisation keeps each object's InstanceGuid.
                duplicated.TryGetValue(obj_dup.InstanceGuid, out originalObj);

                // Aborts with null, leaving doc_dup half-processed and not returned.
                if (originalObj == null)
                {
                    RhinoApp.WriteLine("duplicateObjects: object thas was duplicated but not found after duplication");
                    return null;
                }


                if (obj_dup is GH_Component)
                {
                    GH_Component comp_dup = (GH_Component)obj_dup;

                    //now lets go through the hardlinks 
                    for (int j = 0; j < comp_dup.Params.Input.Count; j++)
                    {
                        List<IGH_Param> list = new List<IGH_Param>();
                        IList<IGH_Param> sources = comp_dup.Params.Input[j].Sources;

                        for (int k = 0; k < sources.Count; k++)
                        {
                            IGH_DocumentObject obj = GrasshopperGraphUtils.getParameterParent(sources[k]);

                            //now we determine if the source param parent object is also in our link list
                            if (obj != null && duplicated.ContainsKey(obj.InstanceGuid))
                            {
                                list.Add(sources[k]);
                            }
                        }

                        //remove all sources that are out of the list of duplicated objects
                        comp_dup.Params.Input[j].Sources.Clear();

                        for (int k = 0; k < list.Count; k++)
                        {
                            comp_dup.Params.Input[j].Sources.Add(list[k]);
                        }
                    }


                    //now lets go through softlinks of the output params
                    for (int j = 0; j < comp_dup.Params.Output.Count; j++)
                    {
                        // Outputs lose their computed data, so the copy starts without volatile
                        // results.
                        comp_dup.Params.Output[j].ClearData();

                        IList<IGH_Param> tars = comp_dup.Params.Output[j].Recipients;

                        for (int k = 0; k < tars.Count; k++)
                        {
                            IGH_DocumentObject obj = GrasshopperGraphUtils.getParameterParent(tars[k]);

                            //now we determine if the target param parent object is also in our link list
                            if (obj == null || !duplicated.ContainsKey(obj.InstanceGuid))
                            {
                                RhinoApp.WriteLine("invalid out edge found.");
                            }
                        }
                    }
                }
                //REMEMBER: If the duplicated object is a component like, make sure its not a floating parameter also, cause
                //the floating parameters do not have sources and outlets...outlets because they are stored in a different list.
                else if (obj_dup is IGH_Param) 
                {
                    IGH_Param param_dup = (IGH_Param)obj_dup;

                    //same as above
                    List<IGH_Param> list = new List<IGH_Param>();

                    for (int k = 0; k < param_dup.Sources.Count; k++)
                    {
                        IGH_DocumentObject obj = GrasshopperGraphUtils.getParameterParent(param_dup.Sources[k]);
                        
                        // Null parents are filtered out so that no null source is put back.
                        if (obj != null && duplicated.ContainsKey(obj.InstanceGuid))
                        {
                            list.Add(param_dup.Sources[k]);
                        }
                    }

                    param_dup.Sources.Clear();

                    //make sure no null object is set here, because if one is, the whole
                    //GH_Document duplicated is corrupted
                    for (int k = 0; k < list.Count; k++)
                    {
                        param_dup.Sources.Add(list[k]);
                    }


                    for (int k = 0; k < param_dup.Recipients.Count; k++)
                    {
                        IGH_DocumentObject obj = GrasshopperGraphUtils.getParameterParent(param_dup.Recipients[k]);
                        
                        if (obj == null || !duplicated.ContainsKey(obj.InstanceGuid))
                        {
                            RhinoApp.WriteLine("invalid out edge found.");
                        }
                    }

                    // A wired floating parameter clears its data; an unwired one recollects its
                    // persistent data as its own value.
                    if(list.Count > 0)
                    {
                        param_dup.ClearData();
                    }
                    else
                    {
                        param_dup.CollectData();
                    }
                }
            }

            //new list of duplicated objects connected
            return doc_dup;
        }

        /// <summary>
        /// Duplicates the object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IGH_DocumentObject duplicateObject(IGH_DocumentObject obj)
        {
            
            List<IGH_DocumentObject> objs = new List<IGH_DocumentObject>();
            objs.Add(obj);

            //serialize the list of objects
            GH_Archive archive = new GH_Archive();
            GH_IWriter writer = archive.CreateTopLevelNode("dummy");
            GH_Document doc_src = new GH_Document();
            GH_Document doc_dup = new GH_Document();
            doc_src.Write(writer, objs);
            // Uses XML where the other methods use binary; the chunk name must match again.
            string data = archive.Serialize_Xml();

            GH_Archive archive_dup = new GH_Archive();
            archive_dup.Deserialize_Xml(data);
            archive_dup.ExtractObject(doc_dup, "dummy");

            // Assumes that exactly one object comes back. An empty document throws here.
            IGH_DocumentObject obj_dup = doc_dup.Objects[0];

            //if its a component we just reset the connections
            if (obj_dup is GH_Component)
            {
                GH_Component comp_dup = (GH_Component)obj_dup;

                for (int j = 0; j < comp_dup.Params.Input.Count; j++)
                {
                    comp_dup.Params.Input[j].Sources.Clear();
                }


                for (int j = 0; j < comp_dup.Params.Output.Count; j++)
                {
                    comp_dup.Params.Output[j].Recipients.Clear();
                }
            }
            //For floating params: also clear the sources and recipients, and don't test if
            //is input or output, it basically have both
            else if (obj_dup is IGH_Param)
            {
                IGH_Param param = (IGH_Param)obj_dup;
                param.Sources.Clear();
                param.Recipients.Clear();
            }

            return obj_dup;
        }

        public static IterNode duplicateNode(IterNode n)
        {
            // Throws InvalidCastException if the copy is not a GH_ActiveObject. The node keeps the
            // original id.
            GH_ActiveObject obj_dup = (GH_ActiveObject)duplicateObject(n.GHObject);
            return new IterNode(n.Id, obj_dup);
        }
    }
}
