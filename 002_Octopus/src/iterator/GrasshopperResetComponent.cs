/*
 * Keeps an ordered list of ParameterWrapper entries alongside a dictionary keyed by string id, so
 * parameters can be reached both by position and by id. Every RegisterParameter overload ends in
 * the one taking an id, an index and an IGH_Param, which rejects duplicate ids and adds to both
 * collections. UnregisterParameter removes an entry from both collections and isolates its
 * Grasshopper parameter. Overloads without a parameter create a Param_GenericObject, and those
 * taking names configure the parameter through SetupParameter first. The file also holds small
 * data classes carrying bounds, document objects with an integer state, and lists of parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using System.Windows.Forms;
using System.Drawing;

namespace iterator
{
    public class ExternalParameterManager
    {

        /// <summary>
        /// Kept in registration order or at the requested index, and must hold exactly the same
        /// wrappers as parameterMap.
        /// </summary>
        private List<ParameterWrapper> parameters;
        /// <summary>
        /// Lookup by id; ids are unique because registration throws on a duplicate.
        /// </summary>
        private Dictionary<string, ParameterWrapper> parameterMap;
        /// <summary>
        /// Its Attributes become the parent of the attributes created in SetupParameter.
        /// </summary>
        private IteratorComponent owner;

        public ExternalParameterManager(IteratorComponent owner)
        {
            parameters = new List<ParameterWrapper>();
            parameterMap = new Dictionary<string, ParameterWrapper>();

            this.owner = owner;
        }

        public void Clear()
        {
            parameters.Clear();
            parameterMap.Clear();
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id, so call ContainsParameter first when
        /// unsure.
        /// </summary>
        public ParameterWrapper this[string id]
        {
            get
            {
                return parameterMap[id];
            }
        }

        public bool ContainsParameter(string id)
        {
            return parameterMap.ContainsKey(id);
        }

        /// <summary>
        /// For each wrapper, removes at most the first target whose top-level document object has
        /// the given InstanceGuid, then moves on to the next wrapper.
        /// </summary>
        public void RemoveObjectDependency(Guid objectId, int side)
        {
            for(int i=parameters.Count-1; i>=0;i--)
            {
                for(int j=0; j<parameters[i].Targets.Count; j++)
                {
                    if(parameters[i].Targets[j].Attributes.GetTopLevel.DocObject.InstanceGuid.Equals(objectId))
                    {
                        parameters[i].Targets.RemoveAt(j);
                        break;
                    }
                }

            }
        }
        /// <summary>
        /// Keeps existing attributes and only creates linked attributes, parented to the owner's,
        /// when the parameter has none; a null parameter is ignored.
        /// </summary>
        protected void SetupParameter(IGH_Param param, string name, string nickname, string description, bool optional)
        {
            if (param == null) return;
            if (param.Attributes == null)
                param.Attributes = new Grasshopper.Kernel.Attributes.GH_LinkedParamAttributes(param, owner.Attributes);
            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            param.Optional = optional;
        }

        /// <summary>
        /// Returns false for an unknown id. Otherwise it removes the entry from the map before the
        /// list, and throws if the list has no entry with that id, since the two collections must
        /// agree.
        /// </summary>
        public bool UnregisterParameter(string id)
        {
            if (!parameterMap.ContainsKey(id)) return false;

            parameterMap.Remove(id);

            bool found = false;
            for(int i=0; i<parameters.Count; i++)
            {
                if(parameters[i].Id.Equals(id))
                {
                    // Detaches the Grasshopper parameter from its connections before the wrapper
                    // is dropped.
                    parameters[i].Parameter.IsolateObject();
                    parameters.RemoveAt(i);
                    found = true;
                    break;
                }
            }
            if (!found) throw new InvalidOperationException("Inconsitency detected");
            return true;
        }

        /// <summary>
        /// Appends at the end, because passing parameters.Count as the index falls into the append
        /// branch.
        /// </summary>
        public void RegisterParameter(string id, string name, string nickname, string description, bool optional = false)
        {
            
            RegisterParameter(id, parameters.Count, name, nickname, description, optional);
        }

        public void RegisterParameter(string id, IGH_Param iParam, string name, string nickname, string description, bool optional = false)
        {
            RegisterParameter(id, parameters.Count, iParam, name, nickname, description, optional);
        }

        public void RegisterParameter(string id, IGH_Param iParam)
        {
            RegisterParameter(id, parameters.Count, iParam);
        }

        public void RegisterParameter(string id, int index, string name, string nickname, string description, bool optional = false)
        {
            var param = new Grasshopper.Kernel.Parameters.Param_GenericObject();
            RegisterParameter(id, index, param, name, nickname, description, optional);
        }

        public void RegisterParameter(string id, int index, IGH_Param iParam, string name, string nickname, string description, bool optional = false)
        {
            SetupParameter(iParam, name, nickname, description, optional);
            RegisterParameter(id, index, iParam);
        }

        /// <summary>
        /// The index is clamped: below zero inserts at the front, and at or past Count appends. For
        /// example, with three entries an index of 7 places the wrapper at position 3.
        /// </summary>
        public void RegisterParameter(string id, int index, IGH_Param iParam)
        {
            // Checked before anything is added, so a rejected duplicate leaves both collections
            // unchanged.
            if(parameterMap.ContainsKey(id))
            {
                throw new ArgumentException("Duplicate paramter id["+id+"] detected");
            }
            var param = new ParameterWrapper(id, iParam);
            parameterMap.Add(id, param);

            if (index < 0)
                parameters.Insert(0, param);
            else if (index >= parameters.Count)
                parameters.Add(param);
            else
                parameters.Insert(index, param);
        }

        public ParameterWrapper this[int index]
        {
            get
            {
                return parameters[index];
            }
        }

        public int ParamCount
        {
            get
            {
                return parameters.Count;
            }
        }

        /// <summary>
        /// Returns the manager's own list, not a copy.
        /// </summary>
        public List<ParameterWrapper> Params{
            get{
                return parameters;
            }
        }


    }

    class EvaluationUnitLayout
    {
        public Rectangle bounds;
        

    }

    public class GHObjectStateData
    {
        public IGH_DocumentObject doc_obj;
        public int state;
    }

    public class AugmentationDisplayData{
        public List<GHObjectStateData> bounds;
        public List<IGH_Param> empty_paramters;

        public AugmentationDisplayData(){
            bounds = new List<GHObjectStateData>();
            empty_paramters = new List<IGH_Param>();
        }
    }

}
