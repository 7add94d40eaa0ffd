/*
 * Decides whether a Grasshopper document still matches the internal document of an
 * IteratorDocument, leaving out the wires that run to its propagate and receiver parameters. The
 * constructor indexes those external parameters by instance id. For each parameter they target, it
 * also lists which external parameters point at it. DocumentsEqual walks every object of the
 * internal document, finds the object with the same instance id in the other document and compares
 * the pair through ObjectsEqual, which compares parameters with ParametersEqual. ParametersEqual
 * uses the target lists to discount the extra source and recipient wires, so both documents must
 * have the same wiring once those are removed.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace iterator
{
    /// <summary>
    /// Used to compare document attributes.
    /// </summary>
    public class DocumentComparator
    {
        //used for debug logging
        private readonly bool DEBUG = false;


        private IteratorDocument document;

        /// <summary>
        /// Instance id string of each propagate external parameter mapped to its Grasshopper
        /// parameter; together with receiverMap, its keys mark the objects DocumentsEqual does not
        /// compare.
        /// </summary>
        private Dictionary<string, IGH_Param> propagateMap;
        private Dictionary<string, IGH_Param> receiverMap;

        /// <summary>
        /// Instance id of a parameter targeted by propagate parameters, mapped to the ids of those
        /// propagates; a parameter targeted by two propagates gets a list of two.
        /// </summary>
        private Dictionary<string, List<string>> propagateTargets;
        /// <summary>
        /// Same shape as propagateTargets, built from the targets of the receiver parameters.
        /// </summary>
        private Dictionary<string, List<string>> receiverTargets;

        public DocumentComparator(IteratorDocument document)
        {
            this.document = document;

            this.propagateTargets = new Dictionary<string, List<string>>();
            this.receiverTargets = new Dictionary<string, List<string>>();

            this.propagateMap = new Dictionary<string, IGH_Param>();
            this.receiverMap = new Dictionary<string, IGH_Param>();

            for (int i = 0; i < this.document.Propagate.Count; i++)
            {
                ExternalParameter eParam = this.document.Propagate[i];
                // Dictionary.Add throws if two propagate entries share an instance id, so each
                // external parameter must appear once in document.Propagate.
                propagateMap.Add(eParam.GHParam.InstanceGuid.ToString(), eParam.GHParam);
                for (int j = 0; j < eParam.Targets.Count; j++)
                {
                    string key = eParam.Targets[j].GHParam.InstanceGuid.ToString();
                    List<string> list = null;
                    // The first external parameter aiming at a target creates its list; later ones
                    // append to the same list.
                    if (!propagateTargets.TryGetValue(key, out list))
                    {
                        list = new List<string>();
                        propagateTargets.Add(key, list);
                    }
                    list.Add(eParam.GHParam.InstanceGuid.ToString());
                }
            }

            for (int i = 0; i < this.document.Receive.Count; i++)
            {
                ExternalParameter eParam = this.document.Receive[i];
                receiverMap.Add(eParam.GHParam.InstanceGuid.ToString(), eParam.GHParam);
                for (int j = 0; j < eParam.Targets.Count; j++)
                {
                    string key = eParam.Targets[j].GHParam.InstanceGuid.ToString();
                    List<string> list = null;
                    if (!receiverTargets.TryGetValue(key, out list))
                    {
                        list = new List<string>();
                        receiverTargets.Add(key, list);
                    }
                    list.Add(eParam.GHParam.InstanceGuid.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true at once if other is the very same internal document object. Otherwise only
        /// objects of the internal document are looked up in other, so objects that exist only in
        /// other do not affect the result. The first mismatch returns false.
        /// </summary>
        public bool DocumentsEqual(GH_Document other)
        {
            GH_Document otherDoc = document.InternalDocument;

            if (otherDoc == other)
                return true;

            Dictionary<string ,IGH_DocumentObject> hash = new Dictionary<string, IGH_DocumentObject>();

            for (int i = 0; i < otherDoc.ObjectCount; i++)
            {
                IGH_DocumentObject obj = otherDoc.Objects[i];
                // External parameters themselves are not compared; the wires that reach other
                // objects from them are accounted for in ParametersEqual. An external id carried
                // by a non-parameter object counts as a mismatch.
                if ( propagateMap.ContainsKey(obj.InstanceGuid.ToString()) ||
                    receiverMap.ContainsKey(obj.InstanceGuid.ToString()))
                {
                    if (obj is IGH_Param)
                        continue;
                    else
                    {
                        if (DEBUG)
                            Rhino.RhinoApp.WriteLine("Invalid external parameter");
                        return false;
                    }
                }

                IGH_DocumentObject otherObj = other.FindObject(obj.InstanceGuid, true);
                if (otherObj == null)
                {
                    if (DEBUG)
                        Rhino.RhinoApp.WriteLine("Object [" + obj.Name + "] not found");
                    return false;
                }
                hash.Add(obj.InstanceGuid.ToString(), obj);
                if (!ObjectsEqual(obj, otherObj))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares runtime type, component id and instance id. For components it then pairs inputs
        /// and outputs by position: inputs are checked for sources only, outputs for recipients
        /// only, and stand-alone parameters for both.
        /// </summary>
        private bool ObjectsEqual(IGH_DocumentObject obj1, IGH_DocumentObject obj2)
        {
            if (!obj1.GetType().Equals(obj2.GetType()))
            {
                if (DEBUG)
                    Rhino.RhinoApp.WriteLine("Object not equal");
                return false;
            }

            if (!obj1.ComponentGuid.Equals(obj2.ComponentGuid))
            {
                if (DEBUG)
                    Rhino.RhinoApp.WriteLine("Object static id do not match");
                return false;
            }

            if (!obj1.InstanceGuid.Equals(obj2.InstanceGuid))
            {
                if (DEBUG)
                    Rhino.RhinoApp.WriteLine("Object instance id do not match");
                return false;
            }

            if (obj1 is IGH_Component)
            {
                IGH_Component c1 = (IGH_Component)obj1;
                IGH_Component c2 = (IGH_Component)obj2;

                if (DEBUG)
                    Rhino.RhinoApp.WriteLine("Check " + obj1.Name);

                if (c1.Params.Input.Count != c2.Params.Input.Count)
                {
                    if (DEBUG)
                        Rhino.RhinoApp.WriteLine("Object input parameters do not match");
                    return false;
                }

                if (c1.Params.Output.Count != c2.Params.Output.Count)
                {
                    if (DEBUG)
                        Rhino.RhinoApp.WriteLine("Object output parameters do not match");
                    return false;
                }
                for (int i = 0; i < c1.Params.Input.Count; i++)
                {
                    if (!ParametersEqual(c1.Params.Input[i], c2.Params.Input[i], REC_P_IN))
                        return false;
                }

                for (int i = 0; i < c1.Params.Output.Count; i++)
                {
                    if (!ParametersEqual(c1.Params.Output[i], c2.Params.Output[i], REC_P_OUT))
                        return false;
                }
            }
            else if(obj1 is IGH_Param)
            {
                IGH_Param p1 = (IGH_Param)obj1;
                IGH_Param p2 = (IGH_Param)obj2;

                if (!ParametersEqual(p1, p2, REC))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Walks up the base-type chain from type and returns the first constructed generic type
        /// whose definition is genericType, or null after passing the root. For example, a class
        /// deriving from List&lt;int&gt; with typeof(List&lt;&gt;) yields List&lt;int&gt;.
        /// </summary>
        public static Type GetGenericType(Type type, Type genericType)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericType)
            {
                return type;
            }

            Type baseType = type.BaseType;
            if (baseType == null)
            {
                return null;
            }

            return GetGenericType(baseType, genericType);
        }

        /// <summary>
        /// Bit flags for ParametersEqual: bit 1 checks sources against propagate wiring, and bit 2
        /// checks recipients against receiver wiring. REC_P_IN shares PROP's value, and REC (3)
        /// sets both bits.
        /// </summary>
        const int PROP = 1;
        const int REC_P_IN = 1;
        const int REC_P_OUT = 2;
        const int REC = 3;

        /// <summary>
        /// p1 comes from the internal document and p2 from the other document. Types and instance
        /// ids must match before the wiring checks selected by side run.
        /// </summary>
        private bool ParametersEqual(IGH_Param p1, IGH_Param p2, int side)
        {
            try
            {

                if (!p1.GetType().Equals(p2.GetType()))
                {
                    if (DEBUG)
                        Rhino.RhinoApp.WriteLine("Parameter types do not match");
                    return false;
                }

                if (!p1.InstanceGuid.Equals(p2.InstanceGuid))
                {
                    if (DEBUG)
                        Rhino.RhinoApp.WriteLine("Parameter instance id do not match");
                    return false;
                }
                
                if ((side & PROP) != 0)
                {
                    List<string> l1;
                    bool found = propagateTargets.TryGetValue(p1.InstanceGuid.ToString(), out l1);
                    // Wires from propagate parameters exist only on p1's side, so their count is
                    // removed first. For example, a p1 with 3 sources, one of them a propagate,
                    // must face a p2 with exactly 2.
                    int target_count = l1 != null ? l1.Count : 0;
                    if (p1.SourceCount - target_count != p2.SourceCount)
                    {
                        if (DEBUG)
                            Rhino.RhinoApp.WriteLine("Parameter source count miss match");
                        return false;
                    }
                    if (found)
                    {
                        // ind advances only over those sources of p1 that are not propagates, so
                        // p2's sources are matched in order against what remains. For example, p1
                        // sources [A, P, B] with P a propagate compare A with p2[0] and B with
                        // p2[1].
                        int ind = 0;
                        for (int i = 0; i < p1.SourceCount; ++i)
                        {
                            if (!l1.Contains(p1.Sources[i].InstanceGuid.ToString()))
                            {
                                if (!p1.Sources[i].InstanceGuid.Equals(p2.Sources[ind++].InstanceGuid))
                                {
                                    if (DEBUG)
                                        Rhino.RhinoApp.WriteLine("Parameter sources do not match");
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without propagate wires, the sources must match one to one in the same
                        // order.
                        for (int i = 0; i < p1.SourceCount; i++)
                        {
                            if (!p1.Sources[i].InstanceGuid.Equals(p2.Sources[i].InstanceGuid))
                            {
                                if (DEBUG)
                                    Rhino.RhinoApp.WriteLine("Parameter sources do not match");
                                return false;
                            }
                        }
                    }
                }

                if ((side & REC_P_OUT) != 0)
                {
                    List<string> l2;
                    bool found = receiverTargets.TryGetValue(p1.InstanceGuid.ToString(), out l2);
                    // Same discounting for recipients: receiver parameters wired to p1 are
                    // subtracted before the comparison with p2's recipient count.
                    int target_count = l2 != null ? l2.Count : 0;
                    if (p1.Recipients.Count - target_count != p2.Recipients.Count)
                    {
                        if (DEBUG)
                            Rhino.RhinoApp.WriteLine("Parameter target count miss match");
                        return false;
                    }
                    if (found)
                    {
                        int ind = 0;
                        for (int i = 0; i < p1.Recipients.Count; ++i)
                        {
                            if (!l2.Contains(p1.Recipients[i].InstanceGuid.ToString()))
                            {
                                if (!p1.Recipients[i].InstanceGuid.Equals(p2.Recipients[ind++].InstanceGuid))
                                {
                                    if (DEBUG)
                                        Rhino.RhinoApp.WriteLine("Parameters target do not match");
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < p1.Recipients.Count; i++)
                        {
                            if (!p1.Recipients[i].InstanceGuid.Equals(p2.Recipients[i].InstanceGuid))
                            {
                                if (DEBUG)
                                    Rhino.RhinoApp.WriteLine("Parameters target do not match");
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception is logged with the parameter name and its top-level object's name,
                // and the method then falls through to return true.
                Rhino.RhinoApp.WriteLine("error in comparator: " + p1.Name + "    " +p1.Attributes.GetTopLevel.DocObject.Name);
            }

            return true;
        }
    }
}
