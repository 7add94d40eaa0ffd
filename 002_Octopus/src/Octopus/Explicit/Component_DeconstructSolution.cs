/*
 * Grasshopper component that splits one solution into four flat output lists: parameter values,
 * objective values, objective names and phenotype objects. The input has item access, so
 * SolveInstance runs once per incoming solution and each run writes its own four lists.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;


namespace Octopus.Explicit
{
    public class Component_DeconstructSolution : GH_Component
    {

        public Component_DeconstructSolution()
            : base("Deconstruct Solution", "Deconstruct Solution", "Takes an OctopusSolution object and explodes it into parameters and objectives", "Octopus", "Explicit Components")
        {
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Octopus.Properties.Resources._160107__46; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_OctoSolution(), "Solutions", "OS", "the solution object(s)", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

            pManager.Register_DoubleParam("parameters", "P", "The parameters of the solution(s)");
            pManager.Register_DoubleParam("Objectives", "O", "The objectives of the solution(s)");
            pManager.Register_StringParam("Obj Descr", "D", "Description of the objectives");
            pManager.Register_GenericParam("Phenotype", "Ph", "The objects representing the phenotype of the solution");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            GH_OctoSolution solution = new GH_OctoSolution();
            DA.GetData(0, ref solution);
            OctoSolution rawSolution = solution.Value;
            // A null Value leaves all four outputs empty for this item.
            if (rawSolution == null) return;

            List<double> parameters = new List<double>();
            List<double> objectives = new List<double>();
            List<string> objectivesDescription = new List<string>();
            List<object> phenotype = new List<object>();

            foreach (Gene g in rawSolution.Parameters)
            {
                parameters.Add(g.value);
            }

            // This loop and the next walk the same Objectives collection in the same order, so
            // index i of O and index i of D describe the same objective.
            foreach (Objective o in rawSolution.Objectives)
            {
                objectives.Add(o.value);
            }

            foreach (Objective o in rawSolution.Objectives)
            {
                objectivesDescription.Add(o.Name);
            }

            // Phenotype items are passed on as plain objects, with no conversion.
            foreach (object p in rawSolution.Phenotype)
            {
                phenotype.Add(p);
            }

            DA.SetDataList(0, parameters);
            DA.SetDataList(1, objectives);
            DA.SetDataList(2, objectivesDescription);
            DA.SetDataList(3, phenotype);
        }


        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("{4ac01f07-42d3-4b2d-b009-82a534b944c0}"); }
        }
    }
}
