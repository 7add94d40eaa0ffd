/*
 * Binds one Grasshopper parameter to its owning IterNode and to its position in that node's input
 * or output array. isReadyForExecution decides whether the parameter can take part in an
 * evaluation, based on its optional flag, its wiring, its volatile data or its persistent data.
 * Persistent data is read by reflection from a non-public field, once GHParameterAnalyzer accepts
 * the parameter's type. getReferencedData walks that data and the volatile tree and reports only
 * to the Rhino command line. The grip accessors create the parameter's attributes when they are
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace iterator.graph
{
    public class NodeParameter : IterParameter
    {
        private IterNode parent;
        private int index; //its index in the owner list of inputs/outputs
        
        public NodeParameter(IterNode parent, int index, IGH_Param parameter, IterParameter.ParamType type)

            :base(parameter, type)
        {
            this.parent = parent;
            this.param = parameter;
            this.index = index;
        }

        /// <summary>
        /// Checks in order: optional passes, wired passes, a DataProvider owner passes when its
        /// volatile data is non-empty, and otherwise non-empty persistent data is required. For
        /// example, a required, unwired parameter on a node that is not a DataProvider passes only
        /// if it holds stored persistent values.
        /// </summary>
        public bool isReadyForExecution()
        {
            if (Optional == true)
                return true;

            if (GHParam.SourceCount > 0)
                return true;

            if (Owner.EvalState == EvaluationContext.NodeEvalState.DataProvider)
            {
                IGH_Structure volatile_data = getVolatileData();
                if ((volatile_data != null) && (volatile_data.IsEmpty == false))
                {
                    return true;
                }
            }

            IGH_Structure persistent_data=getPersistentData();
            if (persistent_data == null)
                return false;
            if (persistent_data.IsEmpty == true)
                return false;

            return true;
        }

        public IGH_Structure getVolatileData()
        {
            return param.VolatileData;
        }

        /// <summary>
        /// Returns null unless the analyzer reports a persistent parameter type with exactly one
        /// generic argument, and that type yields a non-public instance field named
        /// m_dataPersistent. The field's value is cast to IGH_Structure.
        /// </summary>
        public IGH_Structure getPersistentData()
        {
            Type paramT=null;

            if (GHParameterAnalyzer.isPersistentParam(GHParam, out paramT))
            {
                Type[] genTypes = paramT.GetGenericArguments();
                if ((genTypes == null)||(genTypes.Length != 1))
                {
                    return null;
                }

                FieldInfo fieldInfo = paramT.GetField("m_dataPersistent", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fieldInfo == null)
                {
                    return null;
                }

                object value = fieldInfo.GetValue(param);
                return (IGH_Structure)value;
            }
            return null;
        }


        /// <summary>
        /// Analyze input references.
        /// For Boolean Toggle etc.
        /// </summary>
        public bool getReferencedData()
        {
            
            if (param == null)
            {
                return false;
            }

            // Logs the parameter's name and runtime type before any analysis.
            Rhino.RhinoApp.WriteLine("PARAM:" + GHParam.Name + " " + GHParam.GetType());
            Type paramT = null;
            /// PERSISTENT...
            if (GHParameterAnalyzer.isPersistentParam(GHParam, out paramT))
            {
                Type[] genTypes = paramT.GetGenericArguments();
                if ((genTypes != null) && (genTypes.Length == 1))
                {
                    Rhino.RhinoApp.WriteLine("PER:" + genTypes[0]);
                    FieldInfo fieldInfo = paramT.GetField("m_dataPersistent", BindingFlags.NonPublic | BindingFlags.Instance);
                    // When GetField finds nothing, falls back to scanning all non-public instance
                    // fields by name.
                    if (fieldInfo == null)
                    {
                        FieldInfo[] allFields = paramT.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                        for (int i = 0; i < allFields.Length; i++)
                        {
                            if (allFields[i].Name.Equals("m_dataPersistent"))
                            {
                                fieldInfo = allFields[i];
                                break;
                            }
                        }
                    }

                    if (fieldInfo != null)
                    {
                        Type staticType = fieldInfo.FieldType;
                        object value = fieldInfo.GetValue(param);
                        // Hands the persistent tree to the analyzer; nothing from that call is
                        // returned here.
                        GHParameterAnalyzer.getReferencedData((IGH_Structure)value);
                    }
                }
            }
            /// VOLATILE...
            IGH_Structure vdata = param.VolatileData;
            // Missing or empty volatile data ends the walk with false.
            if ((vdata == null)||(vdata.DataCount==0))
            {
                
                return false;
            }
            // Visits every branch of the volatile tree and logs the parameter name once per
            // referenced geometric item, so a branch with two such items logs twice. Empty
            // branches and non-geometric items are skipped.
            int branchCount = vdata.PathCount;
            for (int i = 0; i < branchCount; i++)
            {
                System.Collections.IList branch = vdata.get_Branch(vdata.Paths[i]);
                if ((branch == null) || (branch.Count == 0))
                {
                    continue;
                }
                for (int j = 0; j < branch.Count; j++)
                {
                    Object item = (Object)branch[j];
                    if (item is Grasshopper.Kernel.Types.IGH_GeometricGoo)
                    {

                        Grasshopper.Kernel.Types.IGH_GeometricGoo geo = (Grasshopper.Kernel.Types.IGH_GeometricGoo)item;
                        if (geo.IsReferencedGeometry == true)
                        {
                            Rhino.RhinoApp.WriteLine("REF:" + GHParam.Name);
                        }
                    }
                }
            }

            // Returns false whatever was found; the results reach only the log.
            return false;
        }

      /// <summary>
      /// Input parameters report the input grip; Output, Propagate and Receiver all report the
      /// output grip.
      /// </summary>
      public override System.Drawing.PointF GetGrip()
      {
         if (param.Attributes == null)
         {
            param.CreateAttributes();
         }

         if (param_type == ParamType.Input)
         {
            return param.Attributes.InputGrip;
         }
         else
         {
            return param.Attributes.OutputGrip;
         }
      }

      /// <summary>
      /// Sets the attribute bounds to a 10-by-10 square centered on pt, whatever param_type is; for
      /// example, pt (50,20) gives bounds from (45,15) to (55,25).
      /// </summary>
      public virtual void setGrip(System.Drawing.PointF pt)
      {
         if (param.Attributes == null)
         {
            param.CreateAttributes();
         }

         param.Attributes.Bounds = new System.Drawing.RectangleF(pt.X - 5, pt.Y - 5, 10, 10);
      }

        #region properties

        public IterNode Owner
        {
            get { return parent; }
            set { parent = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public string Name
        {
            get { return GHParam.Name; }
            set { GHParam.Name = value; }
        }

        public Type DataType
        {
            get { return param.Type; }
        }

        public override bool Optional
        {
            get { return param.Optional; }
        }


        #endregion


        /// <summary>
        /// Formats as owner object name, dot, parameter name, then the data type in brackets. Owner
        /// must be set.
        /// </summary>
        public override string ToString()
        {
            return Owner.GHObject.Name + "." + Name + "[" + DataType + "]";
        }


    }
}
