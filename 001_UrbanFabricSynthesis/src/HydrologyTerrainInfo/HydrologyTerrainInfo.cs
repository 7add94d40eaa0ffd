/*
 * Supplies Grasshopper with the plug-in assembly's identity: name, icon, description, ID, authors,
 * contact and version. Each property returns a SharedUtils member, so these values are changed in
 * SharedUtils rather than here.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using SharedResources;

namespace HydrologyTerrainInfo
{
    public class HydrologyTerrainInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return SharedUtils.AssemblyName;
            }
        }

        public override Bitmap Icon
        {
            get
            {
                return SharedUtils.AssemblyIcon;
            }
        }

        public override string Description
        {
            get
            {
                return SharedUtils.AssemblyDescription;
            }
        }

        /// <summary>
        /// Grasshopper identifies the assembly by this Guid, so SharedUtils.AssemblyGuid has to
        /// stay the same from one build to the next.
        /// </summary>
        public override Guid Id
        {
            get
            {
                return SharedUtils.AssemblyGuid;
            }
        }

        public override string AuthorName
        {
            get
            {
                return SharedUtils.AssemblyAuthors;
            }
        }

        public override string AuthorContact
        {
            get
            {
                return SharedUtils.AssemblyContacts;
            }
        }

        public override string Version
        {
            get
            {
                return SharedUtils.TimeVersion;
            }
        }
    }
}
