/*
 * Turns line geometry and point sets from a Grasshopper definition into a sectioned hydraulic
 * network text file, written beside the saved definition. SolveInstance reads the inputs and pads
 * per-item lists with defaults, then BuildNetwork merges line endpoints into numbered nodes.
 * ClosestNode snaps reservoirs, then tanks, then consumers to network nodes, and each later group
 * is kept off nodes already taken. Every remaining node becomes a plain junction. Each section is
 * rendered as tab-aligned text and substituted into the inputText template. The component returns
 * the file path and the node index chosen for each consumer, tank and reservoir.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

using Grasshopper.Kernel;
using Rhino.Geometry;

using SharedResources;

namespace WriteHydroNet
{
    /// <summary>
    /// Grasshopper component whose name, category and parameter labels come from the shared XML
    /// metadata, while parameter types, access modes and defaults are fixed in code.
    /// </summary>
    public class WriteHydroNetComponent : GH_Component
    {
        /// <summary>
        /// Key used with the "HydrologyAnalysis" group to find this component's entry in the shared
        /// XML metadata.
        /// </summary>
        public static string c_id = "WriteHydrologyNetwork";
        public XElement meta;

        public WriteHydroNetComponent()
            : base("", "", "", "", "")
        {
            // The base constructor gets empty strings, and the real display strings are filled in
            // afterwards from the metadata entry.
            meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.1";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Reloaded here because Grasshopper's base constructor registers parameters before
            // this class's constructor body assigns meta.
            meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            // The XML input entries are consumed by position, so their order must match the twelve
            // registrations below: file name, lines, diameter, roughness, pump line ids, pump
            // head, consumer points, demand, tank points, tank height, tank volume, reservoir
            // points.
            List<XElement> eleList = meta.Element("inputs").Elements("input").ToList();

            pManager.AddTextParameter((string)eleList[0].Attribute("name"), (string)eleList[0].Attribute("nickname"), (string)eleList[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddLineParameter((string)eleList[1].Attribute("name"), (string)eleList[1].Attribute("nickname"), (string)eleList[1].Attribute("description"), GH_ParamAccess.list);
            // The defaults given here (0.2, 140, 1, 1, 5, 50 to 100) are the same values
            // SolveInstance substitutes when a list's length does not match its geometry.
            pManager.AddNumberParameter((string)eleList[2].Attribute("name"), (string)eleList[2].Attribute("nickname"), (string)eleList[2].Attribute("description"), GH_ParamAccess.list, 0.2d);
            pManager.AddIntegerParameter((string)eleList[3].Attribute("name"), (string)eleList[3].Attribute("nickname"), (string)eleList[3].Attribute("description"), GH_ParamAccess.list, 140);
            pManager.AddIntegerParameter((string)eleList[4].Attribute("name"), (string)eleList[4].Attribute("nickname"), (string)eleList[4].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)eleList[5].Attribute("name"), (string)eleList[5].Attribute("nickname"), (string)eleList[5].Attribute("description"), GH_ParamAccess.list, 1d);
            pManager.AddPointParameter((string)eleList[6].Attribute("name"), (string)eleList[6].Attribute("nickname"), (string)eleList[6].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)eleList[7].Attribute("name"), (string)eleList[7].Attribute("nickname"), (string)eleList[7].Attribute("description"), GH_ParamAccess.list, 1d);
            pManager.AddPointParameter((string)eleList[8].Attribute("name"), (string)eleList[8].Attribute("nickname"), (string)eleList[8].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)eleList[9].Attribute("name"), (string)eleList[9].Attribute("nickname"), (string)eleList[9].Attribute("description"), GH_ParamAccess.list, 5d);
            pManager.AddIntervalParameter((string)eleList[10].Attribute("name"), (string)eleList[10].Attribute("nickname"), (string)eleList[10].Attribute("description"), GH_ParamAccess.list, new Interval(50d, 100d));
            pManager.AddPointParameter((string)eleList[11].Attribute("name"), (string)eleList[11].Attribute("nickname"), (string)eleList[11].Attribute("description"), GH_ParamAccess.list);

            // Every input is optional, so the component can run with partial wiring and fall back
            // to defaults or empty lists.
            for (int i = 0; i < 12; i++)
            {
                pManager[i].Optional = true;
            }
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            List<XElement> eleList = meta.Element("outputs").Elements("output").ToList();

            // Output 0 is the written file path, and outputs 1 to 3 are the node indices chosen
            // per consumer, per tank and per reservoir.
            pManager.AddTextParameter((string)eleList[0].Attribute("name"), (string)eleList[0].Attribute("nickname"), (string)eleList[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddIntegerParameter((string)eleList[1].Attribute("name"), (string)eleList[1].Attribute("nickname"), (string)eleList[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddIntegerParameter((string)eleList[2].Attribute("name"), (string)eleList[2].Attribute("nickname"), (string)eleList[2].Attribute("description"), GH_ParamAccess.list);
            pManager.AddIntegerParameter((string)eleList[3].Attribute("name"), (string)eleList[3].Attribute("nickname"), (string)eleList[3].Attribute("description"), GH_ParamAccess.list);
        }

        /// <summary>
        /// Template with placeholders {0} to {5} for junctions, reservoirs, tanks, pipes, pumps and
        /// coordinates. It is passed to string.Format, so any literal brace added to it would have
        /// to be doubled.
        /// </summary>
        string inputText = @"
[TITLE]
EPANET Network generated through Rhino Grasshopper.
Based on epanet by Open Water Analytics.
Implementation by Jane Doe - Example University - Example Department.

[JUNCTIONS]
{0}

[RESERVOIRS]
{1}

[TANKS]
{2}

[PIPES]
{3}

[PUMPS]
{4}

[VALVES]
;ID              	Node1           	Node2           	Diameter    	Type	Setting     	MinorLoss   

[TAGS]

[DEMANDS]
;Junction        	Demand      	Pattern         	Category

[STATUS]
;ID Status/Setting

[PATTERNS]
;ID              	Multipliers
;Demand Pattern

[CURVES]
;ID X-Value Y-Value

[CONTROLS]

[RULES]

[ENERGY]
 Global Efficiency  	75
 Global Price       	0.0
 Demand Charge      	0.0

[EMITTERS]
;Junction        	Coefficient

[QUALITY]
;Node            	InitQual

[SOURCES]
;Node            	Type        	Quality     	Pattern

[REACTIONS]
;Type     	Pipe/Tank       	Coefficient

[REACTIONS]
 Order Bulk            	1
 Order Tank            	1
 Order Wall            	1
 Global Bulk           	0.0
 Global Wall           	0.0
 Limiting Potential    	0.0
 Roughness Correlation 	0.0

[MIXING]
;Tank            	Model

[TIMES]
 Duration           	0:00 
 Hydraulic Timestep 	1:00 
 Quality Timestep   	0:10 
 Rule Timestep          0:10
 Pattern Timestep   	1:00 
 Pattern Start      	0:00 
 Report Timestep    	1:00 
 Report Start       	0:00 
 Start ClockTime    	12 am
 Statistic          	None

[REPORT]
 Status             	No
 Summary            	No
 Page               	0

[OPTIONS]
 Units              	LPS
 Headloss           	H-W
 Specific Gravity   	1.0
 Viscosity          	1.0
 Trials             	40
 Accuracy           	0.001
 CHECKFREQ          	2
 MAXCHECK           	10
 DAMPLIMIT          	0
 Unbalanced         	Continue 10
 Pattern            	1
 Demand Multiplier  	1.0
 Emitter Exponent   	0.5
 Quality            	None
 Diffusivity        	1.0
 Tolerance        	    0.01

[COORDINATES]
{5}

[VERTICES]
;Link X-Coord Y-Coord

[LABELS]
;X-Coord Y-Coord Label & Anchor Node

[BACKDROP]

[END]";

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The file name is taken without an extension and ".inp" is appended. With no name,
            // the run counter is used, so the first run writes "hydroanalysis1.inp".
            string pathFile = "";
            DA.GetData(0, ref pathFile);

            if (pathFile == null || pathFile.Length == 0)
            {
                pathFile = "hydroanalysis" + RunCount.ToString();
            }
            pathFile += ".inp";
            //is grasshopper file saved?
            string fullPath = OnPingDocument().FilePath;
            if (fullPath != null)
            {
                // Keeps everything up to and including the last directory separator and appends the
                // chosen file name.
                fullPath = fullPath.Substring(0, fullPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1) + pathFile;
            }
            else
            {
                // An unsaved definition has no folder to write into, so the solve stops before any
                // file is produced.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please save the definition, so that a file can be created relative to its location.");
                return;
            }

            // Each line becomes one link, and its list index is the link ID written to the pipe or
            // pump section.
            List<Line> lines = new List<Line>();
            DA.GetDataList(1, lines);

            List<double> pipeDiameter = new List<double>();
            DA.GetDataList(2, pipeDiameter);
            // A list whose length differs from the number of lines is replaced entirely by the
            // default. The remark only appears when more than one value was supplied, so a single
            // value or an empty list is replaced without a message.
            if (pipeDiameter.Count != lines.Count)
            {
                if (pipeDiameter.Count > 1)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Pipe Diameter must have value for each pipe. Default \"0.2\" is used.");
                pipeDiameter.Clear();
                for (int i = 0; i < lines.Count; i++)
                    pipeDiameter.Add(0.2d);

            }

            List<int> pipeRoughness = new List<int>();
            DA.GetDataList(3, pipeRoughness);
            if (pipeRoughness.Count != lines.Count)
            {
                if (pipeRoughness.Count > 1)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Pipe Roughness must have value for each pipe. Default \"140\" is used.");
                pipeRoughness.Clear();
                for (int i = 0; i < lines.Count; i++)
                    pipeRoughness.Add(140);
            }

            // Pump entries are indices into the lines list. The lines they name are written as
            // pumps instead of pipes.
            List<int> pumpIds = new List<int>();
            DA.GetDataList(4, pumpIds);

            List<double> pumpHead = new List<double>();
            DA.GetDataList(5, pumpHead);
            if (pumpHead.Count != pumpIds.Count)
            {
                if (pumpHead.Count > 1)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Pump Power must have value for each pump. Default \"1.0\" is used.");
                pumpHead.Clear();
                for (int i = 0; i < pumpIds.Count; i++)
                    pumpHead.Add(1d);

            }

            List<Point3d> consumerLocs = new List<Point3d>();
            // Without consumer points the solve ends here, even though the input is optional, and
            // no file is written.
            if (!DA.GetDataList(6, consumerLocs)) return;

            List<double> consumerDemand = new List<double>();
            DA.GetDataList(7, consumerDemand);
            if (consumerDemand.Count != consumerLocs.Count)
            {
                if (consumerDemand.Count > 1)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Consumer Demand must have value for each consumer. Default \"1.0\" is used.");
                consumerDemand.Clear();
                for (int i = 0; i < consumerLocs.Count; i++)
                    consumerDemand.Add(1d);

            }

            List<Point3d> tankLocs = new List<Point3d>();
            DA.GetDataList(8, tankLocs);

            List<double> tankHeight = new List<double>();
            DA.GetDataList(9, tankHeight);
            if (tankHeight.Count != tankLocs.Count)
            {
                if (tankHeight.Count > 1)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Tank Height must have value for each tank. Default \"5\" is used.");
                tankHeight.Clear();
                for (int i = 0; i < tankLocs.Count; i++)
                    tankHeight.Add(5d);

            }

            List<Interval> tankVolume = new List<Interval>();
            DA.GetDataList(10, tankVolume);
            if (tankVolume.Count != tankLocs.Count)
            {
                if (tankVolume.Count > 1)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Tank Volume must have value for each tank. Default \"50 to 100\" is used.");
                tankVolume.Clear();
                for (int i = 0; i < tankLocs.Count; i++)
                    tankVolume.Add(new Interval(50d, 100d));

            }

            List<Point3d> reservoirLocs = new List<Point3d>();
            DA.GetDataList(11, reservoirLocs);

            // nodes holds the merged endpoints, and lineConnections holds, for each line, the pair
            // of node indices it joins.
            List<Point3d> nodes = new List<Point3d>();
            List<Tuple<int, int>> lineConnections = new List<Tuple<int, int>>();
            nodes = BuildNetwork(lines, out lineConnections);

            List<int> restrictedIds = new List<int>();
            // Reservoirs are placed first and may take any node. Each reservoir maps to its
            // nearest node, or -1 when the network has no nodes.
            List<int> closestCID = ClosestNode(nodes, reservoirLocs);
            // Distinct reservoir nodes, kept in first-seen order. Two reservoirs snapping to the
            // same node yield a single reservoir entry.
            List<int> idDoubles = new List<int>();
            foreach(int rid in closestCID)
                if (!idDoubles.Contains(rid))
                    idDoubles.Add(rid);

            // From here on restrictedIds grows with each placed group, so tanks avoid reservoir
            // nodes and consumers avoid both.
            restrictedIds.AddRange(idDoubles);
            List<int> closestTID = ClosestNode(nodes, tankLocs,restrictedIds);
            List<int> allCIDS = new List<int>();
            // Maps a node index to the combined tank data placed on it. Several tanks on one node
            // add their volume bounds and heights; two default tanks give 100 to 200 and a height
            // of 10.
            Dictionary<int, Tuple<Interval,double>> CIDs = new Dictionary<int, Tuple<Interval, double>>();
            for (int i = 0; i < closestTID.Count; i++)
            {
                if(!CIDs.ContainsKey(closestTID[i]))
                {
                    CIDs.Add(closestTID[i], new Tuple<Interval, double>(tankVolume[i], tankHeight[i]));
                }
                else
                {
                    CIDs[closestTID[i]] = new Tuple<Interval, double>(new Interval(CIDs[closestTID[i]].Item1.Min + tankVolume[i].Min, CIDs[closestTID[i]].Item1.Max + tankVolume[i].Max), CIDs[closestTID[i]].Item2 + tankHeight[i]);

                }
                // allCIDS keeps one entry per input tank, duplicates and -1 included, for output
                // 2.
                allCIDS.Add(closestTID[i]);
            }

            // A Dictionary enumerates Keys and Values in matching order, so index i of closestTID,
            // tankVolume and tankHeight still describes the same tank node after this rebuild.
            closestTID = new List<int>(CIDs.Keys);
            tankVolume.Clear();
            tankHeight.Clear();
            foreach (Tuple<Interval, double> val in CIDs.Values)
            {
                tankVolume.Add(val.Item1);
                tankHeight.Add(val.Item2);
            }

            restrictedIds.AddRange(closestTID);
            // Consumers may only take nodes not already used by reservoirs or tanks. They get -1
            // when every node is taken.
            List<int> closestNID = ClosestNode(nodes, consumerLocs, restrictedIds);
            Dictionary< int, double> NIDs = new Dictionary<int, double>();
            List < int > allNIDS = new List<int>();

            for (int i = 0; i < closestNID.Count; i++)
            {
                if (!NIDs.ContainsKey(closestNID[i]))
                {
                    NIDs.Add(closestNID[i], consumerDemand[i]);
                }
                else
                {
                    // Consumers sharing a node have their demands summed into one junction demand.
                    NIDs[closestNID[i]] += consumerDemand[i];
                }
                allNIDS.Add(closestNID[i]);
            }

            closestNID = new List<int>(NIDs.Keys);


            // Rebuilt from the dictionary, whose values follow the same order as closestNID, so
            // consumerDemand[i] belongs to closestNID[i].
            consumerDemand = new List<double>(NIDs.Values);

            restrictedIds.AddRange(closestNID);
            List<int> junctionIds = new List<int>();

            // Every node not taken by a reservoir, tank or consumer becomes a zero-demand
            // junction, so each node index appears in exactly one node section.
            for (int i = 0; i < nodes.Count; i++)
                if (!restrictedIds.Contains(i))
                    junctionIds.Add(i);

            // Each section starts with a ';' header row, and every data row ends with ';'. Numbers
            // are formatted with the invariant culture so decimals use '.' whatever the machine
            // locale.
            string ReservoirText = string.Format("{0,-6}\t{1,-20}\t{2,-8}\n", ";ID", "Head", "Pattern");
            for (int i = 0; i < idDoubles.Count; i++)
            {
                int rId = idDoubles[i];
                // A -1 index means no node was available, and the entry is dropped with a warning.
                if (rId < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some reservoirs could not be assigned to a node and were left out.");
                    continue;
                }
                // The reservoir head is the node's Z coordinate.
                ReservoirText += string.Format("{0,-6}\t{1,-20}\t{2,-8}\t;\n", rId, nodes[rId].Z.ToString(CultureInfo.InvariantCulture), " ");
            }
            


            string tankText = string.Format("{0,-6}\t{1,-20}\t{2,-12}\t{3,-12}\t{4,-12}\t{5,-12}\n", ";ID", "Elevation", "InitLevel", "MinLevel", "MaxLevel", "Diameter");
            for (int i = 0; i < closestTID.Count; i++)
            {
                int tankId = closestTID[i];
                if (tankId < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some tanks could not be assigned to a free node and were left out.");
                    continue;
                }
                double tHeight = tankHeight[i];
                // Solves V = pi/4 * d^2 * h for the diameter from the maximum volume. For 100 and
                // a height of 5 this gives sqrt(100 / 3.927), about 5.05.
                double tankDiameter = Math.Pow((tankVolume[i].Max / (0.25 * tHeight * Math.PI)), 0.5);
                // The minimum level is the height scaled by the volume ratio, so 50 to 100 with a
                // height of 5 gives 2.5.
                double tankMinHeight = tHeight * (tankVolume[i].Min / tankVolume[i].Max);


                // The tank starts full: both the initial and the maximum level are the full
                // height.
                tankText += string.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-20}\t{2,-12}\t{3,-12}\t{4,-12}\t{5,-12}\t;\n", tankId, nodes[tankId].Z, tHeight, tankMinHeight, tHeight, tankDiameter);
            }

            string junctionText = string.Format("{0,-6}\t{1,-20}\t{2,-20}\t{3,-20}\n", ";ID", "Elev", "Demand", "Pattern");
            foreach (int jId in junctionIds)
            {
                // Free junctions get the node Z as elevation and a demand of 0.
                junctionText += string.Format("{0,-6}\t{1,-20}\t{2,-20}\t{3,-20}\t;\n", jId, nodes[jId].Z.ToString(CultureInfo.InvariantCulture), 0, " ");
            }

            for (int i = 0; i < closestNID.Count; i++ )
            {
                int nId = closestNID[i];
                if (nId < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some consumers could not be assigned to a free node and were left out.");
                    continue;
                }
                // Consumer nodes are appended to the same junction section, using their summed
                // demand.
                junctionText += string.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-20}\t{2,-20}\t{3,-20}\t;\n", nId, nodes[nId].Z, consumerDemand[i], " ");
            }

            string linkText = string.Format("{0,-6}\t{1,-6}\t{2,-6}\t{3,-20}\t{4,-12}\t{5,-12}\t{6,-12}\t{7,-10}\n", ";ID", "Node1", "Node2", "Length", "Diameter", "Roughness", "MinorLoss", "Status");
            for (int i = 0; i < lines.Count; i++)
            {
                // Lines listed as pumps are left out of the pipe section so each link ID appears
                // once.
                if (!pumpIds.Contains(i))
                {
                    // Length is the line's model length, and the diameter is scaled by 1000, so
                    // the default 0.2 is written as 200.
                    linkText += string.Format(CultureInfo.InvariantCulture, "{0,-6}\t{1,-6}\t{2,-6}\t{3,-20}\t{4,-12}\t{5,-12}\t{6,-12}\t{7,-10}\t;\n", i, lineConnections[i].Item1, lineConnections[i].Item2, lines[i].Length, pipeDiameter[i] * 1000, pipeRoughness[i], 0, "Open");
                }
            }

            string pumpText = string.Format("{0,-6}\t{1,-6}\t{2,-6}\t{3,-20}\n", ";ID", "Node1", "Node2", "Parameters");

            for (int i = 0; i < pumpIds.Count; i++)
            {
                // Pump indices outside the lines list are skipped silently.
                if (pumpIds[i] >= 0 && pumpIds[i] < lines.Count)
                {
                    // A pump joins the same two nodes as its line and is described by a constant
                    // power taken from the matching pumpHead entry.
                    pumpText += string.Format("{0,-6}\t{1,-6}\t{2,-6}\t{3,-20}\t;\n", pumpIds[i], lineConnections[pumpIds[i]].Item1, lineConnections[pumpIds[i]].Item2, "POWER " + pumpHead[i].ToString(CultureInfo.InvariantCulture));
                }
            }

            // Coordinates are written for every node, including reservoir, tank and consumer
            // nodes, using X and Y only.
            string nodeText = string.Format("{0,-6}\t{1,-20}\t{2,-20}\n", ";Node", "X-Coord", "Y-Coord");
            for(int i = 0; i < nodes.Count; i++)
            {
                nodeText += string.Format("{0,-6}\t{1,-20}\t{2,-20}\t;\n", i, nodes[i].X.ToString(CultureInfo.InvariantCulture), nodes[i].Y.ToString(CultureInfo.InvariantCulture));
            }

            string total = string.Format(inputText, junctionText, ReservoirText, tankText, linkText, pumpText, nodeText);

            // Overwrites any existing file of the same name next to the definition.
            File.WriteAllText(fullPath, total);

            DA.SetData(0, fullPath);

            // These lists are parallel to the consumer, tank and reservoir inputs, one index per
            // input point, and -1 marks an unplaced point.
            DA.SetDataList(1, allNIDS);
            DA.SetDataList(2, allCIDS);
            DA.SetDataList(3, closestCID);

            return;
        }

        /// <summary>
        /// For each point in nodeList, returns the index of the nearest point in coordList, or -1
        /// if coordList is empty. On equal distances the strict comparison keeps the earlier index.
        /// </summary>
        public static List<int> ClosestNode(List<Point3d> coordList, List<Point3d> nodeList)
        {
            List<int> idList = new List<int>();

            for (int i = 0; i < nodeList.Count; i++)
            {
                double minDist = Double.MaxValue;
                int minDistId = -1;

                for (int j = 0; j < coordList.Count; j++)
                {
                    double dist = nodeList[i].DistanceTo(coordList[j]);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minDistId = j;
                    }
                }
                idList.Add(minDistId);
            }
            return idList;
        }

        /// <summary>
        /// Same search as above, but indices listed in restrictedIDs are never chosen. The result
        /// is -1 when every candidate is restricted. Each check scans the list, so cost grows with
        /// the number of restricted IDs.
        /// </summary>
        public static List<int> ClosestNode(List<Point3d> coordList, List<Point3d> nodeList, List<int> restrictedIDs)
        {
            List<int> idList = new List<int>();

            for (int i = 0; i < nodeList.Count; i++)
            {
                double minDist = Double.MaxValue;
                int minDistId = -1;

                for (int j = 0; j < coordList.Count; j++)
                {
                    if (restrictedIDs.IndexOf(j) != -1)
                        continue;

                    double dist = nodeList[i].DistanceTo(coordList[j]);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minDistId = j;
                    }
                }
                idList.Add(minDistId);
            }
            return idList;
        }

        /// <summary>
        /// Converts lines into a shared node list. An endpoint within nodeTol of an existing node
        /// reuses that node's index; otherwise it is appended as a new node. For example, lines
        /// (0,0)-(10,0) and (10,0.01)-(10,10) give nodes 0, 1, 2 and pairs (0,1), (1,2).
        /// </summary>
        static List<Point3d> BuildNetwork(List<Line> l, out List<Tuple<int, int>> pipeNodes)
        {
            // Merge distance in model units. Endpoints closer than this to a node are treated as
            // the same junction.
            double nodeTol = 0.05d;
            List<Point3d> nodes = new List<Point3d>();
            pipeNodes = new List<Tuple<int, int>>();
            int c = l.Count;
            if (c > 0)
            {
                // The first line seeds nodes 0 and 1 without a tolerance check, so its two
                // endpoints are never merged with each other.
                nodes.Add(l[0].From);
                nodes.Add(l[0].To);
                pipeNodes.Add(Tuple.Create(0, 1));
                for (int i = 1; i < c; i++)
                {
                    int fromInd = -1;
                    int toInd = -1;
                    for (int j = 0; j < nodes.Count; j++)
                    {
                        // The first node within tolerance wins. The loop stops once both endpoints
                        // are matched.
                        if (l[i].From.DistanceTo(nodes[j]) < nodeTol && fromInd == -1)
                        {
                            fromInd = j;
                        }
                        if (l[i].To.DistanceTo(nodes[j]) < nodeTol && toInd == -1)
                        {
                            toInd = j;
                        }
                        if (fromInd > -1 && toInd > -1)
                        {
                            break;
                        }
                    }
                    // Unmatched endpoints are appended, and their new index is the count before
                    // the append.
                    if (fromInd == -1)
                    {
                        fromInd = nodes.Count;
                        nodes.Add(l[i].From);
                    }
                    if (toInd == -1)
                    {
                        toInd = nodes.Count;
                        nodes.Add(l[i].To);
                    }
                    // pipeNodes stays index-aligned with the input lines, which SolveInstance
                    // relies on for link IDs.
                    pipeNodes.Add(Tuple.Create(fromInd, toInd));
                }
            }
            return nodes;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.WriteHydroNet;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies this component in saved definitions by this value.
            get { return new Guid("067c2aa4-00d5-4b88-ab19-be7d0a8b2640"); }
        }
    }
}
