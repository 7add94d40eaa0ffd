/*
 * Supplies the plot plugin's assembly metadata to Grasshopper, taking name, icon, description, id,
 * authors, contact and version from the shared utility class, so it matches the other component
 * libraries.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

using System.Drawing;

namespace RGH_Plot
{
    public class RGH_PlotInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return SharedResources.SharedUtils.AssemblyName;

            }
        }

        public override Bitmap Icon
        {
            get
            {
                return SharedResources.SharedUtils.AssemblyIcon;
            }
        }

        public override string Description
        {
            get
            {
                return SharedResources.SharedUtils.AssemblyDescription;
            }
        }

        public override Guid Id
        {
            get
            {
                // The assembly id is read from shared code, not declared here.
                return SharedResources.SharedUtils.AssemblyGuid;
            }
        }

        public override string AuthorName
        {
            get
            {
                return SharedResources.SharedUtils.AssemblyAuthors;
            }
        }

        public override string AuthorContact
        {
            get
            {
                return SharedResources.SharedUtils.AssemblyContacts;
            }
        }

        public override string Version
        {
            get
            {
                // The version string is the shared TimeVersion value.
                return SharedResources.SharedUtils.TimeVersion;
            }
        }
    }
}
