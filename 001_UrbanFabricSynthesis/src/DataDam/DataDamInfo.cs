/*
 * Reports DataDam assembly metadata to Grasshopper by forwarding each property, Version included,
 * to SharedUtils, so the values are kept in one shared class.
 */
using System;
using Grasshopper.Kernel;
using SharedResources;

namespace DataDam
{
  public class DataDamInfo : GH_AssemblyInfo
  {
    public override string Name => SharedUtils.AssemblyName;

    public override System.Drawing.Bitmap Icon => SharedUtils.AssemblyIcon;

    public override string Description => SharedUtils.AssemblyDescription;

    public override Guid Id => SharedUtils.AssemblyGuid;

    public override string AuthorName => SharedUtils.AssemblyAuthors;

    public override string AuthorContact => SharedUtils.AssemblyContacts;

    /// <summary>
    /// Version replaces the base value with SharedUtils.TimeVersion.
    /// </summary>
    public override string Version => SharedUtils.TimeVersion;
  }
}
