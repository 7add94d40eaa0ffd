/*
 * Supplies fixed Grasshopper assembly metadata: the name BuildingGeneration, no icon, empty
 * description and author fields, and a constant Id.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace BuildingGeneration
{
  public class BuildingGenerationInfo : GH_AssemblyInfo
  {
    public override string Name
    {
      get
      {
        return "BuildingGeneration";
      }
    }
    public override Bitmap Icon
    {
      get
      {
        return null;
      }
    }
    public override string Description
    {
      get
      {
        return "";
      }
    }
    public override Guid Id
    {
      get
      {
        // A new Guid is parsed from the same literal on every read, so the Id stays the same
        // across calls.
        return new Guid("76a35721-adba-4ebc-a831-d9ad72b52f74");
      }
    }

    public override string AuthorName
    {
      get
      {
        return "";
      }
    }
    public override string AuthorContact
    {
      get
      {
        return "";
      }
    }
  }
}
