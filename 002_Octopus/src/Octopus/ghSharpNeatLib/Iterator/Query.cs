/*
 * A Query holds one evaluation request for an EvaluationUnit. It has an input slot per propagate,
 * a slot per controller and a result slot per receiver, each in the unit's order. Callers fill
 * inputs with setData, setDataList, setDataTree or setControllerData. The evaluator fills results
 * through setResult, and callers then read them as an item, list or tree of a requested type, with
 * castType handling Grasshopper goo conversion. QueryInput applies a stored value to a Grasshopper
 * parameter at path {0} or as a whole tree. QueryResult pairs a receiver id with its expected data
 * type and the returned structure.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Octopus.ghSharpNeatLib.Iterator.graph;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;


namespace Octopus.ghSharpNeatLib.Iterator
{
    public class Query
    {
        public enum DataStructure
        {
            ITEM, LIST, TREE
        }

        EvaluationUnit unit;
        QueryInput[] data;
        QueryInput[] controller_data;
        QueryResult[] results;

        public Query(EvaluationUnit unit) {
            this.unit = unit;
            data = new QueryInput[unit.Propagates.Length];
            controller_data = new QueryInput[unit.Controllers.Length];
            results = new QueryResult[unit.Receivers.Length];
            for (int i = 0; i < unit.Propagates.Length; i++) {
                data[i] = new QueryInput(unit.Propagates[i], false);
            }

            for ( int i = 0; i < unit.Controllers.Length; i++ ) {
                controller_data[i] = new QueryInput(unit.Controllers[i], true);
            }

            for (int i = 0; i < unit.Receivers.Length; i++) {
                // Result i takes its expected type from the i-th receiver of the unit's
                // EvaluationContext, so that list must line up with unit.Receivers.
                results[i] = new QueryResult(unit.Receivers[i], unit.EvaluationContext.Receivers[i].Parameter.DataType);
            }
        }

        public QueryInput[] Inputs
        { get { return data; } }

        public QueryInput[] Controllers
        { get { return controller_data; } }

        public QueryResult[] Results
        { get { return results; } }

        /// <summary>
        /// Reads only the first element of the first branch. An index out of range throws
        /// ArgumentException, because this method has no try block. An empty first branch returns
        /// true and leaves item unchanged. A null or unconvertible element returns false.
        /// </summary>
        public bool getDataItem<T>(int index, ref T item)
        {
            if (index >= results.Length || index < 0)
            {
                throw new ArgumentException("getDataList: Index out of bounds[" + index + "].");
            }

            IGH_Structure res = results[index].result;
            if (res == null)
            {
                return false;
            }

            if (res.PathCount == 0)
            {
                return false;
            }

            IList branch = res.get_Branch(res.Paths[0]);
            if (branch == null)
                return false;

            if (branch.Count == 0)
            {
                return true;
            }

            Object obj = branch[0];
            if (obj == null)
                return false;
            if (typeof(T).Equals(obj.GetType()))
            {
                item = (T)obj;
            }
            else
            {
                T itm = default(T);
                if (castType<T>(obj, out itm))
                {
                    item = itm;
                    return true;
                }
                else
                { 
                    return false; 
                }
            }


            return true;
        }

        /// <summary>
        /// Succeeds only when the stored structure is exactly a GH_Structure&lt;T&gt;; no element
        /// conversion is tried. A bad index throws, but the exception is caught, logged to the
        /// Rhino command line and turned into false.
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

                IGH_Structure res = results[index].result;
                if (res == null)
                {
                    return false;
                }

                if ( res.PathCount == 0)
                {
                    return false;
                }

               
                if (res is GH_Structure<T>)
                {

                    tree = (GH_Structure<T>)res;
                    return true;
                    
                }

                return false;
            }
            catch (Exception exc)
            {
                RhinoApp.WriteLine(exc.ToString());
            }
            return false;
        }


        /// <summary>
        /// Reads only the first branch, skips null entries and appends to the caller's list. It
        /// returns true for an empty branch and false when there is no result, a cast fails or any
        /// exception is logged.
        /// </summary>
        public bool getDataList<T>(int index, List<T> list) where T : IGH_Goo
        {
            try
            {
                if (index >= results.Length || index < 0)
                {
                    throw new ArgumentException("getDataList: Index out of bounds[" + index + "].");
                }

                IGH_Structure res = results[index].result;
                if (res == null)
                {
                    return false;
                }

                if (res.PathCount == 0)
                {
                    return false;
                }

                IList branch = res.get_Branch(res.Paths[0]);
                if (branch == null)
                    return false;

                if (branch.Count == 0)
                {
                    return true;
                }

                Type t = typeof(T);
                // When the receiver's declared type is T, the whole branch is appended in one
                // step.
                if (results[index].type.Equals(t))
                {
                    list.AddRange((List<T>)branch);
                }
                else //have to cast to proper type
                {
                    for (int i = 0; i < branch.Count; i++)
                    {
                        if (branch[i] != null)
                        {
                            // The first non-null element decides the path for the whole branch. If
                            // it is already a T, every non-null item is cast directly; otherwise
                            // each is converted with castType. Either way, the loop then stops at
                            // the break below.
                            if (branch[i].GetType().Equals(t))
                            {

                                for (int j = 0; j < branch.Count; j++)
                                {
                                    if (branch[j] != null)
                                    {
                                        list.Add((T)branch[j]);
                                    }
                                }
                            }
                            else
                            {
                                for (int j = 0; j < branch.Count; j++)
                                {
                                    if (branch[j] != null)
                                    {
                                        T itm = default(T);
                                        if (castType<T>(branch[j], out itm))
                                        {
                                            list.Add(itm);
                                        }
                                        else
                                        {
                                            // Items converted before the failure stay in the
                                            // caller's list.
                                            return false;
                                        }
                                    }
                                }

                            }
                            break;
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                RhinoApp.WriteLine(exc.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// First tries input's own CastTo. If that fails and T is assignable to
        /// GH_TypeLib.t_gh_goo, it asks a T instance to CastFrom the input. When output is null,
        /// that instance is a new T made through its parameterless constructor. A non-goo input
        /// throws InvalidCastException at the first cast.
        /// </summary>
        public static bool castType<T>(object input, out T output) 
        {
            IGH_Goo a = (IGH_Goo)input;
            if (a.CastTo<T>(out output))
            {
                return true;
            }
            else
            {
                if (GH_TypeLib.t_gh_goo.IsAssignableFrom(typeof(T)))
                {
                    if (output == null)
                    {
                        IGH_Goo b = (IGH_Goo)Activator.CreateInstance(typeof(T));
                        if (b.CastFrom(a))
                        {
                            output = (T)b;
                            return true;
                        }
                    }
                    else
                    {
                        if (((IGH_Goo)output).CastFrom(a))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the readers above, these two accessors do no bounds check, so a bad index throws
        /// the array's own exception.
        /// </summary>
        public object getResult(int index) {
            return results[index].result;
        }


        public void setResult(int index, IGH_Structure res) {
            results[index].result = res;
        }


        public void setData(int index, object d) {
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
        /// Stores the value as ITEM data in the controller slot; applyControllerData later passes
        /// it to the controller.
        /// </summary>
        public void setControllerData(int index, object data)
        {

            if (index >= controller_data.Length || index < 0)
            {
                throw new ArgumentException("setDataTree: Index out of bounds[" + index + "].");
            }
            controller_data[index].setData(data);
                       
        }

        public EvaluationUnit EvalUnit
        {
            get { return unit; }
        }
    }

    public class QueryInput
    {
        /// <summary>
        /// The controller flag marks slots built from the unit's controllers rather than its
        /// propagates.
        /// </summary>
        public bool controller;
        public string _id;
        public object data;
        public Type type;
        
        /// <summary>
        /// Until one of the setters runs this stays at its default, ITEM, so applyData would add a
        /// single null item.
        /// </summary>
        public Query.DataStructure dataStructure;

        public QueryInput(string id, bool contr) {
            _id = id;
            controller = contr;
        }

        public void setData(object d) {
            dataStructure = Query.DataStructure.ITEM;
            data = d;
        }

        public void setDataList(IEnumerable d) {
            dataStructure = Query.DataStructure.LIST;
            data = d;
        }

        public void setDataTree(IGH_Structure d){
            dataStructure = Query.DataStructure.TREE;
            data = d;
        }

        /// <summary>
        /// A null value is skipped, so the controller keeps whatever data it already had.
        /// </summary>
        public void applyControllerData(IterController c) {
            if (data != null) {
                c.SetData(data);
            }
        }

        /// <summary>
        /// ITEM adds the value at path {0}, index 0. LIST adds every element under path {0}. TREE
        /// adds the tree with its own paths. With clear false, the new data is added to what the
        /// parameter already holds.
        /// </summary>
        public void applyData(IGH_Param p, bool clear)
        {
            if (clear) {
                p.ClearData();
            }

            if (dataStructure == Query.DataStructure.ITEM)
            {

                p.AddVolatileData(new GH_Path(0), 0, data);
            }
            else if (dataStructure == Query.DataStructure.LIST)
            {
                p.AddVolatileDataList(new GH_Path(0), (IEnumerable)data);
            }
            else if (dataStructure == Query.DataStructure.TREE)
            {
                p.AddVolatileDataTree((IGH_Structure)data);
            }
            // The phase is set after the data is added, marking the parameter's data as already
            // collected.
            p.Phase = GH_SolutionPhase.Collected;
        }

    }

    public class QueryResult {
        public string receiver;
        public Type type;
        public IGH_Structure result;

        public QueryResult(string receiver, Type type) {
            this.receiver = receiver;
            this.type = type;
        }

        /// <summary>
        /// Writes every item of every branch to the Rhino command line; result must be set first.
        /// </summary>
        public void getTypeHint() {
            IGH_Structure str = result;
            IList<GH_Path> paths = str.Paths;
            for (int i = 0; i < paths.Count; i++) {
                IList data = str.get_Branch(paths[i]);
                for (int j = 0; j < data.Count; j++) {
                    RhinoApp.WriteLine(data[j].ToString());
                }
            }
        }
    }
}
