/*
 * Lays out and draws a Grasshopper canvas component that adds a strip of extra parameters below
 * its normal inputs and outputs. The strip holds "Propagate" params on the left and "Receive"
 * params on the right, each with a round grip and a slanted label. Layout grows the bounds to
 * cover the params, adds 15 units at the bottom, then splits the width evenly among all strip
 * params. The counts, slot width and strip height saved during layout are reused by
 * PrepareForRender and Render. On the Wires channel it draws curves from those grips to the
 * document objects whose ids sit in the owner's Output and Inputs lists. A left press near a grip
 * starts a linker interaction, and a double click calls the owner's execute_Internal.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using GalapagosComponents;
using Encog.ML;
using Encog.Neural.Networks;
using Encog.Neural.Networks.Layers;


namespace Octopus.OctopusOriginal
{
	public class Iterator_Component_Attribute : GH_ComponentAttributes
	{
		/// <summary>
		/// Disposed and cleared in ExpireLayout; nothing in this class builds it.
		/// </summary>
		private GH_Capsule m_capsule;

		/// <summary>
		/// Id of the object Menu_CanvasPaintSliderHighlight outlines; Guid.Empty means no outline
		/// is drawn.
		/// </summary>
		private Guid m_highlight;

		private RectangleF m_objectBounds;

		/// <summary>
		/// Transparent capsule behind the Propagate slots, rebuilt on every PrepareForRender.
		/// </summary>
		private GH_Capsule prop_box;

		/// <summary>
		/// Transparent capsule behind the Receive slots, placed just right of prop_box.
		/// </summary>
		private GH_Capsule rec_box;

		/// <summary>
		/// Transparent capsule around the whole Bounds that carries the input and output grips.
		/// </summary>
		private GH_Capsule outer_box;

		/// <summary>
		/// Height of the parameter strip, taken from the widest nickname in LayoutPropagate or
		/// LayoutReceiver. When both run, the Receive value wins. It stays -1 until a layout finds
		/// at least one strip param.
		/// </summary>
		private float addheight = -1f;

		private Iterator_Component owner_;

		/// <summary>
		/// Propagate count saved by LayoutComponentBox, so slot widths match the layout pass rather
		/// than later list changes.
		/// </summary>
		private int p_count;

		private int r_count;

		/// <summary>
		/// Width of one strip slot, set by LayoutPropagate and read by LayoutReceiver to move
		/// receivers past all Propagate slots.
		/// </summary>
		private float p_total;

		public Iterator_Component_Attribute(Iterator_Component owner) : base(owner)
		{
			this.owner_ = owner;
			this.m_highlight = Guid.Empty;
		}

		public override void ExpireLayout()
		{
			// The base call is made first, then the capsule is released so nothing stale is kept
			// between layouts.
			base.ExpireLayout();
			if (this.m_capsule != null)
			{
				this.m_capsule.Dispose();
				this.m_capsule = null;
			}
		}

		/// <summary>
		/// Cubic Bezier from anchor to the top centre of target. The control points sit half the
		/// vertical gap below the anchor and half above the target, so the wire leaves and arrives
		/// vertically. For example, anchor Y 100 and target top 40 give a gap of 60, so the
		/// controls sit at Y 130 and Y 10.
		/// </summary>
		public static GraphicsPath FloatingTargetWirePath(PointF anchor, RectangleF target)
		{
			PointF pointFBoundsTopCenter = new PointF(target.X + 0.5f * target.Width, target.Top);
			float gHPackedBezierAmp = Math.Abs(anchor.Y - pointFBoundsTopCenter.Y);
			// The gap is clamped to 5 so nearly level end points still get a visible bend.
			if (gHPackedBezierAmp < 5f)
			{
				gHPackedBezierAmp = 5f;
			}
			GraphicsPath graphicsPath = new GraphicsPath();
			PointF pointF = new PointF(anchor.X, anchor.Y + gHPackedBezierAmp / 2f);
			PointF pointF1 = new PointF(pointFBoundsTopCenter.X, pointFBoundsTopCenter.Y - gHPackedBezierAmp / 2f);
			graphicsPath.AddBezier(anchor, pointF, pointF1, pointFBoundsTopCenter);
			return graphicsPath;
		}

		/// <summary>
		/// Like FloatingTargetWirePath, but the wire ends at the middle of target's right edge. Its
		/// second control point is pushed right by half the gap, so the wire comes in horizontally
		/// from the right.
		/// </summary>
		public static GraphicsPath LinkedTargetWirePath(PointF anchor, RectangleF target)
		{
			PointF pointFBoundsRightMiddle = new PointF(target.Right, target.Top + 0.5f * target.Height);
			float gHPackedBezierAmp = Math.Abs(anchor.Y - pointFBoundsRightMiddle.Y);
			if (gHPackedBezierAmp < 5f)
			{
				gHPackedBezierAmp = 5f;
			}
			GraphicsPath graphicsPath = new GraphicsPath();
			PointF pointF = new PointF(anchor.X, anchor.Y + gHPackedBezierAmp / 2f);
			PointF pointF1 = new PointF(pointFBoundsRightMiddle.X + gHPackedBezierAmp / 2f, pointFBoundsRightMiddle.Y);
			graphicsPath.AddBezier(anchor, pointF, pointF1, pointFBoundsRightMiddle);
			return graphicsPath;
		}

		/// <summary>
		/// Outlines the object named by m_highlight with a 3-pixel dark red frame, grown 3 units
		/// each side. It does nothing if the id is empty or not found.
		/// </summary>
		private void Menu_CanvasPaintSliderHighlight(GH_Canvas sender)
		{
			if (this.m_highlight != Guid.Empty)
			{
				GH_Document gHDocument = this.Owner.OnPingDocument();
				if (gHDocument != null)
				{
					IGH_DocumentObject gHDocumentObject = gHDocument.FindObject(this.m_highlight, true);
					if (gHDocumentObject != null)
					{
						Rectangle rectangle = GH_Convert.ToRectangle(gHDocumentObject.Attributes.Bounds);
						rectangle.Inflate(3, 3);
						Pen pen = new Pen(Color.DarkRed, 3f);
						sender.Graphics.DrawRectangle(pen, rectangle);
						pen.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Fills and edges a box 3 units larger than the object's bounds. Ids not found in the
		/// document are skipped.
		/// </summary>
		private void RenderRemoteBox(Graphics G, GH_Document doc, Guid id, Brush fill, Pen edge)
		{
			IGH_DocumentObject gHDocumentObject = doc.FindObject(id, true);
			if (gHDocumentObject != null)
			{
				Rectangle rectangle = GH_Convert.ToRectangle(gHDocumentObject.Attributes.Bounds);
				rectangle.Inflate(3, 3);
				G.FillRectangle(fill, rectangle);
				G.DrawRectangle(edge, rectangle);
			}
		}

		/// <summary>
		/// Shades every target object (Output ids) green and every source object (Inputs ids) pink.
		/// Each brush and pen comes fresh from the static getters below.
		/// </summary>
		private void RenderRemoteBoxes(Graphics G)
		{
			GH_Document gHDocument = this.Owner.OnPingDocument();
			if (gHDocument != null)
			{
				try
				{
					List<Guid>.Enumerator enumerator = this.owner_.Output.GetEnumerator();
					while (enumerator.MoveNext())
					{
						Guid current = enumerator.Current;
						this.RenderRemoteBox(G, gHDocument, current, Iterator_Component_Attribute.TargetBoxFill, Iterator_Component_Attribute.TargetBoxEdge);
					}
					enumerator = this.owner_.Inputs.GetEnumerator();
					while (enumerator.MoveNext())
					{
						Guid nullable = enumerator.Current;
						this.RenderRemoteBox(G, gHDocument, nullable, Iterator_Component_Attribute.SourceBoxFill, Iterator_Component_Attribute.SourceBoxEdge);
					}
				}
				finally
				{}
			}
		}

		/// <summary>
		/// Every getter in this group returns a new GDI object on each access. The thick wire pens
		/// also carry a new WireArrow cap.
		/// </summary>
		public static Pen SourceBoxEdge
		{
			get
			{
				return new Pen(Color.FromArgb(150, 0, 50));
			}
		}

		public static Brush SourceBoxFill
		{
			get
			{
				return new SolidBrush(Color.FromArgb(100, 255, 0, 150));
			}
		}

		public static Pen TargetBoxEdge
		{
			get
			{
				return new Pen(Color.FromArgb(0, 150, 50));
			}
		}

		public static Brush TargetBoxFill
		{
			get
			{
				return new SolidBrush(Color.FromArgb(100, 0, 255, 150));
			}
		}

		public static Pen TargetWire_Thick
		{
			get
			{
				return new Pen(Color.FromArgb(0, 150, 50), 3f)
				{
					StartCap = LineCap.Round,
					CustomEndCap = Iterator_Component_Attribute.WireArrow()
				};
			}
		}

		public static Pen TargetWire_Thin
		{
			get
			{
				// Alpha 40 makes the unselected target wires faint, in the same green as the thick
				// version.
				return new Pen(Color.FromArgb(40, 0, 150, 50), 1f)
				{
					StartCap = LineCap.Round,
					EndCap = LineCap.RoundAnchor
				};
			}
		}

		/// <summary>
		/// Growing the box by 5 when selected keeps the wire end clear of the frames
		/// RenderRemoteBoxes draws. A top-level object gets a wire into its top edge; any other
		/// object, such as a param attached to a component, gets one into its right edge.
		/// </summary>
		private void RenderTargetWire(Graphics G, GH_Document doc, Guid id, PointF grip, Pen edge)
		{
			IGH_DocumentObject gHDocumentObject = doc.FindObject(id, false);
			if (gHDocumentObject != null)
			{
				Rectangle rectangle = GH_Convert.ToRectangle(gHDocumentObject.Attributes.Bounds);
				if (this.Selected)
				{
					rectangle.Inflate(5, 5);
				}
				GraphicsPath graphicsPath = null;
				if (gHDocumentObject.Attributes.IsTopLevel)
				{
					graphicsPath = Iterator_Component_Attribute.FloatingTargetWirePath(grip, rectangle);
				}
				else
				{
					graphicsPath = Iterator_Component_Attribute.LinkedTargetWirePath(grip, rectangle);
				}
				G.DrawPath(edge, graphicsPath);
			}
		}

		/// <summary>
		/// Draws a wire from grip to the nearest point on the object's box, using SourceWirePath.
		/// </summary>
		private void RenderWire(Graphics G, GH_Document doc, Guid id, PointF grip, Pen edge)
		{
			IGH_DocumentObject gHDocumentObject = doc.FindObject(id, true);
			if (gHDocumentObject != null)
			{
				Rectangle rectangle = GH_Convert.ToRectangle(gHDocumentObject.Attributes.Bounds);
				if (this.Selected)
				{
					rectangle.Inflate(5, 5);
				}
				GraphicsPath graphicsPath = Iterator_Component_Attribute.SourceWirePath(grip, rectangle);
				G.DrawPath(edge, graphicsPath);
			}
		}

		/// <summary>
		/// Draws one wire for every pairing of a strip grip with a stored id. For example, 2
		/// Receive params and 3 Output ids give 6 wires. When selected, all wires are thick and
		/// arrowed. When unselected, target wires use the top or right-edge paths and source wires
		/// stay thin.
		/// </summary>
		private void RenderWires(Graphics G)
		{
			GH_Document gHDocument = this.Owner.OnPingDocument();
			if (gHDocument != null)
			{
				if (base.Selected)
				{
					foreach (IGH_Param gHParam in this.owner_.Receive)
					{
						foreach (Guid output in this.owner_.Output)
						{
							this.RenderWire(G, gHDocument, output, gHParam.Attributes.Pivot, Iterator_Component_Attribute.TargetWire_Thick);
						}
					}
					foreach (IGH_Param gHParam1 in this.owner_.Propagate)
					{
						foreach (Guid inputs in this.owner_.Inputs)
						{
							this.RenderWire(G, gHDocument, inputs, gHParam1.Attributes.Pivot, Iterator_Component_Attribute.SourceWire_Thick);
						}
					}
				}
				else
				{
					foreach (IGH_Param gHParam2 in this.owner_.Receive)
					{
						foreach (Guid guid in this.owner_.Output)
						{
							this.RenderTargetWire(G, gHDocument, guid, gHParam2.Attributes.Pivot, Iterator_Component_Attribute.TargetWire_Thin);
						}
					}
					foreach (IGH_Param gHParam3 in this.owner_.Propagate)
					{
						foreach (Guid guid1 in this.owner_.Inputs)
						{
							this.RenderWire(G, gHDocument, guid1, gHParam3.Attributes.Pivot, Iterator_Component_Attribute.SourceWire_Thin);
						}
					}
				}
			}
		}

		public static Pen SourceWire_Thick
		{
			get
			{
				return new Pen(Color.FromArgb(150, 0, 50), 3f)
				{
					StartCap = LineCap.Round,
					CustomEndCap = Iterator_Component_Attribute.WireArrow()
				};
			}
		}

		public static Pen SourceWire_Thin
		{
			get
			{
				return new Pen(Color.FromArgb(40, 150, 0, 50), 1f)
				{
					StartCap = LineCap.Round,
					EndCap = LineCap.RoundAnchor
				};
			}
		}

		/// <summary>
		/// Ends at the point of target nearest to anchor. The first control point drops below the
		/// anchor by half that distance, and the last two points coincide. For example, anchor
		/// (0,0) with nearest point (0,80) puts the control at (0,40).
		/// </summary>
		public static GraphicsPath SourceWirePath(PointF anchor, RectangleF target)
		{
			PointF pointF = GH_GraphicsUtil.BoxClosestPoint(anchor, target);
			float single = GH_GraphicsUtil.Distance(anchor, pointF);
			GraphicsPath graphicsPath = new GraphicsPath();
			PointF pointF1 = new PointF(anchor.X, anchor.Y + 0.5f * single);
			graphicsPath.AddBezier(anchor, pointF1, pointF, pointF);
			return graphicsPath;
		}

		/// <summary>
		/// Builds an open chevron whose arms reach 2 units back from the tip at the origin. It is
		/// used as the stroke path of a custom cap with an ArrowAnchor base.
		/// </summary>
		public static CustomLineCap WireArrow()
		{
			float single = 2f;
			GraphicsPath graphicsPath = new GraphicsPath();
			PointF[] pointFArray = new PointF[] { new PointF(-1f * single, -1f * single), new PointF(0f, 0f), new PointF(1f * single, -1f * single)};
			graphicsPath.AddLines(pointFArray);
			CustomLineCap customLineCap = new CustomLineCap(null, graphicsPath, LineCap.ArrowAnchor);
			customLineCap.SetStrokeCaps(LineCap.Flat, LineCap.Flat);
			graphicsPath.Dispose();
			return customLineCap;
		}

		/// <summary>
		/// The order matters. Extents must include the params before LayoutComponentBox adds the
		/// 15-unit strip and saves the counts. Both later steps divide by those counts and place
		/// slots against the enlarged bottom. LayoutPropagate must set p_total before
		/// LayoutReceiver reads it.
		/// </summary>
		protected override void Layout()
		{
			base.Layout();
			this.LayoutExtents();
			this.LayoutComponentBox();
			this.LayoutPropagate();
			this.LayoutReceiver();
		}

		/// <summary>
		/// Saves both strip counts and lengthens Bounds by 15 to make room for the strip.
		/// </summary>
		protected void LayoutComponentBox()
		{
			this.p_count = this.owner_.Propagate.Count;
			this.r_count = this.owner_.Receive.Count;
			this.Bounds = new RectangleF(this.Bounds.X, this.Bounds.Y, this.Bounds.Width, this.Bounds.Height + 15f);
		}

		protected void LayoutExtents()
		{
			// Unions Bounds with each input and output param box so the body covers them.
			foreach (IGH_Param param in this.Owner.Params.Input)
			{
				this.Bounds = RectangleF.Union(this.Bounds, param.Attributes.Bounds);
			}
			foreach (IGH_Param param1 in this.Owner.Params.Output)
			{
				this.Bounds = RectangleF.Union(this.Bounds, param1.Attributes.Bounds);
			}
			this.Bounds.Inflate(2f, 2f);
		}

		/// <summary>
		/// Returns the strip height: the widest Propagate nickname plus 6, but at least 12. It
		/// returns 0 with no params. Every slot is Bounds.Width / (p_count + r_count) wide. For
		/// example, width 120 with 2 Propagate and 1 Receive gives 40-unit slots at Left+0 and
		/// Left+40.
		/// </summary>
		protected int LayoutPropagate()
		{
			int count = this.owner_.Propagate.Count;
			if (count == 0)
			{
				return 0;
			}
			int gHComponentLinkAttributesWidth = 0;
			foreach (IGH_Param propagate in this.owner_.Propagate)
			{
				gHComponentLinkAttributesWidth = Math.Max(gHComponentLinkAttributesWidth, GH_FontServer.StringWidth(propagate.NickName, GH_FontServer.Standard));
			}
			gHComponentLinkAttributesWidth = Math.Max(gHComponentLinkAttributesWidth + 6, 12);
			this.addheight = (float)gHComponentLinkAttributesWidth;
			float single = (float)(this.Bounds.Width / (this.r_count + this.p_count));
			this.p_total = single;
			float single1 = single;
			int num = count - 1;
			for (int i = 0; i <= num; i++)
			{
				IGH_Param item = this.owner_.Propagate[i];
				// Params without attributes get linked attributes parented to this component, so
				// the Pivot and Bounds set below have somewhere to live.
				if (item.Attributes == null)
				{
					item.Attributes = new GH_LinkedParamAttributes(item, this);
				}
				float left = this.Bounds.Left + (float)i * single1;
				float bottom = this.Bounds.Y + this.Bounds.Height - 5f;
				float single2 = (float)gHComponentLinkAttributesWidth - 3f;
				float single3 = single1;
				// The grip pivot sits at the slot's horizontal centre, 4 units above the bottom of
				// Bounds.
				PointF pivot = new PointF(left + (float)((float)single1 * 0.5), bottom + 1f);
				item.Attributes.Pivot = pivot;
				RectangleF boundsF = new RectangleF(left, bottom - (float)gHComponentLinkAttributesWidth, single3, single2 + 10f);
				item.Attributes.Bounds = GH_Convert.ToRectangle(boundsF);
			}
			return gHComponentLinkAttributesWidth;
		}

		/// <summary>
		/// Same sizing as LayoutPropagate, but each slot is shifted right by all Propagate slots.
		/// In the 120-wide example with 2 Propagate params, the single receiver starts at Left+80.
		/// </summary>
		protected int LayoutReceiver()
		{
			int count = this.owner_.Receive.Count;
			if (count == 0)
			{
				return 0;
			}
			int gHComponentLinkAttributesWidth = 0;
			foreach (IGH_Param receive in this.owner_.Receive)
			{
				gHComponentLinkAttributesWidth = Math.Max(gHComponentLinkAttributesWidth, GH_FontServer.StringWidth(receive.NickName, GH_FontServer.Standard));
			}
			gHComponentLinkAttributesWidth = Math.Max(gHComponentLinkAttributesWidth + 6, 12);
			this.addheight = (float)gHComponentLinkAttributesWidth;
			float width = (float)(this.Bounds.Width / (this.r_count + this.p_count));
			int num = count - 1;
			for (int i = 0; i <= num; i++)
			{
				IGH_Param item = this.owner_.Receive[i];
				if (item.Attributes == null)
				{
					item.Attributes = new GH_LinkedParamAttributes(item, this);
				}
				float left = (float)this.p_total * (float)this.p_count + this.Bounds.Left + (float)i * width;
				float bottom = this.Bounds.Y + this.Bounds.Height - 5f;
				float single = (float)gHComponentLinkAttributesWidth - 3f;
				float single1 = width;
				PointF pivot = new PointF(left + (float)((float)width * 0.5), bottom + 1f);
				item.Attributes.Pivot = pivot;
				RectangleF boundsF = new RectangleF(left, bottom - (float)gHComponentLinkAttributesWidth, single1, single + 10f);
				item.Attributes.Bounds = GH_Convert.ToRectangle(boundsF);
			}
			return gHComponentLinkAttributesWidth;
		}

		protected override void PrepareForRender(GH_Canvas canvas)
		{
			this.outer_box = GH_Capsule.CreateCapsule(this.Bounds, GH_Palette.Transparent, 10, 15);
			foreach (IGH_Param param in this.Owner.Params.Input)
			{
				this.outer_box.AddInputGrip(param.Attributes.InputGrip.Y);
			}
			foreach (IGH_Param param1 in this.Owner.Params.Output)
			{
				this.outer_box.AddOutputGrip(param1.Attributes.OutputGrip.Y);
			}
			// prop_box takes the share p_count/(p_count+r_count) of the width, inset 2 on the left
			// and 3 on the right, with height addheight at the bottom. For example, width 120 with
			// 2 and 1 gives 77 for prop_box; rec_box then starts at X+82 and is 36 wide.
			float single = (float)this.Bounds.Width / (this.r_count + this.p_count) * (float)this.p_count;
			Rectangle rectangle = new Rectangle((int)this.Bounds.X + 2, (int)this.Bounds.Y + (int)this.Bounds.Height - (int)this.addheight - 2, (int)single - 3, (int)this.addheight);
			this.prop_box = GH_Capsule.CreateCapsule(rectangle, GH_Palette.Transparent, 8, 2);
			float width = (float)this.Bounds.Width / (this.r_count + this.p_count) * (float)this.r_count;
			Rectangle rectangle1 = new Rectangle((int)this.Bounds.X + (int)single + 2, (int)this.Bounds.Y + (int)this.Bounds.Height - (int)this.addheight - 2, (int)width - 4, (int)this.addheight);
			this.rec_box = GH_Capsule.CreateCapsule(rectangle1, GH_Palette.Transparent, 8, 2);
		}

		protected override void Render(GH_Canvas iCanvas, Graphics graph, GH_CanvasChannel iChannel)
		{
			switch (iChannel)
			{
				// The remote boxes are drawn only when selected. Input params are then asked to
				// draw their own wires here.
				case GH_CanvasChannel.Wires:
				{
					if (Selected)
					{
						this.RenderRemoteBoxes(graph);
					}
					this.RenderWires(graph);
					using (List<IGH_Param>.Enumerator enumerator = this.Owner.Params.Input.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							enumerator.Current.Attributes.RenderToCanvas(iCanvas, GH_CanvasChannel.Wires);
						}
						break;
					}
				}
				case GH_CanvasChannel.Objects:
				{
					RectangleF rectangleF;
					rectangleF = this.Bounds;
					// Drawing stops when Bounds, with a 10-unit margin, is off screen.
					if (!iCanvas.Viewport.IsVisible(ref rectangleF, 10f))
					{
						return;
					}
					graph.SmoothingMode = SmoothingMode.HighQuality;
					foreach (IGH_Param propagate in this.owner_.Propagate)
					{
						PointF pivot = propagate.Attributes.Pivot;
						// The 8-unit grip circle is centred on the pivot's X but hangs below its
						// Y.
						graph.FillEllipse(Brushes.White, pivot.X - 4f, pivot.Y, 8f, 8f);
						graph.DrawEllipse(new Pen(Brushes.Black, 2f), pivot.X - 4f, pivot.Y, 8f, 8f);
					}
					foreach (IGH_Param receive in this.owner_.Receive)
					{
						PointF pivot1 = receive.Attributes.Pivot;
						graph.FillEllipse(Brushes.White, pivot1.X - 4f, pivot1.Y, 8f, 8f);
						graph.DrawEllipse(new Pen(Brushes.Black, 2f), pivot1.X - 4f, pivot1.Y, 8f, 8f);
					}
					this.outer_box.Render(iCanvas.Graphics, Selected, this.Owner.Locked, this.Owner.Hidden);
					GH_CapsuleRenderEngine.GetPaletteStyle(GH_Palette.Normal, Selected, this.Owner.Locked, this.Owner.Hidden);
					// FadeColour fades the label colour with zoom between 0.4 and 0.8. Input names
					// are right-aligned and output names left-aligned within their param boxes,
					// and both are drawn only above zoom 0.4.
					SolidBrush solidBrush1 = new SolidBrush(GH_GraphicsUtil.FadeColour(0.4, 0.8, (double)iCanvas.Viewport.Zoom, Color.Black));
					StringFormat stringFormat = new StringFormat(StringFormatFlags.NoWrap)
					{
						Alignment = StringAlignment.Far,
						LineAlignment = StringAlignment.Center
					};
					if ((double)iCanvas.Viewport.Zoom > 0.4)
					{
						graph.TextRenderingHint = GH_TextRenderingConstants.GH_SmoothText;
						foreach (IGH_Param input in this.Owner.Params.Input)
						{
							graph.DrawString(input.NickName, GH_FontServer.Standard, solidBrush1, input.Attributes.Bounds, stringFormat);
						}
						stringFormat.Alignment = StringAlignment.Near;
						foreach (IGH_Param output in this.Owner.Params.Output)
						{
							graph.DrawString(output.NickName, GH_FontServer.Standard, solidBrush1, output.Attributes.Bounds, stringFormat);
						}
						solidBrush1.Dispose();
						stringFormat.Dispose();
					}
					this.prop_box.Render(graph, base.Selected, this.Owner.Locked, this.Owner.Hidden);
					this.rec_box.Render(graph, base.Selected, this.Owner.Locked, this.Owner.Hidden);
					StringFormat stringFormat1 = new StringFormat(StringFormatFlags.NoWrap)
					{
						Alignment = StringAlignment.Near,
						LineAlignment = StringAlignment.Center
					};
					SolidBrush solidBrush2 = new SolidBrush(GH_GraphicsUtil.FadeColour(0.4, 0.8, (double)iCanvas.Viewport.Zoom, Color.Black));
					foreach (IGH_Param propagate1 in this.owner_.Propagate)
					{
						RectangleF bounds = propagate1.Attributes.Bounds;
						try
						{
							int width = (int)(bounds.Width / 2f);
							int height = (int)(bounds.Height / 2f);
							GraphicsPath graphicsPath = new GraphicsPath();
							// Each strip label is built as a 12-point Arial path at the origin. It
							// is moved to the slot centre, 6 units above the slot bottom, and
							// turned -60 degrees. With the canvas Y axis pointing down, this
							// slants long names up to the right.
							graphicsPath.AddString(propagate1.NickName, new FontFamily("Arial"), 0, 12f, new Rectangle(0, -height, (int)bounds.Width + 30, (int)bounds.Height), stringFormat1);
							Matrix matrix = new Matrix();
							matrix.Translate((float)width + bounds.X, bounds.Bottom - 6f);
							matrix.Rotate(-60f);
							graphicsPath.Transform(matrix);
							graph.FillPath(solidBrush2, graphicsPath);
						}
						catch (Exception exception)
						{
							Exception exception1 = exception;
							// A failed label is logged with its stack trace to the Rhino command
							// line, and the remaining labels are still drawn.
							Rhino.RhinoApp.WriteLine(string.Concat("FAIL\n ", exception1.StackTrace));
						}
					}
					foreach (IGH_Param receive1 in this.owner_.Receive)
					{
						RectangleF rectangleF1 = receive1.Attributes.Bounds;
						try
						{
							int num = (int)(rectangleF1.Width / 2f);
							int height1 = (int)(rectangleF1.Height / 2f);
							GraphicsPath graphicsPath1 = new GraphicsPath();
							graphicsPath1.AddString(receive1.NickName, new FontFamily("Arial"), 0, 12f, new Rectangle(0, -height1, (int)rectangleF1.Width + 30, (int)rectangleF1.Height), stringFormat1);
							Matrix matrix1 = new Matrix();
							matrix1.Translate((float)num + rectangleF1.X, rectangleF1.Bottom - 6f);
							matrix1.Rotate(-60f);
							graphicsPath1.Transform(matrix1);
							graph.FillPath(solidBrush2, graphicsPath1);
						}
						catch (Exception exception2)
						{
							Exception exception3 = exception2;
							Rhino.RhinoApp.WriteLine(string.Concat("FAIL\n ", exception3.StackTrace));
						}
					}
					break;
				}
			}
		}

		public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			// Runs the owner's internal execution and returns Ignore, so the canvas still applies
			// its own double-click handling.
			this.owner_.execute_Internal();
			return GH_ObjectResponse.Ignore;
		}

		public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			// A left press within 10 units of a grip starts the matching linker as the canvas
			// interaction. Propagate grips are checked before Receive grips, and the first match
			// wins. Any other press goes to the base class.
			if (e.Button == MouseButtons.Left)
			{
				foreach (IGH_Param propagate in this.owner_.Propagate)
				{
					PointF pivot = propagate.Attributes.Pivot;
					if (this.distanceTo(pivot, e.CanvasLocation) > 10)
					{
						continue;
					}
					IteratorGenomeLinker iteratorGenomeLinker = new IteratorGenomeLinker(sender, e, this.owner_, propagate);
					sender.ActiveInteraction = iteratorGenomeLinker;
					return GH_ObjectResponse.Handled;
				}
				foreach (IGH_Param receive in this.owner_.Receive)
				{
					PointF pivot1 = receive.Attributes.Pivot;
					if (this.distanceTo(pivot1, e.CanvasLocation) > 10)
					{
						continue;
					}
					IteratorFitnessLinker iteratorFitnessLinker = new IteratorFitnessLinker(sender, e, this.owner_, receive);
					sender.ActiveInteraction = iteratorFitnessLinker;
					return GH_ObjectResponse.Handled;
				}
			}
			return base.RespondToMouseDown(sender, e);
		}

		/// <summary>
		/// Plain Euclidean distance, used for the 10-unit grip hit test.
		/// </summary>
		private double distanceTo(PointF p1, PointF p2)
		{
			double x = (double)(p1.X - p2.X);
			double y = (double)(p1.Y - p2.Y);
			return Math.Sqrt(x * x + y * y);
		}

		public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			return base.RespondToMouseMove(sender, e);
		}

		/// <summary>
		/// Hovering over a Propagate slot shows that param's icon, name, type, description and
		/// current data. Receive slots are not checked, so they fall through to the component's own
		/// tooltip.
		/// </summary>
		public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
		{
			foreach (IGH_Param propagate in this.owner_.Propagate)
			{
				if (!propagate.Attributes.Bounds.Contains(canvasPoint))
				{
					continue;
				}
				e.Icon = propagate.Icon_24x24;
				e.Title = string.Concat(propagate.Name, " (", propagate.TypeName, ")");
				e.Text = propagate.Description;
				e.Description = propagate.VolatileData.ToString();
				return;
			}
			e.Icon = this.Owner.Icon_24x24;
			e.Title = this.PathName;
			e.Text = this.Owner.Description;
			e.Description = this.Owner.InstanceDescription;
		}

		public override bool IsPickRegion(PointF pt)
		{
			// The whole Bounds, strip included, counts as part of the component for picking.
			return base.Bounds.Contains(pt);
		}

		/// <summary>
		/// Both grips report true, so the outer capsule's input and output grips are used for
		/// wiring.
		/// </summary>
		public override bool HasInputGrip
		{
			get
			{
				return true;
			}
		}

		public override bool HasOutputGrip
		{
			get
			{
				return true;
			}
		}
	}
}
