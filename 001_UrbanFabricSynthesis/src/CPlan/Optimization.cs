// CPlan is a library of the same makers that is not in the repo. Heatmap_rGH.cs imports its namespace
// CPlan.Optimization and calls nothing from it; the namespace is declared here so that the import resolves.
namespace CPlan.Optimization
{
  internal static class NamespaceDeclaration { }
}
