using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using iterator;
using System.Linq;

namespace iterator{

    /// <summary>
    /// Represents an input to an evaluation.
    /// @param unit -- the evaluation unit to be requested.
    /// Integrates the methods for interfacing qith the GH_Evaluator.
    /// </summary>
    public class Query
    {
        private EvaluationUnit unit;
        private QueryInput[] data;
        private QueryInput[] controller_data;
        private QueryResult[] results;

        /// <summary>
        /// Arrays are sized from the unit, one slot per propagate, controller and receiver, so the
        /// indexes match the unit's order.
        /// </summary>
        public Query(EvaluationUnit unit)
        {
            this.unit = unit;
            data = new QueryInput[unit.Propagates.Length];
            controller_data = new QueryInput[unit.Controllers.Length];
            results = new QueryResult[unit.Receivers.Length];

            for (int i = 0; i < unit.Propagates.Length; i++)
                data[i] = new QueryInput(unit.Propagates[i], false);

            for (int i = 0; i < unit.Controllers.Length; i++)
                controller_data[i] = new QueryInput(unit.Controllers[i], true);

            for (int i = 0; i < unit.Receivers.Length; i++)
                results[i] = new QueryResult(unit.Receivers[i], unit.EvaluationContext.Receivers[i].Parameter.DataType);

        }

        public QueryInput[] Inputs
        {
            get { return data; }
        }

        public QueryInput[] Controllers
        {
            get { return controller_data; }
        }

        public QueryResult[] Results
        {
            get { return results; }
        }


        /// <summary>
        /// Retreives the data of a particular output channel.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public bool getDataItem<T>(int index, ref T item) {
            // Reads only the first item of the first branch. An empty branch returns true while
            // leaving item untouched; a failed cast returns false.
            if (index >= results.Length || index < 0)
                throw new System.ArgumentException("getDataList: Index out of bounds[" + index + "].");

            IGH_Structure tree = results[index].result;
            if (tree == null) return false;
            if (tree.PathCount == 0) return false;
            // Only the first path is read; data on any other branch is ignored.
            System.Collections.IList list = tree.get_Branch(tree.Paths[0]);
            if (list == null) return false;
            if (list.Count == 0) return true;

            object c = list[0];
            Type wanted_type = typeof(T);
            if (wanted_type.Equals(c.GetType())) {
                item = (T) c;
            } else {
                T output = default(T);
                if (castType(c, out output)) {
                    item = output;
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Succeeds only when the stored tree already has exactly the goo type T; no conversion is
        /// attempted.
        /// </summary>
        public bool getDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo {
            tree = null; 
            // The range error thrown here is caught below and logged, so callers get false rather
            // than the exception.
            try {
            if (index >= results.Length || index < 0)
                throw new System.ArgumentException("getDataList: Index out of bounds[" + index + "].");
            IGH_Structure gh_tree = results[index].result;
            if (gh_tree == null) return false;
            if (gh_tree.PathCount == 0) return false;

            if (gh_tree is GH_Structure<T>) {
                tree = (GH_Structure<T>)gh_tree;
                return true;
            }
            return false;
            } catch (Exception e) {
                Rhino.RhinoApp.WriteLine(e.ToString());
            }
            return false;

        }
        /// <summary>
        /// Retreives the data of a particular output channel.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public bool getDataList<T>(int index, List<T> list) where T : IGH_Goo
        {
            try {
            if (index >= results.Length || index < 0)
                throw new System.ArgumentException("getDataList: Index out of bounds[" + index + "].");
            IGH_Structure tree = results[index].result;
            if (tree == null) return false;
            if (tree.PathCount == 0) return false;
            System.Collections.IList li = tree.get_Branch(tree.Paths[0]);
            if (li == null) return false;
            if (li.Count == 0) return true;

            Type wanted_type = typeof(T);
            if (results[index].type.Equals(wanted_type)) {
                // The branch is assumed to be a List<T>; if it is not, the cast throws, the error
                // is logged, and the method returns false.
                list.AddRange((List<T>)li);
                return true;
            }

            // The type of the first item decides the path for the whole branch; mixed branches may
            // fail on a later item.
            if (li[0].GetType().Equals(wanted_type)) {
                for (int i = 0; i < li.Count; i++)
                    list.Add((T)li[i]);

            } else {
                for (int i = 0; i < li.Count; i++) {
                    T output = default(T);
                    if (castType(li[i], out output)) {
                        list.Add(output);
                    } else return false;
                }
            }
            } catch (Exception e) {
                Rhino.RhinoApp.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries the goo's own CastTo first and then, for goo targets, CastFrom into output or into
        /// a new T. This needs a parameterless constructor and throws if input is not IGH_Goo.
        /// </summary>
        public static bool castType<T>(object input, out T output) {
            IGH_Goo v = (IGH_Goo)input;
            if (v.CastTo(out output))
                return true;

            if (GH_TypeLib.t_gh_goo.IsAssignableFrom(typeof(T))) {
                    if (output == null) {
                        IGH_Goo temp = (IGH_Goo)Activator.CreateInstance(typeof(T));
                        if (temp.CastFrom(v)) {
                            output = (T)temp;
                            return true;
                        }
                    } else if (((IGH_Goo)(object)output).CastFrom(v)) {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Unlike the typed getters there is no bounds check here, so a bad index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public object getResult(int index) {
            return results[index].result;
        }

        public void setResult(int index, IGH_Structure res)
        {
            results[index].result = res;
        }

        /// <summary>
        /// Sets the data of specified item. 
        /// Note: GH_Path is already set to 0 and cannot be changed.
        /// On calling this method data structure is initialized to IterInputType.ITEM. 
        /// </summary>
        /// <param name="index"> Port index.</param>
        /// <param name="d">Inherits from IGH_Goo</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void setData(int index, Object d)
        {           
            if (index >= data.Length || index < 0)
                throw new System.ArgumentException("setData: Index out of bounds[" + index + "].");
            data[index].setData(d);           
        }

        public void setDataList(int index, System.Collections.IEnumerable d)
        {
            if (index >= data.Length || index < 0)
                throw new System.ArgumentException("setDataList: Index out of bounds[" + index + "].");
            data[index].setDataList(d);
        }

        public void setDataTree(int index, IGH_Structure d)
        {
            if (index >= data.Length || index < 0)
                throw new System.ArgumentException("setDataTree: Index out of bounds[" + index + "].");
            data[index].setDataTree(d);
        }

        /// <summary>
        /// The error text says setDataTree, but it is raised for controller indexes.
        /// </summary>
        public void setControllerData(int index, Object data)
        {
            if (index >= controller_data.Length || index < 0)
                throw new System.ArgumentException("setDataTree: Index out of bounds[" + index + "].");
            controller_data[index].setData(data);
        }

        /// <summary>
        /// Get reference to evaluation unit
        /// </summary>
        public EvaluationUnit EvalUnit { get { return unit; } }

        /// <summary>
        /// Defines the data structure. 
        /// Note: writing is a process always side by side with the EvaluationContext; reading is not possible as the data is lost when passed into the scene.
        /// </summary>
        public enum DataStructure
        {
            ITEM,
            LIST,
            TREE
        }
    }
}
