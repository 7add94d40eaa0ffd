/*
 * Holds one value bound for a propagate parameter or a controller, together with the DataStructure
 * that tells applyData which Grasshopper call places it. Each set method overwrites both fields.
 */
using System;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Data;

namespace Octopus.Loop
{
    public class QueryInput
    {


        /// <summary>
        /// Query sets this true for inputs built from the unit's controllers and false for
        /// propagate inputs.
        /// </summary>
        public bool controller;
        public string _id;
        public Object data;
        public Type type;
        public Query.DataStructure dataStructure;

        public QueryInput(string id,bool contr)
        {
            _id = id;
            controller = contr;
        }
        public void setData(Object d)
        {
            this.dataStructure = Query.DataStructure.ITEM;
            this.data = d;
        }

        public void setDataList(System.Collections.IEnumerable d)
        {
            this.dataStructure = Query.DataStructure.LIST;
            this.data = d;
        }
        public void setDataTree(IGH_Structure d)
        {
            this.dataStructure = Query.DataStructure.TREE;
            this.data = d;
        }
        /// <summary>
        /// With no data set, the controller is left untouched.
        /// </summary>
        public void applyControllerData(IterController c)
        {
            if (data == null)
            {
                return;
            }
            c.SetData(data);
        }
        /// <summary>
        /// ITEM data goes to path {0} at index 0 and LIST data to path {0}, while TREE data keeps
        /// its own paths. When clear is false, the new data is added beside what the parameter
        /// already holds.
        /// </summary>
        public void applyData(IGH_Param p, bool clear)
        {
            if (clear)
            {
                p.ClearData();
            }
            if (this.dataStructure == Query.DataStructure.ITEM)
            {
                p.AddVolatileData(new GH_Path(0), 0, data);
            }
            else if (this.dataStructure == Query.DataStructure.LIST)
            {
                p.AddVolatileDataList(new GH_Path(0), (System.Collections.IEnumerable)data);
            }
            else if (this.dataStructure == Query.DataStructure.TREE)
            {
                p.AddVolatileDataTree((IGH_Structure)data);
            }
            p.Phase = GH_SolutionPhase.Collected;
        }
    }
}
