/*
 * Static reflection helpers for Grasshopper types. They check whether a parameter or goo derives
 * from an open generic base and recover the closed base type. They also replace referenced
 * geometry inside a data structure with new goo instances built from each item's stored value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class GHParameterAnalyzer
    {
        public GHParameterAnalyzer()
        {
        }

        /// <summary>
        /// Walks up the hierarchy of toCheck looking for the given raw generic type.
        /// On success toCheck holds the matching closed type.
        /// </summary>
        public static bool IsSubclassOfRawGeneric(Type generic, ref Type toCheck)
        {
            // The walk climbs BaseType until it reaches a match, null or object. For class P :
            // Base<int>, searching for Base<> first compares P, then Base<int>, whose definition
            // matches, so toCheck ends as Base<int>.
            while (toCheck != null && toCheck != typeof(object))
            {
                Type current = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == current)
                    return true;
                toCheck = toCheck.BaseType;
            }
            // On failure toCheck has been overwritten with null or object, so callers must use it
            // only when true is returned.
            return false;
        }

        /// <summary>
        /// generic_type receives the closed GH_PersistentParam&lt;&gt; base type, or null when the
        /// parameter does not derive from it.
        /// </summary>
        public static bool isPersistentParam(IGH_Param param, out Type generic_type)
        {
            Type type = param.GetType();
            bool persistent = IsSubclassOfRawGeneric(typeof(GH_PersistentParam<>), ref type);
            if (persistent)
            {
                generic_type = type;
                return persistent;
            }
            generic_type = null;
            return persistent;
        }

        /// <summary>
        /// Returns the closed GH_Goo&lt;&gt; base type, or null when the goo has no such base.
        /// </summary>
        public static Type getGHGooType(IGH_Goo data)
        {
            Type type = data.GetType();
            if (IsSubclassOfRawGeneric(typeof(GH_Goo<>), ref type))
                return type;
            return null;
        }

        /// <summary>
        /// Replaces referenced geometry in the structure by unreferenced copies of its value
        /// </summary>
        public static void getReferencedData(IGH_Structure s)
        {
            if (s == null)
                return;

            // Every branch is visited; null or empty branches are skipped, and only geometric goo
            // marked as referenced is rebuilt.
            for (int i = 0; i < s.Paths.Count; ++i)
            {
                IList branch = s.get_Branch(s.Paths[i]);
                if (branch == null || branch.Count == 0)
                    continue;

                for (int j = 0; j < branch.Count; ++j)
                {
                    if (!(branch[j] is IGH_GeometricGoo))
                        continue;

                    IGH_GeometricGoo goo = (IGH_GeometricGoo)branch[j];
                    if (!goo.IsReferencedGeometry)
                        continue;

                    goo.DuplicateGeometry();
                    Type[] generic_args = getGHGooType(goo).GetGenericArguments();
                    // This return ends the whole walk, not just the current item, so later items
                    // and branches stay untouched.
                    if (generic_args == null || generic_args.Length != 1)
                    {
                        Rhino.RhinoApp.WriteLine("GH_Goo type must have exactly one generic argument.");
                        return;
                    }

                    // The stored value is read from the non-public m_value field. The goo's
                    // constructor that takes the generic argument type is then invoked with it,
                    // and the new instance replaces the item in the branch in place. Without the
                    // field, the item is left as it is.
                    FieldInfo value_field = goo.GetType().GetField("m_value", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (value_field != null)
                    {
                        object value = value_field.GetValue(goo);
                        IGH_GeometricGoo copy = (IGH_GeometricGoo)goo.GetType().GetConstructor(generic_args).Invoke(new object[] { value });
                        branch[j] = copy;
                    }
                }
            }
        }
    }
}
