/*
 * Holds one query input, stored by one of three setters as a single object, a list or a data tree,
 * and copies it into a Grasshopper parameter's volatile data. The last setter called picks which
 * field the apply methods read, and values left in the other fields are ignored. Objects and lists
 * go to path {0}, while trees keep their own paths.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Octopus.OctopusOriginal
{
    internal class QueryInput
    {
        public int _index;
        public object _odata;
        public IEnumerable _ldata;
        public IGH_Structure _sdata;
        public Query.Type _data_type;

        public QueryInput(int indx)
        {
            _index = indx;
        }

        public void setData(object d)
        {
            _data_type = Query.Type.OBJECT;
            _odata = d;
        }

        public void setDataList(IEnumerable d)
        {
            _data_type = Query.Type.LIST;
            _ldata = d;
        }

        public void setDataTree(IGH_Structure d)
        {
            _data_type = Query.Type.TREE;
            _sdata = d;
        }

        /// <summary>
        /// Appends to the data p already holds, so calling it again duplicates the input.
        /// </summary>
        public void applyData(IGH_Param p)
        {
            if (_data_type == Query.Type.OBJECT)
            {
                p.AddVolatileData(new GH_Path(0), 0, _odata);
            }
            else if (_data_type == Query.Type.LIST)
            {
                p.AddVolatileDataList(new GH_Path(0), _ldata);
            }
            else if (_data_type == Query.Type.TREE)
            {
                p.AddVolatileDataTree(_sdata);
            }
        }

        public void applyDataClear(IGH_Param p)
        {
            // Clearing first makes repeated calls replace the data instead of adding to it.
            p.ClearData();

            if (_data_type == Query.Type.OBJECT)
            {
                p.AddVolatileData(new GH_Path(0), 0, _odata);
            }
            else if (_data_type == Query.Type.LIST)
            {
                p.AddVolatileDataList(new GH_Path(0), _ldata);
            }
            else if (_data_type == Query.Type.TREE)
            {
                p.AddVolatileDataTree(_sdata);
            }
        }
    }
}
