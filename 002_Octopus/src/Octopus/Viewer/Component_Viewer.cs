/*
 * A Grasshopper component that collects Octopus solutions and networks from its input, shows them
 * in a modal viewer form for picking, and outputs two picked lists. Display settings (columns, row
 * height, window size, opacity, single camera) are saved in the document through Read and Write.
 * Before the dialog they are copied into a State, and afterwards whatever values the form leaves
 * there are copied back. Double-clicking the component expires its solution, which runs
 * SolveInstance again and so reopens the dialog when there is something to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Octopus;
using Octopus.ghSharpNeatLib;
using SharpNeatLib.NeatGenome;

using System.Windows.Forms;
using System.Drawing;

using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;

using Octopus.Explicit;

namespace Octopus.Viewer
{
	public class Component_Viewer : GH_Component
	{
		/// <summary>
		/// A new form is created on each run and replaces this reference.
		/// </summary>
		ViewerForm viewerForm1;
	
		int NoOfCols;
		int HeightOfRows;
		/// <summary>
		/// These stay zero until Read loads them or a run copies them back from the form's State.
		/// </summary>
		int windowHeight;
		int windowWidth;
		double opacity;
		bool singleCam;
		
		public Component_Viewer()
		  : base("Select Solutions", "Select Solutions",
			  "Takes octopus solutions or networks with saved phenotype meshes to show them for selection",
			  "Octopus", "View")
		{
			NoOfCols=5;
			HeightOfRows=150;
			
			opacity = 0.5;
			singleCam = true;
		}
		
		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Properties.Resources.selector;
			}
		}

		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("Objects", "O", "Objects to select from. Can be Networks (oEL), or OS (Octopus Solutions).", GH_ParamAccess.list);
		}

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("Selection", "S", "The selected objects", GH_ParamAccess.list);
			pManager.AddGenericParameter("Final Selection", "F", "The objects selected as final", GH_ParamAccess.list);
		}

		/// <summary>
		/// Each chunk is optional, so a missing setting keeps its constructor default (or zero for
		/// the window size) and older files still load.
		/// </summary>
		public override bool Read(GH_IReader reader)
		{
			if (reader.ChunkExists("NoOfCols"))
			{
				GH_IReader noOfColsReader = reader.FindChunk("NoOfCols");
				NoOfCols = noOfColsReader.GetInt32("NoOfCols");
			}
			if (reader.ChunkExists("HeightOfRows"))
			{
				GH_IReader heightOfRowsReader = reader.FindChunk("HeightOfRows");
				HeightOfRows = heightOfRowsReader.GetInt32("HeightOfRows");
			}

			if (reader.ChunkExists("windowHeight"))
			{
				GH_IReader hC = reader.FindChunk("windowHeight");
				windowHeight = hC.GetInt32("windowHeight");
			}
			if (reader.ChunkExists("windowWidth"))
			{
				GH_IReader wC = reader.FindChunk("windowWidth");
				windowWidth = wC.GetInt32("windowWidth");
			}
			if (reader.ChunkExists("opacity"))
			{
				GH_IReader oC = reader.FindChunk("opacity");
				opacity = oC.GetDouble("opacity");
			}
			if (reader.ChunkExists("singleCam"))
			{
				GH_IReader sC = reader.FindChunk("singleCam");
				singleCam = sC.GetBoolean("singleCam");
			}

			return base.Read(reader);
		}

		/// <summary>
		/// Chunk and value names must match those looked up in Read, or the setting falls back to
		/// its default on load.
		/// </summary>
		public override bool Write(GH_IWriter writer)
		{
			writer.CreateChunk("NoOfCols").SetInt32("NoOfCols", NoOfCols);
			writer.CreateChunk("HeightOfRows").SetInt32("HeightOfRows", HeightOfRows);

			writer.CreateChunk("windowHeight").SetInt32("windowHeight", windowHeight);
			writer.CreateChunk("windowWidth").SetInt32("windowWidth", windowWidth);
			writer.CreateChunk("opacity").SetDouble("opacity", opacity);
			writer.CreateChunk("singleCam").SetBoolean("singleCam", singleCam);

			return base.Write(writer);
		}

		/// <summary>
		/// This is the method that actually does the work.
		/// </summary>
		/// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			try
			{
				List<object> inputObjects = new List<object>();
				List<object> solutions = new List<object>();

				// If the input yields nothing, the list stays empty and the run ends at the count
				// check below without opening the form.
				DA.GetDataList(0, inputObjects);

				try
				{
					// Wrappers are unwrapped to their raw Value so the viewer gets plain solutions
					// or genomes; elements of any other type are skipped without a message.
					foreach (var element in inputObjects)
					{
						if (element is Explicit.GH_OctoSolution)
						{
							Explicit.GH_OctoSolution sol = element as Explicit.GH_OctoSolution;
							if (sol != null && sol.Value != null)
								solutions.Add(sol.Value);
							else
								AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Faulty Solution Found. Omitting.");
						}
						if (element is GH_Network)
						{
							GH_Network net = element as GH_Network;
							if (net != null && net.Value != null)
								solutions.Add(net.Value);
							else
								AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Faulty Solution Found. Omitting.");
						}
					}
				}
				catch (Exception e) { }

				// With nothing collected, no outputs are set and no dialog opens.
				if (solutions.Count == 0) return;


				// Slot mapping: int1 columns, int2 row height, int3 window height, int4 window
				// width, double1 opacity, bool1 single camera; it must match the copy-back after
				// the dialog.
				State state = new State();
				state.int1 = NoOfCols;
				state.int2 = HeightOfRows;
				state.int3 = windowHeight;
				state.int4 = windowWidth;
				state.double1 = opacity;
				state.bool1 = singleCam;

				viewerForm1 = new ViewerForm(state);

                // A count below 1 from AddSolutions means nothing displayable was found, so the
                // form is never shown.
                if (viewerForm1.viewerUC1.AddSolutions(solutions) < 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Nothing to show found in inputs. Add meshes to the phenotypes!");
                    return;
                }

				// Blocks until the form closes, with the Grasshopper editor as owner.
				viewerForm1.ShowDialog(Grasshopper.Instances.DocumentEditor);

				// Copied back so the next run and the next Write use the values the form left in
				// the State.
				NoOfCols = state.int1;
				HeightOfRows = state.int2;

				windowHeight = state.int3;
				windowWidth = state.int4;
				opacity = state.double1;
				singleCam = state.bool1;

				List<IGH_Goo> selection = new List<IGH_Goo>();
				// Raw picked objects are wrapped again for output; objects of other types are
				// dropped.
				foreach (var obj in viewerForm1.viewerUC1.selection)
				{
					if (obj is Explicit.OctoSolution) selection.Add(new Explicit.GH_OctoSolution(obj as Explicit.OctoSolution));
					if (obj is NeatGenome) selection.Add(new GH_Network(obj as NeatGenome));
				}
				DA.SetDataList(0, selection);

				List<IGH_Goo> selectionFinal = new List<IGH_Goo>();
				foreach (var obj in viewerForm1.viewerUC1.selectionFinal)
				{
					if (obj is Explicit.OctoSolution) selectionFinal.Add(new Explicit.GH_OctoSolution(obj as Explicit.OctoSolution));
					if (obj is NeatGenome) selectionFinal.Add(new GH_Network(obj as NeatGenome));
				}
				DA.SetDataList(1, selectionFinal);
			}
			catch (Exception e)
			{
				// The editor UI is enabled again in case the failure left it disabled, and the
				// message with its stack trace is shown as a warning.
				Grasshopper.Instances.DocumentEditor.EnableUI();
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Error: " + e.Message + "   " + e.StackTrace);
			}
		}

		/// <summary>
		/// Each component must have a unique Guid to identify it. 
		/// It is vital this Guid doesn't change otherwise old ghx files 
		/// that use the old ID will partially fail during loading.
		/// </summary>
		public override Guid ComponentGuid
		{
			get { return new Guid("{52A9B988-CEB3-4F4D-9ED4-BC3D0AA9C944}"); }
		}

		public override void CreateAttributes()
		{
			m_attributes = new Viewer_Component_Attribute(this);
		}
	}

	public class Viewer_Component_Attribute : GH_ComponentAttributes
	{
		private Component_Viewer owner_;

		public Viewer_Component_Attribute(Component_Viewer owner)
			: base(owner)
		{ owner_ = owner; }

		/// <summary>
		/// Any double-click recomputes the component; returning Ignore leaves other handling of the
		/// click to the canvas.
		/// </summary>
		public override Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseDoubleClick(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.GH_CanvasMouseEvent e)
		{
			owner_.ExpireSolution(true);
			return Grasshopper.GUI.Canvas.GH_ObjectResponse.Ignore;
		}
	}
}
