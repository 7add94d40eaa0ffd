/*
 * Runs a multi-objective selection step over a list of chromosomes and exposes the results as six
 * output lists. Fitness values arrive as a number tree with one branch per chromosome and are
 * copied onto the chromosomes before selection. A Selection object is kept between solves. It is
 * rebuilt from the current pool size, generations, dimension and algorithm only when the seed
 * input is 0; otherwise the existing one is reused. Its Sel is terminated when it is replaced,
 * when the document unloads, and on Dispose, together with PisaWrapper.TerminateAll.
 */
using Grasshopper.Kernel;
using OptimizationGH;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Xml.Linq;

namespace UrbanFabricSynthesis
{
    public class C_Selection : GH_Component, IDisposable
    {
        public XElement Meta;
        /// <summary>
        /// Selector kept across solves. It is null until the first solve with seed 0 and again
        /// after the document unloads.
        /// </summary>
        Selection _selector;

        public C_Selection()
          : base("", "", "", "", "")
        {
            // Hooks SharedUtils.resolve into assembly resolution before the SharedResources
            // metadata and icon are used.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);
            Meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "Selection");
            Name = Meta.Element("name").Value;
            NickName = Meta.Element("nickname").Value;
            Description = Meta.Element("description").Value;
            Category = Meta.Element("category").Value;
            SubCategory = Meta.Element("subCategory").Value;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.Selection;
            }
        }

        public override void DocumentContextChanged(Grasshopper.Kernel.GH_Document document, Grasshopper.Kernel.GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            // On unload the selector's Sel is terminated and the field is cleared. A later solve
            // with a nonzero seed then outputs nothing until seed 0 builds a new selector.
            // TerminateAll runs whether or not a selector existed.
            if (context == GH_DocumentContext.Unloaded)
            {
                if (_selector != null)
                {
                    _selector.Sel.Terminate();
                    _selector = null;
                }
                PisaWrapper.TerminateAll();
            }
        }

        public override Guid ComponentGuid
        {
            // Fixed identifier that Grasshopper stores in saved definitions; changing it stops
            // existing files from finding this component.
            get { return new Guid("{0060c719-2bd7-476a-adb0-af3f149bbe4f}"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            Meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "Selection");

            XElement inputsMeta = Meta.Element("inputs");
            // Without an inputs element, no parameters are registered.
            if (inputsMeta != null)
            {
                List<XElement> inputs = inputsMeta.Elements("input").ToList();

                // Input 0 is the required list of chromosomes, and input 1 is the optional fitness
                // tree with one branch per chromosome.
                pManager.AddGenericParameter(inputs[0].Attribute("name").Value, inputs[0].Attribute("nickname").Value, inputs[0].Attribute("description").Value, GH_ParamAccess.list);
                pManager[0].Optional = false;
                pManager.AddNumberParameter(inputs[1].Attribute("name").Value, inputs[1].Attribute("nickname").Value, inputs[1].Attribute("description").Value, GH_ParamAccess.tree);
                pManager[1].Optional = true;

                // Inputs 2 to 4 are pool size (50), generations (10) and dimension (2), which are
                // used only when a new Selection is built.
                pManager.AddIntegerParameter(inputs[2].Attribute("name").Value, inputs[2].Attribute("nickname").Value, inputs[2].Attribute("description").Value, GH_ParamAccess.item, 50);
                pManager[2].Optional = true;
                pManager.AddIntegerParameter(inputs[3].Attribute("name").Value, inputs[3].Attribute("nickname").Value, inputs[3].Attribute("description").Value, GH_ParamAccess.item, 10);
                pManager[3].Optional = true;
                pManager.AddIntegerParameter(inputs[4].Attribute("name").Value, inputs[4].Attribute("nickname").Value, inputs[4].Attribute("description").Value, GH_ParamAccess.item, 2);
                pManager[4].Optional = true;
                // Input 5 is the algorithm index, default 2; the named values below must stay in
                // step with the switch in SolveInstance.
                pManager.AddIntegerParameter(inputs[5].Attribute("name").Value, inputs[5].Attribute("nickname").Value, inputs[5].Attribute("description").Value, GH_ParamAccess.item, 2);
                pManager[5].Optional = false;
                Grasshopper.Kernel.Parameters.Param_Integer param5 = pManager[5] as Grasshopper.Kernel.Parameters.Param_Integer;
                if (param5 != null)
                {
                    param5.AddNamedValue("epsmoea", 0);
                    param5.AddNamedValue("femo", 1);
                    param5.AddNamedValue("hype", 2);
                    param5.AddNamedValue("ibea", 3);
                    param5.AddNamedValue("msops", 4);
                    param5.AddNamedValue("nsga2", 5);
                    param5.AddNamedValue("semo2", 6);
                    param5.AddNamedValue("shv", 7);
                    param5.AddNamedValue("spam", 8);
                    param5.AddNamedValue("spea2", 9);
                }

                // Input 6 is the seed, default 0, so an unconnected input rebuilds the selector on
                // every solve.
                pManager.AddIntegerParameter(inputs[6].Attribute("name").Value, inputs[6].Attribute("nickname").Value, inputs[6].Attribute("description").Value, GH_ParamAccess.item, 0);
                pManager[6].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            Meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "Selection");
            List<XElement> outputs = Meta.Element("outputs").Elements("output").ToList();

            // Outputs 0 to 5 receive, in order, SelectedPopulation, ArchivePopulation, Extremes,
            // NonDominatedSet, AllChromosomes and AllArchives.
            pManager.Register_GenericParam(outputs[0].Attribute("name").Value, outputs[0].Attribute("nickname").Value, outputs[0].Attribute("description").Value);
            pManager.Register_GenericParam(outputs[1].Attribute("name").Value, outputs[1].Attribute("nickname").Value, outputs[1].Attribute("description").Value);
            pManager.Register_GenericParam(outputs[2].Attribute("name").Value, outputs[2].Attribute("nickname").Value, outputs[2].Attribute("description").Value);
            pManager.Register_GenericParam(outputs[3].Attribute("name").Value, outputs[3].Attribute("nickname").Value, outputs[3].Attribute("description").Value);
            pManager.Register_GenericParam(outputs[4].Attribute("name").Value, outputs[4].Attribute("nickname").Value, outputs[4].Attribute("description").Value);
            pManager.Register_GenericParam(outputs[5].Attribute("name").Value, outputs[5].Attribute("nickname").Value, outputs[5].Attribute("description").Value);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These initial values apply only if GetData fails. An unconnected input returns its
            // registered default instead, so pool size is normally 50 rather than 20.
            int poolsize = 20;
            DA.GetData(2, ref poolsize);
            int generations = 10;
            DA.GetData(3, ref generations);
            int dim = 2;
            DA.GetData(4, ref dim);

            List<IMultiChromosome> networkChromosomes = new List<IMultiChromosome>();

            // With no chromosomes nothing runs, and all outputs stay empty.
            if (DA.GetDataList(0, networkChromosomes))
            {
                GH_Structure<GH_Number> gh_FitnessValues = new GH_Structure<GH_Number>();
                // A missing or empty tree leaves each chromosome's existing FitnessValues
                // untouched.
                if (DA.GetDataTree(1, out gh_FitnessValues))
                {
                    if (gh_FitnessValues.Any())
                    {
                        // The objective count comes from the first branch and is applied to every
                        // chromosome. The tree needs at least as many branches as there are
                        // chromosomes, each holding that many numbers. Example: 3 chromosomes and
                        // branches {0;0}, {0;1}, {0;2} of 2 values each give every chromosome a
                        // length-2 array from its own branch.
                        int nrObjectives = gh_FitnessValues.Branches[0].Count;

                        for (int i = 0; i < networkChromosomes.Count; i++)
                        {
                            networkChromosomes[i].FitnessValues = new double[nrObjectives];
                            for (int j = 0; j < nrObjectives; j++)
                            {
                                networkChromosomes[i].FitnessValues[j] = gh_FitnessValues.Branches[i][j].Value;
                            }
                        }
                    }
                }

                // Stays "hype" when the read fails or the index is outside 0 to 9.
                string algorithmName = "hype";
                int algoIndex = 2;
                if (DA.GetData(5, ref algoIndex))
                {
                    switch (algoIndex)
                    {
                        case 0: algorithmName = "epsmoea"; break;
                        case 1: algorithmName = "femo"; break;
                        case 2: algorithmName = "hype"; break;
                        case 3: algorithmName = "ibea"; break;
                        case 4: algorithmName = "msops"; break;
                        case 5: algorithmName = "nsga2"; break;
                        case 6: algorithmName = "semo2"; break;
                        case 7: algorithmName = "shv"; break;
                        case 8: algorithmName = "spam"; break;
                        case 9: algorithmName = "spea2"; break;
                        default: algorithmName = "hype"; break;
                    }
                }

                int seed = 1;
                DA.GetData(6, ref seed);
                // Seed 0 rebuilds the selector from the current settings, terminating the previous
                // one's Sel first. Any other value keeps the existing selector and its state, so
                // changes to pool size, generations, dimension or algorithm take effect only on a
                // seed-0 solve.
                if (seed == 0)
                {
                    if (_selector != null)
                        _selector.Sel.Terminate();
                    _selector = new Selection(poolsize, generations, dim, algorithmName);
                }

                // With a nonzero seed and no selector yet, nothing runs and the outputs stay
                // empty.
                if (_selector != null)
                {
                    // The six outputs are read back from the selector after RunSelection has
                    // processed the current chromosomes.
                    _selector.RunSelection(networkChromosomes);

                    DA.SetDataList(0, _selector.SelectedPopulation);
                    DA.SetDataList(1, _selector.ArchivePopulation);
                    DA.SetDataList(2, _selector.Extremes);
                    DA.SetDataList(3, _selector.NonDominatedSet);
                    DA.SetDataList(4, _selector.AllChromosomes);
                    DA.SetDataList(5, _selector.AllArchives);
                }
            }
        }

        /// <summary>
        /// Makes the same termination calls as the unload handler but leaves _selector assigned.
        /// </summary>
        public void Dispose()
        {
            if (_selector != null)
                _selector.Sel.Terminate();
            PisaWrapper.TerminateAll();
        }
    }
}
