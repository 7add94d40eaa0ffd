/*
 * Carries one evaluation request and its answers for an EvaluationUnit. The constructor makes one
 * input slot per propagate parameter, one per controller and one result slot per receiver, all in
 * the unit's order. Callers fill inputs by index through the set methods and store outputs with
 * setResult. The get methods read results back as the requested type, using castType when the
 * stored type differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Octopus.Loop.constraint;

using Rhino;

namespace Octopus.Loop
{
    public class Query
    {
        /// <summary>
        /// Tells QueryInput.applyData whether its data is a single item, a flat list or a whole
        /// tree.
        /// </summary>
        public enum DataStructure { ITEM, LIST, TREE };

        #region Private Members

        EvaluationUnit unit;

        QueryInput[] data;
        QueryInput[] controller_data;

        QueryResult[] results;

        #endregion

        #region Constructor
        /// <summary>
        /// Each result takes its declared type from the matching receiver in
        /// unit.EvaluationContext, so that list must be at least as long as unit.Receivers and in
        /// the same order.
        /// </summary>
        public Query(EvaluationUnit unit)
        {
            this.unit = unit;
            data = new QueryInput[unit.Propagates.Length];

            controller_data = new QueryInput[unit.Controllers.Length];
            
            results = new QueryResult[unit.Receivers.Length];

            for (int i = 0; i < unit.Propagates.Length; i++)
            {
                data[i] = new QueryInput(unit.Propagates[i],false);
            }
            for (int i = 0; i < unit.Controllers.Length; i++)
            {
                controller_data[i] = new QueryInput(unit.Controllers[i], true);
            }
            for (int i=0;i<unit.Receivers.Length;i++)
            {
                results[i] = new QueryResult(unit.Receivers[i],unit.EvaluationContext.Receivers[i].Parameter.DataType);
            }
        }

        #endregion

        #region Public Accessor

        public QueryInput[] Inputs
        {
            get
            {
                return data;
            }
        }
        public QueryInput[] Controllers
        {
            get
            {
                return controller_data;
            }
        }
        public QueryResult[] Results
        {
            get
            {
                return results;
            }
        }

        /// <summary>
        /// Reads only the first item of the first branch. Returns false when the result is unset,
        /// has no paths or its branch is null. Returns true with item unchanged when that branch is
        /// empty. An index outside the results throws ArgumentException, which is not caught here.
        /// </summary>
        public bool getDataItem<T>(int index, ref T item)
        {
            if (index >= results.Length || index < 0)
            {
                throw new ArgumentException("getDataList: Index out of bounds[" + index + "].");
            }
            IGH_Structure structure = results[index].result;
            if (structure == null)
            {
                return false;
            }
            if (structure.PathCount == 0)
            {
                return false;
            }
            IList list = structure.get_Branch(structure.Paths[0]);
            if (list == null)
            {
                return false;
            }
            if (list.Count == 0)
            {
                return true;
            }

            Object o = list[0];
            if (typeof(T).Equals(o.GetType()))
            {
                // An exact type match sets item directly.
                item = (T)o;
                return true;
            }
            else
            {
                T itemCasted = default(T);
                // Used when the runtime type differs from T, falling back to goo conversion.
                if (castType<T>(o, out itemCasted))
                {
                    item = itemCasted;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hands back the stored tree only when it already is a GH_Structure&lt;T&gt;; no
        /// conversion is tried. The index check throws inside the try, so an out-of-range index is
        /// printed to the Rhino command line and yields false.
        /// </summary>
        public bool getDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = null;
            try
            {
                if (index >= results.Length || index < 0)
                {
                    throw new ArgumentException("getDataList: Index out of bounds[" + index + "].");
                }
                IGH_Structure structure = results[index].result;
                if (structure == null)
                {
                    return false;
                }
                if (structure.PathCount == 0)
                {
                    return false;
                }
                if(structure as GH_Structure<T> != null)
                {
                    tree = (GH_Structure<T>)structure;
                    return true;
                }
            }
            catch(Exception e)
            {
                RhinoApp.WriteLine(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Appends the first branch of the result to the caller's list, keeping items already
        /// there. Any exception, including the one from the index check, is printed and yields
        /// false.
        /// </summary>
        public bool getDataList<T>(int index, List<T> list) where T : IGH_Goo
        {
            try{
            if (index >= results.Length || index < 0)
            {
                throw new ArgumentException("getDataList: Index out of bounds[" + index + "].");
            }
            IGH_Structure structure = results[index].result;
            if (structure == null)
            {
                return false;
            }
            if (structure.PathCount == 0)
            {
                return false;
            }
            IList rlist = structure.get_Branch(structure.Paths[0]);
            if (rlist == null)
            {
                return false;
            }
            if (rlist.Count == 0)
            {
                return true;
            }

            Type type = typeof(T);
            // When the receiver's declared type equals T, the branch is cast straight to List<T>;
            // if that cast throws, the catch prints it and the method returns false.
            if (results[index].type.Equals(type))
            {
                list.AddRange((List<T>)rlist);
                return true;
            }
            else if (rlist[0].GetType().Equals(type))
            {
                // Only the first item's type is tested; every item is then cast directly to T.
                for (int i = 0; i < rlist.Count; i++)
                {
                    list.Add((T)rlist[i]);
                }
            }
            else
            {
                // Converts item by item; the first failure returns false and leaves the items
                // converted so far in list.
                for (int i = 0; i < rlist.Count; i++)
                {
                    T itemCasted = default(T);
                    if (castType<T>(rlist[i], out itemCasted))
                    {
                        list.Add(itemCasted);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
                    }
            catch(Exception e)
            {
                RhinoApp.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts a goo value to T in two stages: first the source's own CastTo, then, if T is a
        /// goo type, the target's CastFrom. When CastTo left output null, a new T is built with its
        /// parameterless constructor; otherwise the instance it left is asked to CastFrom. input
        /// must implement IGH_Goo or the first cast throws InvalidCastException.
        /// </summary>
        public static bool castType<T>(Object input, out T output)
        {
            IGH_Goo goo = (IGH_Goo)input;

            if (goo.CastTo<T>(out output))
            {
                return true;
            }

            if (GH_TypeLib.t_gh_goo.IsAssignableFrom(typeof(T)))
            {
                if (output == null)
                {
                    IGH_Goo instance = (IGH_Goo)Activator.CreateInstance(typeof(T));
                    if (instance.CastFrom(goo))
                    {
                        output = (T)instance;
                        return true;
                    }
                }
                else
                {
                    if (((IGH_Goo)(Object)output).CastFrom(goo))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Has no bounds check, so an index outside results throws IndexOutOfRangeException.
        /// </summary>
        public Object getResult(int index)
        {
            return results[index].result;
        }
        public void setResult(int index, IGH_Structure res)
        {
            results[index].result = res;
        }

        /// <summary>
        /// Each set method checks index against the propagate inputs and records both the data and
        /// its DataStructure for QueryInput.applyData.
        /// </summary>
        public void setData(int index, Object d)
        {
            if (index >= data.Length || index < 0)
            {
                throw new ArgumentException("setData: Index out of bounds[" + index + "].");
            }
            data[index].setData(d);
        }

        public void setDataList(int index, IEnumerable d)
        {
            if (index >= data.Length || index < 0)
            {
                throw new ArgumentException("setDataList: Index out of bounds[" + index + "].");
            }
            data[index].setDataList(d);
        }

        public void setDataTree(int index, IGH_Structure d)
        {
            if (index >= data.Length || index < 0)
            {
                throw new ArgumentException("setDataTree: Index out of bounds[" + index + "].");
            }
            data[index].setDataTree(d);

        }

        /// <summary>
        /// Indexes the controller inputs, not the propagate inputs; the value is stored as an item
        /// and later handed to the controller by QueryInput.applyControllerData.
        /// </summary>
        public void setControllerData(int index, Object data)
        {
            if (index >= controller_data.Length || index < 0)
            {
                throw new ArgumentException("setDataTree: Index out of bounds[" + index + "].");
            }
            controller_data[index].setData(data);
        }

        public EvaluationUnit EvalUnit
        {
            get
            {
                return unit;
            }
        }

        #endregion
    }
}
