// Stand-in for a few of the host's own plain components, which definitions use around the plug-ins' components:
// curve length, list length, an item of a list, the sum and the product of a list, addition, comparison, and merging two trees branch by branch.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Components
{
  public class Component_CurveLength : GH_Component
  {
    public Component_CurveLength() : base("Length", "Len", "Measure the length of a curve", "Curve", "Analysis") { }
    protected override void RegisterInputParams(GH_InputParamManager pManager) => pManager.AddCurveParameter("Curve", "C", "Curve to measure", GH_ParamAccess.item);
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddNumberParameter("Length", "L", "Curve length", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Curve curve = null;
      if (DA.GetData(0, ref curve)) DA.SetData(0, curve.GetLength());
    }
    public override Guid ComponentGuid => new Guid("2f0e3b8a-61c4-4d0e-9b7a-5c3e1d2f4a61");
  }

  public class Component_ListLength : GH_Component
  {
    public Component_ListLength() : base("List Length", "Lng", "Measure the length of a list", "Sets", "List") { }
    protected override void RegisterInputParams(GH_InputParamManager pManager) => pManager.AddGenericParameter("List", "L", "Base list", GH_ParamAccess.list);
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddIntegerParameter("Length", "L", "Number of items in L", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var list = new List<IGH_Goo>();
      DA.GetDataList(0, list);
      DA.SetData(0, list.Count);
    }
    public override Guid ComponentGuid => new Guid("9a4d1c6e-2b7f-4f08-8e35-0c6a9b1d7e22");
  }

  public class Component_MassAddition : GH_Component
  {
    public Component_MassAddition() : base("Mass Addition", "MA", "Perform mass addition of a list of items", "Maths", "Operators") { }
    protected override void RegisterInputParams(GH_InputParamManager pManager) => pManager.AddNumberParameter("Input", "I", "Input values for mass addition", GH_ParamAccess.list);
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddNumberParameter("Result", "R", "Result of mass addition", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var values = new List<double>();
      DA.GetDataList(0, values);
      DA.SetData(0, values.Sum());
    }
    public override Guid ComponentGuid => new Guid("d3b7e5a1-8c2f-4a6d-b0e9-7f1c4a2e8b53");
  }

  public class Component_MassMultiplication : GH_Component
  {
    public Component_MassMultiplication() : base("Mass Multiplication", "MM", "Perform mass multiplication of a list of items", "Maths", "Operators") { }
    protected override void RegisterInputParams(GH_InputParamManager pManager) => pManager.AddNumberParameter("Input", "I", "Input values for mass multiplication", GH_ParamAccess.list);
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddNumberParameter("Result", "R", "Result of mass multiplication", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var values = new List<double>();
      DA.GetDataList(0, values);
      DA.SetData(0, values.Aggregate(1.0, (product, v) => product * v));
    }
    public override Guid ComponentGuid => new Guid("d94c7803-d257-43f9-8a2f-ca4adbed0502");
  }

  public class Component_ListItem : GH_Component
  {
    public Component_ListItem() : base("List Item", "Item", "Retrieve a specific item from a list", "Sets", "List") { }
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("List", "L", "Base list", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Index", "i", "Item index", GH_ParamAccess.item, 0);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Item", "i", "Item at {i'}", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var list = new List<IGH_Goo>();
      int index = 0;
      if (DA.GetDataList(0, list) && DA.GetData(1, ref index) && list.Count > 0) DA.SetData(0, list[((index % list.Count) + list.Count) % list.Count]);
    }
    public override Guid ComponentGuid => new Guid("61ba734c-3df4-4073-9164-564c0b07bed6");
  }

  public class Component_Addition : GH_Component
  {
    public Component_Addition() : base("Addition", "A+B", "Mathematical addition", "Maths", "Operators") { }
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddNumberParameter("A", "A", "First item for addition", GH_ParamAccess.item);
      pManager.AddNumberParameter("B", "B", "Second item for addition", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddNumberParameter("Result", "R", "Result of addition", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      double a = 0, b = 0;
      if (DA.GetData(0, ref a) && DA.GetData(1, ref b)) DA.SetData(0, a + b);
    }
    public override Guid ComponentGuid => new Guid("6abff9e0-f6f2-4b0d-88c7-97316815490b");
  }

  public class Component_LargerThan : GH_Component
  {
    public Component_LargerThan() : base("Larger Than", "Larger", "Larger than (or equal to)", "Maths", "Operators") { }
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddNumberParameter("First Number", "A", "Number to test", GH_ParamAccess.item);
      pManager.AddNumberParameter("Second Number", "B", "Number to test against", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddBooleanParameter("Larger than", ">", "True if A > B", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      double a = 0, b = 0;
      if (DA.GetData(0, ref a) && DA.GetData(1, ref b)) DA.SetData(0, a > b);
    }
    public override Guid ComponentGuid => new Guid("4433340a-73a6-451e-8e17-043f7b03479e");
  }

  /// <summary>Merges two trees: each branch of the result holds the items of D1, then those of D2, on the same path.</summary>
  public class Component_Merge : GH_Component
  {
    public Component_Merge() : base("Merge", "Merge", "Merge a bunch of data streams", "Sets", "Tree") { }
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("Data 1", "D1", "Data stream 1", GH_ParamAccess.tree);
      pManager.AddGenericParameter("Data 2", "D2", "Data stream 2", GH_ParamAccess.tree);
      pManager[0].Optional = true;
      pManager[1].Optional = true;
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Result", "R", "Result of merge", GH_ParamAccess.tree);
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var result = new GH_Structure<IGH_Goo>();
      for (int i = 0; i < 2; i++)
      {
        DA.GetDataTree(i, out GH_Structure<IGH_Goo> tree);
        foreach (var path in tree.Paths) result.AppendRange(tree.get_Branch(path), path);
      }
      DA.SetDataTree(0, result);
    }
    public override Guid ComponentGuid => new Guid("6e2a9c4b-1d8f-47b3-a5c0-3b9e7d1f2c84");
  }
}
