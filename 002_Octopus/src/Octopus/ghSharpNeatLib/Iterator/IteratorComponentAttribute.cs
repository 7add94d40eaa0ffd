/*
 * Draws and handles the mouse for a Grasshopper component whose box is extended downward by a
 * strip of extra slots: propagate parameters, receiver parameters and controllers. Layout sizes
 * the strip with getExtendedParameterSize and grows the component bounds. It then gives each slot
 * a pivot and bounds, either per evaluation unit or as one propagate block and one receiver block.
 * PrepareForRender turns that layout into capsules and gathers per-object states for highlighting
 * the host document, and Render draws those highlights, the wires and the strip for each canvas
 * channel. The fields extend_size, doGrouping, seperators, unitBoxes and nameBoxes carry results
 * from Layout to PrepareForRender, Render and SetupTooltip, so Layout must have run before the
 * others use them. Mouse handlers start drag interactions from slot pivots, and static helpers
 * build the pens and wire paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.GUI.Widgets;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using System.Drawing;
using System.Drawing.Drawing2D;

using Octopus.ghSharpNeatLib.Iterator.graph;



namespace Octopus.ghSharpNeatLib.Iterator
{
    /// <summary>
    /// Attributes for IteratorComponent that extend the standard component look with a bottom slot
    /// strip and link wires, and replace the default tooltip and mouse-down behaviour near those
    /// slots.
    /// </summary>
    public class IteratorComponentAttribute : GH_ComponentAttributes
    {

        /// <summary>
        /// Capsules drawn over the strip. With grouping there is one per evaluation unit that has
        /// slots; without it there are up to two, for the propagate block and the receiver block.
        /// Cleared and rebuilt on every PrepareForRender.
        /// </summary>
        List<GH_Capsule>     unitBoxes;
        /// <summary>
        /// Vertical name tabs, one per evaluation unit with slots, built only while grouping with
        /// showEvalUnitNames on.
        /// </summary>
        List<GH_Capsule>     nameBoxes;
        /// <summary>
        /// Each entry is a position, not a size: Width holds the x of the line between a unit's
        /// propagate and controller slots and its receivers, and Height holds the y of the strip's
        /// top. LayoutEvaluationUnits adds one entry per non-empty unit, in unit order.
        /// </summary>
        List<SizeF>          seperators;
        /// <summary>
        /// Capsule covering the whole component bounds, with one grip per input and output
        /// parameter, rebuilt in PrepareForRender.
        /// </summary>
        GH_Capsule           outer_box;
        /// <summary>
        /// Result of getExtendedParameterSize. Width is the strip width, never less than the base
        /// bounds width, and Height is the strip height, which comes from the widest label because
        /// labels are drawn rotated.
        /// </summary>
        SizeF                extend_size;
        /// <summary>
        /// Extra pixels added to the component height below the original body, so the body and the
        /// strip do not touch.
        /// </summary>
        const int HEIGHT_ADD = 6;

        /// <summary>
        /// Requested grouping mode. doGrouping is the value actually used, recomputed on each
        /// Layout.
        /// </summary>
        bool                 groupEvalUnits;
        bool                 doGrouping;
        /// <summary>
        /// When true, every unit gets a 20 px name tab, and that width is reserved in both the size
        /// calculation and the layout.
        /// </summary>
        bool                 showEvalUnitNames;
        /// <summary>
        /// Turns on collecting and drawing the coloured state rectangles around nodes of the host
        /// document.
        /// </summary>
        bool                 augment_original_document;

        /// <summary>
        /// Rebuilt on each PrepareForRender while the owner has an IteratorDocument. It stays null
        /// until then, and Render skips highlights while it is null.
        /// </summary>
        AugmentationDisplayData augmentation_data;


        /// <summary>
        /// Starts with grouping requested, unit names shown and document highlighting enabled. The
        /// layout lists start empty and are filled by Layout and PrepareForRender.
        /// </summary>
        public IteratorComponentAttribute(IteratorComponent owner)
            : base(owner)
        {
            unitBoxes = new List<GH_Capsule>();
            nameBoxes = new List<GH_Capsule>();
            seperators = new List<SizeF>();
            groupEvalUnits = true;
            showEvalUnitNames = true;
            augment_original_document = true;
        }



        /// <summary>
        /// Runs the base layout, widens the inner body to fit the strip, lays out the regular
        /// parameters against the widened body, appends the strip height, and then places the strip
        /// slots. Each later step reads base.Bounds as set by the step before it, so this order
        /// matters.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();


            // Grouping is used only when it is requested and the owner has at least one evaluation
            // unit. With no units the code falls back to the plain two-block layout.
            doGrouping = groupEvalUnits;
            if (doGrouping == true)
            {
                if (((IteratorComponent)base.Owner).EvaluationUnits.EvalUnits.Count == 0)
                {
                    doGrouping = false;
                }
            }


            // Measured against the bounds from base.Layout, before any widening.
            extend_size = getExtendedParameterSize(base.Bounds, doGrouping);

            // Widens the inner body by as much as the strip exceeds the current outer width.
            // Example: outer width 120, inner width 80, strip width 200 gives 200 - 120 + 80 =
            // 160. When the strip is not wider, the difference is zero and the inner width stays
            // the same.
            int extend_width_add = (int)(extend_size.Width - base.Bounds.Width + this.m_innerBounds.Width);
            RectangleF rec = new RectangleF(
                this.m_innerBounds.X, 
                this.m_innerBounds.Y, 
                extend_width_add, this.m_innerBounds.Height);
            this.m_innerBounds = GH_Convert.ToRectangle(rec);



            // The input and output parameters are laid out again against the widened inner body,
            // so their grips sit on its new edges, and the outer bounds are derived from the
            // result.
            LayoutInputParams(base.Owner, this.m_innerBounds);
            LayoutOutputParams(base.Owner, this.m_innerBounds);
            base.Bounds = LayoutBounds(base.Owner, this.m_innerBounds);



            // Adds the strip below the body. The slot placement below measures from the bottom of
            // these final bounds.
            LayoutComponentBox(extend_size);

            
            
            if (doGrouping == true)
            {
                LayoutEvaluationUnits(extend_size.Height);
            }
            else
            {
                // Propagate slots fill the left part of the strip and receivers the right part.
                // Both methods return early when their list is empty.
                LayoutPropagate(extend_size.Height);
                LayoutReceiver(extend_size.Height);
            }
        }


        /// <summary>
        /// Keeps the larger of the current width and the strip width, and adds the strip height
        /// plus HEIGHT_ADD to the height. Example: bounds 160x60 and size 200x50 become 200x116.
        /// </summary>
        protected void LayoutComponentBox(SizeF size)
        {
            float final_width = base.Bounds.Width;
            float final_height = base.Bounds.Height;
            if (size.Width > final_width)
            {
                final_width = size.Width;
            }

            base.Bounds = new RectangleF(
                base.Bounds.X,
                base.Bounds.Y,
                final_width,
                base.Bounds.Height + size.Height + HEIGHT_ADD);
        }




        /// <summary>
        /// Grows the component bounds to the union of its own rectangle and every input and output
        /// parameter's bounds.
        /// </summary>
        protected void LayoutExtents()
        {
            foreach (IGH_Param param in base.Owner.Params.Input)
            {
                base.Bounds = RectangleF.Union(base.Bounds, param.Attributes.Bounds);
            }
            foreach (IGH_Param param2 in base.Owner.Params.Output)
            {
                base.Bounds = RectangleF.Union(base.Bounds, param2.Attributes.Bounds);
            }
            base.Bounds.Inflate(2f, 2f);
        }



        /// <summary>
        /// Returns the strip size. Height is the widest nickname, or unit name, in pixels plus a
        /// margin, because labels are drawn rotated so their length runs vertically. Width allows
        /// 20 px per slot, plus 20 px per unit for name tabs, but never less than bounds.Width.
        /// </summary>
        protected SizeF getExtendedParameterSize(RectangleF bounds, bool group)
        {

            IteratorComponent owner = (IteratorComponent)base.Owner;

            List<ParameterWrapper> prop_params = owner.Propagate.Params;
            List<ParameterWrapper> cont_params = owner.Receive.Params;
            List<ParameterWrapper> recv_params = owner.Receive.Params;

            // widest_parameter becomes the strip height, and accumulated_width becomes the strip
            // width.
            int widest_parameter = 0;
            int accumulated_width = 0;

            for (int i = 0; i < prop_params.Count; i++)
            {
                // A 5 px margin is added to each measured nickname in the standard Grasshopper
                // font.
                widest_parameter = Math.Max(widest_parameter, GH_FontServer.StringWidth(prop_params[i].Parameter.NickName, GH_FontServer.Standard) + 5);
            }
            for (int i = 0; i < cont_params.Count; i++)
            {
                widest_parameter = Math.Max(widest_parameter, GH_FontServer.StringWidth(cont_params[i].Parameter.NickName, GH_FontServer.Standard) + 5);
            }
            for (int i = 0; i < recv_params.Count; i++)
            {
                widest_parameter = Math.Max(widest_parameter, GH_FontServer.StringWidth(recv_params[i].Parameter.NickName, GH_FontServer.Standard) + 5);
            }
            // Grouped mode counts propagates, receivers and controllers of each unit. The
            // ungrouped branch counts only propagate and receiver parameters.
            if (group == true)
            {
                List<EvaluationUnit> UNITS = owner.EvaluationUnits.EvalUnits;
                for (int i = 0; i < UNITS.Count; i++)
                {
                    EvaluationUnit unit = UNITS[i];
                    string[] props = unit.Propagates, 
                        recvs = unit.Receivers, 
                        conts = unit.Controllers;

                    // Units with no slots add nothing, which matches the layout and render loops
                    // that also skip them.
                    if (props.Length + recvs.Length + conts.Length == 0) continue;
                    
                    accumulated_width += (props.Length + recvs.Length + conts.Length) * 20;
                    if (showEvalUnitNames)
                    {
                        // With name tabs, a unit name longer than every nickname sets the strip
                        // height, with a 10 px margin.
                        widest_parameter = Math.Max(widest_parameter, 
                            GH_FontServer.StringWidth(UNITS[i].Name, GH_FontServer.Standard) + 10);
                    }
                }

                if (showEvalUnitNames)
                {
                    // This counts all units, including empty ones, matching the 20 * UNITS.Count
                    // that LayoutEvaluationUnits and PrepareForRender subtract from the width.
                    accumulated_width += owner.EvaluationUnits.EvalUnits.Count * 20;
                }
            }
            else
            {
                // Example: 3 propagates and 2 receivers give 100 px. If the bounds are 120 px
                // wide, the check below raises this to 120.
                accumulated_width = (prop_params.Count + recv_params.Count) * 20;
            }

            if (bounds.Width > accumulated_width)
            {
                
                accumulated_width = (int)bounds.Width;

            }

            // Width holds the strip width and Height holds the strip height taken from the text.
            return new SizeF(accumulated_width, widest_parameter);

        }





        /// <summary>
        /// Splits base.Bounds.Width among the evaluation units in proportion to their slot counts.
        /// Within each unit it places propagate slots, then controllers, then the optional name tab
        /// gap and the separator, and then receivers, all from left to right on one row at the
        /// bottom of the strip.
        /// </summary>
        protected void LayoutEvaluationUnits(float height)
        {
            IteratorComponent iter = ((IteratorComponent)base.Owner);
            List<ParameterWrapper> prop_params = iter.Propagate.Params;
            List<ParameterWrapper> recv_params = iter.Receive.Params;
            List<IterController> cont_params = iter.Controllers;
           

            // Inner padding on each side of a unit's share.
            float padding = 4f;

            // First slot x: the component's left edge plus padding plus 2 px, matching the 2 px
            // inset of the unit capsules.
            float width_sum = padding + base.Bounds.X + 2f;


            // Separators are rebuilt on every layout, so stale positions from an earlier layout
            // are dropped.
            seperators.Clear();



            List<EvaluationUnit> UNITS = ((IteratorComponent)base.Owner).EvaluationUnits.EvalUnits;


            // Total slot count over all units, used as the divisor for proportional widths. If
            // every unit is empty, every iteration below hits the continue before dividing, so a
            // zero total is never used.
            int maxForAllUnits = 0;
            for (int i = 0; i < UNITS.Count; i++)
            {
                maxForAllUnits +=
                    UNITS[i].Propagates.Length +
                    UNITS[i].Receivers.Length +
                    UNITS[i].Controllers.Length;
            }


            for (int i = 0; i < UNITS.Count; i++)
            {

                EvaluationUnit unit_current = UNITS[i];
                string[] props = unit_current.Propagates,
                    recvs = unit_current.Receivers,
                    conts = unit_current.Controllers;

                int count_unitparams = props.Length + recvs.Length + conts.Length;
                if (count_unitparams == 0) continue;

                // Example: bounds width 300 with 2 units and names shown gives 300 - 40 = 260. A
                // unit holding 3 of 5 slots gets 260 / 5 * 3 = 156, plus 20 = 176 for its tab.
                // That leaves 176 - 8 - 4 = 164 of usable space, and each slot is (164 - 20) / 3 =
                // 48 px wide.
                float width = base.Bounds.Width;

                if (showEvalUnitNames == true)
                {
                    width -= 20 * UNITS.Count;
                }

                float size_add_total = (float)((float)width / (float)maxForAllUnits) * count_unitparams;

                if (showEvalUnitNames == true)
                {
                    size_add_total += 20;
                }

                float spaceNoPadding = size_add_total - 2 * padding - 4;

                float itemsize = 0f;
                if (showEvalUnitNames == true)
                {
                    itemsize = (spaceNoPadding - 20) / count_unitparams;
                }
                else
                {
                    itemsize = spaceNoPadding / count_unitparams;
                }

                // Remembers where this unit starts, so the next unit starts at start + share no
                // matter how many slots were actually placed.
                float width_sum_max = width_sum;

                for (int j = 0; j < props.Length; j++)
                {
                    // Grasshopper needs attributes to hold bounds and pivot. A slot parameter
                    // without attributes gets linked attributes owned by this component's
                    // attributes.
                    IGH_Param wrapper = iter.GetPropagate(props[j]).Parameter;
                    if (wrapper.Attributes == null)
                    {
                        wrapper.Attributes = new GH_LinkedParamAttributes(wrapper, this);
                    }

                    float x = width_sum;
                    // The slot's top edge is the component bottom minus the strip height, so slots
                    // fill the last strip-height pixels of the bounds.
                    float y = (base.Bounds.Y + base.Bounds.Height) - height;
                    float width_per = itemsize;
                    float height_current = height;

                    width_sum += itemsize;

                    // The pivot is centred horizontally and 4 px above the slot bottom. Wires
                    // start from it, the dot is drawn at it, and mouse-down checks distance
                    // against it.
                    PointF tpivot = new PointF(x + width_per / 2, y + height_current - 4);
                    wrapper.Attributes.Pivot = tpivot;

                    RectangleF box = new RectangleF(x, y, width_per, height_current);
                    wrapper.Attributes.Bounds = GH_Convert.ToRectangle(box);
                }


                for (int j = 0; j < conts.Length; j++)
                {
                    // A controller name that GetController cannot resolve returns null. It is
                    // skipped without taking up width, so the slots that follow shift left.
                    IterController wrapper = iter.GetController(conts[j]);
                    if (wrapper != null)
                    {
                        float x = width_sum;
                        float y = (base.Bounds.Y + base.Bounds.Height) - height;
                        float width_per = itemsize;
                        float height_current = height;

                        width_sum += itemsize;

                        PointF grip = new PointF(x + width_per / 2, y + height_current - 4);

                        // A controller's grip is stored on the controller itself, not on parameter
                        // attributes. Wires and the mouse hit test read it back through getGrip.
                        wrapper.setGrip(grip);



                        RectangleF box = new RectangleF(x, y, width_per, height_current);
                        wrapper.Bounds = GH_Convert.ToRectangle(box);

                    }
                }
                

                // Reserves the 20 px name tab. The separator recorded next lies at the tab's right
                // edge, and PrepareForRender draws the tab at separator x - 20.
                if (showEvalUnitNames == true)
                {
                    width_sum += 20;
                }

                seperators.Add(new SizeF(
                    width_sum, 
                    (base.Bounds.Y + base.Bounds.Height) - height));

                for (int j = 0; j < recvs.Length; j++)
                {
                    IGH_Param wrapper = iter.GetReceiver(recvs[j]).Parameter;
                    if (wrapper.Attributes == null)
                    {
                        wrapper.Attributes = new GH_LinkedParamAttributes(wrapper, this);
                    }

                    float x = width_sum;
                    float y = (base.Bounds.Y + base.Bounds.Height) - height;
                    float width_per = itemsize;
                    float height_current = height;

                    width_sum += itemsize;

                    PointF tpivot = new PointF(x + width_per / 2, y + height_current - 4);
                    wrapper.Attributes.Pivot = tpivot;

                    RectangleF box = new RectangleF(x, y, width_per, height_current);
                    wrapper.Attributes.Bounds = GH_Convert.ToRectangle(box);
                }

                // Jumps to the start of the next unit's proportional share, not to the end of the
                // last slot placed.
                width_sum = width_sum_max + size_add_total;


            }

        }

        /// <summary>
        /// Places the propagate parameters in the left share of the strip, proportional to their
        /// count among all propagates and receivers. Example: width 200, 3 propagates and 2
        /// receivers give 200 / 5 * 3 - 4 - 4 = 112, so each slot is about 37.3 px wide, starting
        /// at X + 4.
        /// </summary>
        protected void LayoutPropagate(float height)
        {
            List<ParameterWrapper> prop_params = ((IteratorComponent)base.Owner).Propagate.Params;
            List<ParameterWrapper> recv_params = ((IteratorComponent)base.Owner).Receive.Params;

            // Returning here also means the division below always has a count of at least 1.
            if (prop_params.Count == 0)
            {
                return;
            }

            float padding = 2f;

            // base.Bounds.Width is a float, so this division is in floating point. 4 px are taken
            // off for the capsule inset and twice the padding for the sides.
            float size_add = (float)(base.Bounds.Width / (recv_params.Count + prop_params.Count)) * prop_params.Count - 4 - 2 * padding;
            float itemsize = size_add / prop_params.Count;

            float width_sum = padding + base.Bounds.X + 2f;

            for (int i = 0; i < prop_params.Count; i++)
            {

                IGH_Param wrapper = prop_params[i].Parameter;
                if (wrapper.Attributes == null)                                 
                {
                    wrapper.Attributes = new GH_LinkedParamAttributes(wrapper, this);
                }

                float x = width_sum;
                float y = (base.Bounds.Y + base.Bounds.Height) - height;
                float width_per = itemsize;
                float height_current = height;

                width_sum += itemsize;

                PointF tpivot = new PointF(x + width_per / 2, y + height_current - 4);
                wrapper.Attributes.Pivot = tpivot;

                RectangleF box = new RectangleF(x, y, width_per, height_current);
                wrapper.Attributes.Bounds = GH_Convert.ToRectangle(box);
            }
        }



        /// <summary>
        /// Places the receivers in the right share of the strip. Example: width 200, 3 propagates
        /// and 2 receivers give a left share of 120 - 4 = 116 and a right share of 80. The receiver
        /// box starts at X + 118 and is 76 wide, so each slot is 38 px, starting at box X + 4.
        /// </summary>
        protected void LayoutReceiver(float height)
        {
            List<ParameterWrapper> prop_params = ((IteratorComponent)base.Owner).Propagate.Params;
            List<ParameterWrapper> recv_params = ((IteratorComponent)base.Owner).Receive.Params;


            if (recv_params.Count == 0)
            {
                return;
            }

            float padding = 2f;

            // The propagate share is needed only to find where the receiver block starts. When
            // there are no propagates it is -4, and the box starts at X - 2.
            float size_add = (float)(base.Bounds.Width / (recv_params.Count + prop_params.Count)) * prop_params.Count - 4;
            float size_add_recv = (float)(base.Bounds.Width / (recv_params.Count + prop_params.Count)) * recv_params.Count;

            // Uses the same rectangle as the receiver capsule built in PrepareForRender, so the
            // slots line up with the capsule.
            Rectangle receiver_box = new Rectangle(
                 (int)base.Bounds.X + (int)size_add + 2,
                 (int)base.Bounds.Y + (int)base.Bounds.Height - (int)extend_size.Height - 2,
                 (int)size_add_recv - 4,
                 (int)extend_size.Height);


            float width_sum = padding + receiver_box.X + 2;
            // Both operands are ints, so the division truncates. Example: 76 / 3 gives 25, leaving
            // 1 px unused at the right.
            float itemsize = receiver_box.Width / recv_params.Count;

            for (int i = 0; i < recv_params.Count; i++)
            {
                
                IGH_Param wrapper = recv_params[i].Parameter;
                if (wrapper.Attributes == null)
                {
                    wrapper.Attributes = new GH_LinkedParamAttributes(wrapper, this);
                }

                float x = width_sum;
                float y = (base.Bounds.Y + base.Bounds.Height) - height;
                float width_per = itemsize;
                float height_current = height;

                width_sum += itemsize;

                PointF tpivot = new PointF(x + width_per / 2, y + height_current - 4);
                wrapper.Attributes.Pivot = tpivot;

                RectangleF box = new RectangleF(x, y, width_per, height_current);
                wrapper.Attributes.Bounds = GH_Convert.ToRectangle(box);
            }
        }



        /// <summary>
        /// Builds the drawing objects for the current layout: the outer capsule with grips, the
        /// unit capsules and name tabs, and the state data for highlighting the host document. It
        /// relies on Layout having filled doGrouping, extend_size and seperators.
        /// </summary>
        protected override void PrepareForRender(GH_Canvas canvas)
        {
            IteratorComponent iter = ((IteratorComponent)base.Owner);

            this.outer_box = GH_Capsule.CreateCapsule(
                base.Bounds, 
                GH_Palette.Normal, 
                5, 
                15);


            // Adds one input grip at each input parameter's grip height and one output grip at
            // each output parameter's grip height.
            foreach (IGH_Param param in base.Owner.Params.Input)
            {
                this.outer_box.AddInputGrip(param.Attributes.InputGrip.Y);
            }
            foreach (IGH_Param param2 in base.Owner.Params.Output)
            {
                this.outer_box.AddOutputGrip(param2.Attributes.OutputGrip.Y);
            }

            unitBoxes.Clear();
            nameBoxes.Clear();
            

            List<ParameterWrapper> prop_params = ((IteratorComponent)base.Owner).Propagate.Params;
            List<ParameterWrapper> recv_params = ((IteratorComponent)base.Owner).Receive.Params;

            if (doGrouping == true)
            {


                List<EvaluationUnit> UNITS = ((IteratorComponent)base.Owner).EvaluationUnits.EvalUnits;


                // Runs in step with LayoutEvaluationUnits: the same proportional shares and the
                // same skipping of empty units, so the capsules sit under their slots.
                float x_pos = (int)base.Bounds.X;


             
                int maxForAllUnits = 0;
                for (int i = 0; i < UNITS.Count; i++)
                {
                    maxForAllUnits +=
                        UNITS[i].Propagates.Length +
                        UNITS[i].Receivers.Length +
                        UNITS[i].Controllers.Length;
                }



                for (int i = 0; i < UNITS.Count; i++)
                {
                    EvaluationUnit unit_current = UNITS[i];

                    string[] props = unit_current.Propagates,
                        recvs = unit_current.Receivers,
                        conts = unit_current.Controllers;

                    int count_unitparams = props.Length + recvs.Length + conts.Length;
                    if (count_unitparams == 0) continue;

                    // Capsule colour follows the unit's state. NotReady and Warning use the
                    // warning palette, Error uses the error palette, and any other state stays
                    // black.
                    GH_Palette palette = GH_Palette.Black;
                    if (unit_current.State == EvaluationUnit.UnitState.NotReady ||
                        unit_current.State == EvaluationUnit.UnitState.Warning)
                    {
                        palette = GH_Palette.Warning;
                    }
                    else if (unit_current.State == EvaluationUnit.UnitState.Error)
                    {
                        palette = GH_Palette.Error;
                    }       



                    float width =  base.Bounds.Width;
                    if (showEvalUnitNames == true)
                    {
                        width -= 20 * UNITS.Count;
                    }



                    float size_add_total = 0;
                    // Guards the division. With no slots at all every unit is skipped earlier, so
                    // this only matters as a safeguard.
                    if (maxForAllUnits > 0)
                    {
                        size_add_total = (float)((float)width / (float)maxForAllUnits) * count_unitparams;
                    }
                    if (showEvalUnitNames == true)
                    {
                        size_add_total += 20;
                    }


                    // Inset 2 px at the left and 4 px narrower than the share, leaving gaps
                    // between neighbouring unit capsules. The top sits 2 px above the strip's top.
                    GH_Capsule unit_box = GH_Capsule.CreateCapsule(
                        new Rectangle(
                        (int)x_pos + 2,
                        (int)base.Bounds.Y + (int)base.Bounds.Height - (int)extend_size.Height - 2,
                        (int)size_add_total - 4,
                        (int)extend_size.Height), palette, 4, 2);

                    unitBoxes.Add(unit_box);
                    
                    


                    if (showEvalUnitNames == true)
                    {
                        // The separator index equals the number of capsules so far minus one. This
                        // works because the layout adds exactly one separator per non-empty unit,
                        // in the same order in which this loop adds capsules.
                        SizeF seker = seperators[unitBoxes.Count - 1];

                        // The 20 px tab ends at the separator, which is the gap reserved by the
                        // layout after the unit's propagate and controller slots.
                        GH_Capsule name_box = GH_Capsule.CreateCapsule(
                            new Rectangle(
                            (int)seker.Width - 20,
                            (int)base.Bounds.Y + (int)base.Bounds.Height - (int)extend_size.Height - 2,
                            20,
                            (int)(extend_size.Height)),
                            GH_Palette.Grey, 4, 2);

                        name_box.Text = UNITS[i].Name;
                        name_box.TextOrientation = GH_Orientation.vertical_top;
                        name_box.Font = new System.Drawing.Font("Arial", 8);
                        

                        nameBoxes.Add(name_box);
                    }

                    x_pos += size_add_total;


                }
                

            }
            else
            {


                // size_add stays 0 when there are no propagates, so the receiver capsule then
                // starts at the left edge.
                float size_add = 0;

                if (prop_params.Count != 0)
                {
                    size_add = (float)(base.Bounds.Width / (recv_params.Count + prop_params.Count)) * prop_params.Count;
                    unitBoxes.Add(GH_Capsule.CreateCapsule(new Rectangle(
                        (int)base.Bounds.X + 2,
                        (int)base.Bounds.Y + (int)base.Bounds.Height - (int)extend_size.Height - 2,
                        (int)size_add - 4,
                        (int)extend_size.Height), GH_Palette.Black, 4, 2));
                }

                if (recv_params.Count != 0)
                {
                    // The denominator is at least 1 here because recv_params.Count is not 0.
                    float size_add_recv = (float)(base.Bounds.Width / (recv_params.Count + prop_params.Count)) * recv_params.Count;
                    unitBoxes.Add(GH_Capsule.CreateCapsule(new Rectangle(
                        ((int)base.Bounds.X + (int)size_add + 2),
                        (int)base.Bounds.Y + (int)base.Bounds.Height - (int)extend_size.Height - 2,
                        (int)size_add_recv - 4,
                        (int)extend_size.Height), GH_Palette.Black, 4, 2));
                }

            }


            // draw links...

            if (augment_original_document == true)
            {
                // Highlighting needs the owner's IteratorDocument and is skipped when it is null.
                IteratorDocument idoc = iter.Document;
                if (idoc != null)
                {

                    // A new object each time, so highlights for nodes that left the iterator
                    // document disappear.
                    augmentation_data = new AugmentationDisplayData();

                    
                    GH_Document doc = base.Owner.OnPingDocument();
                    foreach (IterNode node in idoc.Nodes)
                    {
                        Guid guid = node.GHObject.InstanceGuid;
                        // Looks up the node's Grasshopper object in the host document by
                        // InstanceGuid, limited to top-level objects. Objects that are missing or
                        // have no attributes are not highlighted.
                        IGH_DocumentObject obj = doc.FindObject(guid, true);
                        if (obj != null && obj.Attributes != null)
                        {
                            GHObjectStateData ghobjstate = new GHObjectStateData();
                            ghobjstate.doc_obj = obj;

                            // Render maps 1 to green, 2 to blue, 3 to orange and 0 to red. Nodes
                            // in any other evaluation state are added without state being set
                            // here.
                            if (node.EvalState == EvaluationContext.NodeEvalState.Eval)
                            {
                                ghobjstate.state = 1;
                            }
                            else if (node.EvalState == EvaluationContext.NodeEvalState.DataProvider)
                            {
                                ghobjstate.state = 2;
                            }
                            else if (node.EvalState == EvaluationContext.NodeEvalState.NoDependents)
                            {
                                ghobjstate.state = 3;
                            }
                            augmentation_data.bounds.Add(ghobjstate);
                        }
                    }


                    EvaluationContext ec  = idoc.GlobalEvaluationContext;

                    if (ec != null)
                    {

                        // Collects the host-document parameters listed as empty by the global
                        // evaluation context. This lookup also searches nested objects, because
                        // parameters owned by components are not top-level.
                        List<NodeParameter> np_lst = ec.EmptyParameters;
                        for (int i = 0; i < np_lst.Count; i++)
                        {
                            NodeParameter np = np_lst[i];
                            Guid node_guid = np.Owner.GHObject.InstanceGuid;
                            Guid param_guid = np.GHParam.InstanceGuid;

                            IGH_DocumentObject param_obj = doc.FindObject(param_guid, false);
                            if (param_obj != null && param_obj.Attributes != null)
                            {
                                augmentation_data.empty_paramters.Add((IGH_Param)param_obj);

                            }
                        }



                    }
                }
            }
            
            
        }


        /// <summary>
        /// Each call first makes sure the canvas holds one GH_IteratorWidget. It reads the canvas's
        /// non-public m_widgets list through reflection and adds a widget only if none is found, so
        /// repeated renders do not add duplicates. It then draws the part that belongs to the
        /// current channel.
        /// </summary>
        protected override void Render(GH_Canvas iCanvas, System.Drawing.Graphics graph, GH_CanvasChannel iChannel)
        {

            System.Reflection.FieldInfo wf = iCanvas.GetType().GetField("m_widgets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (wf != null)
            {
                List<IGH_Widget> l = (List<IGH_Widget>)wf.GetValue(iCanvas);

                if (l != null)
                {
                    bool added = false;

                    for (int i = 0; i < l.Count; i++)
                    {
                        if (l[i] is GH_IteratorWidget)
                        {
                            added = true;
                            break;

                        }
                    }

                    if (added == false)
                    {
                        GH_IteratorWidget iw = new GH_IteratorWidget();
                        iw.Visible = true;
                        iw.Owner = iCanvas;
                        l.Add(iw);
                    }

                }


            }



            // Groups are drawn first, behind everything, then wires, then objects, so the
            // highlights sit behind the host document's components.
            switch (iChannel)
            {
                case GH_CanvasChannel.Groups:
                    {


                        // Draws a filled rectangle, 6 px larger on every side, behind each
                        // host-document object collected in PrepareForRender.
                        if (augment_original_document == true && augmentation_data != null)
                        {
                            List<GHObjectStateData> bounds = augmentation_data.bounds;
                            for (int i = 0; i < bounds.Count; i++)
                            {
                                IGH_Attributes a = bounds[i].doc_obj.Attributes;

                      
                                // draw primary rectangle around outer
                                Rectangle r1 = new Rectangle(
                                    (int)a.Bounds.X - 6,
                                    (int)a.Bounds.Y - 6,
                                    (int)a.Bounds.Width + 12,
                                    (int)a.Bounds.Height + 12);


                                // White is left for state values outside 0 to 3.
                                Color fill = Color.White;
                                Color border = Color.White;

                                if (bounds[i].state == 0) //red
                                {
                                    fill = Color.FromArgb(200, 255, 60, 60);
                                    border = Color.FromArgb(200, 130, 30, 30);
                                }
                                else if (bounds[i].state == 1) //green
                                {

                                    fill = Color.FromArgb(200, 150, 255, 0);
                                    border = Color.FromArgb(200, 60, 130, 0);
                                }
                                else if (bounds[i].state == 3) //orange
                                {
                                    fill = Color.FromArgb(200, 255, 150, 0);
                                    border = Color.FromArgb(200, 130, 60, 0);
                                }
                                else if (bounds[i].state == 2) //blue
                                {
                                    fill = Color.FromArgb(200, 0, 150, 255);
                                    border = Color.FromArgb(200, 0, 60, 130);
                                }


                                // Fill first, then the 1 px border on top. Both colours use alpha
                                // 200, so the object stays visible through the fill.
                                graph.FillRectangle(new SolidBrush(fill), r1);
                                graph.DrawRectangle(new Pen(border, 1), r1);



                            }
                        }


                        break;
                    }


                case GH_CanvasChannel.Wires:
                    {
                        // The input parameters' own wires are drawn, then the component's link
                        // wires from the strip slots.
                        IteratorComponent iter = ((IteratorComponent)base.Owner);
                        foreach (IGH_Param param in base.Owner.Params.Input)
                        {
                            param.Attributes.RenderToCanvas(iCanvas, GH_CanvasChannel.Wires);
                        }


                        // DRAW WIRES

                        foreach (ParameterWrapper w in iter.Propagate.Params)
                        {
                            // Every target of a propagate parameter gets a wire from the slot
                            // pivot to the middle of the target's left edge (side 0).
                            foreach (IGH_Param target in w.Targets)
                            {
                                iCanvas.Graphics.DrawPath(
                                    IteratorComponentAttribute.SourceWire_Thin(Color.FromArgb(150, 0, 50)),
                                    LinkedTargetWirePath(w.Parameter.Attributes.Pivot, target.Attributes.Bounds, 0));
                            }
                        }


                        // Controllers curve from their grip to the top edge of each target object.
                        foreach (IterController controller in iter.Controllers)
                        {
                            foreach (IGH_DocumentObject target in controller.Targets)
                            {
                                iCanvas.Graphics.DrawPath(
                                    IteratorComponentAttribute.SourceWire_Thin(Color.FromArgb(225, 80, 175)),
                                    LinkedControllerPath(controller.getGrip(), target.Attributes.Bounds));
                            }
                        }



                        foreach (ParameterWrapper w in iter.Receive.Params)
                        {
                            // A receiver draws only one wire, to its first target, ending at the
                            // middle of that target's right edge (side 1).
                            if (w.Targets.Count == 0) continue;
                            iCanvas.Graphics.DrawPath(
                                IteratorComponentAttribute.SourceWire_Thin(Color.FromArgb(0, 0, 0)),
                                LinkedTargetWirePath(w.Parameter.Attributes.Pivot, w.Targets[0].Attributes.Bounds, 1));
                        }


                        break;
                    }


                case GH_CanvasChannel.Objects:
                    {
                        RectangleF v0 = this.Bounds;

                        // When the bounds, with a 10 px margin, are outside the viewport, the
                        // method returns and nothing on the object channel is drawn.
                        if (!iCanvas.Viewport.IsVisible(ref v0, 10f))
                        {
                            return;
                        }



                        Graphics g2 = iCanvas.Graphics;
                        g2.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        // The canvas's zoom-fade value is used as the alpha for dots and labels,
                        // so they fade as the view zooms out. zoom_d scales it to the range 0 to 1
                        // for the separator highlight.
                        int zoom_in = GH_Canvas.ZoomFadeLow;
                        double zoom_d = (((double)zoom_in) / 255d);


                        IteratorComponent iter = ((IteratorComponent)base.Owner);

                        if (doGrouping == true)
                        {

                            List<EvaluationUnit> UNITS = iter.EvaluationUnits.EvalUnits;
                            for (int i = 0; i < UNITS.Count; i++)
                            {
                                // Each slot gets an 8x8 white dot with a 2 px black outline,
                                // centred horizontally on the pivot with its top edge on the
                                // pivot.
                                for (int j = 0; j < UNITS[i].Propagates.Length; j++)
                                {
                                    PointF center = iter.GetPropagate(UNITS[i].Propagates[j]).Parameter.Attributes.Pivot;
                                    g2.FillEllipse(new SolidBrush(Color.FromArgb(zoom_in, 255, 255, 255)), center.X - 4, center.Y, 8, 8);
                                    g2.DrawEllipse(new Pen(Color.FromArgb(zoom_in, 0, 0, 0), 2), center.X - 4, center.Y, 8, 8);
                                }

                                for (int j = 0; j < UNITS[i].Receivers.Length; j++)
                                {
                                    PointF center = iter.GetReceiver(UNITS[i].Receivers[j]).Parameter.Attributes.Pivot;
                                    g2.FillEllipse(new SolidBrush(Color.FromArgb(zoom_in, 255, 255, 255)), center.X - 4, center.Y, 8, 8);
                                    g2.DrawEllipse(new Pen(Color.FromArgb(zoom_in, 0, 0, 0), 2), center.X - 4, center.Y, 8, 8);
                                }
                            }
                        }
                        else
                        {
                            List<ParameterWrapper> prop_params = iter.Propagate.Params;
                            List<ParameterWrapper> recv_params = iter.Receive.Params;

                            for (int i = 0; i < prop_params.Count; i++)
                            {
                                PointF center = prop_params[i].Parameter.Attributes.Pivot;
                                g2.FillEllipse(new SolidBrush(Color.FromArgb(zoom_in, 255, 255, 255)), center.X - 4, center.Y, 8, 8);
                                g2.DrawEllipse(new Pen(Color.FromArgb(zoom_in, 0, 0, 0), 2), center.X - 4, center.Y, 8, 8);
                            }
                            for (int i = 0; i < recv_params.Count; i++)
                            {
                                PointF center = recv_params[i].Parameter.Attributes.Pivot;
                                g2.FillEllipse(new SolidBrush(Color.FromArgb(zoom_in, 255, 255, 255)), center.X - 4, center.Y, 8, 8);
                                g2.DrawEllipse(new Pen(Color.FromArgb(zoom_in, 0, 0, 0), 2), center.X - 4, center.Y, 8, 8);
                            }
                        }
  

                        // The standard component body is drawn after the dots and before the unit
                        // capsules and labels, so the capsules appear on top of the body.
                        base.Render(iCanvas, graph, iChannel);

                        for (int i = 0; i < unitBoxes.Count; i++)
                        {
                            unitBoxes[i].Render(
                                g2,
                                base.Selected,
                                base.Owner.Locked,
                                base.Owner.Hidden);
                        }

                        for (int i = 0; i < nameBoxes.Count; i++)
                        {
                            nameBoxes[i].Render(
                                g2,
                                base.Selected,
                                base.Owner.Locked,
                                base.Owner.Hidden);
                        }


                        if (showEvalUnitNames == false)
                        {
                            for (int i = 0; i < seperators.Count; i++)
                            {
                                SizeF sepa = seperators[i];

                                g2.DrawLine(
                                        new Pen(Color.FromArgb(zoom_in, 80, 80, 80), 1),
                                        sepa.Width,
                                        sepa.Height,
                                        sepa.Width,
                                        sepa.Height + extend_size.Height - 4);


                                g2.DrawLine(
                                    new Pen(Color.FromArgb(
                                        (int)(100 * zoom_d), 255, 255, 255), 1),
                                    sepa.Width - 1,
                                    sepa.Height,
                                    sepa.Width - 1,
                                    sepa.Height + extend_size.Height - 4);
                            }
                        }


                        // Labels are not wrapped, are aligned to the far end of their rectangle
                        // and are centred across it.
                        StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
                        sf.Alignment = StringAlignment.Far;
                        sf.LineAlignment = StringAlignment.Center;
                        SolidBrush brush = new SolidBrush(Color.FromArgb(zoom_in, 0, 0, 0));
                        {
                            var proparams = iter.Propagate.Params;
                            for (int i = 0; i < proparams.Count; i++)
                            {
                                IGH_Param A = proparams[i].Parameter;
                                RectangleF f = A.Attributes.Bounds;
                                try
                                {

                                    // The label is laid out in a rectangle centred on the origin
                                    // with width and height swapped, then rotated by -90 degrees
                                    // and moved to the slot centre. The nickname therefore reads
                                    // upward, and Far alignment pushes it toward the top of the
                                    // slot.
                                    float width = f.Width / 2f;
                                    float height = f.Height / 2f;
                                    System.Drawing.RectangleF rectangleF = new System.Drawing.RectangleF(-height, -width, f.Height, f.Width);
                                    System.Drawing.Drawing2D.GraphicsPath graphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
                                    graphicsPath.AddString(A.NickName, new FontFamily("Arial"), 0, 12f, rectangleF, sf);
                                    System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();
                                    matrix.Translate(f.X + width, f.Y + height);
                                    matrix.Rotate(-90f);
                                    graphicsPath.Transform(matrix);
                                    g2.FillPath(brush, graphicsPath);
                                }
                                catch (Exception e)
                                {
                                    Rhino.RhinoApp.WriteLine("FAIL\n " + e.StackTrace);
                                }
                            }


                            {
                                // Receiver labels are drawn in the same rotated way as the
                                // propagate labels.
                                var recv_proparams = iter.Receive.Params;
                                for (int i = 0; i < recv_proparams.Count; i++)
                                {
                                    IGH_Param A = recv_proparams[i].Parameter;
                                    RectangleF f = A.Attributes.Bounds;
                                    try
                                    {

                                        float width = f.Width / 2f;
                                        float height = f.Height / 2f;
                                        System.Drawing.RectangleF rectangleF = new System.Drawing.RectangleF(-height, -width, f.Height, f.Width);
                                        System.Drawing.Drawing2D.GraphicsPath graphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
                                        graphicsPath.AddString(A.NickName, new FontFamily("Arial"), 0, 12f, rectangleF, sf);
                                        System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();
                                        matrix.Translate(f.X + width, f.Y + height);
                                        matrix.Rotate(-90f);
                                        graphicsPath.Transform(matrix);
                                        g2.FillPath(brush, graphicsPath);

                                    }
                                    catch (Exception e)
                                    {
                                        Rhino.RhinoApp.WriteLine("FAIL\n " + e.StackTrace);
                                    }
                                }
                            }
                        }


                        break;
                    }
            }
        }


        /// <summary>
        /// Builds the iterator document from the component, opens an editor window on it, and then
        /// runs the component's internal execution. Returns Ignore rather than Handled.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {


            IteratorComponent comp = ((IteratorComponent)base.Owner);
            comp.BuildDocument(false);

            IteratorDocumentEditor idoc = new IteratorDocumentEditor();
            idoc.setActiveDocument(comp.Document);
            idoc.Show();

            comp.executeInternal();


            return GH_ObjectResponse.Ignore;
        }


        /// <summary>
        /// On a left click, propagate pivots are checked first, then receiver pivots, then
        /// controller grips. The first one within 10 px of the click starts its own drag
        /// interaction on the canvas. Anything else goes to the base handling.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {

                foreach (ParameterWrapper w in ((IteratorComponent)base.Owner).Propagate.Params)
                {
                    PointF anchor = w.Parameter.Attributes.Pivot;
                    if (distanceTo(anchor, e.CanvasLocation) <= 10)
                    {


                        Iter_Interaction interaction = new Iter_Interaction(sender, e,
                            (IteratorComponent)base.Owner, w);
                        sender.ActiveInteraction = (interaction);
                        return GH_ObjectResponse.Handled;
                    }
                }


                foreach (ParameterWrapper w in ((IteratorComponent)base.Owner).Receive.Params)
                {
                    PointF anchor = w.Parameter.Attributes.Pivot;
                    if (distanceTo(anchor, e.CanvasLocation) <= 10)
                    {


                        Iter_Receive_Interaction interaction = new Iter_Receive_Interaction(sender, e,
                            (IteratorComponent)base.Owner, w);
                        sender.ActiveInteraction = (interaction);
                        return GH_ObjectResponse.Handled;
                    }
                }


                foreach (IterController cont in ((IteratorComponent)base.Owner).Controllers)
                {
                    PointF anchor = cont.getGrip();
                    if (distanceTo(anchor, e.CanvasLocation) <= 10)
                    {

                        Iter_Controller_Interaction interaction = new Iter_Controller_Interaction(sender, e,
                            (IteratorComponent)base.Owner, cont);
                        sender.ActiveInteraction = (interaction);
                        return GH_ObjectResponse.Handled;
                    }
                }
                
            }

            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Euclidean distance between two points, used for the 10 px hit radius.
        /// </summary>
        double distanceTo(PointF p1, PointF p2)
        {

            double side2 = (p1.X - p2.X);
            double side1 = (p1.Y - p2.Y);

            return Math.Sqrt(side2 * side2 + side1 * side1);
        }


        /// <summary>
        /// Adds no behaviour of its own and passes the event to the base handler.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.GH_CanvasMouseEvent e)
        {
            
            return base.RespondToMouseMove(sender, e);
        }




        
        /// <summary>
        /// Fills the tooltip from the first match: a propagate slot, then a receiver slot, then a
        /// unit capsule when grouping. Otherwise it shows the component's own icon, path name and
        /// descriptions.
        /// </summary>
        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            IteratorComponent iter = ((IteratorComponent)base.Owner);


            foreach (ParameterWrapper cur_out_wrap in iter.Propagate.Params)
            {
                IGH_Param cur_out_param = (cur_out_wrap.Parameter);
                RectangleF b = cur_out_param.Attributes.Bounds;
                if (b.Contains(canvasPoint))
                {
                    e.Icon = cur_out_param.Icon_24x24;
                    // Propagate titles show name and type. The receiver title below also includes
                    // the nickname.
                    e.Title = cur_out_param.Name + " (" + cur_out_param.TypeName + ")";
                    e.Text = cur_out_param.Description;
                    // The description shows the parameter's current volatile data as text.
                    e.Description = cur_out_param.VolatileData.ToString();
                    return;
                }
            }


            foreach (ParameterWrapper cur_out_wrap in iter.Receive.Params)
            {
                IGH_Param cur_out_param = (cur_out_wrap.Parameter);
                RectangleF b = cur_out_param.Attributes.Bounds;
                if (b.Contains(canvasPoint))
                {
                    e.Icon = cur_out_param.Icon_24x24;
                    e.Title = cur_out_param.Name + " (" + cur_out_param.NickName + ") " + cur_out_param.TypeName;
                    e.Text = cur_out_param.Description;
                    e.Description = cur_out_param.VolatileData.ToString();
                    return;
                }
            }



            if (doGrouping == true)
            {

                for (int i = 0; i < unitBoxes.Count; i++)
                {
                    // Capsule i is matched to evaluation unit i, and that unit's runtime messages
                    // are appended to Description, one per line.
                    if (unitBoxes[i].Box.Contains(new Point((int)canvasPoint.X, (int)canvasPoint.Y)))
                    {
                       
                        e.Title = iter.EvaluationUnits.EvalUnits[i].Name;
                        e.Text = iter.EvaluationUnits.EvalUnits[i].Description;

                        RuntimeMessageContainer rt = iter.EvaluationUnits.EvalUnits[i].Messages;
                        if (rt.Messages.Count != 0)
                        {
                            for (int j = 0; j < rt.Messages.Count; j++)
                            {
                                e.Description += rt.Messages[j].Message + "\n";
                            }
                            
                        }
                        return;
                    }
                }
            }

            
            
            e.Icon = base.Owner.Icon_24x24;
            e.Title = base.PathName;
            e.Text = ((IGH_InstanceDescription)base.Owner).Description;
            e.Description = ((IGH_InstanceDescription)base.Owner).InstanceDescription;
        }

        /// <summary>
        /// The whole bounds, including the slot strip, count as part of the component when picking.
        /// </summary>
        public override bool IsPickRegion(PointF pt)
        {
            return base.Bounds.Contains(pt);
        }


        /// <summary>
        /// Always reports an input grip.
        /// </summary>
        public override bool HasInputGrip
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Always reports an output grip.
        /// </summary>
        public override bool HasOutputGrip
        {
            get
            {
                return true;
            }
        }



        /// <summary>
        /// A 4 px pen with a round start and the WireArrow cap at the end.
        /// </summary>
        public static Pen SourceWire_Thick(Color c)
        {
            return new Pen(c, 4f)
            {
                StartCap = LineCap.Round,
                CustomEndCap = IteratorComponentAttribute.WireArrow()
            };
        }

        /// <summary>
        /// A 1 px pen with a round start and the WireArrow cap at the end, used for every link wire
        /// in Render.
        /// </summary>
        public static Pen SourceWire_Thin(Color c)
        {
            return new Pen(c, 1f)
            {
                StartCap = LineCap.Round,
                CustomEndCap = IteratorComponentAttribute.WireArrow()
            };
        }

        /// <summary>
        /// Builds an end cap whose stroke path is a circle of diameter 1.2 around the line end,
        /// with an arrow-anchor base. Custom cap units scale with the pen width, so the circle
        /// grows with thicker pens.
        /// </summary>
        public static CustomLineCap WireArrow()
        {
            GraphicsPath graphicsPath = new GraphicsPath();
            graphicsPath.AddEllipse(-0.6f, -0.6f, 1.2f, 1.2f);
            CustomLineCap customLineCap = new CustomLineCap(null, graphicsPath, LineCap.ArrowAnchor);
            customLineCap.SetStrokeCaps(LineCap.Flat, LineCap.Flat);
            graphicsPath.Dispose();
            return customLineCap;
        }

        /// <summary>
        /// A vertical S-curve from the anchor to the middle of the target's top edge. Each control
        /// handle is half the vertical distance, with a minimum distance of 5. Example: anchor y
        /// 100 and target top 160 put both control points at y 130.
        /// </summary>
        public static GraphicsPath FloatingTargetWirePath(PointF anchor, RectangleF target)
        {
            PointF pt = new PointF(target.X + 0.5f * target.Width, target.Top);

            float num = Math.Abs((float)(anchor.Y - pt.Y));
            
            if (num < 5f)
            {
                num = 5f;
            }


            GraphicsPath graphicsPath = new GraphicsPath();

            PointF c1 = new PointF(anchor.X, anchor.Y + num / 2f);
            PointF c2 = new PointF(pt.X, pt.Y - num / 2f);

            graphicsPath.AddBezier(anchor, c1, c2, pt);


            return graphicsPath;
        }

        /// <summary>
        /// Builds an orthogonal wire between two parameters. With propagate true it ends at the
        /// middle of the target's left edge. If that point is more than 15 px to the right of the
        /// start, the wire goes down and then right. Otherwise it rises 15 px above the target's
        /// top-level bounds, runs to 15 px left of the target, goes down and then enters. The false
        /// branch mirrors this on the right side. Returns null when the target has no attributes.
        /// </summary>
        public static GraphicsPath createWire(IGH_Param source, IGH_Param target, bool propagate)
        {
            GraphicsPath path = new GraphicsPath();

            PointF start_point = source.Attributes.Pivot;
            if (target.Attributes == null)
            {
                return null;
            }
            RectangleF end_rect = target.Attributes.GetTopLevel.Bounds;



            if (propagate == true)
            {

                PointF end_point_l = new PointF(target.Attributes.Bounds.Left, target.Attributes.Bounds.Top + 0.5f * target.Attributes.Bounds.Height);
                // Example: start (100, 50) and end (200, 300). Since 185 > 100, the path is (100,
                // 50) to (100, 300) to (200, 300).
                if (end_point_l.X - 15 > start_point.X)
                {
                    PointF point2 = new PointF(start_point.X, end_point_l.Y);
                    path.AddLine(start_point, point2);
                    path.AddLine(point2, end_point_l);
                }
                else
                {
                    PointF pivot1 = new PointF(start_point.X, end_rect.Y - 15f);
                    PointF pivot2 = new PointF(end_point_l.X - 15f, end_rect.Y - 15);
                    PointF pivot3 = new PointF(end_point_l.X - 15f, end_point_l.Y);
                    path.AddLine(start_point, pivot1);
                    path.AddLine(pivot1, pivot2);
                    path.AddLine(pivot2, pivot3);
                    path.AddLine(pivot3, end_point_l);
                }
            }
            else
            {
                PointF end_point_r = new PointF(target.Attributes.Bounds.Right, target.Attributes.Bounds.Top + 0.5f * target.Attributes.Bounds.Height);
                if (end_point_r.X + 15 < start_point.X)
                {
                    PointF point2 = new PointF(start_point.X, end_point_r.Y);
                    path.AddLine(start_point, point2);
                    path.AddLine(point2, end_point_r);
                }
                else
                {
                    PointF pivot1 = new PointF(start_point.X, end_rect.Y - 15f);
                    PointF pivot2 = new PointF(end_point_r.X + 15f, end_rect.Y - 15);
                    PointF pivot3 = new PointF(end_point_r.X + 15f, end_point_r.Y);
                    path.AddLine(start_point, pivot1);
                    path.AddLine(pivot1, pivot2);
                    path.AddLine(pivot2, pivot3);
                    path.AddLine(pivot3, end_point_r);
                }
            }
            return path;
        }

        /// <summary>
        /// A horizontal S-curve drawn from B to A. The control points are offset horizontally by
        /// half the x distance, or by 0.75 of the y distance if that is larger. Example: A (0, 0)
        /// and B (100, 200) give 150 for both offsets, so c1 is (150, 0) and c2 is (-50, 200).
        /// </summary>
        public static GraphicsPath ConnectionPath(PointF A, PointF B)
        {
            PointF c1, c2; // Tangent points
            float vec = 0.75f * Math.Abs(B.Y - A.Y);
            float xDistance = Math.Abs(0.5f * (B.X - A.X));
            if (xDistance < vec)
            {
                xDistance = vec;
            }

            c1 = new PointF(A.X + xDistance, A.Y);
            c2 = new PointF(B.X - xDistance, B.Y);

            GraphicsPath path = new GraphicsPath();
            path.AddBezier(B, c2, c1, A);
            return path;
        }

        /// <summary>
        /// A filled triangle within a width x height box around center. When vertical it has a flat
        /// top edge and points down; otherwise it has a flat left edge and points right.
        /// </summary>
        public static GraphicsPath createTriangle(PointF center, float width, float height, bool vertical)
        {
            float halfWidth = width / 2f;
            float halfHeight = height / 2f;
            GraphicsPath shape = new GraphicsPath();
            if (vertical)
            {
                shape.AddLine(center.X - halfWidth, center.Y - halfHeight, center.X + halfWidth, center.Y - halfHeight);
                shape.AddLine(center.X + halfWidth, center.Y - halfHeight, center.X, center.Y + halfHeight);
                shape.AddLine(center.X, center.Y + halfHeight, center.X - halfWidth, center.Y - halfHeight);
                shape.CloseFigure();
            }
            else
            {
                shape.AddLine(center.X - halfWidth, center.Y - halfHeight, center.X + halfWidth, center.Y);
                shape.AddLine(center.X + halfWidth, center.Y, center.X - halfWidth, center.Y + halfHeight);
                shape.AddLine(center.X - halfWidth, center.Y + halfHeight, center.X - halfWidth, center.Y - halfHeight);
                shape.CloseFigure();
            }
            return shape;
        }

        /// <summary>
        /// The triangle from createTriangle cut off at a fraction split of its length from the
        /// base, which gives a trapezoid. Example: vertical, split 0.5 and size 10x10 give a top
        /// edge from -5 to +5 at y - 5 and a bottom edge from -2.5 to +2.5 at y. A split of 1 gives
        /// the full triangle, and 0 collapses it to the base line.
        /// </summary>
        public static GraphicsPath createTriangle(PointF center, float split, float width, float height, bool vertical)
        {
            float i = 1 - split;
            float halfWidth = width / 2f;
            float halfHeight = height / 2f;
            GraphicsPath shape = new GraphicsPath();
            if (vertical)
            {
                float splitHeightDifference = height * split;
                shape.AddLine(center.X - halfWidth, center.Y - halfHeight,
                    center.X + halfWidth, center.Y - halfHeight);
                shape.AddLine(center.X + halfWidth, center.Y - halfHeight,
                    center.X + halfWidth * i, center.Y - halfHeight + splitHeightDifference);
                shape.AddLine(center.X + halfWidth * i, center.Y - halfHeight + splitHeightDifference,
                    center.X - halfWidth * i, center.Y - halfHeight + splitHeightDifference);
                shape.AddLine(center.X - halfWidth * i, center.Y - halfHeight + splitHeightDifference,
                    center.X - halfWidth, center.Y - halfHeight);
                shape.CloseFigure();
            }
            else
            {
                float splitWidthDifference = width * split;
                shape.AddLine(center.X - halfWidth, center.Y - halfHeight,
                    center.X - halfWidth + splitWidthDifference, center.Y - halfHeight * i);
                shape.AddLine(center.X - halfWidth + splitWidthDifference, center.Y - halfHeight * i,
                    center.X - halfWidth + splitWidthDifference, center.Y + halfHeight * i);
                shape.AddLine(center.X - halfWidth + splitWidthDifference, center.Y + halfHeight * i,
                    center.X - halfWidth, center.Y + halfHeight);
                shape.AddLine(center.X - halfWidth, center.Y + halfHeight,
                    center.X - halfWidth, center.Y - halfHeight);
                shape.CloseFigure();
            }
            return shape;
        }



        /// <summary>
        /// Rounded rectangle. Each AddArc uses CornerRadius as the size of the arc's ellipse, so
        /// the actual corner radius is half of CornerRadius. The corners run clockwise from the
        /// top-left, and CloseAllFigures joins them with straight edges.
        /// </summary>
        public static GraphicsPath createRoundRectangleF(RectangleF Bounds, float CornerRadius)
        {
            GraphicsPath path = new GraphicsPath();
            path.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180f, 90f);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270f, 90f);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0f, 90f);
            path.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90f, 90f);
            path.CloseAllFigures();
            return path;
        }

        /// <summary>
        /// Ends on the target's top edge at the anchor's x, clamped into the target's x range: the
        /// left edge if the target lies to the right, the right edge if it lies to the left. The
        /// curve is the same vertical S-curve as FloatingTargetWirePath.
        /// </summary>
        public static GraphicsPath LinkedControllerPath(PointF anchor, RectangleF target)
        {
            float anchorLeftX;
            if (target.X > anchor.X)
            {
                anchorLeftX = target.X;
            }
            else if (target.X + target.Width < anchor.X)
            {
                anchorLeftX = target.X + target.Width;
            }
            else
            {
                anchorLeftX = anchor.X;
            }

            PointF p2 = new PointF(anchorLeftX, target.Top);

            float num = Math.Abs((float)(anchor.Y - p2.Y));
            if (num < 5f)
            {
                num = 5f;
            }
            GraphicsPath graphicsPath = new GraphicsPath();

            PointF c1 = new PointF(anchor.X, anchor.Y + num / 2f);
            PointF c2 = new PointF(p2.X, p2.Y - num / 2f);

            graphicsPath.AddBezier(anchor, c1, c2, p2);
            return graphicsPath;
        }

        /// <summary>
        /// Side 0 ends at the middle of the target's left edge and side 1 at the middle of its
        /// right edge. The first control point drops below the anchor, and the second is pulled
        /// outward horizontally, so the wire enters the side flat. Example: anchor (50, 100) and
        /// left-edge point (200, 140) give num 40, c1 (50, 120) and c2 (180, 140).
        /// </summary>
        public static GraphicsPath LinkedTargetWirePath(PointF anchor, RectangleF target, int side)
        {
            GraphicsPath linked_graphicsPath = new GraphicsPath();

            if (side == 0)
            {
                PointF p2 = new PointF(target.Left, target.Top + 0.5f * target.Height);

                float num = Math.Abs((float)(anchor.Y - p2.Y));
                if (num < 5f)
                {
                    num = 5f;
                }
                

                PointF c1 = new PointF(anchor.X, anchor.Y + num / 2f);
                PointF c2 = new PointF(p2.X - num / 2f, p2.Y);

                linked_graphicsPath.AddBezier(anchor, c1, c2, p2);
            }
            else
            {
                PointF p2 = new PointF(target.Right, target.Top + 0.5f * target.Height);

                float num = Math.Abs((float)(anchor.Y - p2.Y));
                if (num < 5f)
                {
                    num = 5f;
                }



                PointF c1 = new PointF(anchor.X, anchor.Y + num / 2f);
                PointF c2 = new PointF(p2.X + num / 2f, p2.Y);

                linked_graphicsPath.AddBezier(anchor, c1, c2, p2);
            }

            return linked_graphicsPath;
        }



    }

}
