/*
 * Holds the output tree gathered from one receiver, together with the receiver id and the expected
 * data type. getTypeHint writes every item of every branch to the Rhino command line, and a null
 * result throws there.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System.Collections.Generic;

namespace iterator{
    public class QueryResult
    {
        public string receiver;
        public Type type;
        public Grasshopper.Kernel.Data.IGH_Structure result;

        public QueryResult(String receiver, Type type)
        {
            this.receiver = receiver;
            this.type = type;
        }

        public void getTypeHint()
        {
            IGH_Structure tree = result;
            foreach (var path in tree.Paths)
            {
                System.Collections.IList li = tree.get_Branch(path);
                foreach (var obj in li)
                {
                    Rhino.RhinoApp.WriteLine(obj.ToString());
                }
            }
        }
    }


}
