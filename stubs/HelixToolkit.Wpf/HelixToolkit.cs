// Stand-in for HelixToolkit.Wpf (not served): WPF 3D helpers. Component_Mutate imports the namespace and calls
// nothing of it; the viewer's members come with the viewer.
namespace HelixToolkit.Wpf { internal static class NamespaceDeclaration { } }
