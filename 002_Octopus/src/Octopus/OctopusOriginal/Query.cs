/*
 * Query carries one input slot and one result slot per index, each created with its own position;
 * callers fill inputs with single objects, lists or trees, applyData then hands input i to the
 * i-th parameter, and results are written and read back by the same index. The static Partition
 * helper splits a list into contiguous chunks.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Linq.Expressions;
using Grasshopper;
using Grasshopper.Kernel; 
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Expressions;
using Rhino.Runtime;
using Grasshopper.Kernel.Geometry.Delaunay;
namespace Octopus.OctopusOriginal
{
    public class Query
    {
        public enum Type
        {
            OBJECT,
            LIST,
            TREE
        }

        private QueryInput[] _in_queries;
        private QueryResult[] _res_queries;
       

        /// <summary>
        /// Both slot arrays are sized once here, so every later index passed to the setters,
        /// getters or apply methods must be below num_inpts or num_outpts.
        /// </summary>
        public Query(int num_inpts, int num_outpts)
        {
            _in_queries = new QueryInput[num_inpts];
            _res_queries = new QueryResult[num_outpts];
            


            for (int i = 0; i < num_inpts; i++)
            {
                _in_queries[i] = new QueryInput(i);
            }

            for (int i = 0; i < num_outpts; i++)
            {
                _res_queries[i] = new QueryResult(i);
            }
        }

        public IList getSet(int p)
        {
            return null;
        }


        public object getResult(int index)
        {
            return _res_queries[index].getResult();
        }
        public void setResult(int indx, Object res)
        {
            _res_queries[indx].setResult(res);
           
        }
        public void setData(int indx, Object d)
        {
            _in_queries[indx].setData(d);
        }
        public void setDataList(int indx, IEnumerable d)
        {
            _in_queries[indx].setDataList(d);
        }
        public void setDataTree(int indx, IGH_Structure d)
        {
            _in_queries[indx].setDataTree(d);
        }

        /// <summary>
        /// Pairs ps[i] with input slot i, so ps may not hold more entries than the query has
        /// inputs, or the indexing runs past the array.
        /// </summary>
        public void applyData(List<IGH_Param>ps)
        {
            for (int i = 0; i < ps.Count; i++)
            {
                _in_queries[i].applyData(ps[i]);
            }
        }
        /// <summary>
        /// Same positional pairing as applyData, but through each input's clearing variant.
        /// </summary>
        public void applyDataClear(List<IGH_Param> ps)
        {
            for (int i = 0; i < ps.Count; i++)
            {
                _in_queries[i].applyDataClear(ps[i]);
            }
        }

        public void partition(int parts)
        {

        }

        /// <summary>
        /// Each chunk takes up to ceil(Count / totalPartitions) items in their original order; for
        /// 10 items and 3 partitions the size is 4, giving chunks of 4, 4 and 2.
        /// </summary>
        public static List<Q>[] Partition<Q>(List<Q> list, int totalPartitions)
        {
            
            List<Q>[] rArr = new List<Q>[totalPartitions];

            int partitionRange = (int)Math.Ceiling(list.Count / (double)totalPartitions);

            

            int j = 0;
            for (int k = 0; k < rArr.Length; k++)
            {
                    rArr[k] = new List<Q>();
                    for (int i = j; i < j + partitionRange; i++)
                    {
                        // Stops chunks that would run past the end, so with 2 items and 5
                        // partitions the last three lists are empty but not null.
                        if (i >= list.Count)
                            break;

                        rArr[k].Add(list[i]);
                    }
                    j += partitionRange;
            }

             return rArr;
        }

      
        

    }
}
