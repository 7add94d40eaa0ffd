/*
 * Checks whether another Grasshopper document has the same object graph as the iterator's internal
 * document, ignoring the external propagate and receiver parameters and the wires they add. The
 * constructor indexes those external parameters by instance GUID. For every parameter they are
 * wired to, it also records which external parameters feed it or take from it. DocumentsEqual
 * matches each remaining internal object to the other document by instance GUID and passes the
 * pair to ObjectsEqual, which compares type, ids and, for components, every input and output
 * through ParametersEqual. ParametersEqual uses the recorded lists to leave external wires out of
 * source and recipient comparisons.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using Octopus.Loop;

using Rhino;

namespace Octopus.Loop
{
    public class DocumentComparator
    {
        /// <summary>
        /// Gates every diagnostic message written to the Rhino command line except the one in the
        /// ParametersEqual catch block.
        /// </summary>
        readonly private bool DEBUG = false;

        /// <summary>
        /// Supplies the propagate and receiver lists, read once in the constructor, and the
        /// internal document, read on each DocumentsEqual call.
        /// </summary>
        private IteratorDocument document;

        /// <summary>
        /// External propagate and receiver parameters keyed by their instance GUID string;
        /// DocumentsEqual uses the keys to skip these objects.
        /// </summary>
        private Dictionary<String, IGH_Param> propagateMap;
        private Dictionary<String, IGH_Param> receiverMap;

        /// <summary>
        /// Keyed by the GUID string of a parameter an external parameter is wired to; each value
        /// lists the GUID strings of the propagate (or receiver) parameters wired to it, so
        /// ParametersEqual can discount those wires.
        /// </summary>
        private Dictionary<String, List<String>> propagateTargets;
        private Dictionary<String, List<String>> receiverTargets;

        public DocumentComparator(IteratorDocument document)
        {
            this.document = document;

            this.propagateTargets = new Dictionary<string, List<string>>();
            this.receiverTargets = new Dictionary<string, List<string>>();

            this.propagateMap = new Dictionary<String, IGH_Param>();
            this.receiverMap = new Dictionary<String, IGH_Param>();

            // The maps are built once here, so later changes to the external lists are not seen;
            // Dictionary.Add throws if the same parameter appears twice in one list.
            for (int i = 0; i < this.document.Propagate.Count; i++)
            {
                ExternalParameter ext_param = this.document.Propagate[i];

                this.propagateMap.Add(ext_param.GHParam.InstanceGuid.ToString(), ext_param.GHParam);
                
                for (int j = 0; j < ext_param.Targets.Count; j++)
                {
                    String target_id = ext_param.Targets[j].GHParam.InstanceGuid.ToString();
                    List<String> targetList;

                    // Several external parameters may share a target, e.g. propagates P1 and P2
                    // both feeding input T give propagateTargets[T] = [P1, P2].
                    if (!this.propagateTargets.TryGetValue(target_id, out targetList))
                    {
                        targetList = new List<string>();

                        this.propagateTargets.Add(target_id, targetList);
                    }

                    targetList.Add(ext_param.GHParam.InstanceGuid.ToString());
                }
            }

            for (int i = 0; i < this.document.Receive.Count; i++)
            {
                ExternalParameter ext_param = this.document.Receive[i];

                this.receiverMap.Add(ext_param.GHParam.InstanceGuid.ToString(), ext_param.GHParam);

                for (int j = 0; j < ext_param.Targets.Count; j++)
                {
                    String target_id = ext_param.Targets[j].GHParam.InstanceGuid.ToString();
                    List<String> targetList;

                    if (!this.receiverTargets.TryGetValue(target_id, out targetList))
                    {
                        targetList = new List<string>();

                        this.receiverTargets.Add(target_id, targetList);
                    }

                    targetList.Add(ext_param.GHParam.InstanceGuid.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true only if every non-external object of the internal document has a
        /// counterpart with the same instance GUID in other and ObjectsEqual accepts the pair;
        /// objects present only in other are not looked for.
        /// </summary>
        public bool DocumentsEqual(GH_Document other)
        {
            GH_Document document = this.document.InternalDocument;

            // The same instance is equal by definition, so the walk is skipped.
            if(document == other)
            {
                return true;
            }

            Dictionary<String, IGH_DocumentObject> objMap = new Dictionary<string, IGH_DocumentObject>();

            List<IGH_DocumentObject> missing_props = new List<IGH_DocumentObject>();
            List<IGH_DocumentObject> missing_receivers = new List<IGH_DocumentObject>();

            for (int i = 0; i < document.ObjectCount; i++)
            {
                var obj = document.Objects[i];

                // External parameters are not looked up in other, but they must still be
                // parameters, otherwise the documents are reported unequal.
                if (this.propagateMap.ContainsKey(obj.InstanceGuid.ToString()) ||
                    this.receiverMap.ContainsKey(obj.InstanceGuid.ToString()))
                {
                    if(!(obj is IGH_Param))
                    {
                        if(DEBUG)
                            RhinoApp.WriteLine("Invalid external parameter");

                        return false;
                    }

                    continue;
                }

                IGH_DocumentObject comp = other.FindObject(obj.InstanceGuid, true);

                // The first object without a counterpart ends the comparison with false.
                if (comp == null)
                {
                    if (DEBUG)
                        RhinoApp.WriteLine("Object [" + obj.Name + "] not found");

                    return false;
                }

                objMap.Add(obj.InstanceGuid.ToString(), obj);

                if (!this.ObjectsEqual(obj, comp))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares two objects already paired by instance GUID: same runtime type, same
        /// ComponentGuid, same InstanceGuid, then their parameters. Component inputs and outputs
        /// are compared pairwise by index, so the same parameters in another order count as
        /// unequal.
        /// </summary>
        private bool ObjectsEqual(IGH_DocumentObject obj1, IGH_DocumentObject obj2)
        {
            if (!obj1.GetType().Equals(obj2.GetType()))
            {
                if(this.DEBUG)
                    RhinoApp.WriteLine("Object not equal");

                return false;
            }

            if (!obj1.ComponentGuid.Equals(obj2.ComponentGuid))
            {
                if (this.DEBUG)
                    RhinoApp.WriteLine("Object static id do not match");

                return false;
            }

            if (!obj1.InstanceGuid.Equals(obj2.InstanceGuid))
            {
                if (this.DEBUG)
                    RhinoApp.WriteLine("Object instance id do not match");

                return false;
            }

            // Side 1 checks only the sources of inputs and side 2 only the recipients of outputs;
            // a free-standing parameter gets 3, so both its sources and its recipients are
            // checked.
            if (obj1 is IGH_Component)
            {
                var comp1 = (IGH_Component)obj1;
                var comp2 = (IGH_Component)obj2;

                if (this.DEBUG)
                    RhinoApp.WriteLine("Check " + obj1.Name);
                
                if (comp1.Params.Input.Count != comp2.Params.Input.Count)
                {
                    if (this.DEBUG)
                        RhinoApp.WriteLine("Object input parameters do not match");
                    
                    return false;
                }

                if (comp1.Params.Output.Count != comp2.Params.Output.Count)
                {
                    if (this.DEBUG)
                        RhinoApp.WriteLine("Object output parameters do not match");
                    
                    return false;
                }

                for (int i = 0; i < comp1.Params.Input.Count; i++)
                {
                    if (!this.ParametersEqual(comp1.Params.Input[i], comp2.Params.Input[i], 1))
                        return false;
                }

                for (int i = 0; i < comp1.Params.Output.Count; i++)
                {
                    if (!this.ParametersEqual(comp1.Params.Output[i], comp2.Params.Output[i], 2))
                        return false;
                }
            }
            else if (obj1 is IGH_Param)
            {
                var param1 = (IGH_Param)obj1;
                var param2 = (IGH_Param)obj2;

                if (!this.ParametersEqual(param1, param2, 3))
                    return false;
            }

            // Objects that are neither components nor parameters pass once their type and ids
            // agree.
            return true;
        }

        /// <summary>
        /// Walks up the base-class chain until it finds a constructed generic type whose definition
        /// is genericType, e.g. a class deriving from List&lt;int&gt; with typeof(List&lt;&gt;)
        /// yields List&lt;int&gt;; returns null when the chain ends. Interfaces are not searched.
        /// </summary>
        public static Type GetGenericType(Type type, Type genericType)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericType)
            {
                return type;
            }
            else
            {
                Type baseType = type.BaseType;

                if (baseType == null)
                {
                    return null;
                }
                else
                {
                    return GetGenericType(baseType, genericType);
                }
            }
        }

        /// <summary>
        /// side is a bit mask: bit 1 compares sources (wires into p1), bit 2 compares recipients
        /// (wires out of p1). Wires to external parameters exist only on p1's side, so they are
        /// removed from both the count and the sequence before comparing with p2.
        /// </summary>
        private bool ParametersEqual(IGH_Param p1, IGH_Param p2, int side)
        {
            try
            {
                if (!p1.GetType().Equals(p2.GetType()))
                {
                    if(this.DEBUG)
                        RhinoApp.WriteLine("Parameter types do not match");
                    
                    return false;
                }

                if (!p1.InstanceGuid.Equals(p2.InstanceGuid))
                {
                    if(this.DEBUG)
                        RhinoApp.WriteLine("Parameter instance id do not match");
                    
                    return false;
                }

                // check inputs
                if((side & 1) != 0)
                {
                    List<String> propagateList;
                    bool hasPropagateTarget = this.propagateTargets.TryGetValue(p1.InstanceGuid.ToString(), out propagateList);

                    // Example: p1 sources [A, X, B] with X a propagate parameter against p2
                    // sources [A, B] gives 3 - 1 = 2, matching p2's count.
                    int targetDiff = (propagateList != null) ? propagateList.Count : 0;

                    if(p1.SourceCount - targetDiff != p2.SourceCount)
                    {
                        if(this.DEBUG)
                            RhinoApp.WriteLine("Parameter source count miss match");
                        
                        return false;
                    }

                    if(hasPropagateTarget)
                    {
                        // skip external targets
                        int j = 0;
                        // j advances through p2's sources only for non-external entries; in the
                        // example X is skipped and A, B are compared with p2's indices 0 and 1, so
                        // the order of sources must agree.
                        for (int i = 0; i < p1.SourceCount; i++)
                        {
                            if (!propagateList.Contains(p1.Sources[i].InstanceGuid.ToString()))
                            {
                                if (!p1.Sources[i].InstanceGuid.Equals(p2.Sources[j++].InstanceGuid))
                                {
                                    if (this.DEBUG)
                                        RhinoApp.WriteLine("Parameter sources do not match");

                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no external wires the sources must match one to one in the same
                        // order.
                        for (int i = 0; i < p1.SourceCount; i++)
                        {
                            if (!p1.Sources[i].InstanceGuid.Equals(p2.Sources[i].InstanceGuid))
                            {
                                if (this.DEBUG)
                                    RhinoApp.WriteLine("Parameter sources do not match");

                                return false;
                            }
                        }
                    }
    
                }

                // check outputs
                if ((side & 2) != 0)
                {
                    List<String> receiverList;
                    bool hasReceiverTarget = this.receiverTargets.TryGetValue(p1.InstanceGuid.ToString(), out receiverList);

                    // The same discount applies to receivers wired from p1, e.g. recipients [C, R]
                    // with R a receiver against [C] gives 2 - 1 = 1.
                    int targetDiff = (receiverList != null) ? receiverList.Count : 0;

                    if(p1.Recipients.Count - targetDiff != p2.Recipients.Count)
                    {
                        if(this.DEBUG)
                            RhinoApp.WriteLine("Parameter target count miss match");
                        
                        return false;
                    }

                    if(hasReceiverTarget)
                    {
                        // skip external targets
                        int j = 0;
                        for (int i = 0; i < p1.Recipients.Count; i++)
                        {
                            if (!receiverList.Contains(p1.Recipients[i].InstanceGuid.ToString()))
                            {
                                if (!p1.Recipients[i].InstanceGuid.Equals(p2.Recipients[j++].InstanceGuid))
                                {
                                    if (this.DEBUG)
                                        RhinoApp.WriteLine("Parameters target do not match");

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
                                if (this.DEBUG)
                                    RhinoApp.WriteLine("Parameters target do not match");

                                return false;
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                // An exception in any check is reported here with the parameter's name and its
                // top-level owner's name, and the method then returns true for this pair.
                RhinoApp.WriteLine("error in comparator: " + p1.Name + "    " + p1.Attributes.GetTopLevel.DocObject.Name);
            }

            return true;
        }
    }
}
