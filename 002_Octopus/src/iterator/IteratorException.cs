/*
 * Declares an exception that carries only a message, and an empty abstract base class from which
 * GH_Solve derives.
 */
using Grasshopper.Kernel;
using iterator.graph;
using System;

namespace iterator
{
    public class IteratorException : Exception
    {
        public IteratorException(string msg) : base(msg)
        { }
    }

    public abstract class GH_SolveBase
    {
        protected GH_SolveBase()
        {}
    }
}
