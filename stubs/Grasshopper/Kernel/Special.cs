// Stand-in for the host's special objects (Grasshopper.Kernel.Special): the number slider, a floating parameter
// whose one value is set by its slider. Written from the project's calls.
using System;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Special
{
  public class GH_SliderBase
  {
    decimal value;
    internal Action Changed;
    public decimal Minimum { get; set; }
    public decimal Maximum { get; set; } = 1;
    public decimal Value
    {
      get => value;
      set { this.value = Math.Max(Minimum, Math.Min(Maximum, value)); Changed?.Invoke(); }
    }
  }

  public class GH_NumberSlider : GH_Param<GH_Number>
  {
    public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input", GH_ParamAccess.item)
    {
      Slider.Changed = () => ExpireSolution(false);
    }
    public GH_SliderBase Slider { get; } = new GH_SliderBase();
    public override Guid ComponentGuid => new Guid("1b8b0bb3-2e52-4a44-9d2c-9f8b0e7d51a6");
    public override void CollectData()
    {
      ClearData();
      m_data.Append(new GH_Number((double)Slider.Value), new GH_Path(0));
    }
  }
}
