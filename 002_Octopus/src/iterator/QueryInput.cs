using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace iterator{

    /// <summary>
    /// One input slot. The setter that is called last decides both the data and how applyData hands
    /// it to a parameter.
    /// </summary>
    public class QueryInput
    {
        public bool controller;    // <true> if it is a controller, <false> if is a rhino object
        public string _id;          // object identification -> index
        public Object data;        // the array of input data
        public Type type;          // the array of type hint for the io object
        public Query.DataStructure dataStructure;  // data structure of input objects

        public QueryInput(String id, bool contr)
        {
            _id = id;
            controller = contr;
        }

        public void setData(Object d)
        {
            dataStructure = Query.DataStructure.ITEM;
            data = d;
        }

        public void setDataList(System.Collections.IEnumerable d)
        {
            dataStructure = Query.DataStructure.LIST;
            data = d;
        }

        public void setDataTree(IGH_Structure d)
        {
            dataStructure = Query.DataStructure.TREE;
            data = d;
        }

        public void applyControllerData(IterController c)
        {
            // Null data is skipped, so the controller keeps its previous value.
            if (data != null)
                c.SetData(data);
        }

        /// <summary>
        /// ITEM and LIST go to path {0}; TREE keeps its own paths. If clear is false the data adds
        /// to what is already there.
        /// </summary>
        public void applyData(IGH_Param p, bool clear)
        {
            if (clear)
                p.ClearData();

            if (dataStructure == Query.DataStructure.ITEM)
                p.AddVolatileData(new GH_Path(0), 0, data);
            else if (dataStructure == Query.DataStructure.LIST)
                p.AddVolatileDataList(new GH_Path(0), (System.Collections.IEnumerable)data);
            else if (dataStructure == Query.DataStructure.TREE)
                p.AddVolatileDataTree((IGH_Structure)data);
                
            // The phase is marked Collected so the parameter is treated as already holding its
            // input.
            p.Phase = GH_SolutionPhase.Collected;
        }
    }
}
