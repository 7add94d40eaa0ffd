using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using SharedResources.Properties;
using System.Drawing;

namespace DataDam
{
  /// <summary>
  /// Gate/Dam: Section of wood fitted across a flowing stream or river to obstruct the water and raise its level for navigation, irrigation, or the control of flooding.
  /// </summary>
  public class DataDamComponent : GH_Component
  {
    /// <summary>
    /// Holds the switch state from the previous solve, so a change between solves can be detected
    /// and downstream expiry can be gated.
    /// </summary>
    bool m_transferPossible;
    /// <summary>
    /// Last tree passed while the dam was open; it is re-sent while closed and stays null until the
    /// dam first opens.
    /// </summary>
    GH_Structure<IGH_Goo> tempTree;

    public DataDamComponent()
      : base("DataDam", "DataDam",
          "Controls data flow in the Grasshopper script",
          "DeCodingSpaces", "Utilities")
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("Data A", "A", "Data to buffer", GH_ParamAccess.tree);
      // Optional, so the component can still solve when nothing is connected to A.
      pManager[0].Optional = true;
      pManager.AddBooleanParameter("Open Dam", "T", "Let the data flow through the dam", GH_ParamAccess.item, true);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Data A", "A", "Buffered data", GH_ParamAccess.tree);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      //Input parameter:  Data to buffer -A-
      GH_Structure<IGH_Goo> dataA = null;
      if (!DA.GetDataTree(0, out dataA))  //fail condition
      {
        return;
      }

      // Keeps the previous state so that opening or closing the dam can be detected after the new
      // value is read.
      bool temp = m_transferPossible;
      // If the switch value cannot be read, the previous state is kept.
      DA.GetData<bool>(1, ref m_transferPossible);

      bool expire = false;
      if (m_transferPossible != temp)
      {
        expire = true;
      }
      if (m_transferPossible)
      {
        // A duplicate is stored, so the held output does not share the tree object passed in as
        // input.
        tempTree = dataA.Duplicate();
        DA.SetDataTree(0, tempTree);
        if (expire)
        {
          // Runs a fresh solve when the dam has just opened, since downstream objects were not
          // expired while it was closed.
          GH_Document doc = OnPingDocument();
          if (doc != null)
            doc.ScheduleSolution(1, d => ExpireSolution(false));
        }
      }
      else
      { //transferPossible == false
        if (tempTree != null)
          DA.SetDataTree(0, tempTree);
      }
    }

    protected override void ExpireDownStreamObjects()
    {

      // Downstream objects are only expired while the dam is open, so they keep their last results
      // while data is held back.
      if (m_transferPossible)  //boolean check to prevent subsequent scripts from wake when withholding data in data dam.
        base.ExpireDownStreamObjects();

    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override Bitmap Icon => Resources.DataDam;

    public override Guid ComponentGuid => new Guid("22686CC6-723E-41BB-BB27-4517FF0046C0");
  }
}
