/*
 * Links a Grasshopper component to a GA instance stored in `ga`. It gathers phenotypes, rebuilds
 * the gene and objective lists from the canvas, and saves and restores that instance with the
 * document. `execute()` makes sure `ga` and its collections exist, calls `ActuateConnectivity` to
 * rebuild the gene inputs and objective outputs from the GUID lists `Inputs` and `Output`, and
 * then shows `MainInteractionForm`. While `ga` is running or reinstating, `SolveInstance` collects
 * the incoming phenotypes into `m_phenotypes` under the current generation number, and builds a
 * centred, unit-scaled mesh for the form's viewport. `Write` stores the GUID lists and calls
 * `SerializeGA`, which flattens the archive history, serializes `ga` and gzips it into
 * `gaByteArr`. `Read` reverses this through `DeserializeGA`, which rebuilds the genomes and fills
 * in defaults. `ga`, `gaByteArr`, `m_phenotypes` and `noOfGenInGA` are the state these methods
 * share.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Octopus.Properties;
using System.Runtime.Serialization.Formatters.Binary;
using GH_IO;

using GalapagosComponents;
using GH_IO.Serialization;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// `Output` and `Inputs` are lists of document object GUIDs. `ActuateConnectivity` resolves
    /// them to objective, constraint and name parameters and to gene sliders and gene lists, and
    /// `Write`/`Read` persist them with the document.
    /// </summary>
    public class OctopusOriginalComponent : Iterator_Component
    {
        /// <summary>
        /// `SerializeGA` leaves exactly one entry here, but `Read` can load any number of entries.
        /// `DeserializeGA(-1)` and `ClearHistory(-1)` both act on the last entry.
        /// </summary>
        private List<byte[]> gaByteArr; // must store byte array version of the solutions archive as string does not 
        // serialize with the same string length
        private int noOfGenInGA;

        public OctopusOriginalComponent()
          : base("Octopus", "Octopus",
              "Multi-objective seach and optimzation",
              "Octopus", "Octopus")
        {
            gaByteArr = new List<byte[]>();
            // Holds the phenotypes of one generation only: `SolveInstance` clears it whenever
            // `ga.noOfGens` changes, then files items under a branch named by that generation
            // number.
            m_phenotypes = new DataTree<IGH_Goo>();
            // For example, when a run starts at generation 0, 0 differs from -1, so the first
            // solve clears leftovers and adopts 0.
            noOfGenInGA = -1; // so that 1st gen updates correctly
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Octopus1;
            }
        }
        public override Guid ComponentGuid
        {
            // Grasshopper identifies this component type in saved documents by this GUID, so
            // changing it stops existing files from finding the component.
            get { return new Guid("{f0913905-0d71-4c22-b63d-60d6e6cf4cf6}"); }
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Receives either the tree in `m_phenotypes` or, when set, the flat list in
            // `m_customOutput`.
            pManager.AddGenericParameter("Phenotypes", "Ps", "Variations of Phenotype", GH_ParamAccess.tree);
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Phenotype", "P", "A Phenotype", GH_ParamAccess.tree);
            // Optional, so the component still solves and outputs its stored phenotypes when
            // nothing is wired into P.
            pManager[0].Optional = true;
        }
        public MainInteractionForm interfaceWindow;
        public GA ga;
        public override void RegisterPropagate(Param_Manager propManager)
        {
            propManager.RegisterParameter("Genome", "G", "Genome / Parameters");
        }
        public override void RegisterReciever(Param_Manager propManager)
        {
            propManager.RegisterParameter("Objectives", "O", "Fitness / Objective Values");
        }
        // adding this method since we're not allowed to output lists from an output item
        private bool ArraayToTree(List<Line[]> rhArray, ref GH_Structure<GH_Line> ghTree)
        {
            // Empty arrays do not consume a branch number, so branches stay consecutive. For
            // arrays of lengths 2, 0 and 3, the lines go to {0} items 0–1 and {1} items 0–2.
            int i = 0, j;
            foreach (Line[] q in rhArray)
            {
                if (q.Length != 0)
                {
                    GH_Path path = new GH_Path(i++);
                    j = 0;
                    foreach (Line l in q) { ghTree.Insert(new GH_Line(l), path, j++); }
                }
            }
            // Always reports true. The caller must pass an already constructed structure, because
            // lines are inserted into it directly.
            return true;
        }

        #region Custom solveInstance code
        public DataTree<IGH_Goo> m_phenotypes;

        /// <summary>
        /// When this is non-null, `SolveInstance` skips phenotype collection entirely and outputs
        /// this list instead.
        /// </summary>
        public List<GH_Number> m_customOutput;
        /// <summary>
        /// Only while `ga` is running or reinstating are inputs recorded. Otherwise the last
        /// collected generation is simply output again.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (m_customOutput == null)
            {
                if (ga != null)
                {
                    // Cleared first so that a solve with no mesh input leaves no earlier mesh
                    // shown in the viewport.
                    ga.currentSolutionMesh = null;
                    // Re-linked on every solve because `ga` may have been replaced, for example by
                    // `DeserializeGA`.
                    ga.owner_ = this;
                    if (ga.running || ga.reinstating)
                    {
                        // At generation 3 the items go to branch {3}. When `ga` reaches generation
                        // 4, the branch {3} contents are discarded before branch {4} is filled.
                        if (ga.noOfGens != noOfGenInGA)
                        {
                            m_phenotypes.Clear();
                            noOfGenInGA = ga.noOfGens;
                        }

                        Rhino.Geometry.Mesh loadedMesh = new Rhino.Geometry.Mesh();
                        GH_Structure<IGH_Goo> ghTree = new GH_Structure<IGH_Goo>();
                        DA.GetDataTree(0, out ghTree);

                        GH_Path path = new GH_Path(noOfGenInGA);
                        bool isMesh = false;
                        // Enumerates every item of the input tree regardless of its branch, so all
                        // of them land in the single generation branch.
                        foreach (IGH_Goo k in ghTree)
                        {
                            m_phenotypes.Add(k, path);

                            GH_Mesh mesh = new GH_Mesh();
                            Rhino.Geometry.Mesh meshConvert = new Rhino.Geometry.Mesh();
                            // A non-mesh item makes the cast throw. The message is logged, and the
                            // empty mesh created above is appended instead. `isMesh` becomes true
                            // as soon as any single item is a mesh.
                            try
                            {
                                meshConvert = ((GH_Mesh)(k)).Value;
                                isMesh = true;
                            }
                            catch { Rhino.RhinoApp.WriteLine("Error in SolveInstance when adding meshes"); }
                            // Quads are split into triangles before merging, so the combined
                            // display mesh contains triangles only.
                            meshConvert.Faces.ConvertQuadsToTriangles();
                            loadedMesh.Append(meshConvert);
                        }
                        if (isMesh)
                        {
                            // normalization of geometry for the 3D viewport:
                            //      scaling by the longest of the bounding box edges
                            BoundingBox bbox = loadedMesh.GetBoundingBox(false);
                            Rhino.Geometry.Line[] bboxEdges = bbox.GetEdges();

                            // The scale is the reciprocal of the longest bounding-box edge. A 10 ×
                            // 4 × 2 box gives 1/10 = 0.1, so the mesh's largest extent becomes 1.
                            double maxLength = Double.MinValue;
                            foreach (Rhino.Geometry.Line l in bboxEdges) { maxLength = Math.Max(maxLength, l.Length); }
                            double scale = 1 / maxLength;

                            // MeshTranslate
                            Grasshopper.Kernel.Types.Transforms.Translation translation = new Grasshopper.Kernel.Types.Transforms.Translation(new Vector3d(-bbox.Center));
                            // Moving the box centre to the origin comes before the uniform scale,
                            // because `Mesh.Scale` scales about the world origin. In this order
                            // the mesh stays centred after shrinking.
                            loadedMesh.Transform(translation.ToMatrix());

                            loadedMesh.Scale(scale);

                            ga.currentSolutionMesh = loadedMesh;
                        }
                    }
                }

                // Runs even when `ga` is null or idle, so the most recently stored generation
                // remains on the output.
                DA.SetDataTree(0, m_phenotypes);
            }
            else
            {
                // The list is written to the tree-access output as one flat list.
                DA.SetDataList(0, m_customOutput);
            }
        }
        #endregion
        #region System variables
        public override void setupSolve() { }
        /// <summary>
        /// Entry point for running the component. Any exception is swallowed, so a failure here
        /// simply shows no window.
        /// </summary>
        public override void execute()
        {
            try
            {
                if (ga == null)
                { ga = new GA(); ga.owner_ = this; ga.Reset(); }
                if (ga.owner_ == null) { ga.owner_ = this; }
                if (ga.geneSliders == null) { ga.geneSliders = new List<GH_NumberSlider>(); }
                if (ga.geneLists == null) { ga.geneLists = new List<GalapagosGeneListObject>(); }
                if (ga.constraintContainers == null) { ga.constraintContainers = new List<Param_Boolean>(); }
                if (ga.m_solutionsArchive_history == null) { ga.m_solutionsArchive_history = new List<List<Genome>>(); }
                if (ga.Inputs == null) { ga.Inputs = new List<GHGA_ParameterWrapper>(); }

                #region Actuation of connectivity with Grasshopper parameters
                // When connectivity cannot be established (no document, an infeasible constraint,
                // or no gene parameters), the window is not opened.
                if (!ActuateConnectivity(ref ga.geneSliders, ref ga.geneLists, ref ga.constraintContainers, false)) { return; }
                #endregion

                // The form is created once and reused. `DeserializeGA` replaces it with a fresh
                // one.
                if (interfaceWindow == null) { interfaceWindow = new MainInteractionForm(this, ga); }
                interfaceWindow.Show(Grasshopper.Instances.DocumentEditor);
            }
            catch { }
        }
        #endregion
        public void writeError(Exception e, string ownMessage)
        {
        }
        /// <summary>
        /// Scans every object in the document and adds the GUID of each number slider and gene list
        /// to `Inputs`, and of each number parameter to `Output`. GUIDs for which `IsInput` or
        /// `IsOutput` already return true are skipped. Every object's type is echoed to the Rhino
        /// command line.
        /// </summary>
        private void GetAllConnections()
        {
            GH_Document gh_doc = OnPingDocument();
            if (gh_doc != null)
            {
                int num = gh_doc.Objects.Count();
                for (int i = 0; i < num; i++)
                {
                    if (gh_doc.Objects[i] is GH_NumberSlider)
                    {
                        GH_NumberSlider slider = (GH_NumberSlider)gh_doc.Objects[i];
                        if (!IsInput(slider.InstanceGuid))
                        {
                            Inputs.Add(slider.InstanceGuid);
                        }
                    }

                    if (gh_doc.Objects[i] is GalapagosGeneListObject)
                    {
                        GalapagosGeneListObject glist = (GalapagosGeneListObject)gh_doc.Objects[i];
                        if (!IsInput(glist.InstanceGuid))
                        {
                            Inputs.Add(glist.InstanceGuid);
                        }
                    }

                    if (gh_doc.Objects[i] is Param_Number)
                    {
                        Param_Number objective = (Param_Number)gh_doc.Objects[i];
                        if (!IsOutput(objective.InstanceGuid))
                        {
                            Output.Add(objective.InstanceGuid);
                        }
                    }

                    Rhino.RhinoApp.WriteLine("object no  - type: " + gh_doc.Objects[i].GetType());
                }
            }
        }

        /// <summary>
        /// Does anything only when `ga.GAActuallyEnded` is set. Otherwise it returns true and
        /// changes nothing. The objective side is rebuilt from `Output` (Boolean constraints, then
        /// number objectives, then string names), then the gene side from `Inputs`, and finally
        /// `numOfObj` and `numOfGenes` are stored. With `newGA` set, `ga.Outputs` is replaced
        /// wholesale and no reset is signalled.
        /// </summary>
        public bool ActuateConnectivity(ref List<GH_NumberSlider> geneSliders, ref List<GalapagosGeneListObject> geneLists, ref List<Param_Boolean> constraintContainers, bool newGA)
        {
            if (ga.GAActuallyEnded)
            {
                #region Actuation of connectivity with Grasshopper parameters
                GH_Document gh_doc = OnPingDocument();
                if (gh_doc == null)
                {
                    Rhino.RhinoApp.WriteLine("Document not found when updating connections");
                    return false;
                }
                constraintContainers.Clear();

                // Feasibility is the AND of every value in every Boolean parameter: values true,
                // true and false give false. A parameter with no readable data adds nothing, so it
                // leaves the flag unchanged.
                bool feasibilityFlag = true;
                foreach (Guid guid in this.Output)
                {
                    IGH_DocumentObject ghObj = gh_doc.FindObject(guid, false);
                    if (ghObj != null)
                    {
                        if (ghObj is Param_Boolean)
                        {
                            Param_Boolean constraintContainer = (Param_Boolean)ghObj;
                            List<GH_Boolean> feasibilityData = new List<GH_Boolean>();
                            try
                            {
                                // Flattening merges all branches of the parameter's volatile data
                                // into one, so the first branch then holds every value. If the
                                // lookup or the cast throws, the list stays empty.
                                constraintContainer.VolatileData.Flatten(null);
                                feasibilityData.AddRange((List<GH_Boolean>)(constraintContainer.VolatileData.get_Branch(0)));
                            }
                            catch { ;}
                            if (feasibilityData != null)
                            {
                                for (int datumF = 0; datumF < feasibilityData.Count(); datumF++)
                                {
                                    feasibilityFlag = (feasibilityFlag & feasibilityData[datumF].Value);
                                }
                            }
                            else { feasibilityFlag = false; }
                            constraintContainers.Add(constraintContainer);
                        }
                    }
                }

                // Kept before `ga.Outputs` is rebuilt, so the gene-count check near the end can
                // tell whether `ga` already had objectives.
                int originalNoOfObjectives = ga.numOfObj;
                int noOfObjectives = originalNoOfObjectives;

                if (feasibilityFlag == true)
                {
                    // Gets one entry per value, not per parameter: a number parameter holding
                    // three values yields three objectives, with list indices 0, 1 and 2.
                    List<GHGA_NumParameters> newlyCalculatedObjectiveList = new List<GHGA_NumParameters>();
                    foreach (Guid guid in this.Output)
                    {
                        IGH_DocumentObject ghObj = gh_doc.FindObject(guid, false);
                        if (ghObj != null)
                        {
                            if (ghObj is Param_Number)
                            {
                                Param_Number objective = (Param_Number)ghObj;
                                List<GH_Number> objectiveDatalist = new List<GH_Number>();
                                try
                                {
                                    objective.VolatileData.Flatten(null);
                                    objectiveDatalist.AddRange((List<GH_Number>)(objective.VolatileData.get_Branch(0)));
                                }
                                catch { Rhino.RhinoApp.WriteLine("An objective container is empty!"); }
                                if (objectiveDatalist != null)
                                {
                                    for (int i = 0; i < objectiveDatalist.Count(); i++)
                                    {
                                        // Looks for a name that no entry of `ga.Outputs` at a
                                        // position other than `i` already uses. It tries the
                                        // nickname, then the nickname plus " 2", " 3" and so on.
                                        // For example, "Area" clashing once gives "Area 2",
                                        // because `ID` starts at 2 and is incremented after each
                                        // try.
                                        string OKname = objective.NickName;
                                        bool goodName = false;
                                        int ID = 2;
                                        while (goodName == false)
                                        {
                                            //Isname good ?
                                            bool nameIsGood = true;
                                            for (int n = 0; n < ga.Outputs.Count; n++)
                                            {
                                                if (i != n)
                                                {
                                                    if (ga.Outputs[n].givenName == OKname)
                                                    {
                                                        nameIsGood = false;
                                                    }
                                                }
                                            }
                                            if (nameIsGood) goodName = true;

                                            if (goodName == false)
                                            {
                                                OKname = objective.NickName + " " + ID.ToString();
                                            }
                                            ID++;
                                        }

                                        newlyCalculatedObjectiveList.Add(new GHGA_NumParameters(objective.InstanceGuid, OKname, i, ga));
                                    }
                                    if (ga.MainViewModel1 != null)
                                    {
                                        ga.MainViewModel1.updateGrids();
                                    }
                                }
                            }
                        }
                    }

                    if (newGA)
                    {
                        ga.Outputs.Clear();
                        for (int j = 0; j < newlyCalculatedObjectiveList.Count; j++)
                        {
                            ga.Outputs.Add(new GHGA_NumParameters(newlyCalculatedObjectiveList[j].ID, newlyCalculatedObjectiveList[j].Name, newlyCalculatedObjectiveList[j].ListIndex, (ga)));
                            // Axis flags go by position: output 0 is shown on axis 1, and so on up
                            // to output 4 on axis 5. Outputs from index 5 on are shown on none.
                            if (j < ga.Outputs.Count) { ga.Outputs[j].m_showOnAxe1 = (j == 0); ga.Outputs[j].m_showOnAxe2 = (j == 1); ga.Outputs[j].m_showOnAxe3 = (j == 2); ga.Outputs[j].m_showOnAxe4 = (j == 3); ga.Outputs[j].m_showOnAxe5 = (j == 4); }
                        }
                    }
                    else
                    {
                        bool feasibilityReset = false;

                        // Only outputs of type `ObjectiveType.GH` count here, because only those
                        // come from document parameters. Four outputs of which one has another
                        // type give 3.
                        int numberOfActualObjectives = ga.Outputs.Count;
                        foreach (GHGA_NumParameters numParam in ga.Outputs) { if (numParam.objType != ObjectiveType.GH) { numberOfActualObjectives--; } }

                        // When counts match, the existing `ga.Outputs` entries are kept as they
                        // are. Only a change in count alters the list.
                        if (newlyCalculatedObjectiveList.Count > numberOfActualObjectives)
                        {
                            // New entries are copied from position `ga.Outputs.Count` of the new
                            // list. With 3 outputs and 5 new objectives, entries 3 and 4 are
                            // appended.
                            for (int i = ga.Outputs.Count; i < newlyCalculatedObjectiveList.Count; i++)
                            {
                                ga.Outputs.Add(new GHGA_NumParameters(newlyCalculatedObjectiveList[i].ID, newlyCalculatedObjectiveList[i].Name, newlyCalculatedObjectiveList[i].ListIndex, (ga)));
                                if (i < ga.Outputs.Count) { ga.Outputs[i].m_showOnAxe1 = (i == 0); ga.Outputs[i].m_showOnAxe2 = (i == 1); ga.Outputs[i].m_showOnAxe3 = (i == 2); ga.Outputs[i].m_showOnAxe4 = (i == 3); ga.Outputs[i].m_showOnAxe5 = (i == 4); }
                            }
                            feasibilityReset = true;
                        }
                        else if (newlyCalculatedObjectiveList.Count < numberOfActualObjectives)
                        {
                            // Removes from the end until the counts match: with 5 outputs and 3
                            // new objectives, indices 4 and 3 go.
                            for (int i = ga.Outputs.Count; i > newlyCalculatedObjectiveList.Count; i--)
                            {
                                ga.Outputs.RemoveAt(i - 1);
                            }
                            feasibilityReset = true;
                        }
                        // After a change in objective count, existing results need redrawing. With
                        // no view model open, only a flag is set so the message can be shown once
                        // the UI exists.
                        if (feasibilityReset)
                        {
                            if ((ga.m_evaluationPool.Count > 0) || (ga.m_solutionsArchive_history.Count > 0) || (ga.lastEvalPool.Count > 0))
                            {
                                if (ga.MainViewModel1 != null)
                                {
                                    ga.MainViewModel1.updateGrids();
                                    ga.MainViewModel1.updateDiagrams();
                                    ga.MainViewModel1.UpdateUIfields();
                                    ga.MainViewModel1.RecalcViewportSolutionsMessageVisible = true;
                                }
                                else
                                {
                                    ga.ScheduledRecalcViewportSolutionsMessageVisible = true;
                                }
                            }
                        }
                    }

                    // String parameters rename the outputs by position: name `i` goes to
                    // `ga.Outputs[i]`, using the same suffix search as above. Names beyond the
                    // number of outputs are ignored.
                    foreach (Guid guid in this.Output)
                    {
                        IGH_DocumentObject ghObj = gh_doc.FindObject(guid, false);
                        if (ghObj != null)
                        {
                            if (ghObj is Param_String) // name parameters
                            {
                                Param_String objectiveName = (Param_String)ghObj;
                                List<GH_String> objectiveNameData = new List<GH_String>();
                                try
                                {
                                    objectiveName.VolatileData.Flatten(null);
                                    objectiveNameData.AddRange((List<GH_String>)(objectiveName.VolatileData.get_Branch(0)));
                                }
                                catch { ;}
                                if (objectiveNameData != null)
                                {
                                    for (int i = 0; i < objectiveNameData.Count(); i++)
                                    {
                                        if (i >= ga.Outputs.Count)
                                        {
                                            break;
                                        }
                                        string OKname = objectiveNameData[i].ToString();
                                        bool goodName = false;
                                        int ID = 2;
                                        while (goodName == false)
                                        {
                                            //Isname good ?
                                            bool nameIsGood = true;
                                            for (int n = 0; n < ga.Outputs.Count; n++)
                                            {
                                                if (i != n)
                                                {
                                                    if (ga.Outputs[n].givenName == OKname)
                                                    {
                                                        nameIsGood = false;
                                                    }
                                                }
                                            }
                                            if (nameIsGood) goodName = true;

                                            if (goodName == false)
                                            {
                                                OKname = objectiveNameData[i].ToString() + " " + ID.ToString();
                                            }
                                            ID++;
                                        }
                                        ga.Outputs[i].givenName = OKname;
                                    }
                                    if (ga.MainViewModel1 != null)
                                    {
                                        ga.MainViewModel1.updateGrids();
                                    }
                                }
                            }

                            if (ghObj is Param_Boolean)
                            {
                                Param_Boolean SWcasePoint = (Param_Boolean)ghObj;
                                constraintContainers.Add(SWcasePoint);
                            }
                        }
                    }
                    // Zero objectives only produces a log message; the method goes on to rebuild
                    // the genes.
                    noOfObjectives = ga.Outputs.Count();
                    if (noOfObjectives < 1)
                    {
                        Rhino.RhinoApp.WriteLine("No objectives obtained.");
                    }

                    // A feasible pass clears the inconsistency flag, so a later infeasible pass
                    // shows the message box again.
                    if (ga.mainInteractionForm != null) { ga.mainInteractionForm.stateInconsistent = false; }
                }
                else
                {
                    // The message box appears only on the transition into the inconsistent state.
                    // Repeated infeasible passes, or passes without a form, just log. Returning
                    // here leaves `ga`'s genes, `numOfGenes` and `numOfObj` untouched.
                    if (ga.mainInteractionForm != null && ga.mainInteractionForm.stateInconsistent == false)
                    {
                        ga.mainInteractionForm.stateInconsistent = true;
                        System.Windows.Forms.MessageBox.Show("Solution flag is not valid. To initialize octopus, please setup a valid configuration.");
                    }
                    else
                    {
                        Rhino.RhinoApp.WriteLine("Solution flag is not valid. To initialize octopus, please setup a valid configuration.");
                    }
                    return false;
                }

                int originalGeneList = ga.numOfGenes;
                #region Condition for checking if the suggested chromosome (set of genes) is the same size as the original GA object
                // The gene lists and `ga.Inputs` are rebuilt from scratch on every call, in the
                // order of `Inputs`. GUIDs that no longer resolve to an object are skipped.
                geneSliders.Clear(); geneLists.Clear();
                ga.Inputs.Clear();

                bool rerunIsNeeded = false;
                foreach (Guid guid in this.Inputs)
                {
                    IGH_DocumentObject ghObj = gh_doc.FindObject(guid, false);
                    if (ghObj != null)
                    {
                        if (ghObj is GH_NumberSlider) //it as a scrollbar
                        {
                            GH_NumberSlider slider = (GH_NumberSlider)gh_doc.FindObject(guid, false);
                            geneSliders.Add(slider);
                            // A slider becomes one wrapper of kind 0 with index -1, carrying its
                            // current minimum, maximum and value as doubles.
                            ga.Inputs.Add(new GHGA_ParameterWrapper(0, -1, slider, slider.InstanceGuid, slider.NickName, (double)slider.Slider.Minimum, (double)slider.Slider.Maximum, (double)slider.Slider.Value));
                        }
                        else
                        {
                            if (ghObj is GalapagosGeneListObject)
                            {
                                GalapagosGeneListObject geneList = (GalapagosGeneListObject)gh_doc.FindObject(guid, false);
                                geneLists.Add(geneList);
                                GalapagosGeneListObject geneListObj = (GalapagosGeneListObject)gh_doc.FindObject(guid, false);
                                // A gene list contributes one wrapper of kind 1 per gene, each
                                // with that gene's index. A list of 4 genes yields 4 inputs
                                // sharing the list's minimum and maximum.
                                for (int i = 0; i < geneListObj.Count; i++)
                                {
                                    ga.Inputs.Add(new GHGA_ParameterWrapper(1, i, geneListObj, geneListObj.InstanceGuid, geneListObj.NickName, (double)geneListObj.Minimum, (double)geneListObj.Maximum, (double)geneListObj.get_Value(i)));
                                }
                            }
                        }
                    }
                }
                // Returning false here happens after the objective side has already been updated.
                if (geneSliders.Count == 0 && geneLists.Count == 0) { Rhino.RhinoApp.WriteLine("No parameter connection found"); return false; }

                int numGenes_genelists = 0;
                foreach (GalapagosGeneListObject geneList in geneLists)
                {
                    numGenes_genelists += geneList.Count;
                }
                // Two sliders plus a gene list of 4 genes give 2 + 4 = 6 genes.
                int noOfGenes = geneSliders.Count() + numGenes_genelists;
                // Skipped for a `ga` that had neither genes nor objectives, so a first
                // configuration never triggers the reset message.
                if (originalGeneList != 0 || originalNoOfObjectives != 0)
                {
                    // `|` binds tighter than `&&`, so this reads ((gene count changed) |
                    // rerunIsNeeded) && !newGA. When it holds, `ga` is stopped and marked ended,
                    // and the reset message is shown or scheduled.
                    if ((noOfGenes != originalGeneList) | rerunIsNeeded && !newGA)
                    {
                        if (ga.MainViewModel1 != null)
                        {
                            ga.MainViewModel1.ResetMessageVisible = true;
                        }
                        else
                        {
                            ga.ScheduledResetMessageThere = true;
                        }
                        ga.running = false;
                        ga.GAActuallyEnded = true;
                    }
                }
                ga.numOfObj = noOfObjectives;
                ga.numOfGenes = noOfGenes;
                #endregion
                #endregion
            }
            // Also returned when `GAActuallyEnded` was false and nothing was done.
            return true;
        }
        #region Serialization and Deserialization
        /// <summary>
        /// Rewinds first, so the position left by the serializer does not matter. The loop is
        /// bounded by `Length`, so `ReadByte` never reaches its end-of-stream result.
        /// </summary>
        public byte[] memStreamToByteArray(MemoryStream memStream)
        {
            byte[] arr = new byte[memStream.Length];
            memStream.Seek(0, SeekOrigin.Begin);
            int i = 0;
            while (i < memStream.Length)
            {
                arr[i++] = Convert.ToByte(memStream.ReadByte());
            }
            return arr;
        }

        /// <summary>
        /// -1 removes the last entry and -2 clears all; any other index outside the list is
        /// ignored. With 3 entries, -1 removes index 2. With none, -1 becomes -1 and nothing
        /// happens.
        /// </summary>
        public void ClearHistory(int index)
        {
            if (index == -1) index = gaByteArr.Count() - 1;
            if (index == -2) { gaByteArr.Clear(); return; }
            if ((index >= 0) && (index < gaByteArr.Count())) gaByteArr.RemoveAt(index);
        }

        /// <summary>
        /// Rebuilds one archive volume from the parallel lists stored by `SerializeGA`. Every
        /// genome is sized from the first row's gene and objective counts. Objectives get empty
        /// names, and each genome is marked evaluated. An empty `genes` list returns an empty
        /// volume without reading row 0.
        /// </summary>
        private List<Genome> makeGenomesFromRawData(List<List<double>> genes, List<List<double>> obj, List<List<ObjectiveType>> objType)
        {
            List<Genome> returnVal = new List<Genome>();
            for (int i = 0; i < genes.Count; i++)
            {
                Genome newGenome = new Genome(genes[0].Count, obj[0].Count);

                for (int j = 0; j < genes[i].Count; j++)
                {
                    newGenome.m_genes[j].value = genes[i][j];
                }
                newGenome._objectives.Clear();
                for (int j = 0; j < obj[i].Count; j++)
                {
                    newGenome._objectives.Add(new Objective(obj[i][j], "", objType[i][j]));
                }
                newGenome.evaluated = true;
                returnVal.Add(newGenome);
            }
            return returnVal;
        }

        /// <summary>
        /// A missing `ga` is first created, connected with `newGA` true and reset. The archive
        /// history is then flattened into three parallel nested lists (volume, genome, value) so
        /// they are serialized along with `ga`.
        /// </summary>
        public void SerializeGA()
        {
            if (ga == null)
            { ga = new GA(); ga.owner_ = this; ActuateConnectivity(ref ga.geneSliders, ref ga.geneLists, ref ga.constraintContainers, true); ga.Reset(); }

            try
            {
                // Existing flattened lists are cleared, not appended to, so repeated saves do not
                // duplicate history.
                if (ga.m_solutionsArchive_history_genes == null) ga.m_solutionsArchive_history_genes = new List<List<List<double>>>();
                else ga.m_solutionsArchive_history_genes.Clear();

                if (ga.m_solutionsArchive_history_objectives == null) ga.m_solutionsArchive_history_objectives = new List<List<List<double>>>();
                else ga.m_solutionsArchive_history_objectives.Clear();

                if (ga.m_solutionsArchive_history_objectivesType == null) ga.m_solutionsArchive_history_objectivesType = new List<List<List<ObjectiveType>>>();
                else ga.m_solutionsArchive_history_objectivesType.Clear();

                foreach (List<Genome> volume in ga.m_solutionsArchive_history)
                {
                    List<List<double>> this_m_solutionsArchive_history_genes = new List<List<double>>();
                    List<List<double>> this_m_solutionsArchive_history_objectives = new List<List<double>>();
                    List<List<ObjectiveType>> this_m_solutionsArchive_history_objectivesType = new List<List<ObjectiveType>>();
                    foreach (Genome genome in volume)
                    {
                        List<double> this_genome_genes = new List<double>();
                        List<double> this_genome_objectives = new List<double>();
                        List<ObjectiveType> this_genome_objectives_type = new List<ObjectiveType>();
                        foreach (Gene gene in genome.m_genes)
                        {
                            this_genome_genes.Add(gene.value);
                        }
                        int jj = 0;
                        foreach (Objective objective in genome._objectives)
                        {
                            this_genome_objectives.Add(objective.value);
                            this_genome_objectives_type.Add(objective.objType);
                            jj++;
                        }
                        this_m_solutionsArchive_history_genes.Add(this_genome_genes);
                        this_m_solutionsArchive_history_objectives.Add(this_genome_objectives);
                        this_m_solutionsArchive_history_objectivesType.Add(this_genome_objectives_type);
                    }
                    ga.m_solutionsArchive_history_genes.Add(this_m_solutionsArchive_history_genes);
                    ga.m_solutionsArchive_history_objectives.Add(this_m_solutionsArchive_history_objectives);
                    ga.m_solutionsArchive_history_objectivesType.Add(this_m_solutionsArchive_history_objectivesType);
                }
                MemoryStream memStream = new MemoryStream();
                BinaryFormatter binFormatter = new BinaryFormatter();
                binFormatter.Serialize(memStream, ga);
                // The serialized bytes are gzipped before storage. `DeserializeGA` also accepts
                // uncompressed bytes.
                byte[] tempBinary = Compress(memStreamToByteArray(memStream));

                // Replacement happens only after serialization and compression succeed, so on an
                // exception `gaByteArr` keeps its previous contents and `Write` saves those.
                gaByteArr.Clear();
                gaByteArr.Add(tempBinary);
                memStream.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show("Current state of Octopus could not be serialized correctly. \n" + e.ToString());
            }
            finally
            {
            }
        }

        public static byte[] Compress(byte[] raw)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // `leaveOpen` is true so that `memory` is still usable once the gzip stream is
                // disposed. Disposing it first writes the final compressed block, which is why
                // `ToArray` comes after the inner `using`.
                using (GZipStream gzip = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }

        private static byte[] Decompress(byte[] gzip)
        {
            // Create a GZIP stream with decompression mode.
            // ... Then create a buffer and write into while reading from the GZIP stream.
            using (GZipStream stream = new GZipStream(new MemoryStream(gzip),
                CompressionMode.Decompress))
            {
                // Reads in 4096-byte chunks until `Read` returns 0. Data that is not gzip makes it
                // throw, and `DeserializeGA` relies on that to fall back to raw bytes.
                const int size = 4096;
                byte[] buffer = new byte[size];
                using (MemoryStream memory = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        count = stream.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// Restores `ga` from entry `index` of `gaByteArr` (-1 means the last). It then rebuilds
        /// the `Genome` objects of the archive history, fills in fields left zero or null, and
        /// stops `ga`. A new form is always created at the end.
        /// </summary>
        public void DeserializeGA(int index)
        {
            try
            {
                if (index == -1) index = (gaByteArr.Count() - 1);
                try
                {
                    MemoryStream memStream = new MemoryStream(Decompress(gaByteArr[index]));
                    BinaryFormatter binFormatter = new BinaryFormatter();
                    binFormatter.Binder = new Octopus.Utilities.NamespaceBinder("Octopus.OctopusOriginal");
                    ga = (GA)binFormatter.Deserialize(memStream);
                    memStream.Close();
                }
                catch
                {
                    // Fallback for an entry that fails to decompress or deserialize: the same
                    // bytes are deserialized directly, without decompression.
                    MemoryStream memStream = new MemoryStream((gaByteArr[index]));
                    BinaryFormatter binFormatter = new BinaryFormatter();
                    binFormatter.Binder = new Octopus.Utilities.NamespaceBinder("Octopus.OctopusOriginal");
                    ga = (GA)binFormatter.Deserialize(memStream);
                    memStream.Close();
                }
                ga.m_solutionsArchive_history = new List<List<Genome>>();
                // The three flattened lists are indexed together, so volume `i` takes its genes,
                // objective values and objective types from position `i` of each.
                for (int i = 0; i < ga.m_solutionsArchive_history_genes.Count; i++)
                {
                    List<Genome> thisVolume = makeGenomesFromRawData(ga.m_solutionsArchive_history_genes[i], ga.m_solutionsArchive_history_objectives[i], ga.m_solutionsArchive_history_objectivesType[i]);
                    ga.m_solutionsArchive_history.Add(thisVolume);
                }

                // A zero here is taken as "not stored" and replaced by a default, for example a
                // line width of 1.8 and a column width of 50.
                if (ga.MultiAxeViewLineWidth == 0.0) { ga.MultiAxeViewLineWidth = 1.8; }
                if (ga.MultiAxeViewLineWidthMin == 0.0) { ga.MultiAxeViewLineWidthMin = 0.1; }
                if (ga.MultiAxeViewColWidth == 0.0) { ga.MultiAxeViewColWidth = 50.0; }
                if (ga.MultiAxeViewScalePower == 0.0) { ga.MultiAxeViewScalePower = 20.0; }
                if (ga.MultiAxeViewThicknessScalingPower == 0.0) { ga.MultiAxeViewThicknessScalingPower = 10.0; }
                if (ga.MultiAxeViewPipeRes == 0.0) { ga.MultiAxeViewPipeRes = 5; }

                if (ga.scaleActual == 0.0) { ga.scaleActual = 1.5; }
                if (ga.ReduceMeshDisplayUniformlyPercentage == 0.0) { ga.ReduceMeshDisplayUniformlyPercentage = 0.0; }
                if(ga.m_preferedCollection_genetic == null) { ga.m_preferedCollection_genetic = new List<Genome>(); }
                if (ga.m_preferedCollection_objective == null) { ga.m_preferedCollection_objective = new List<Genome>(); }
                if (ga.m_markedCollection == null) { ga.m_markedCollection = new List<Genome>(); }
                if (ga.DiversifyParameters == false) { ga.DiversifyParameters = false; }
                if (ga.KeepExtremes == false) { ga.KeepExtremes = false; }
                // A missing `lastEvalPool` is filled with a copy produced by `ga.deepCopy` from
                // the evaluation pool.
                if(ga.lastEvalPool == null) { ga.lastEvalPool = ga.deepCopy(ga.m_evaluationPool); }

                foreach (GHGA_NumParameters numParam in ga.Outputs)
                {
                    // Each output's back reference is re-pointed at the restored `ga` when it is
                    // null after deserialization.
                    if (numParam.ga == null) { numParam.ga = ga; }
                }
                if (ga.objRange_history_max == null) { ga.objRange_history_max = new List<double[]>(); }
                if (ga.objRange_history_min == null) { ga.objRange_history_min = new List<double[]>(); }
                if (ga.hv_history == null) { ga.hv_history = new List<double>(); }
                if (ga.genNo_history == null)
                {
                    ga.genNo_history = new List<int>();
                    // Without stored generation numbers, volume `j` is numbered `j`, so three
                    // volumes get 0, 1 and 2.
                    for (int j = 0; j < ga.m_solutionsArchive_history.Count; j++) { ga.genNo_history.Add(j); }
                }

                // Walks backwards so removals do not shift indices not yet visited. Volumes sized
                // [5, 0, 3] with numbers [0, 1, 2] become [5, 3] with [0, 2]. This expects
                // `genNo_history` to be at least as long as the archive.
                for (int j = ga.m_solutionsArchive_history.Count - 1; j >= 0; j--)
                {
                    if (ga.m_solutionsArchive_history[j].Count == 0)
                    {
                        ga.genNo_history.RemoveAt(j);
                        ga.m_solutionsArchive_history.RemoveAt(j);
                    }
                }

                // Marking `ga` stopped and ended lets the next `ActuateConnectivity` call rebuild
                // its connections.
                ga.running = false;
                ga.GAActuallyEnded = true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Current state of Octopus could not be deserialized correctly. \n" + e.ToString());
            }
            finally
            {
            }

            // If `ga` was null before the call and deserialization failed before assigning it, a
            // fresh one is built here. If `ga` already existed, it is kept as it was.
            if (ga == null)
            { ga = new GA(); ga.owner_ = this; ActuateConnectivity(ref ga.geneSliders, ref ga.geneLists, ref ga.constraintContainers, true); ga.Reset(); }

            ga.owner_ = this;
            interfaceWindow = new MainInteractionForm(this, this.ga);
        }
        #endregion

        #region IO.Serialization
        /// <summary>
        /// Reads the chunk that `Write` produces. The GUIDs are appended to `Output` and `Inputs`
        /// without clearing them, while `gaByteArr` is cleared and refilled. `ga` is restored only
        /// when at least one byte array was stored, and the base class is read whether or not the
        /// chunk exists.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            GH_IReader OchReader = reader.FindChunk("OctopusData");
            if (OchReader != null)
            {
                int tmp_count = OchReader.GetInt32("obj_count");
                for (int i = 0; i < tmp_count; i++)
                {
                    Output.Add(OchReader.GetGuid("obj", i));
                }

                tmp_count = OchReader.GetInt32("gene_count");
                for (int i = 0; i < tmp_count; i++)
                {
                    Inputs.Add(OchReader.GetGuid("gene", i));
                }
                gaByteArr.Clear();
                tmp_count = OchReader.GetInt32("ga_count");
                for (int i = 0; i < tmp_count; i++)
                {
                    gaByteArr.Add(OchReader.GetByteArray("gaByteArr", i));
                }
                if (gaByteArr.Count() > 0)
                {
                    DeserializeGA(-1);
                }
            }
            return base.Read(reader);
        }
        /// <summary>
        /// Writes each count followed by its indexed values under the keys that `Read` expects
        /// ("obj", "gene", "gaByteArr"). `SerializeGA` runs first, so the saved bytes reflect the
        /// current state of `ga`.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {

            GH_IWriter octWriter = writer.CreateChunk("OctopusData");

            octWriter.SetInt32("obj_count", Output.Count);
            for (int i = 0; i <= Output.Count - 1; i++)
            {
                octWriter.SetGuid("obj", i, Output[i]);
            }

            octWriter.SetInt32("gene_count", Inputs.Count);
            for (int i = 0; i <= Inputs.Count - 1; i++)
            {
                octWriter.SetGuid("gene", i, Inputs[i]);
            }

            SerializeGA();
            octWriter.SetInt32("ga_count", gaByteArr.Count);

            for (int i = 0; i <= gaByteArr.Count - 1; i++)
            {
                octWriter.SetByteArray("gaByteArr", i, gaByteArr[i]);
            }
            return base.Write(writer);
        }
        #endregion
    }
}
