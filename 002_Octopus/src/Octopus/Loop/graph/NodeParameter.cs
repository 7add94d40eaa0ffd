/*
 * Wraps one input or output parameter of an IterNode and remembers its position in the owner's
 * arrays. It decides whether an input can run by checking, in order, whether it is optional,
 * whether it has wired sources, its volatile data when the owner is a DataProvider, and finally
 * its persistent data. Persistent data is read by reflection from a non-public field.
 * getReferencedData logs the parameter and reports referenced geometry found in its volatile data.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace Octopus.Loop.graph
{
    public class NodeParameter : IterParameter
    {
        /// <summary>
        /// Node the parameter belongs to 
        /// </summary>
        private IterNode parent;
        
        /// <summary>
        /// Index of the parameter in the parent node
        /// </summary>
        private int index;

        /// <summary>
        /// Creates a new parameter on the given parent node, with the id, name and type.
        /// It need the data type to facilitate other operations
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="type"></param>
        public NodeParameter(IterNode parent,  int index, IGH_Param parameter, ParamType type) : base(parameter, type)
        {
            this.parent = parent;
            // The base constructor has already stored the parameter, so this assigns the same
            // value again.
            this.param = parameter;
            this.index = index;
        }

        public IterNode Owner
        {
            get
            {
                return this.parent;
            }
            set
            {
                this.parent = value;
            }
        }

        /// <summary>
        /// Matches the position in the owner's InParams or OutParams and in the Grasshopper
        /// component's parameter list. IterNode.addInEdge uses it to choose which input gets the
        /// new source.
        /// </summary>
        public int Index
        { 
            get
            {
                return this.index;
            }
            set
            {
                this.index = value;
            }
        }
        
        /// <summary>
        /// Test if the node is ready to perform computation
        /// </summary>
        /// <returns></returns>
        public bool isReadyForExecution()
        {
            // The checks run cheapest first. For example, a required input with no wires on a node
            // that is not a DataProvider skips straight to the persistent data check.
            if (Optional)
                return true;

            if (param.SourceCount > 0)
                return true;

            // Volatile data counts only for nodes whose evaluation marked them as DataProvider.
            if (Owner.EvalState == EvaluationContext.NodeEvalState.DataProvider)
            {
                //if data provider we test the volatile data
                IGH_Structure vol = getVolatileData();
                if (vol != null && !vol.IsEmpty)
                    return true;
            }

            IGH_Structure per = getPersistentData();
            // Parameters that are not persistent, or whose field cannot be read, are treated as
            // not ready.
            if (per == null)
                return false;

            return !per.IsEmpty;
        }

        public IGH_Structure getVolatileData()
        {
            return this.param.VolatileData;
        }

        public IGH_Structure getPersistentData()
        {
            Type t = null;
            // isPersistentParam reports the type that declares the persistent data, and that type
            // is reflected on below.
            if (GHParameterAnalyzer.isPersistentParam(GHParam, out t))
            {
                Type[] targs = t.GetGenericArguments();

                // The type must have exactly one generic argument. Otherwise no data is returned.
                if (targs == null || targs.Length != 1)
                    return null;

                // The persistent store is a non-public instance field, so it is read by reflection
                // on the type that isPersistentParam reported.
                FieldInfo finfo = t.GetField("m_dataPersistent",
                            BindingFlags.NonPublic | BindingFlags.Instance);

                if (finfo == null)
                    return null;

                return (IGH_Structure)finfo.GetValue(this.param);
            }

            return null;
        }


        /// <summary>
        /// Runs in two stages. Persistent data, when it can be found, goes to
        /// GHParameterAnalyzer.getReferencedData. Volatile data is then scanned branch by branch,
        /// and the name of any parameter holding referenced geometry is logged.
        /// </summary>
        public bool getReferencedData()
        {
            if (this.param == null)
                return false;

            RhinoApp.WriteLine("PARAM:" + param.Name + " " + param.GetType());

            Type param_type = null;
            if (GHParameterAnalyzer.isPersistentParam(GHParam, out param_type))
            {
                Type[] targs = param_type.GetGenericArguments();

                if (targs != null && targs.Length == 1)
                {
                    RhinoApp.WriteLine("PER:" + targs[0]);

                    FieldInfo finfo = param_type.GetField("m_dataPersistent",
                            BindingFlags.NonPublic | BindingFlags.Instance);

                    if (finfo == null)
                    {
                        // A second lookup that scans the non-public instance fields by name.
                        FieldInfo[] fs = param_type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
                        for (int i = 0; i < fs.Length; i++)
                        {
                            if (fs[i].Name.Equals("m_dataPersistent"))
                            {
                                finfo = fs[i];
                                break;
                            }
                        }
                    }

                    if (finfo != null)
                    {
                        GHParameterAnalyzer.getReferencedData((IGH_Structure)finfo.GetValue(this.param));
                    }
                }
            }

            //now lets do volatile data
            IGH_Structure vol = param.VolatileData;

            // No volatile items means there is nothing to scan.
            if (vol == null || vol.DataCount == 0)
                return false;

            int size = vol.PathCount;
            for (int b = 0; b < size; b++)
            {
                System.Collections.IList branch = vol.get_Branch(vol.Paths[b]);
                // A path can exist with no items in it, so empty branches are skipped.
                if (branch == null || branch.Count == 0)
                    continue;

                //a branch may have m_data.Count == 0 but m_branches.Count > 0 
                //see GH_Structure. This indicates the branch path exists but it's empty.
                for (int i = 0; i < branch.Count; i++)
                {
                    Object obj = branch[i];

                    if (obj is IGH_GeometricGoo)
                    {
                        if (((IGH_GeometricGoo)obj).IsReferencedGeometry)
                        {
                            RhinoApp.WriteLine("REF:" + param.Name);
                        }
                    }
                }
            }
            return false;
        }

        public override bool Optional
        {
            get { return param.Optional; }
        }

        public override string ToString()
        {
            // Produces text of the form OwnerName.ParamName[DataType], using the owner object's
            // name and the parameter's Type.
            return Owner.GHObject.Name + "." + Name + "[" + DataType + "]";
        }

        public override PointF GetGrip()
        {
            // Attributes are created on demand so that the grip point can be read.
            if (param.Attributes == null)
                param.CreateAttributes();

            // Only Input reads InputGrip. Output, Propagate and Receiver all read OutputGrip.
            if(param_type == ParamType.Input)
                return param.Attributes.InputGrip;
            else
                return param.Attributes.OutputGrip;
        }

        public virtual void setGrip(PointF pt)
        {
            if (param.Attributes == null)
                param.CreateAttributes();

            // Centres a 10 by 10 box on the point. For example, pt (100, 50) gives bounds at (95,
            // 45) with size 10 by 10.
            param.Attributes.Bounds = new RectangleF(pt.X - 5, pt.Y - 5, 10, 10);
        }

        public string Name
        {
            get
            {
                return param.Name;
            }
            set
            {
                param.Name = value;
            }
        }

        public Type DataType
        {
            get
            {
                return param.Type;
            }
        }
    }
}
