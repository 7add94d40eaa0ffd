// Stand-in for the host's special objects (Grasshopper.Kernel.Special): the number slider, a floating parameter
// whose one value is set by its slider. Written from the project's calls.
using System;
using GH_IO.Serialization;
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
    public decimal CurrentValue => Slider.Value;
    public override Guid ComponentGuid => new Guid("1b8b0bb3-2e52-4a44-9d2c-9f8b0e7d51a6");
    public override void CollectData()
    {
      ClearData();
      m_data.Append(new GH_Number((double)Slider.Value), new GH_Path(0));
    }
    /// <summary>Writes the slider's range and value with the parameter.</summary>
    public override bool Write(GH_IWriter writer)
    {
      base.Write(writer);
      writer.SetDouble("Minimum", (double)Slider.Minimum);
      writer.SetDouble("Maximum", (double)Slider.Maximum);
      writer.SetDouble("Value", (double)Slider.Value);
      return true;
    }
    public override bool Read(GH_IReader reader)
    {
      base.Read(reader);
      Slider.Minimum = (decimal)reader.GetDouble("Minimum");
      Slider.Maximum = (decimal)reader.GetDouble("Maximum");
      Slider.Value = (decimal)reader.GetDouble("Value");
      return true;
    }
  }
}

namespace GalapagosComponents
{
  using System.Collections.Generic;
  using System.Linq;
  using Grasshopper.Kernel;

  /// <summary>The host's gene pool (from its evolutionary solver): a floating parameter of Count numbers between
  /// Minimum and Maximum, each kept as a normalised value in [0, 1].</summary>
  public class GalapagosGeneListObject : GH_Param<GH_Number>
  {
    readonly List<decimal> normalised = new List<decimal>();
    public GalapagosGeneListObject() : base("Gene Pool", "Genome", "A list of numeric genes", "Params", "Util", GH_ParamAccess.list)
    {
      Count = 10;
    }
    public override Guid ComponentGuid => new Guid("e2a7b0f4-6c3d-4b9a-8e15-2d7c9f0a4b36");
    public decimal Minimum { get; set; }
    public decimal Maximum { get; set; } = 1;
    public int Count
    {
      get => normalised.Count;
      set { while (normalised.Count < value) normalised.Add(0.5m); normalised.RemoveRange(value, normalised.Count - value); }
    }
    public decimal get_NormalisedValue(int index) => normalised[index];
    public decimal get_Value(int index) => Minimum + normalised[index] * (Maximum - Minimum);
    public void set_NormalisedValue(int index, decimal value) { normalised[index] = Math.Max(0, Math.Min(1, value)); ExpireSolution(false); }
    /// <summary>Writes the pool's range and its genes (normalised) with the parameter.</summary>
    public override bool Write(GH_IWriter writer)
    {
      base.Write(writer);
      writer.SetDouble("Minimum", (double)Minimum);
      writer.SetDouble("Maximum", (double)Maximum);
      writer.SetInt32("Count", Count);
      for (int i = 0; i < Count; i++) writer.SetDouble("Gene", i, (double)normalised[i]);
      return true;
    }
    public override bool Read(GH_IReader reader)
    {
      base.Read(reader);
      Minimum = (decimal)reader.GetDouble("Minimum");
      Maximum = (decimal)reader.GetDouble("Maximum");
      Count = reader.GetInt32("Count");
      for (int i = 0; i < Count; i++) normalised[i] = (decimal)reader.GetDouble("Gene", i);
      return true;
    }
    public override void CollectData()
    {
      ClearData();
      m_data.AppendRange(normalised.Select(v => new GH_Number((double)(Minimum + v * (Maximum - Minimum)))), new GH_Path(0));
    }
  }
}
