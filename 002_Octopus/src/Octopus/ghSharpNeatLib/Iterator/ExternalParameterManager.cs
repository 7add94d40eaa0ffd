/*
 * Tracks the external parameters of an IteratorComponent, each wrapped in a ParameterWrapper and
 * kept in two collections: an ordered list giving its position and a map from id to wrapper. Every
 * RegisterParameter overload funnels into the (id, index, param) version, which rejects duplicate
 * ids and clamps the index into the list. Overloads that take names first run SetupParameter,
 * which gives the parameter attributes linked to the owner and sets its labels. Unregistering
 * removes the entry from both collections and isolates the Grasshopper parameter, and
 * RemoveObjectDependency prunes targets tied to a canvas object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI.Canvas;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Documentation;
using Grasshopper.Kernel.Attributes;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class ExternalParameterManager
    {
        /// <summary>
        /// Order here is the parameter order exposed by the int indexer and Params; it must hold
        /// the same wrappers as parameterMap.
        /// </summary>
        List<ParameterWrapper> parameters;
        Dictionary<string, ParameterWrapper> parameterMap;
        IteratorComponent owner;

        public ExternalParameterManager(IteratorComponent owner)
        {
            this.parameters = new List<ParameterWrapper>();
            this.parameterMap = new Dictionary<string, ParameterWrapper>();
            this.owner = owner;
        }
        public void Clear()
        {
            this.parameters.Clear();
            this.parameterMap.Clear();
        }
        /// <summary>
        /// Throws KeyNotFoundException for an unknown id; check ContainsParameter first when the id
        /// may be absent.
        /// </summary>
        public ParameterWrapper this[string id]
        {
            get { return this.parameterMap[id]; }
        }
        public bool ContainsParameter(string id)
        {
            return this.parameterMap.ContainsKey(id);
        }
        /// <summary>
        /// Walks every parameter and drops every target whose top-level canvas object has the
        /// given instance id. The side argument is not read.
        /// </summary>
        public void RemoveObjectDependency(Guid objectId, int side)
        {
            for (var i = this.parameters.Count - 1; i >= 0; i--)
            {
                var param = this.parameters[i];
                // Walking backwards, RemoveAt does not shift a target that is still to be checked.
                for (var j = param.Targets.Count - 1; j >= 0; j--)
                {
                    if (param.Targets[j].Attributes.GetTopLevel.DocObject.InstanceGuid.Equals(objectId))
                    {
                        param.Targets.RemoveAt(j);
                    }
                }
            }
        }

        /// <summary>
        /// A null parameter is ignored. Attributes are only created when missing, linked to the
        /// owner's attributes, so existing attributes are kept while the labels and the optional
        /// flag are always overwritten.
        /// </summary>
        protected void SetupParameter(IGH_Param param, string name, string nickname, string description, bool optional)
        {
            if (param == null)
                return;

            if (param.Attributes == null)
            {
                param.Attributes = new GH_LinkedParamAttributes(param, owner.Attributes);
            }

            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            param.Optional = optional;
        }

        /// <summary>
        /// Returns false for an unknown id. Otherwise it drops the map entry first, then searches
        /// the list linearly for the matching wrapper.
        /// </summary>
        public bool UnregisterParameter(string id)
        {
            if (!this.parameterMap.ContainsKey(id))
                return false;

            this.parameterMap.Remove(id);
            bool found = false;
            for (var i = 0; i < this.parameters.Count; i++)
            {
                if (this.parameters[i].Id.Equals(id))
                {
                    // IsolateObject disconnects the parameter's wires before the wrapper leaves
                    // the list.
                    this.parameters[i].Parameter.IsolateObject();
                    this.parameters.RemoveAt(i);
                    found = true;
                    break;
                }
            }

            // Reached only when the map had the id but the list did not; the map entry is already
            // gone by then.
            if (!found)
            {
                throw new InvalidOperationException("Inconsitency detected");
            }

            return true;
        }

        /// <summary>
        /// This and the next two overloads append at the end by passing the current count as the
        /// index.
        /// </summary>
        public void RegisterParameter(string id, string name, string nickname, string description, bool optional = false)
        {
            RegisterParameter(id, this.parameters.Count, name, nickname, description, optional);
        }
        public void RegisterParameter(string id, IGH_Param iParam, string name, string nickname, string description, bool optional = false)
        {
            RegisterParameter(id, this.parameters.Count, iParam, name, nickname, description, optional);
        }
        /// <summary>
        /// Skips SetupParameter, so the parameter keeps its own attributes, labels and optional
        /// flag.
        /// </summary>
        public void RegisterParameter(string id, IGH_Param iParam)
        {
            RegisterParameter(id, this.parameters.Count, iParam);
        }
        /// <summary>
        /// Falls back to a generic object parameter when no type is given.
        /// </summary>
        public void RegisterParameter(string id, int index, string name, string nickname, string description, bool optional = false)
        {
            Param_GenericObject param = new Param_GenericObject();
            RegisterParameter(id, index, param, name, nickname, description, optional);
        }
        /// <summary>
        /// Type code 0 gives an integer parameter, 1 a number, 2 a Param_GH_Network, 3 a boolean;
        /// any other value gives a generic object parameter. Each is appended at the end.
        /// </summary>
        public void RegisterParameter(string id, string name, string nickname, string description, int type, bool optional = false)
        {
            switch (type)
            {
                case 0:
                    Param_Integer paramInt = new Param_Integer();
                    RegisterParameter(id, this.parameters.Count, paramInt, name, nickname, description, optional);
                    break;
                case 1:
                    Param_Number paramNum = new Param_Number();
                    RegisterParameter(id, this.parameters.Count, paramNum, name, nickname, description, optional);
                    break;
                case 2:
                    Param_GH_Network paramNetwork = new Param_GH_Network();
                    RegisterParameter(id, this.parameters.Count, paramNetwork, name, nickname, description, optional);
                    break;
                case 3:
                    Param_Boolean paramBool = new Param_Boolean();
                    RegisterParameter(id, this.parameters.Count, paramBool, name, nickname, description, optional);
                    break;
                default:
                    Param_GenericObject paramObj = new Param_GenericObject();
                    RegisterParameter(id, this.parameters.Count, paramObj, name, nickname, description, optional);
                    break;
            }
        }

        /// <summary>
        /// Labels are applied before the wrapper is created and registered.
        /// </summary>
        public void RegisterParameter(string id, int index, IGH_Param iParam, string name, string nickname, string description, bool optional = false)
        {
            SetupParameter(iParam, name, nickname, description, optional);
            RegisterParameter(id, index, iParam);
        }
        /// <summary>
        /// A duplicate id throws ArgumentException before either collection changes. The index is
        /// clamped rather than rejected: with three parameters, index 5 appends at position 3 and
        /// index -2 inserts at position 0. Inserting in the middle shifts later parameters up by
        /// one.
        /// </summary>
        public void RegisterParameter(string id, int index, IGH_Param iParam)
        {
            if (this.parameterMap.ContainsKey(id))
            {
                throw new System.ArgumentException("Duplicate paramter id["+id+"] detected");
            }

            ParameterWrapper parameterWrapper = new ParameterWrapper(id, iParam);
            this.parameterMap.Add(id, parameterWrapper);
            if (index < 0)
            {
                this.parameters.Insert(0, parameterWrapper);
            }
            else if (index >= this.parameters.Count)
            {
                this.parameters.Add(parameterWrapper);
            }
            else
            {
                this.parameters.Insert(index, parameterWrapper);
            }
        }

        /// <summary>
        /// Positional access; an index outside 0 to ParamCount - 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ParameterWrapper this[int index]
        {
            get { return this.parameters[index]; }
        }

        public int ParamCount
        {
            get { return this.parameters.Count; }
        }

        /// <summary>
        /// Returns the live list, so changes made through it bypass parameterMap.
        /// </summary>
        public List<ParameterWrapper> Params
        {
            get { return this.parameters; }
        }
    }
}
