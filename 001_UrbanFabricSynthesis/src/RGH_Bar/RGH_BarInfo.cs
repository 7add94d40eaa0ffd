/*
 * Supplies Grasshopper's assembly-level information for the bar plugin. Each property forwards a
 * static value from SharedUtils, so this class and RGH_BoxInfo report identical name, icon,
 * description, id, authors, contact and version.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using SharedResources;

namespace RGH_Bar
{
    public class RGH_BarInfo : GH_AssemblyInfo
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

        public override Guid Id
        {
            get
            {
              
                    // The plugin id comes from shared code, so it matches the id RGH_BoxInfo
                    // reports.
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
       
                    // The version string is taken from SharedUtils.TimeVersion and is not set
                    // here.
                    return SharedUtils.TimeVersion;
               
            }
        }
    }
}
