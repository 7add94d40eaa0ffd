/*
 * Reports HydrologyAnalysisInfo assembly metadata to Grasshopper; each getter, Version included,
 * simply returns the matching SharedUtils property.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using SharedResources;

namespace HydrologyAnalysisInfo
{
    public class HydrologyAnalysisInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get { return SharedUtils.AssemblyName; }
        }

        public override Bitmap Icon
        {
            get { return SharedUtils.AssemblyIcon; }
        }

        public override string Description
        {
            get { return SharedUtils.AssemblyDescription; }
        }

        public override Guid Id
        {
            // Id reads the same SharedUtils.AssemblyGuid property as DataDamInfo, so both
            // assemblies report whatever Guid that property yields.
            get { return SharedUtils.AssemblyGuid; }
        }

        public override string AuthorName
        {
            get { return SharedUtils.AssemblyAuthors; }
        }

        public override string AuthorContact
        {
            get { return SharedUtils.AssemblyContacts; }
        }

        /// <summary>
        /// Version comes from SharedUtils.TimeVersion rather than the base class default.
        /// </summary>
        public override string Version
        {
            get { return SharedUtils.TimeVersion; }
        }
    }
}
