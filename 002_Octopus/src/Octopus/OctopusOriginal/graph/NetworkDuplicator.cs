/*
 * Copies iterator graph nodes by round-tripping their Grasshopper objects through a GH_Archive as
 * XML, then rebuilds the edges among the copies. duplicateGraph takes a subset of an
 * IteratorDocument's graph nodes and duplicates them with duplicateNode. It returns a list indexed
 * by node id holding the copy of each duplicated node and the shared original for every other
 * node. Edges whose target lies outside the subset are left out, and the parameter links of the
 * copies are set again from each edge's parameter ids.
 */
using System.Collections.Generic;
using Octopus.OctopusOriginal.graph;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Toolbar;
using Param = Grasshopper.Kernel.Parameters;
using GH_IO;
using GH_IO.Serialization;

namespace Octopus.OctopusOriginal.graph
{
    public class NetworkDuplicator
    {
        public NetworkDuplicator()
        {
        }


        //duplicates the whole graph
        public static List<Node> duplicateGraph(IteratorDocument g, List<Node> nodes)
        {

            List<Node> new_nodes = duplicateNode(nodes);
            List<Node> node_mapping = new List<Node>();
            List<Node> grasshopper_nodes = g._g.Nodes;
            // mapping[id] is the position of that node's copy in new_nodes, or -1; every node id
            // must be below nodeSize().
            int[] mapping = new int[g._g.nodeSize()];

            //create lookups
            for (int i = 0; i < mapping.Length; i++)
            {
                mapping[i] = -1;
                node_mapping.Add(null);
            }
            for (int i = 0; i < new_nodes.Count; i++)
            {
                mapping[new_nodes[i].id] = i;
                node_mapping[new_nodes[i].id] = new_nodes[i];
            }
            // Example: with four graph nodes and nodes 1 and 3 copied, mapping is [-1,0,-1,1] and
            // the result holds original 0, copy of 1, original 2 and copy of 3.
            for (int i = 0; i < mapping.Length; i++)
            {
                if (mapping[i] == -1)
                {
                    node_mapping[i] = grasshopper_nodes[i]; //these should reference the same grasshopper nodes
                }
            }

            //copy connections
            List<Edge> e1;
            int source,target;
            for (int v = 0; v < nodes.Count; v++)
            {
                Node n1 = nodes[v];
                e1 = n1.out_edges;
                for (int i = 0; i < e1.Count; i++)
                {        
                    // The source maps to a copy because it comes from the given list; only the
                    // target can be -1.
                    source = mapping[e1[i].s_node_id];
                    target = mapping[e1[i].t_node_id];
                    if (target != -1)
                    {
                        Edge e2 = new Edge(e1[i]);
                        new_nodes[source].out_edges.Add(e2);
                        new_nodes[target].in_edges.Add(e2);
                        // Links are set on both copies, pairing the copies' parameter objects by
                        // the edge's source and target parameter ids.
                        new_nodes[target].addInParamLink(e1[i].t_param_id, new_nodes[source].output_params[e1[i].s_param_id].param);
                        new_nodes[source].addOutParamLink(e1[i].s_param_id, new_nodes[target].input_params[e1[i].t_param_id].param);
                    }
                }
            }
            return node_mapping;
        }

        public static List<Node> duplicateNode(List<Node> nodes)
        {
            List<Node> new_node_list = new List<Node>();
            for (int i = 0; i < nodes.Count; i++)
            {
                new_node_list.Add(duplicateNode(nodes[i]));
            }
            return new_node_list;
        }

        public static IGH_DocumentObject duplicateObject(IGH_DocumentObject obj)
        {

            //encode to Archive
            List<IGH_DocumentObject> pobj = new List<IGH_DocumentObject>();
            pobj.Add(obj);
            GH_Archive archive = new GH_Archive();
            // The object is written under a top-level "dummy" node and extracted from that same
            // node, which yields a new object in target_doc.
            GH_IWriter w = archive.CreateTopLevelNode("dummy");
            GH_Document doc = new GH_Document();
            GH_Document target_doc = new GH_Document();
            doc.Write(w, pobj);

            //decode and replace
            string s = archive.Serialize_Xml();
            GH_Archive newarchive = new GH_Archive();
            newarchive.Deserialize_Xml(s);
            newarchive.ExtractObject(target_doc, "dummy");
            // The fresh document holds nothing but the extracted object, so it is at index 0.
            IGH_DocumentObject new_object = target_doc.Objects[0];

            return new_object;
        }

        public static Node duplicateNode(Node n)
        {
            //encode to Archive
            List<IGH_DocumentObject> pobj = new List<IGH_DocumentObject>();
            pobj.Add(n.grasshopper_object);
            GH_Archive archive = new GH_Archive();
            GH_IWriter w = archive.CreateTopLevelNode("dummy");
            GH_Document doc = new GH_Document();
            GH_Document target_doc = new GH_Document();
            doc.Write(w, pobj);

            //decode and replace
            string s = archive.Serialize_Xml();
            GH_Archive newarchive = new GH_Archive();
            newarchive.Deserialize_Xml(s);
            newarchive.ExtractObject(target_doc, "dummy");
            IGH_DocumentObject new_object = target_doc.Objects[0];
            // The copy keeps the original id, external_node and type; edges are not handled here,
            // and duplicateGraph adds them.
            Node replaced_node = new Node(n.id, new_object);
            replaced_node.external_node = n.external_node;
            replaced_node.type = n.type;
            return replaced_node;
        }
    }
}
