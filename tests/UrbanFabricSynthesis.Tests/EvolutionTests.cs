using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using OptimizationGH;
using Rhino.Geometry;
using Xunit;

using PluginTests;

namespace UrbanFabricSynthesis.Tests
{
  /// <summary>Street-network evolution: chromosome, factory, mapper, info, offspring and selection.</summary>
  public class EvolutionTests
  {
    static readonly string[] Chromosome = {
      "chromo = SNChromo", "chromo.B = {0,0,0}>{600,0,0}>{600,400,0}>{0,400,0}>{0,0,0}", "chromo.IS = {150,200,0}>{450,200,0}",
      "chromo.MinL = 40", "chromo.MaxL = 90", "chromo.MinD = 30", "chromo.TD = 3", "chromo.S = 5" };

    /// <summary>A factory of 8 and a selection of them by the typed fitness values (one branch per chromosome).</summary>
    static GhRun.Definition Select(string algorithm, string fitness, int pool = 4, int generations = 10) =>
      Host.Run(Chromosome.Concat(new[] {
        "f = ChromoFac", "f.C <- chromo.C", "f.N = 8", "s = Selection", "s.C <- f.C", "s.F = " + fitness,
        "s.PS = " + pool, "s.G = " + generations, "s.D = 2", "s.Alg = " + algorithm, "s.Cont = 0", "solve" }).ToArray());

    static List<IMultiChromosome> Items(GhRun.Definition d, string component, string output) =>
      ((IGH_Component)d.Objects[component]).Params.Output.First(p => p.NickName == output).VolatileData.AllGoo
        .Select(g => (IMultiChromosome)((GH_ObjectWrapper)g).Value).ToList();

    static List<Line> Streets(GhRun.Definition d, string component) =>
      ((IGH_Component)d.Objects[component]).Params.Output[0].VolatileData.AllGoo.Select(g => ((LineCurve)((GH_Curve)g).Value).Line).ToList();

    const string Front = "1;8 | 2;7 | 3;6 | 4;5 | 5;5 | 6;3 | 7;2 | 6;6";

    [Fact]
    public void ChromosomeGrowsItsNetworkFromTheInitialStreetInsideTheBorder()
    {
      var d = Host.Run(Chromosome.Concat(new[] { "m = ChromoMap", "m.C <- chromo.C", "solve" }).ToArray());
      var streets = Streets(d, "m");
      Assert.True(streets.Count > 5);
      Assert.Contains(streets, l => l.From == new Point3d(150, 200, 0) || l.To == new Point3d(150, 200, 0));
      Assert.All(streets, l => Assert.True(l.FromX >= -1e-6 && l.ToX <= 600 + 1e-6 && l.FromY >= -1e-6 && l.ToY <= 400 + 1e-6));
      d.Run(new[] { "solve" });
      Assert.Equal(streets, Streets(d, "m"));   // the same seed grows the same network
    }

    [Fact]
    public void FactoryMakesChromosomesWithOwnIdsAndNetworks()
    {
      var d = Host.Run(Chromosome.Concat(new[] { "f = ChromoFac", "f.C <- chromo.C", "f.N = 3", "m = ChromoMap", "m.C <- f.C", "solve" }).ToArray());
      var ids = Items(d, "f", "C").Cast<ChromosomeBaseMulti>().Select(c => c.ChromoID).ToList();
      Assert.Equal(3, ids.Distinct().Count());
      var tree = ((IGH_Component)d.Objects["m"]).Params.Output[0].VolatileData;
      Assert.Equal(new[] { "{0;0}", "{1;0}", "{2;0}" }, tree.Paths.Select(p => p.ToString()).ToArray());
      var first = tree.get_Branch(tree.Paths[0]).Cast<GH_Curve>().Select(c => ((LineCurve)c.Value).Line).ToList();
      var second = tree.get_Branch(tree.Paths[1]).Cast<GH_Curve>().Select(c => ((LineCurve)c.Value).Line).ToList();
      Assert.NotEqual(first, second);
    }

    [Fact]
    public void InfoSetsFitnessAndReportsIdsAndAge()
    {
      var d = Host.Run(Chromosome.Concat(new[] { "i = ChromoInfo", "i.C <- chromo.C", "i.F = 12.5; 3", "solve" }).ToArray());
      var chromosome = (ChromosomeBaseMulti)Items(d, "i", "C")[0];
      Assert.Equal(new[] { 12.5, 3 }, chromosome.FitnessValues);
      Assert.Equal(new[] { "12.5", "3" }, Host.Out(d, "i", "F"));
      Assert.Equal(chromosome.ChromoID.ToString(), Host.Out(d, "i", "ID").Single());
      Assert.True(int.Parse(Host.Out(d, "i", "LID").Single()) >= chromosome.ChromoID);
      Assert.Equal("0", Host.Out(d, "i", "A").Single());
    }

    [Fact]
    public void OffspringKeepTheNonDominatedParentsOneGenerationOlder()
    {
      var d = Host.Run(Chromosome.Concat(new[] {
        "f = ChromoFac", "f.C <- chromo.C", "f.N = 3", "i = ChromoInfo", "i.C <- f.C", "graft i.C", "i.F = 1;5 | 5;1 | 6;6",
        "o = Offspring", "o.P <- i.C", "flatten o.P", "o.N = 6", "o.CR = 0.8", "o.MR = 0.5", "o.ChR = 0.3", "solve" }).ToArray());
      var parents = Items(d, "i", "C").Cast<ChromosomeBaseMulti>().ToList();
      var offspring = Items(d, "o", "O").Cast<ChromosomeBaseMulti>().ToList();
      Assert.Equal(6, offspring.Count);
      var elites = offspring.Where(c => c.Age == 1).ToList();
      Assert.Equal(new[] { parents[0].ChromoID, parents[1].ChromoID }, elites.Select(c => c.ChromoID).ToArray());
      Assert.All(offspring.Except(elites), c => Assert.True(c.Age == 0 && c.ChromoID > parents.Max(p => p.ChromoID) && c.FitnessValues == null));
    }

    [Theory]
    [InlineData("9")]   // spea2
    [InlineData("2")]   // hype
    public void SelectionKeepsOnlyNonDominatedWhenTheFrontIsLargeEnough(string algorithm)
    {
      var d = Select(algorithm, Front);
      var selected = Items(d, "s", "Sel");
      var front = Items(d, "s", "ND");
      Assert.Equal(4, selected.Count);
      Assert.Equal(6, front.Count);   // (5,5) and (6,6) are dominated
      Assert.All(selected, c => Assert.Contains(c, front));
      Assert.Equal(8, Items(d, "s", "All").Count);
    }

    [Fact]
    public void SelectionFillsThePoolFromLowerRanksAndGivesTheExtremes()
    {
      var d = Select("5", "1;1 | 2;2 | 3;3 | 4;4 | 5;5 | 6;6 | 7;7 | 8;8", 3);
      Assert.Equal(new[] { 1.0, 2, 3 }, Items(d, "s", "Sel").Select(c => c.FitnessValues[0]).OrderBy(v => v).ToArray());
      Assert.Equal(new[] { 1.0 }, Items(d, "s", "ND").Concat(Items(d, "s", "Ext")).Select(c => c.FitnessValues[0]).Distinct().ToArray());
    }

    [Fact]
    public void SelectionContinuesItsRunUntilTheGenerationsAreDone()
    {
      var d = Select("9", Front, 4, 2);
      d.Run(new[] { "s.Cont = 1", "s.F = 9;9 | 9;9 | 9;9 | 9;9 | 9;9 | 9;9 | 0;0 | 9;9", "solve" });
      var second = Items(d, "s", "Arc");
      Assert.Contains(second, c => c.FitnessValues.SequenceEqual(new[] { 0.0, 0 }));
      Assert.Equal(8, Items(d, "s", "AllA").Count);   // two archives of 4
      d.Run(new[] { "s.F = " + Front, "solve" });
      Assert.Equal(second, Items(d, "s", "Arc"));   // after 2 generations the selector has ended
      Assert.Equal(8, Items(d, "s", "AllA").Count);
    }

    [Fact]
    public void SelectionWithFewerFitnessBranchesThanChromosomesFails()
    {
      var d = Select("9", "1;2 | 3;4");
      Assert.Empty(Items(d, "s", "Sel"));
      Assert.Contains(((IGH_Component)d.Objects["s"]).RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.Contains("Index"));
    }

    [Fact]
    public void UnloadingTheDocumentEndsTheSelector()
    {
      var d = Select("9", Front);
      d.Document.Dispose();
      d.Run(new[] { "s.Cont = 1", "solve" });
      Assert.Empty(Items(d, "s", "Sel"));
    }
  }
}
