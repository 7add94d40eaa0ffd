/*
 * Reflection helpers for Grasshopper types: finding the closed generic base, such as
 * GH_PersistentParam<T> or GH_Goo<T>, that a parameter or data item derives from, and replacing
 * referenced geometry in a data tree with standalone copies. The other methods rely on
 * IsSubclassOfRawGeneric and read the matching closed type back through its ref argument.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Reflection;
using Octopus.Loop.ga;
using Encog.ML;
using Encog.ML.Train;
using Octopus.Loop.ViewModel;
using Encog.Neural.MLP;

namespace Octopus.Loop
{
    public class GHParameterAnalyzer
    {
        /// <summary>
        /// Walks up the base-type chain, comparing each type's generic definition with generic. On
        /// a match toCheck holds the closed type, e.g. GH_Goo&lt;Curve&gt; when checking a GH_Curve
        /// against GH_Goo&lt;&gt;; with no match it ends as null or object.
        /// </summary>
        public static bool IsSubclassOfRawGeneric(Type generic, ref Type toCheck)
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

        /// <summary>
        /// generic_type receives the closed GH_PersistentParam&lt;T&gt; base, or null when the
        /// parameter does not derive from it.
        /// </summary>
        public static bool isPersistentParam(IGH_Param param, out Type generic_type)
        {
            Type type = param.GetType();
            bool isPersisent = IsSubclassOfRawGeneric(typeof(GH_PersistentParam<>), ref type);

            if (isPersisent)
            {
                generic_type = type;
                return isPersisent;
            }
            else
            {
                generic_type = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the closed GH_Goo&lt;T&gt; base of the data's runtime type, or null when there
        /// is none.
        /// </summary>
        public static Type getGHGooType(IGH_Goo data)
        {
            Type type = data.GetType();
            if (GHParameterAnalyzer.IsSubclassOfRawGeneric(typeof(GH_Goo<>), ref type))
            {
                return type;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Given a data structure, makes sure that all referenced GH geometry is duplicated
        /// </summary>
        public static void getReferencedData(IGH_Structure s)
        {
            List<IGH_GeometricGoo> geom = new List<IGH_GeometricGoo>();
            if (s != null)
            {
                for (int i = 0; i < s.Paths.Count; i++)
                {
                    System.Collections.IList p = s.get_Branch(s.Paths[i]);
                    if (p != null && p.Count != 0)
                    {
                        for (int j = 0; j < p.Count; j++)
                        {
                            if (p[j] is IGH_GeometricGoo)
                            {
                                IGH_GeometricGoo l = (IGH_GeometricGoo)p[j];
                                // Only items flagged as referenced geometry are processed; every
                                // other item stays as it is.
                                if (l.IsReferencedGeometry)
                                {
                                    l.DuplicateGeometry();

                                    // Have to assume that all geometric data is of type GH_XXX<T>
                                    Type[] gen_args = GHParameterAnalyzer.getGHGooType(l).GetGenericArguments();
                                    // A wrong generic argument count stops the whole structure,
                                    // leaving later items and branches untouched.
                                    if (gen_args == null || gen_args.Length != 1)
                                    {
                                        RhinoApp.WriteLine("GH_Goo type must have exactly one generic argument.");
                                        return; ;
                                    }
                                    // The stored value is read through the non-public m_value
                                    // field and passed to the item type's constructor that takes
                                    // the single generic argument, e.g. GH_Curve(Curve); the new
                                    // instance replaces the original in the list returned by
                                    // get_Branch.
                                    FieldInfo finfo = l.GetType().GetField("m_value", BindingFlags.Instance | BindingFlags.NonPublic);
                                    // When no m_value field is found, the item keeps its place
                                    // after DuplicateGeometry.
                                    if (finfo != null)
                                    {
                                        object val = finfo.GetValue(l);
                                        IGH_GeometricGoo geometric_copy = (IGH_GeometricGoo)l.GetType().GetConstructor(gen_args).Invoke(new object[] { val });

                                        p[j] = geometric_copy;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
