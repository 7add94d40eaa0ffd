/*
 * buildDominators sets up, for each block index i, a list of dominator indices that starts as [i]
 * alone.
 */
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator.cil
{
    public class ControlFlowGraph
    {
        public ControlFlowGraph()
        {

        }

        public static void buildDominators(List<BasicBlock> blocks)
        {
            List<List<int>> doms = new List<List<int>>();

            for (int i = 0; i < blocks.Count; i++)
            {
                List<int> all_blocks = new List<int>();
                all_blocks.Add(i);
                doms.Add(all_blocks);
            }
        }
    }
}
