using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Octopus.OctopusOriginal;
using Xunit;

using PluginTests;

namespace Octopus.Tests
{
  /// <summary>The optimiser component "Octopus": its sockets linked by dragging, the Delaunay mesh of its front and
  /// the server its window opens.</summary>
  public class OptimiserTests
  {
    [Fact]
    public void GenomeAndObjectivesSocketsLinkTheObjectsTheyAreDroppedOn()
    {
      var d = Host.Run("oct = Octopus", "G = Gene Pool", "O = Mass Addition", "F = Number", "O.I <- G.N",
        "drag oct.Genome -> G.N", "drag oct.@82,31 -> F.N");
      var oct = (Octopus.OctopusOriginal.Iterator_Component)d.Objects["oct"];
      Assert.Equal(new[] { d.Objects["G"].InstanceGuid }, oct.Inputs);
      Assert.Empty(oct.Output);   // a floating number parameter is no objective
      d.Run(new[] { "drag oct.@82,31 -> O.I" });
      Assert.Equal(new Guid[] { ((Grasshopper.Kernel.IGH_Component)d.Objects["O"]).Params.Input[0].InstanceGuid }, oct.Output);
    }
  
    [Fact]
    public void TheTriangulationIsDelaunayAndLeavesOutRepeatedPoints()
    {
      var points = new List<Vertex> { new Vertex(0, 0), new Vertex(4, 0), new Vertex(4, 3), new Vertex(0, 3), new Vertex(1, 1), new Vertex(4, 0) };
      var triangles = new Triangulator().Triangulation(points, true);
      Assert.Equal(4, triangles.Count);   // 2n - h - 2 for n = 5 points, h = 4 on the hull
      Assert.DoesNotContain(triangles, t => new[] { t.a, t.b, t.c }.Contains(5));
      foreach (var t in triangles)
      {
        // no point lies inside the circumcircle of a triangle
        var (a, b, c) = (points[t.a], points[t.b], points[t.c]);
        double d = 2 * (a.x * (b.y - c.y) + b.x * (c.y - a.y) + c.x * (a.y - b.y));
        double ux = ((a.x * a.x + a.y * a.y) * (b.y - c.y) + (b.x * b.x + b.y * b.y) * (c.y - a.y) + (c.x * c.x + c.y * c.y) * (a.y - b.y)) / d;
        double uy = ((a.x * a.x + a.y * a.y) * (c.x - b.x) + (b.x * b.x + b.y * b.y) * (a.x - c.x) + (c.x * c.x + c.y * c.y) * (b.x - a.x)) / d;
        double r = Math.Sqrt((a.x - ux) * (a.x - ux) + (a.y - uy) * (a.y - uy));
        Assert.All(points.Take(5), p => Assert.True(Math.Sqrt((p.x - ux) * (p.x - ux) + (p.y - uy) * (p.y - uy)) >= r - 1e-4));
      }
    }

    [Fact]
    public void TheServerRelaysAClientsJoiningToTheOtherClientOnThisMachine()
    {
      using (var server = new SGSserverForm())
      {
        var first = new LoginForm();
        first.connectAsOctopusServer();
        first.clientSocket.ReceiveTimeout = 5000;
        var second = new LoginForm();
        second.connectAsOctopusServer();
        var buffer = new byte[4096];
        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
        int length = first.clientSocket.ReceiveFrom(buffer, ref from);
        Assert.Contains("<<<Octopus Server has joined the room>>>", Encoding.UTF8.GetString(buffer, 0, length));
        first.clientSocket.Close();
        second.clientSocket.Close();
      }
    }
  }
}
