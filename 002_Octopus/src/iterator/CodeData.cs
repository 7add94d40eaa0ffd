/*
 * Declares an empty class with only a parameterless constructor and no other members.
 */
using iterator.graph;

namespace iterator
{
    public class CodeData
    {
        public CodeData()
        { }
    }
}
