/*
 * Declares an empty class with no members.
 */
namespace Octopus.ghSharpNeatLib.Iterator.graph
{
    public class Graph_Test
    {
    }
}
