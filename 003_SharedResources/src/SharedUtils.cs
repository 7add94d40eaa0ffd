/*
 * Holds shared plugin metadata as static fields, reads a component's XML description from an
 * embedded metadata document, and loads assemblies from DLLs embedded as manifest resources.
 * getXML calls the native Load entry point first, then filters module elements by their name
 * attribute and their component children by id. resolve has the shape of an
 * AppDomain.AssemblyResolve handler and returns null whenever it cannot supply the request, so
 * normal resolution failure applies.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Drawing;
using SharedResources.Properties;
using System.Runtime.InteropServices;
namespace SharedResources
{
    public static class SharedUtils
    {
        [DllImport("acceleration.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void Load(int test);
        /// <summary>
        /// Set once, when the type is first initialized, using the current culture's short date
        /// format.
        /// </summary>
        public static string TimeVersion = "v." + DateTime.Now.ToShortDateString();
        public static string AssemblyName = "DeCodingSpaces";
        public static Bitmap AssemblyIcon = Resources.VisibilityGrid;
        public static string AssemblyDescription = "DeCodingSpaces";
        public static string AssemblyAuthors = "Dr. Alex Sample, Dr. Sam Example, Dr. Chris Demo, Msc. Robin Placeholder, Ing. arch. Jordan Testperson,  Msc. Taylor Mockname, Casey Fakename, Morgan Dummy, Msc. Jamie Sampleman";
        public static Guid AssemblyGuid = new Guid("2c9feddd-7b28-46b5-be9e-5004a8bae9f8");

        public static string AssemblyContacts = "alex.sample@institute.example\r\n" +
                "sam.example@university.example\r\n" +
                 "robin.placeholder@university.example\r\n" +
                 "jordan.testperson@university.example\r\n" +
                 "taylor.mockname @university.example\r\n";

        /// <summary>
        /// The metadata is parsed again on every call. First throws InvalidOperationException when
        /// nothing matches; when several modules share a name, the first matching component in
        /// document order is returned.
        /// </summary>
        public static XElement getXML(string moduleName, string componentId)
        {
            Load(1);
            var xdoc = XDocument.Parse(Resources.meta_data);
            var module = from c in xdoc.Root.Descendants("module")
                         where (string)c.Attribute("name") == moduleName
                         select c;
            var component = from c in module.Elements("component")
                            where c.Element("id").Value == componentId
                            select c;
            return component.First();
        }
        public static Assembly resolve(object sender, ResolveEventArgs args)
        {
            AssemblyName assemblyName = new AssemblyName(args.Name);
            var requestedAssemblyName = assemblyName.Name;
            //If resource library is included, do not perform the request!
            if (requestedAssemblyName.Contains(".resources") == true)
                return null;

            // For example, a request for "Foo" looks up the resource
            // "SharedResources.SharedLibsToInclude.Foo.dll".
            String resourceName = "SharedResources.SharedLibsToInclude." + requestedAssemblyName + ".dll";
            var resources = Assembly.GetAssembly(typeof(SharedUtils)).GetManifestResourceNames();
            using (var stream = Assembly.GetAssembly(typeof(SharedUtils)).GetManifestResourceStream(resourceName))
            {
                //If the requestedAssemblyName is not included, return null
                if (stream == null)
                    return null;

                // The whole resource is copied into memory and loaded from bytes.
                Byte[] assemblyData = new Byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }
    }
}
