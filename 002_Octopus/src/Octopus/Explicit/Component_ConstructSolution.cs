/*
 * Grasshopper component that packs loose lists into a single Octopus solution. Each parameter
 * number becomes a Gene. Each objective number becomes an Objective, named by the description at
 * the same position. Each non-null phenotype object is appended as is. Every input is optional, so
 * unwired lists stay empty and contribute nothing. The finished solution is wrapped in a
 * GH_OctoSolution and written as one item per run.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using Octopus.Explicit;
using Octopus.Properties;



namespace Octopus.Explicit
{
    public class Component_ConstructSolution : GH_Component
    {
        protected override Bitmap Icon => Resources._160107__45;

        public Component_ConstructSolution()
            : base("Construct Solution", "Construct Solution",
                "Takes a lists of numbers for parameters and/or objectives to wrap them in a single object for better handling of pools of solutions [generations etc.]",
                "Octopus", "Explicit Components")
        { }



        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Parameters", "P", "A list of numbers describing the parameter set of the solution", GH_ParamAccess.list);
            pManager.AddNumberParameter("Objectives", "O", "A list of numbers describing the objectives of the solution", GH_ParamAccess.list);
            pManager.AddTextParameter("Obj Descr", "D", "Textual description of the objectives", GH_ParamAccess.list);
            pManager.AddGenericParameter("Phenotype", "Ph", "Any objects that represent the individual solution (e.g. geometry)", GH_ParamAccess.list);
            
                
            // Because all four inputs are optional, the component still runs when any of them is
            // unwired.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;


        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_OctoSolution(), "Solutions", "OS", "the solution objects");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> parameters = new List<double>();
            DA.GetDataList(0, parameters);

            List<double> objectives = new List<double>();
            DA.GetDataList(1, objectives);

            List<string> objDescr = new List<string>();
            DA.GetDataList(2, objDescr);

            List<object> Phenotype = new List<object>();
            DA.GetDataList(3, Phenotype);

            OctoSolution solution = new OctoSolution();
                        
            // Genes are added in input order, so the parameter positions match the input list.
            foreach (double d in parameters)
            {
                Gene g = new Gene(d);
                solution.Parameters.Add(  g);                
            }
            // The variable co counts objectives so that each one can be paired with the
            // description at the same index.
            int co = 0;
            foreach (double d in objectives)
            {
                Objective objective = new Objective(d);
                // Descriptions are matched by position. With 3 objectives and 2 descriptions,
                // objectives 0 and 1 get names and objective 2 keeps whatever name its constructor
                // gave it. Extra descriptions are ignored.
                if (objDescr.Count > co) objective.Name = objDescr[co];
                solution.Objectives.Add(objective);
                co++;
            }

            
            foreach (object ob in Phenotype)
            {
                // Null items are skipped, so the phenotype may end up with fewer entries than were
                // supplied.
                if (ob != null)
                    solution.Phenotype.Add(ob);
            }

          
            DA.SetData(0, new GH_OctoSolution(solution) );

        }



       

        public override Guid ComponentGuid
        {
            get { return new Guid("{0594d761-25e6-4d1b-94ad-c0790352cb1f}"); }
        }
    }
}
