/*
 * Keeps the wrappers of a component's external parameters in two collections: an ordered list for
 * access by position and a dictionary for lookup by string id. Every RegisterParameter overload
 * ends in the one taking an id, an index and an IGH_Param. The overloads that take names first
 * configure the parameter through SetupParameter, and those without a parameter create a generic
 * object parameter. UnregisterParameter removes the id from both collections and isolates the
 * parameter. RemoveObjectDependency prunes wrapper targets that belong to a given document object.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Octopus.Loop
{
    public class ExternalParameterManager
    {
        /// <summary>
        /// Holds the same wrappers as parameterMap, in display order; UnregisterParameter relies on
        /// the two staying in step.
        /// </summary>
        List<ParameterWrapper> parameters;
        Dictionary<string, ParameterWrapper> parameterMap;
        /// <summary>
        /// Its attributes become the parent of any parameter that SetupParameter gives new
        /// attributes.
        /// </summary>
        IteratorComponent owner;
        public ExternalParameterManager(IteratorComponent owner)
        {
            this.parameters = new List<ParameterWrapper>();
            this.parameterMap = new Dictionary<string, ParameterWrapper>();
            this.owner = owner;
        }
        
        /// <summary>
        /// Removes all parameters
        /// </summary>
	    public void Clear() { 
            parameters.Clear(); 
            parameterMap.Clear();
        }
        /// <summary>
        /// Throws KeyNotFoundException for an unknown id; check with ContainsParameter first.
        /// </summary>
        public ParameterWrapper this[string id] { get { return parameterMap[id]; } }
        public bool ContainsParameter(string id) { return parameterMap.ContainsKey(id); }

        /// <summary>
        /// Removes all references to this object from the targets list of the parameters.
        /// </summary>
        /// <param name="objectId">GH_object's instance guid</param>
        public void RemoveObjectDependency(Guid objectId, int side)
        {
            // Removes every target of each parameter whose top-level document object
            // has this instance guid. The side argument is not read.
            for(int i = parameters.Count - 1; i >= 0; i--)
            {
                // Targets are walked backwards so RemoveAt does not shift the next target to be
                // checked.
                for(int j = parameters[i].Targets.Count - 1; j >= 0; j--)
                {
                    // Compares the top-level object's guid, so a target nested inside a component
                    // matches that component's guid.
                    if(parameters[i].Targets[j].Attributes.GetTopLevel.DocObject.InstanceGuid.Equals(objectId))
                    {
                        parameters[i].Targets.RemoveAt(j);
                    }
                }
            }
        }

        protected void SetupParameter(IGH_Param param, string name, string nickname, string description, bool optional)
        {
            if(param == null) return;
            // Existing attributes are kept; only a parameter without any gets linked attributes
            // parented to the owner's.
            if(param.Attributes == null)
            {
                param.Attributes = new GH_LinkedParamAttributes(param, owner.Attributes);
            }
            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            param.Optional = optional;
        }

	    /// <summary>
        /// Removes and isolates a parameter. 
        /// </summary>
        public bool UnregisterParameter(string id)
        {
            if(!parameterMap.ContainsKey(id))
            {
                return false;
            }
            // The map entry goes first, so if the list lacks the id, the exception below leaves
            // the map already without it.
            parameterMap.Remove(id);
		    
            bool found = false;
            for(int i = 0; i < parameters.Count; i++)
            {
                if(parameters[i].Id.Equals(id))
                {
                    // IsolateObject disconnects the parameter's wires before it leaves the list.
                    parameters[i].Parameter.IsolateObject();
                    parameters.RemoveAt(i);
                    found = true;
                    break;
                }
            }
            if(!found)
            {
                throw new InvalidOperationException("Inconsitency detected"); 
            }
            return true;
        }
        
        /// <summary>
        /// Passing the current count as index appends the new parameter at the end.
        /// </summary>
        public void RegisterParameter(String id, String name, String nickname, String description, bool optional = false)
        {
            RegisterParameter(id, parameters.Count, name, nickname, description, optional);
        }
        public void RegisterParameter(String id, IGH_Param iParam, String name, String nickname, String description, bool optional = false)
        {
            RegisterParameter(id, parameters.Count, iParam, name, nickname, description, optional);
        }
        public void RegisterParameter(String id, IGH_Param iParam)
        {
            RegisterParameter(id, parameters.Count, iParam);
        }
            
        public void RegisterParameter(String id, int index, string name, string nickname, string description, bool optional = false)
        {
            // No parameter was supplied, so a generic object parameter is created to carry the
            // name and description.
            Grasshopper.Kernel.Parameters.Param_GenericObject dummyParameter = 
                new Grasshopper.Kernel.Parameters.Param_GenericObject();
            RegisterParameter(id, index, dummyParameter, name, nickname, description, optional);
        }
        public void RegisterParameter(String id, int index, IGH_Param iParam, String name, String nickname, 
            String description, bool optional = false)
        {
            SetupParameter(iParam, name, nickname, description, optional);
            RegisterParameter(id, index, iParam);
        }
        public void RegisterParameter(String id, int index, IGH_Param iParam)
        {
            // ensure that there are no duplicate ids
            if(parameterMap.ContainsKey(id)) 
            { 
                throw new ArgumentException("Duplicate paramter id[" + id + "] detected"); 
            }
            
            // The dictionary add comes after the duplicate check, so a repeated id throws before
            // either collection changes.
            ParameterWrapper wrapper = new ParameterWrapper(id, iParam);
            parameterMap.Add(id, wrapper);

            // Out-of-range indexes are clamped: with three parameters, index 7 appends at position
            // 3 and index -2 inserts at position 0.
            if(index < 0) { parameters.Insert(0, wrapper); }
            else if(index >= parameters.Count) { parameters.Add(wrapper); }
            else { parameters.Insert(index, wrapper); }
        }
        
        public ParameterWrapper this[int index] { get { return parameters[index]; } }
        public int ParamCount { get { return parameters.Count; } }
        /// <summary>
        /// Returns the internal list itself, so adding or removing through it bypasses
        /// parameterMap.
        /// </summary>
        public List<ParameterWrapper> Params { get { return parameters; } }
    } 
}
