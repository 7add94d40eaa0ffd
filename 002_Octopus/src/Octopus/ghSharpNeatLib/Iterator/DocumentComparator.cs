/*
 * Decides whether a Grasshopper document has the same structure as the internal document of an
 * IteratorDocument, leaving out the external propagate and receive parameters and the extra wires
 * they add. The constructor indexes those external parameters and, for each parameter they target,
 * the external ids wired to it. DocumentsEqual walks the objects of the internal document, finds
 * the object with the same instance id in the other document and passes the pair to ObjectsEqual.
 * ObjectsEqual checks type and ids, then compares each parameter through ParametersEqual, which
 * uses the target indexes to skip external sources and recipients.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino;

namespace Octopus.ghSharpNeatLib.Iterator
{
    /// <summary>
    /// Compares two document and gives true if they are equal.
    /// Different instances of the same document are not equal
    /// </summary>
    public class DocumentComparator
    {
        /// <summary>
        /// Logging switch: every message in this class except the one in the catch of
        /// ParametersEqual is printed only when this is true, and as a readonly false field it
        /// stays off.
        /// </summary>
        readonly bool DEBUG = false;

        /// <summary>
        /// Supplies the internal document and the external parameter lists; it is read in the
        /// constructor and again in each DocumentsEqual call.
        /// </summary>
        IteratorDocument document;

        /// <summary>
        /// External parameters keyed by instance Guid string; DocumentsEqual uses only the keys, to
        /// skip these objects.
        /// </summary>
        Dictionary<string, IGH_Param> propagateMap;
        Dictionary<string, IGH_Param> receiverMap;

        /// <summary>
        /// Reverse index from the Guid string of a parameter wired to a propagate parameter to the
        /// Guid strings of every propagate parameter wired to it. For example, if propagates P1 and
        /// P2 both target input T, then propagateTargets[T] = [P1, P2]; receiverTargets is built
        /// the same way from the receive parameters.
        /// </summary>
        Dictionary<string, List<string>> propagateTargets;
        Dictionary<string, List<string>> receiverTargets;

        /// <summary>
        /// Builds all four maps once, so a later change to Propagate, Receive or their Targets is
        /// not seen by this instance. An external parameter listed twice makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public DocumentComparator( IteratorDocument document )
        {
            this.document = document;
            this.propagateTargets = new Dictionary<string, List<string>>();
            this.receiverTargets = new Dictionary<string, List<string>>();

            propagateMap = new Dictionary<string,IGH_Param>();
            receiverMap = new Dictionary<string,IGH_Param>();

            for (int i = 0; i < this.document.Propagate.Count; i++)
            {
                ExternalParameter parameter = this.document.Propagate[i];
                propagateMap.Add(parameter.GHParam.InstanceGuid.ToString(), parameter.GHParam);

                for (int j = 0; j < parameter.Targets.Count; j++)
                {
                    string targetId = parameter.Targets[j].GHParam.InstanceGuid.ToString();
                    List<string> sourceIds;

                    // The list is created the first time a target is seen, so a target fed by
                    // several external parameters collects all of their ids.
                    if (!propagateTargets.TryGetValue(targetId, out sourceIds))
                    {
                        sourceIds = new List<string>();
                        propagateTargets.Add(targetId, sourceIds);
                    }

                    sourceIds.Add(parameter.GHParam.InstanceGuid.ToString());
                }
            }

            // Same indexing for the receive parameters: receiverTargets[t] lists the receivers
            // whose Targets include t, and ParametersEqual matches these against the recipients of
            // t.
            for (int i = 0; i < this.document.Receive.Count; i++)
            {
                ExternalParameter parameter = this.document.Receive[i];

                receiverMap.Add(parameter.GHParam.InstanceGuid.ToString(), parameter.GHParam);

                for (int j = 0; j < parameter.Targets.Count; j++)
                {
                    string targetId = parameter.Targets[j].GHParam.InstanceGuid.ToString();
                    List<string> sourceIds;

                    if (!receiverTargets.TryGetValue(targetId, out sourceIds))
                    {
                        sourceIds = new List<string>();
                        receiverTargets.Add(targetId, sourceIds);
                    }

                    sourceIds.Add(parameter.GHParam.InstanceGuid.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true at once when other is the same object as the internal document. Otherwise
        /// it returns true only if each non-external object of the internal document has an equal
        /// counterpart with the same instance Guid in other, and it stops at the first mismatch.
        /// Objects present only in other are never visited.
        /// </summary>
        public bool DocumentsEqual ( GH_Document other )
        {
            GH_Document doc1 = document.InternalDocument;

            if (doc1 == other)
                return true;

            Dictionary<string, IGH_DocumentObject> docMap = new Dictionary<string, IGH_DocumentObject>();

            List<IGH_DocumentObject> missingIn1 = new List<IGH_DocumentObject>();
            List<IGH_DocumentObject> missingIn2 = new List<IGH_DocumentObject>();

            for (int i = 0; i < doc1.ObjectCount; i++)
            {
                IGH_DocumentObject obj1 = doc1.Objects[i];

                // External parameters are left out of the object comparison; their wires are
                // filtered inside ParametersEqual instead.
                if (propagateMap.ContainsKey(obj1.InstanceGuid.ToString())
                           || receiverMap.ContainsKey(obj1.InstanceGuid.ToString()))
                {
                    // An id listed as external must belong to a parameter; any other object ends
                    // the comparison with false.
                    if (!(obj1 is IGH_Param))
                    {
                        if (DEBUG)
                            RhinoApp.WriteLine("Invalid external parameter");
                        return false;
                    }

                    continue; // don't check external parameters
                }

                // The lookup is by instance Guid, so a match depends on both documents sharing
                // instance ids.
                IGH_DocumentObject obj2 = other.FindObject(obj1.InstanceGuid, true);

                if (obj2 == null)
                {
                    if (DEBUG)
                        RhinoApp.WriteLine("Object [" + obj1.Name + "] not found");
                    return false;
                }

                docMap.Add(obj1.InstanceGuid.ToString(), obj1);
                
                if (!ObjectsEqual(obj1, obj2)) 
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks runtime type, ComponentGuid and InstanceGuid, then the parameters. A component
        /// compares its inputs and outputs pairwise by index once the counts agree, and a
        /// standalone parameter is compared on both sides. Any other object passes after the id
        /// checks.
        /// </summary>
        private bool ObjectsEqual(IGH_DocumentObject obj1, IGH_DocumentObject obj2)
        {
            if (!obj1.GetType().Equals(obj2.GetType()))
            {
                if (DEBUG)
                    RhinoApp.WriteLine("Object not equal");
                return false;
            }

            if (!obj1.ComponentGuid.Equals(obj2.ComponentGuid))
            {
                if (DEBUG)
                    RhinoApp.WriteLine("Object static id do not match");
                return false;
            }

            if (!obj1.InstanceGuid.Equals(obj2.InstanceGuid))
            {
                if (DEBUG)
                    RhinoApp.WriteLine("Object instance id do not match");
                return false;
            }

            if (obj1 is IGH_Component)
            {
                IGH_Component c1 = (IGH_Component)obj1;
                IGH_Component c2 = (IGH_Component)obj2;

                if (DEBUG)
                    RhinoApp.WriteLine("Check " + obj1.Name);

                // The counts are compared before the index loops so that the c2 lists below are
                // indexed in range.
                if (c1.Params.Input.Count != c2.Params.Input.Count)
                {
                    if (DEBUG)
                        RhinoApp.WriteLine("Object input parameters do not match");
                    return false;
                }

                if (c1.Params.Output.Count != c2.Params.Output.Count)
                {
                    if (DEBUG)
                        RhinoApp.WriteLine("Object output parameters do not match");
                    return false;
                }

                for (int i = 0; i < c1.Params.Input.Count; i++)
                {
                    // The third argument selects what ParametersEqual checks: 1 compares sources,
                    // 2 compares recipients and 3 compares both.
                    if (!ParametersEqual(c1.Params.Input[i], c2.Params.Input[i], 1))
                        return false;
                }

                for (int i = 0; i < c1.Params.Output.Count; i++)
                {
                    if (!ParametersEqual(c1.Params.Output[i], c2.Params.Output[i], 2))
                        return false;
                }
            }
            else if (obj1 is IGH_Param)
            {
                IGH_Param param1 = (IGH_Param)obj1;
                IGH_Param param2 = (IGH_Param)obj2;

                if (!ParametersEqual(param1, param2, 3))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Walks the base-class chain of type and returns the first closed generic type whose
        /// definition is genericType, or null when the chain ends. For example, for a class
        /// deriving from List&lt;int&gt; with genericType typeof(List&lt;&gt;), it returns
        /// typeof(List&lt;int&gt;). Interfaces are not searched.
        /// </summary>
        public static System.Type GetGenericType(System.Type type, System.Type genericType)
        {
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == genericType))
            {
                return type;
            }
            System.Type baseType = type.BaseType;
            if (baseType == null)
            {
                return null;
            }
            return GetGenericType(baseType, genericType);
        }

        /// <summary>
        /// side is a bit mask in which bit 1 compares sources and bit 2 compares recipients. p1
        /// comes from the internal document and p2 from the other one; p1 may carry extra wires to
        /// external parameters, which are subtracted from the counts and skipped.
        /// </summary>
        private bool ParametersEqual(IGH_Param p1, IGH_Param p2, int side)
        {
            try
            {
                if (!p1.GetType().Equals(p2.GetType()))
                {
                    if (DEBUG)
                        RhinoApp.WriteLine("Parameter types do not match");
                    return false;
                }

                Guid guid = p1.InstanceGuid;
                if (!guid.Equals(p2.InstanceGuid))
                {
                    if (DEBUG)
                        RhinoApp.WriteLine("Parameter instance id do not match");
                    return false;
                }

                if ((side & 1) != 0)
                {
                    List<string> propSources;
                    bool is_prop_targ =
                        propagateTargets.TryGetValue(p1.InstanceGuid.ToString(), out propSources);

                    // The expected source count leaves out the external propagate wires. For
                    // example, p1 with sources [A, P, B] and propagateTargets[p1] = [P] gives 3 -
                    // 1 = 2, so p2 must have exactly two sources.
                    int prop_targ_count = (propSources != null) ? propSources.Count : 0;
                    if (p1.SourceCount - prop_targ_count != p2.SourceCount)
                    {
                        if (DEBUG)
                            RhinoApp.WriteLine("Parameter source count miss match");
                        return false;
                    }

                    if (is_prop_targ)
                    {
                        // need to consider filtering non-external params
                        int q = 0;
                        // q advances only over non-external sources. In the example, A is compared
                        // with p2.Sources[0] and B with p2.Sources[1], so order still matters.
                        for (int i = 0; i < p1.SourceCount; ++i )
                        {
                            if (!propSources.Contains(p1.Sources[i].InstanceGuid.ToString()))
                            {
                                if (!p1.Sources[i].InstanceGuid.Equals(p2.Sources[q++].InstanceGuid))
                                {
                                    if (DEBUG)
                                        RhinoApp.WriteLine("Parameter sources do not match");
                                    return false;
                                }
                            }
                            
                        }
                    } else {
                        // simple comparison
                        for (int i = 0; i < p1.SourceCount; i++)
                        {
                            // With no external wires on p1, the sources must match one to one and
                            // in the same order.
                            if (!p1.Sources[i].InstanceGuid.Equals(p2.Sources[i].InstanceGuid))
                            {
                                if (DEBUG)
                                    RhinoApp.WriteLine("Parameter sources do not match");
                                return false;
                            }
                        }
                    }
                }

                if ((side & 2) != 0)
                {
                    List<string> propTargets;
                    bool is_recv_targ =
                        receiverTargets.TryGetValue(p1.InstanceGuid.ToString(), out propTargets);

                    // The recipient side mirrors the source side using receiverTargets: recipients
                    // that are receive parameters are subtracted from the count and skipped in the
                    // ordered comparison.
                    int recv_targ_count = (propTargets != null) ? propTargets.Count : 0;
                    if (p1.Recipients.Count - recv_targ_count  != p2.Recipients.Count)
                    {
                        if (DEBUG)
                            RhinoApp.WriteLine("Parameter target count miss match");
                        return false;
                    }

                    if (is_recv_targ)
                    {
                        // need to consider filtering non-external params
                        int q = 0;
                        for (int i = 0; i < p1.Recipients.Count; ++i )
                        {
                            if (!propTargets.Contains(p1.Recipients[i].InstanceGuid.ToString()))
                            {
                                if (!p1.Recipients[i].InstanceGuid.Equals(p2.Recipients[q++].InstanceGuid))
                                {
                                    if (DEBUG)
                                        RhinoApp.WriteLine("Parameters target do not match");
                                    return false;
                                }
                            }
                        }
                    } else {
                        for (int i = 0; i < p1.Recipients.Count; i++)
                        {
                            if (!p1.Recipients[i].InstanceGuid.Equals(p2.Recipients[i].InstanceGuid))
                            {
                                if (DEBUG)
                                    RhinoApp.WriteLine("Parameters target do not match");
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // An exception raised during the checks is logged here, regardless of DEBUG, with
                // the parameter name and the name of its top-level owner.
                RhinoApp.WriteLine("error in comparator: " + p1.Name + "    " + p1.Attributes.GetTopLevel.DocObject.Name);
            }

            return true;
        }
    }
}
