/*
 * Inspects Grasshopper types through reflection and rewrites referenced geometry in a data
 * structure as standalone values. IsSubclassOfRawGeneric is the shared base-type walk used to find
 * the GH_PersistentParam<> or GH_Goo<> instantiation behind a runtime type. getReferencedData
 * walks the branches and replaces referenced geometric goo with new instances of the same type
 * built from their stored value. NodeParamPair is a plain holder for an object, one of its
 * parameters and that parameter's index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace iterator
{
    /// <summary>
    /// Utility class for analyzing types of grasshopper components and parameters.
    /// </summary>
    public class GHParameterAnalyzer
    {
        /// <summary>
        /// Walks toCheck up its base types, comparing each one's generic definition to generic. On
        /// success toCheck is left holding the matching closed type: for a class deriving from
        /// GH_PersistentParam&lt;GH_Point&gt;, it ends as GH_PersistentParam&lt;GH_Point&gt;. On
        /// failure it ends as null or typeof(object).
        /// </summary>
        static public bool IsSubclassOfRawGeneric(Type generic, ref Type toCheck)
        {
            while (toCheck != null && toCheck != typeof(object))
            {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }

        static public bool isPersistentParam(IGH_Param param, out Type generic_type)
        {
            var type = param.GetType();
            bool is_persistent = IsSubclassOfRawGeneric(typeof(Grasshopper.Kernel.GH_PersistentParam<>), ref type);

            if (is_persistent)
            {
                // generic_type is the closed GH_PersistentParam<T> found by the walk, not the
                // parameter's own type.
                generic_type = type;
                return is_persistent;
            }

            generic_type = null;
            return is_persistent;
        }

        static public Type getGHGooType(IGH_Goo data)
        {
            var type = data.GetType();
            if (IsSubclassOfRawGeneric(typeof(GH_Goo<>), ref type))
                return type;
            return null;
        }

        static public void getReferencedData(IGH_Structure s)
        {
            // update all branches of input data...
            List<IGH_GeometricGoo> referenced_data = new List<IGH_GeometricGoo>();

            if (s == null) return;
            for (int i = 0; i < s.Paths.Count; i++)
            {
                IList branch = s.get_Branch(s.Paths[i]);
                if (branch == null || branch.Count == 0)
                {
                    continue;
                }

                for (int j = 0; j < branch.Count; j++)
                {
                    if (branch[j] is IGH_GeometricGoo)
                    {
                        IGH_GeometricGoo goo = (IGH_GeometricGoo)branch[j];
                        if (goo.IsReferencedGeometry)
                        {
                            goo.DuplicateGeometry();
                            var goo_type = getGHGooType(goo);
                            // The single generic argument is the wrapped value type, used below to
                            // pick the one-argument constructor.
                            Type[] goo_subtypes = goo_type.GetGenericArguments();

                            // zero pointer exception
                            if (goo_subtypes == null || goo_subtypes.Length != 1)
                            {
                                // A count other than one stops the whole walk, leaving later items
                                // and branches unchanged.
                                Rhino.RhinoApp.WriteLine("GH_Goo type must have exactly one generic argument.");
                                return;
                            }

                            // The stored value is read from the non-public m_value instance field
                            // of the goo's runtime type; if no such field is found, the item is
                            // left as it is.
                            System.Reflection.FieldInfo field = goo.GetType().GetField("m_value",
                                System.Reflection.BindingFlags.NonPublic |
                                System.Reflection.BindingFlags.Instance);
                            if (field == null)
                                continue;
                            object value = field.GetValue(goo);
                            IGH_GeometricGoo dup_param = (IGH_GeometricGoo)goo.GetType().GetConstructor(goo_subtypes).Invoke(new object[] { value });
                            // The new goo replaces the old one in place through the branch's IList
                            // indexer, so the caller's structure is changed directly.
                            branch[j] = dup_param;
                        }
                    }
                }
            }
        }
    }

    public class NodeParamPair
    {
        public IGH_DocumentObject obj;
        public IGH_Param param;
        public int param_index;

        public NodeParamPair(IGH_DocumentObject o, IGH_Param p, int ind)
        {
            obj = o;
            param = p;
            param_index = ind;
        }
    }
}
