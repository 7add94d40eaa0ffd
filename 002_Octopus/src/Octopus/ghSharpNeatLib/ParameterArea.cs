using System;  // for fast exit on Grasshopper Assemlby upgrade
#if (SharpNeatEnableGrasshopper)
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Graphs;
using Grasshopper.GUI.Base;

namespace Octopus.ghSharpNeatLib
{
	namespace Iterator
	{
		public class ParameterArea
		{

			public enum AREA_SIDE{IN,OUT};

			private System.Drawing.Rectangle bouding_box;

			private IteratorCanvas canvas;
			public IteratorCanvas Canvas
			{
				get{ return canvas; }
				set{ canvas=value; }
			}

			private List<IteratorParameterBox> plugs;

			private AREA_SIDE side;

			public ParameterArea(IteratorCanvas can,AREA_SIDE side)
			{
				canvas=can;
				bouding_box=new System.Drawing.Rectangle(0,0,0,0);
				plugs=new List<IteratorParameterBox>();
				this.side=side;
			}

			private void canvas_CameraChanged(object sender, EventArgs e)
			{
			}

			public void render(IterCanvasRenderArgs args)
			{
				System.Drawing.Graphics g=args.g;

				if(args.channel==IteratorCanvas.Render_Channel.FIRST)
				{
					Pen b=new Pen(new SolidBrush(Color.Black),3);
					g.FillRectangle(new SolidBrush(Color.FromArgb(150,0,0,0)),bouding_box);
				}

				for(int i=0;i<plugs.Count;i++)
				{
					plugs[i].render(args);
				}
			}

			public void layoutParameters()
			{
				int y_off=10;
				int gap=10;
				if(side==AREA_SIDE.IN)
				{
					for(int i=0;i<plugs.Count;i++)
					{
						plugs[i].ContentBox=new System.Drawing.Rectangle(
							bouding_box.X+10,
							bouding_box.Y+y_off+i*(20+gap),
							bouding_box.Width-10,
							20);
					}
				}else{
					for(int i=0;i<plugs.Count;i++)
					{
						plugs[i].ContentBox=new System.Drawing.Rectangle(
							bouding_box.X,
							bouding_box.Y+y_off+i*(20+gap),
							bouding_box.Width-10,
							20);
					}
				}
			}

			public void addParameter(ExternalParameter param)
			{
				IteratorParameterBox plug=new IteratorParameterBox(this,side,param);
				plugs.Add(plug);
				layoutParameters();
			}

			public void removeParameters()
			{
				plugs.Clear();
			}

			public void onResize(IteratorCanvas canvas)
			{
				if(side==AREA_SIDE.IN)
				{
					bouding_box=new Rectangle(0,0,60,canvas.Height);
				}else{
					bouding_box=new Rectangle(canvas.Width-60,0,60,canvas.Height);
				}
				layoutParameters();
			}

			public bool inside(System.Drawing.Point pt)
			{
				return bouding_box.Contains(pt);
			}

			public bool onMouseDown(IteratorCanvas canvas,MouseEventArgs args)
			{
				for(int i=0;i<plugs.Count;i++)
				{
					if(plugs[i].inside(args.Location))
					{
						return plugs[i].onMouseDown(canvas,args);
					}
				}
				return true;
			}
		}

		public class IteratorDocumentEditor : System.Windows.Forms.Form
		{

			private IteratorCanvas canvas;


			public IteratorDocumentEditor()
			{
				Size=new Size(800,400);
				Load+=this.formLoad;
				this.Resize+=this.formResize;
				canvas=new IteratorCanvas();
				this.Text="Iterator";	
				ShowIcon=false;
				canvas.Location=new Point(0,0);

				canvas.Size=new Size(800,400);
				Controls.Add(canvas);

			}

			public void setActiveDocument(IteratorDocument doc)
			{
				this.canvas.ActiveDocument=doc;
			}


			protected void formLoad(object sender, EventArgs a)
			{
			}

			protected void formResize(object sender,EventArgs a)
			{
				canvas.Size=new Size(this.Size.Width,this.Size.Height);
			}

		}

		public class Iter_Controller_Interaction : GH_AbstractInteraction
		{
			private PointF m_point;
			private IteratorComponent m_source;
			private IGH_DocumentObject m_target;
			private IterController controller;

			public Iter_Controller_Interaction(GH_Canvas canvas, GH_CanvasMouseEvent c_event, IteratorComponent source,IterController controller)
			  : base(canvas, c_event, true)
			{
			  this.m_point = new PointF(float.NaN, float.NaN);
			  this.m_source = source;
			  canvas.StartAutoPan();
			  Grasshopper.GUI.Canvas.GH_Canvas.CanvasPostPaintObjectsEventHandler canPostPaintObjEvents = new Grasshopper.GUI.Canvas.GH_Canvas.CanvasPostPaintObjectsEventHandler(this.Canvas_PostPaintObjects);
			  canvas.CanvasPostPaintObjects += canPostPaintObjEvents;
			  this.controller=controller;
			}
			private void Canvas_PostPaintObjects(GH_Canvas sender)
			{
				if (!float.IsNaN(this.m_point.X) && !float.IsNaN(this.m_point.Y))
				{
					try
					{
						sender.Graphics.SmoothingMode = SmoothingMode.HighQuality;
						PointF start = controller.getGrip();
						start.Y+= 4.0F;
						SizeF size = new SizeF(2f, 2f);
						RectangleF target = new RectangleF(this.m_point, size);
						if (this.m_target != null)
						{
							target = this.m_target.Attributes.Bounds;
						}
						GraphicsPath path = null;
						if (this.m_target == null)
						{
							path = IteratorComponentAttribute.FloatingTargetWirePath(start, target);
						}
						else
						{
							path = IteratorComponentAttribute.LinkedControllerPath(start, target);
						}
						if (path != null)
						{
							base.Canvas.Graphics.DrawPath(IteratorComponentAttribute.SourceWire_Thick(Color.FromArgb(50,150,50)), path);
						}
					}
					catch (Exception)
					{
					  Rhino.RhinoApp.WriteLine("FAIL");
					}
				}
			}

			public override void Destroy()
			{
			  this.m_canvas.StopAutoPan();
			  this.m_canvas.CanvasPostPaintObjects-=Canvas_PostPaintObjects;
			  base.Destroy();
			}

			public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
			{
			  Keys keyCode = e.KeyCode;
			  switch (keyCode)
			  {
			  case Keys.Escape:
			  case Keys.Cancel:
				this.m_source = null;
				this.m_target = null;
				return GH_ObjectResponse.Release;
			  }
			  return GH_ObjectResponse.Ignore;
			}

			public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
			{
			  return GH_ObjectResponse.Ignore;
			}

			public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
			{
			  base.RespondToMouseMove(sender, e);
			  if (!this.m_active)
			  {
				return GH_ObjectResponse.Ignore;
			  }
			  GH_Document doc = sender.Document;
			  if (doc == null)
			  {
				return GH_ObjectResponse.Ignore;
			  }
			  this.m_point = e.CanvasLocation;
			  this.m_target = null;
			  Point loc = new Point((int)this.m_point.X, (int)this.m_point.Y);
			  IGH_Param param = doc.FindInputParameter(loc);
			  IGH_DocumentObject obj=doc.FindObject((PointF)loc, 15.0F);
			  if (obj != null && obj != this.m_source)
			  {
				if (controller.AcceptesTarget(obj))
				{
					this.m_target = obj;
				}
			  }
			  sender.Invalidate();
			  return GH_ObjectResponse.Handled;
			}

			public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
			{
			  if (this.m_active)
			  {
				if (this.m_target == null)
				{
				  return GH_ObjectResponse.Release;
				}
				Keys modifierKeys = Control.ModifierKeys;
				switch (modifierKeys)
				{
				case Keys.Shift:
					this.m_source.ControllerLink(controller, this.m_target, true);
				  break;
				case Keys.Control:
					this.m_source.ControllerLink(controller, this.m_target, false);
				  break;
				default:
					this.controller.Targets.Clear();
					this.m_source.ControllerLink(controller, this.m_target, true);
				                break;
				}
			  }
			  return GH_ObjectResponse.Release;
			}

		}

		public class Iter_Interaction : GH_AbstractInteraction
		{
			private PointF m_point;
			private IteratorComponent m_source;
			private IGH_DocumentObject m_target;
			private bool isParam;

			public Iter_Interaction(GH_Canvas canvas, GH_CanvasMouseEvent c_event, IteratorComponent source,ParameterWrapper s)
			  : base(canvas, c_event, true)
			{
			  this.m_point = new PointF(float.NaN, float.NaN);
			  this.m_source = source;
			  canvas.StartAutoPan();
			  Grasshopper.GUI.Canvas.GH_Canvas.CanvasPostPaintObjectsEventHandler canPostPaintObjEvents = new Grasshopper.GUI.Canvas.GH_Canvas.CanvasPostPaintObjectsEventHandler(this.Canvas_PostPaintObjects);
			  canvas.CanvasPostPaintObjects += canPostPaintObjEvents;

			  this.source_param=s;
			}
			private ParameterWrapper source_param;

			private void Canvas_PostPaintObjects(GH_Canvas sender)
			{
				if (!float.IsNaN(this.m_point.X) && !float.IsNaN(this.m_point.Y))
				{
					try
					{
						sender.Graphics.SmoothingMode = SmoothingMode.HighQuality;
						PointF start = source_param.Parameter.Attributes.Pivot;
						start.Y += 4.0F;
						SizeF size = new SizeF(2f, 2f);
						RectangleF target = new RectangleF(this.m_point, size);
						if (this.m_target != null)
						{
							target = this.m_target.Attributes.Bounds;
						}
						GraphicsPath path = null;
						if (this.m_target == null)
						{
							path = IteratorComponentAttribute.FloatingTargetWirePath(start, target);
						}
						else
						{
							path = IteratorComponentAttribute.LinkedTargetWirePath(start, target, 0);
						}
						if (path != null)
						{
							base.Canvas.Graphics.DrawPath(IteratorComponentAttribute.SourceWire_Thick(Color.FromArgb(150,0,50)), path);
						}
					}
					catch (Exception)
					{
					  Rhino.RhinoApp.WriteLine("FAIL");
					}
				}
			}

			public override void Destroy()
			{
			  this.m_canvas.StopAutoPan();
			  this.m_canvas.CanvasPostPaintObjects-=Canvas_PostPaintObjects;
			  base.Destroy();
			}

			public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
			{
			  Keys keyCode = e.KeyCode;
			  switch (keyCode)
			  {
			  case Keys.Escape:
			  case Keys.Cancel:
				this.m_source = null;
				this.m_target = null;
				return GH_ObjectResponse.Release;
			  }
			  return GH_ObjectResponse.Ignore;
			}

			public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
			{
			  return GH_ObjectResponse.Ignore;
			}

			public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
			{
			  base.RespondToMouseMove(sender, e);
			  if (!this.m_active)
			  {
				return GH_ObjectResponse.Ignore;
			  }
			  GH_Document doc = sender.Document;
			  if (doc == null)
			  {
				return GH_ObjectResponse.Ignore;
			  }
			  this.m_point = e.CanvasLocation;
			  this.m_target = null;
			  this.isParam=false;
			  Point loc = new Point((int)this.m_point.X, (int)this.m_point.Y);
			  IGH_Param param = doc.FindInputParameter(loc);

			  if (param != null)
			  {
				this.m_target = (IGH_DocumentObject)param;
			  }
			  else
			  {
				IGH_Attributes attr = doc.FindAttributeByGrip((PointF)loc, false, true, false, 12);
				if (attr != null)
				{
					if (attr.DocObject is IGH_Param)
					{
						this.m_target = (IGH_DocumentObject)attr.DocObject;
						this.isParam=true;
					}
				}else{
					IGH_DocumentObject obj=doc.FindObject((PointF)loc, 15.0F);
				}
			  }
			  sender.Invalidate();
			  return GH_ObjectResponse.Handled;
			}

			public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
			{
			  if (this.m_active)
			  {
				if (this.m_target == null)
				{
				  return GH_ObjectResponse.Release;
				}
				Keys modifierKeys = Control.ModifierKeys;
				switch (modifierKeys)
				{
				case Keys.Shift:
				  if(!source_param.Targets.Contains((IGH_Param)this.m_target))
				  {
				  	this.m_source.ParameterLink(source_param,(IGH_Param)this.m_target, 0, true);
				  }
				  break;
				case Keys.Control:
				  if(source_param.Targets.Contains((IGH_Param)this.m_target))
				  {
				  	this.m_source.ParameterLink(source_param,(IGH_Param)this.m_target, 0, false);
				  }
				  break;
				default:
					source_param.ClearTargets();
				  this.m_source.ParameterLink(source_param,(IGH_Param)this.m_target, 0, true);
				                break;
				}
			  }
			  return Grasshopper.GUI.Canvas.GH_ObjectResponse.Release;
			}

		}

		public class Iter_Receive_Interaction : GH_AbstractInteraction
		{
			private PointF m_point;
			private IteratorComponent m_source;
			private IGH_DocumentObject m_target;
			private ParameterWrapper source_param;

			public Iter_Receive_Interaction(GH_Canvas canvas, GH_CanvasMouseEvent c_event, IteratorComponent source,ParameterWrapper s)
			  : base(canvas, c_event, true)
			{
			  this.m_point = new PointF(float.NaN, float.NaN);
			  this.m_source = source;
			  canvas.StartAutoPan();
			  Grasshopper.GUI.Canvas.GH_Canvas.CanvasPostPaintObjectsEventHandler canPostPaintObjEvents = new Grasshopper.GUI.Canvas.GH_Canvas.CanvasPostPaintObjectsEventHandler(this.Canvas_PostPaintObjects);
			  canvas.CanvasPostPaintObjects += canPostPaintObjEvents;

			  this.source_param=s;
			}

			private void Canvas_PostPaintObjects(GH_Canvas sender)
			{
				if (!float.IsNaN(this.m_point.X) && !float.IsNaN(this.m_point.Y))
				{
					try
					{
						sender.Graphics.SmoothingMode = SmoothingMode.HighQuality;
						PointF start = source_param.Parameter.Attributes.Pivot;
						start.Y += 4.0F;
						SizeF size = new SizeF(2f, 2f);
						RectangleF target = new RectangleF(this.m_point, size);
						if (this.m_target != null)
						{
							target = this.m_target.Attributes.Bounds;
						}
						GraphicsPath path = null;
						if (this.m_target == null)
						{
							path = IteratorComponentAttribute.FloatingTargetWirePath(start, target);
						}
						else
						{
							path = IteratorComponentAttribute.LinkedTargetWirePath(start, target, 1);
						}
						if (path != null)
						{
							base.Canvas.Graphics.DrawPath(IteratorComponentAttribute.SourceWire_Thick(Color.FromArgb(0,0,0)), path);
						}
					}
					catch (Exception )
					{
					  Rhino.RhinoApp.WriteLine("FAIL");
					}
				}
			}

			public override void Destroy()
			{
			  this.m_canvas.StopAutoPan();
			  this.m_canvas.CanvasPostPaintObjects-=Canvas_PostPaintObjects;
			  base.Destroy();
			}

			public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
			{
			  Keys keyCode = e.KeyCode;
			  switch (keyCode)
			  {
			  case Keys.Escape:
			  case Keys.Cancel:
				this.m_source = null;
				this.m_target = null;
				return GH_ObjectResponse.Release;
			  }
			  return GH_ObjectResponse.Ignore;
			}

			public override GH_ObjectResponse RespondToKeyUp(GH_Canvas sender, KeyEventArgs e)
			{
			  return GH_ObjectResponse.Ignore;
			}

			public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
			{
			  base.RespondToMouseMove(sender, e);
			  if (!this.m_active)
			  {
				return GH_ObjectResponse.Ignore;
			  }
			  GH_Document doc = sender.Document;
			  if (doc == null)
			  {
				return GH_ObjectResponse.Ignore;
			  }
			  this.m_point = e.CanvasLocation;
			  this.m_target = null;
			  IGH_Param param = doc.FindOutputParameter(new Point((int)this.m_point.X, (int)this.m_point.Y));
			  if (param != null)
			  {
				this.m_target = (IGH_DocumentObject)param;
			  }
			  else
			  {
				IGH_Attributes item = doc.FindAttributeByGrip((PointF)new Point((int)this.m_point.X, (int)this.m_point.Y), false, false, true, 12);
				if ((item != null) && (item.DocObject is IGH_Param))
				{
				  this.m_target = (IGH_DocumentObject)item.DocObject;
				}
			  }
			  sender.Invalidate();
			  return GH_ObjectResponse.Handled;
			}

			public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
			{
			  if (this.m_active)
			  {
				if (this.m_target == null)
				{
				  return GH_ObjectResponse.Release;
				}
				Keys modifierKeys = Control.ModifierKeys;
				switch (modifierKeys)
				{
				case Keys.Shift:
				  break;
				case Keys.Control:
				  if(source_param.Targets.Contains((IGH_Param)this.m_target))
				  {
				  	this.m_source.ParameterLink(source_param,(IGH_Param)this.m_target, 1, false);
				  }
				  break;
				default:
					source_param.ClearTargets();
				  this.m_source.ParameterLink(source_param,(IGH_Param)this.m_target, 1, true);
				                break;
				}
			  }
			  return Grasshopper.GUI.Canvas.GH_ObjectResponse.Release;
			}

		}

		public sealed class IteratorBehavior
		{

		  private readonly Action<IGH_DataAccess> action;

		  public IteratorBehavior(Action<IGH_DataAccess> action)
		  {
		    this.action = action;
		  }

		  public void Act(IGH_DataAccess DA)
		  {
		    if (action != null) {
		      action(DA);
		    }
		  }
		}

	}
}
#endif
