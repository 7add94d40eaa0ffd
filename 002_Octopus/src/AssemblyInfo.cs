using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following set of attributes.
// Change these attribute values to modify the information associated with an assembly.
[assembly: AssemblyTitle("Octopus")]
[assembly: AssemblyDescription("Parametric Multi-Objective Optimization framework for Grasshopper3D.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Design Lab")]
[assembly: AssemblyProduct("Octopus")]
[assembly: AssemblyCopyright("Copyright ©  2015 Example Design Lab")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("4adb1eee-40c4-48e0-8ff3-a6df09c0c9e1")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
