/*
 * Exposes the synthesis settings as a Grasshopper component: eighteen optional inputs are read on
 * each solve and packed into one CustomizedParameters object on the single output. The names,
 * category and description, and every input and output label, come from the "CustomizedParameters"
 * entry loaded through SharedUtils.getXML. Inputs are matched to that entry only by position. The
 * registration order, the pManager indices and the DA.GetData indices must therefore stay aligned.
 * The tree and forest components below read the resulting object as their first input.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Rhino.Geometry;
using UrbanFabricSynthesis.SynthesisTreeEssentials;

namespace UrbanFabricSynthesis
{
    public class C_CustomizedParameters : GH_Component
    {
        
        /// <summary>
        /// Holds the parsed metadata. It is reassigned in the constructor and again in each
        /// registration method, so it reflects whichever load ran last.
        /// </summary>
        public XElement meta;

        /// <summary>
        /// The base constructor receives empty strings, and the real labels are copied from the XML
        /// afterwards. Each named element must exist, because .Value on a missing element throws a
        /// NullReferenceException.
        /// </summary>
        public C_CustomizedParameters()
          : base("","","","","")
        {
            // The resolve handler is attached before the metadata lookup, so it is already in
            // place for any assembly load that the lookup triggers.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "CustomizedParameters");
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The metadata is loaded again here because GH_Component's base constructor registers
            // parameters before the constructor body above has assigned meta.
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "CustomizedParameters");
            // Input descriptors are taken in document order. Entries inputs[0] through inputs[17]
            // must all be present, or the indexing below throws ArgumentOutOfRangeException.
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();
#region Inputs
            // Each input has item access and a persistent default, and is marked optional, so an
            // unconnected input supplies its default instead of blocking the solve. Registration
            // index 0 here is pManager[0] and is read later by DA.GetData(0).
            pManager.AddIntegerParameter(inputs[0].Attribute("name").Value, inputs[0].Attribute("nickname").Value, inputs[0].Attribute("description").Value, GH_ParamAccess.item, 1);
            pManager[0].Optional = true;

            pManager.AddIntegerParameter(inputs[1].Attribute("name").Value, inputs[1].Attribute("nickname").Value, inputs[1].Attribute("description").Value, GH_ParamAccess.item, 100);
            pManager[1].Optional = true;

            pManager.AddIntegerParameter(inputs[2].Attribute("name").Value, inputs[2].Attribute("nickname").Value, inputs[2].Attribute("description").Value, GH_ParamAccess.item, 20);
            pManager[2].Optional = true;

            pManager.AddIntegerParameter(inputs[3].Attribute("name").Value, inputs[3].Attribute("nickname").Value, inputs[3].Attribute("description").Value, GH_ParamAccess.item, 90);
            pManager[3].Optional = true;

            pManager.AddIntegerParameter(inputs[4].Attribute("name").Value, inputs[4].Attribute("nickname").Value, inputs[4].Attribute("description").Value, GH_ParamAccess.item, 3);
            pManager[4].Optional = true;

            pManager.AddIntegerParameter(inputs[5].Attribute("name").Value, inputs[5].Attribute("nickname").Value, inputs[5].Attribute("description").Value, GH_ParamAccess.item, 7);
            pManager[5].Optional = true;

            // Inputs 6 to 9 are registered as number parameters, not integers, and are read into
            // double locals.
            pManager.AddNumberParameter(inputs[6].Attribute("name").Value, inputs[6].Attribute("nickname").Value, inputs[6].Attribute("description").Value, GH_ParamAccess.item, 10);
            pManager[6].Optional = true;

            pManager.AddNumberParameter(inputs[7].Attribute("name").Value, inputs[7].Attribute("nickname").Value, inputs[7].Attribute("description").Value, GH_ParamAccess.item, 1);
            pManager[7].Optional = true;

            pManager.AddNumberParameter(inputs[8].Attribute("name").Value, inputs[8].Attribute("nickname").Value, inputs[8].Attribute("description").Value, GH_ParamAccess.item, 800);
            pManager[8].Optional = true;

            pManager.AddNumberParameter(inputs[9].Attribute("name").Value, inputs[9].Attribute("nickname").Value, inputs[9].Attribute("description").Value, GH_ParamAccess.item, 0);
            pManager[9].Optional = true;

            pManager.AddIntegerParameter(inputs[10].Attribute("name").Value, inputs[10].Attribute("nickname").Value, inputs[10].Attribute("description").Value, GH_ParamAccess.item, 4);
            pManager[10].Optional = true;

            pManager.AddIntegerParameter(inputs[11].Attribute("name").Value, inputs[11].Attribute("nickname").Value, inputs[11].Attribute("description").Value, GH_ParamAccess.item, 0);
            pManager[11].Optional = true;

            pManager.AddIntegerParameter(inputs[12].Attribute("name").Value, inputs[12].Attribute("nickname").Value, inputs[12].Attribute("description").Value, GH_ParamAccess.item, 20);
            pManager[12].Optional = true;

            pManager.AddIntegerParameter(inputs[13].Attribute("name").Value, inputs[13].Attribute("nickname").Value, inputs[13].Attribute("description").Value, GH_ParamAccess.item, 5);
            pManager[13].Optional = true;

            pManager.AddIntegerParameter(inputs[14].Attribute("name").Value, inputs[14].Attribute("nickname").Value, inputs[14].Attribute("description").Value, GH_ParamAccess.item, 5);
            pManager[14].Optional = true;

            // Input 15 is a floating-point value with default 0.5, and input 16 is an integer with
            // default 10. ParameterInitialization reads them into _pWidth and _nBranch_mutate
            // respectively.
            pManager.AddNumberParameter(inputs[15].Attribute("name").Value, inputs[15].Attribute("nickname").Value, inputs[15].Attribute("description").Value, GH_ParamAccess.item, 0.5);
            pManager[15].Optional = true;

            pManager.AddIntegerParameter(inputs[16].Attribute("name").Value, inputs[16].Attribute("nickname").Value, inputs[16].Attribute("description").Value, GH_ParamAccess.item, 10);
            pManager[16].Optional = true;

            // Input 17 defaults to -1, the only negative default in this list.
            pManager.AddIntegerParameter(inputs[17].Attribute("name").Value, inputs[17].Attribute("nickname").Value, inputs[17].Attribute("description").Value, GH_ParamAccess.item, -1);
            pManager[17].Optional = true;
#endregion
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Reloaded for the same reason as in RegisterInputParams: meta is not yet set when the
            // base constructor registers outputs.
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "CustomizedParameters");
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();
#region outputs
            // One generic output carries the whole packed CustomizedParameters object instead of
            // individual values.
            pManager.Register_GenericParam(outputs[0].Attribute("name").Value, outputs[0].Attribute("nickname").Value, outputs[0].Attribute("description").Value, GH_ParamAccess.item);
#endregion

        }
        #region solveInstance
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            ParameterInitialization(DA);
        }
        #endregion
        /// <summary>
        /// Public and driven only by the IGH_DataAccess it receives. It reads all eighteen inputs
        /// by index and writes one object to output 0.
        /// </summary>
        public void ParameterInitialization(IGH_DataAccess DA)
        {
            //parameters declarations
            int __randomSeed = 1;
            // These initializers are only a fallback in case GetData does not assign. Because
            // every input is optional with a registered default, the registered defaults are what
            // arrive when nothing is connected.
            int _recursiveDepth = 100;
            int _nChildren = 20;
            int _nMaxChildren = 90;
            int _numberOfClasses = 3;
            int _maximumNumberOfVertices = 7;
            double _minimumArea = 10;
            double _aspectRatio = 1;
            double _default_size = 800;
            double _default_mutatedsize = 0;
            int _nIterationLocalSearch = 4;
            int _typeBoundary = 0;
            int _boundaryoffset = 10;
            int _nT_Mutations = 5;
            int _nGeo_mutate = 22;
            int _nBranch_mutate = 10;
            double _pWidth = 0.5;
            int _shapeMethod = -1;

            // Each index matches the registration order above. Integer inputs go into int locals
            // and number inputs into doubles, so an input's index and its local's type must agree.
            DA.GetData(0, ref __randomSeed);
            DA.GetData(1, ref _recursiveDepth);
            DA.GetData(2, ref _nChildren);
            DA.GetData(3, ref _nMaxChildren);
            DA.GetData(4, ref _numberOfClasses);
            DA.GetData(5, ref _maximumNumberOfVertices);
            DA.GetData(6, ref _minimumArea);
            DA.GetData(7, ref _aspectRatio);
            DA.GetData(8, ref _default_size);
            DA.GetData(9, ref _default_mutatedsize);
            DA.GetData(10, ref _nIterationLocalSearch);
            DA.GetData(11, ref _typeBoundary);
            DA.GetData(12, ref _boundaryoffset);
            DA.GetData(13, ref _nT_Mutations);
            DA.GetData(14, ref _nGeo_mutate);
            DA.GetData(15, ref _pWidth);
            DA.GetData(16, ref _nBranch_mutate);
            DA.GetData(17, ref _shapeMethod);
            // The constructor's argument order differs from input order. _nBranch_mutate (input
            // 16) comes right after _default_mutatedsize and ahead of _nIterationLocalSearch
            // (input 10), and _pWidth and _shapeMethod come last. Edits must keep the variables
            // aligned with the constructor's parameters, not with the indices.
            CustomizedParameters CP= new CustomizedParameters(__randomSeed, _recursiveDepth, _nChildren, _nMaxChildren,_numberOfClasses,_maximumNumberOfVertices,
                _minimumArea,_aspectRatio, _default_size, _default_mutatedsize,_nBranch_mutate,_nIterationLocalSearch,_typeBoundary,_boundaryoffset, _nT_Mutations,_nGeo_mutate,_pWidth, _shapeMethod);
            // A new object is built on every solve, so downstream components receive a fresh
            // instance each time.
            DA.SetData(0, CP);

        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.C_CustomizedParameters;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component type by this GUID. Saved definitions refer to
            // it, so it must stay constant and unique.
            get { return new Guid("86bfb4e8-9666-4dff-90ca-2611fe00b392"); }
        }

    }
}
