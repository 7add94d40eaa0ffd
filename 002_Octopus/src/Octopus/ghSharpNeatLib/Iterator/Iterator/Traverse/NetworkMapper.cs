/*
 * Declares an empty public class with no fields or methods.
 */
namespace Octopus.ghSharpNeatLib.Iterator.Iterator.traverse
{
    public class NetworkMapper
    {
    }
}
