/*
 * Holds the tree produced for one receiver, with the receiver's id and declared data type;
 * Query.getDataList compares that type against the requested one.
 */
using System;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Data;
using Rhino;

namespace Octopus.Loop
{

    public class QueryResult
    {

        public String receiver;
        public Type type;

        public IGH_Structure result;

        /// <summary>
        /// Prints every item of every branch to the Rhino command line; result must be set first.
        /// </summary>
        public void getTypeHint()
        {
            IGH_Structure structure = result;
            System.Collections.Generic.IList<GH_Path> list = structure.Paths;
            for (int i = 0; i < list.Count; i++)
            {
                System.Collections.IList pathData = structure.get_Branch(list[i]);
                for(int j=0;j<pathData.Count;j++)
                {
                    RhinoApp.WriteLine(pathData[j].ToString());
                }
            }
        }

        public QueryResult(string receiver, Type type)
        {
            this.receiver = receiver;
            this.type = type;
        }

    }
}
