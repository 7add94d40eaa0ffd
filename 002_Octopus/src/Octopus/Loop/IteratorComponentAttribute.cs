/*
 * Lays out and draws a Grasshopper component whose body is extended downward by a strip of
 * vertically labelled propagate, controller and receiver slots, which can be grouped into
 * evaluation units. Layout sizes the strip from the longest nickname and the slot count, then
 * places each slot's attributes. PrepareForRender turns that layout into capsules and, when the
 * owner has an IteratorDocument, collects state for highlighting objects in the host document.
 * Render then paints the highlights, the link wires and the strip, one canvas channel at a time.
 * Mouse handlers start link drags from slot pivots, a double click opens an editor, and static
 * helpers build pens and wire paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Drawing;
using System.Drawing.Drawing2D;

using Rhino;

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.GUI.Widgets;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

using Octopus.Loop.graph;


namespace Octopus.Loop
{
    /// <summary>
    /// Attributes for an IteratorComponent. The owner is cast to IteratorComponent in nearly every
    /// method, so attaching this to any other component type throws an InvalidCastException on
    /// first layout.
    /// </summary>
    public class IteratorComponentAttribute : GH_ComponentAttributes
    {
        /// <summary>
        /// When grouping, this holds one capsule per evaluation unit that has at least one slot.
        /// Otherwise it holds up to two capsules: the propagate block and the receiver block. It is
        /// rebuilt in every PrepareForRender and drawn in the Objects channel.
        /// </summary>
        private List<GH_Capsule> unitBoxes;
        /// <summary>
        /// Vertical name tabs, one per displayed unit. Filled only when grouping with names shown.
        /// </summary>
        private List<GH_Capsule> nameBoxes;
        /// <summary>
        /// Canvas points stored as SizeF, with Width holding x and Height holding y. There is one
        /// entry per unit that has any slot, in unit order. LayoutEvaluationUnits refills the list
        /// and PrepareForRender indexes it by the current unit box count; the two stay aligned
        /// because both skip units with no slots.
        /// </summary>
        private List<SizeF> seperators;


        /// <summary>
        /// Capsule around the whole Bounds, strip included, carrying the input and output grips.
        /// Rebuilt in each PrepareForRender.
        /// </summary>
        private GH_Capsule outer_box;


        /// <summary>
        /// Width is the horizontal room the strip needs, never less than the standard body width.
        /// Height is the strip height, taken from the longest label because labels are drawn
        /// rotated.
        /// </summary>
        private SizeF extend_size;

        /// <summary>
        /// Extra pixels added below the strip when LayoutComponentBox grows Bounds.
        /// </summary>
        private const int HEIGHT_ADD = 6;

        /// <summary>
        /// Preference for grouping slots by evaluation unit. doGrouping holds the value actually
        /// used for the current layout.
        /// </summary>
        private bool groupEvalUnits;
        /// <summary>
        /// Effective grouping for the current layout and the rendering that follows. It is false
        /// whenever the owner has no evaluation units, even if groupEvalUnits is true.
        /// </summary>
        private bool doGrouping;
        /// <summary>
        /// When true, each unit gets a 20-px vertical name tab and the width sums reserve 20 px per
        /// unit. When false, thin separator lines are drawn between units instead.
        /// </summary>
        private bool showEvalUnitNames;


        //----------------------------
        private bool augment_original_document;
        /// <summary>
        /// Rebuilt in PrepareForRender when augmentation is on and the owner has a document. Read
        /// in the Groups channel to paint coloured outlines around host document objects.
        /// </summary>
        private AugmentationDisplayData augmentation_data;



        /// <summary>
        /// Initializes a new instance of the GH_ComponentAttributes class.
        /// </summary>
        /// <param name="owner"></param>
        public IteratorComponentAttribute(IteratorComponent owner) : base(owner)
        {
            // The lists start empty; Layout and PrepareForRender fill them before anything is
            // drawn.
            unitBoxes = new List<GH_Capsule>();
            nameBoxes = new List<GH_Capsule>();
            seperators = new List<SizeF>();

            // Grouping and unit names default to on. Layout still turns grouping off when there
            // are no units.
            this.groupEvalUnits = true;
            this.showEvalUnitNames = true;

            // Host-document highlighting is on by default. Nothing is highlighted until the owner
            // has an IteratorDocument.
            this.augment_original_document = true;
        }



        /// <summary>
        /// Runs the standard layout, widens the inner body to the strip width, re-lays out the
        /// normal inputs and outputs against it, then grows Bounds downward and places the strip
        /// slots. The order matters: getExtendedParameterSize must see the Bounds from the base
        /// layout, and slot placement must see the final, grown Bounds, because slots are
        /// positioned from its bottom edge.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            // Grouping is decided again on every layout, so units added or removed since the last
            // pass are picked up.
            this.doGrouping = this.groupEvalUnits;
            if(this.doGrouping && ((IteratorComponent)this.Owner).EvaluationUnits.EvalUnits.Count == 0)  // dont group if theyre are no evaluation units
            {
                this.doGrouping = false;
            }

            // The returned Width is never below Bounds.Width, so the inner box computed next can
            // only stay the same or widen.
            extend_size = this.getExtendedParameterSize(Bounds, doGrouping);

            // set the offset of the first parameter -- the size of the grasshopper 
            // icon + the size of our extension + stator ++++++++++++++++++++++
            int extended_width = (int)(this.extend_size.Width - this.Bounds.Width + m_innerBounds.Width);
            // Example: Bounds 100 wide, inner box 60 wide, and a strip needing 160. The inner
            // width becomes 160 - 100 + 60 = 120, which adds exactly the missing 60 px.
            RectangleF extend_bounds = new RectangleF(m_innerBounds.X, m_innerBounds.Y, extended_width, m_innerBounds.Height);
            // Writing back m_innerBounds makes the base layout and rendering use the widened body
            // rectangle.
            m_innerBounds = GH_Convert.ToRectangle(extend_bounds);

            // layout grasshopper stuff ++++++++++++++
            LayoutInputParams(Owner, this.m_innerBounds);
            // Inputs and outputs are laid out again against the widened inner box so their grips
            // move to the new outer edges. LayoutBounds then gives the new outer rectangle before
            // the strip is added below it.
            LayoutOutputParams(Owner, this.m_innerBounds);
            this.Bounds = LayoutBounds(Owner, this.m_innerBounds);
            //+++++++++++++++++++++++++++++++++++++++

            this.LayoutComponentBox(extend_size);
            // In grouped mode, slots are placed unit by unit. Otherwise propagates take the left
            // share of the strip and receivers the right share, both at the strip height.
            if (doGrouping)
            {
                this.LayoutEvaluationUnits(extend_size.Height);
            }
            else
            {
                LayoutPropagate(extend_size.Height);
                LayoutReceiver(extend_size.Height);
            }
        }

        /// <summary>
        /// Makes Bounds at least size.Width wide and adds size.Height plus HEIGHT_ADD to its
        /// height, keeping the top-left corner fixed, so the strip occupies the bottom of Bounds.
        /// Example: Bounds 120x60 with size 160x40 becomes 160x106.
        /// </summary>
        protected void LayoutComponentBox(System.Drawing.SizeF size)
        {
            float new_width = Bounds.Width;
            float new_height = Bounds.Height;

            if (size.Width > new_width)
            {
                new_width = size.Width;
            }

            // then we need to extend the bounds by the additional parameter size
            this.Bounds = new RectangleF(Bounds.X, Bounds.Y, new_width, Bounds.Height + size.Height + HEIGHT_ADD);
        }



        /// <summary>
        /// Grows Bounds to the union of its own rectangle and the bounds of every input and output
        /// parameter attribute.
        /// </summary>
        protected void LayoutExtents()
        {
            foreach (IGH_Param p in this.Owner.Params.Input)
            {
                this.Bounds = RectangleF.Union(Bounds, p.Attributes.Bounds );
            }

            foreach (IGH_Param p in this.Owner.Params.Output)
            {
                this.Bounds = RectangleF.Union(Bounds, p.Attributes.Bounds);
            }

            this.Bounds.Inflate(2, 2);
        }



        /// <summary>
        /// Returns Width as the horizontal room the strip needs and Height as the strip height.
        /// Labels are drawn rotated, so the longest nickname in pixels plus 5 becomes the height.
        /// When grouped, each unit with slots adds 20 px per slot, and with names shown its name
        /// width plus 10 can raise the height. When ungrouped, each propagate and receiver adds 20
        /// px.
        /// </summary>
        protected SizeF getExtendedParameterSize(RectangleF bounds, bool group)
        {
            IteratorComponent it = (IteratorComponent)this.Owner;
            List<ParameterWrapper> propagates = it.Propagate.Params;
            List<ParameterWrapper> receivers = it.Receive.Params;
            List<ParameterWrapper> controllers = it.Receive.Params; // are actually just receivers

            int longest_name = 0;
            int total_width = 0;

            // stores name width of parameters
            for (int i = 0; i < propagates.Count; i++)
            {
                // The extra 5 px leaves a small margin beyond the measured text in the standard
                // font.
                longest_name = Math.Max(longest_name, GH_FontServer.StringWidth(propagates[i].Parameter.NickName, GH_FontServer.Standard) + 5);
            }

            for (int i = 0; i < receivers.Count; i++)
            {
                longest_name = Math.Max(longest_name, GH_FontServer.StringWidth(receivers[i].Parameter.NickName, GH_FontServer.Standard) + 5);
            }

            // controllers are actually just receivers
            for (int i = 0; i < controllers.Count; i++)
            {
                longest_name = Math.Max(longest_name, GH_FontServer.StringWidth(controllers[i].Parameter.NickName, GH_FontServer.Standard) + 5);
            }

            if (group)
            {
                List<EvaluationUnit> units = it.EvaluationUnits.EvalUnits;
                for (int i = 0; i < units.Count; i++)
                {
                    EvaluationUnit unit = units[i];
                    // Units with no slots add no width, and their names never affect the height.
                    if (unit.Propagates.Length + unit.Receivers.Length + unit.Controllers.Length != 0)
                    {
                        total_width += (unit.Propagates.Length + unit.Receivers.Length + unit.Controllers.Length) * 20;
                        if (this.showEvalUnitNames)
                        {
                            longest_name = Math.Max(longest_name, GH_FontServer.StringWidth(units[i].Name, GH_FontServer.Standard) + 10);
                        }
                    }
                }
                // This adds 20 px for every unit, including those with no slots. Example: two
                // units with 3 and 1 slots and names shown give 4*20 + 2*20 = 120; with a body 150
                // wide, the result is then raised to 150.
                if (showEvalUnitNames) total_width += it.EvaluationUnits.EvalUnits.Count * 20;
            }
            else
            {
                // In ungrouped mode, controllers add no width.
                total_width = (propagates.Count + receivers.Count) * 20;
            }

            if (bounds.Width > total_width)
            {
                total_width = (int)bounds.Width;
            }

            // Height comes from names alone, so a single long nickname makes the strip tall even
            // when there are few slots.
            return new SizeF(total_width, longest_name);
        }

        /// <summary>
        /// Places grouped slots left to right across Bounds, giving each unit a share of the width
        /// in proportion to its slot count. Within a unit the order is propagates, controllers, an
        /// optional 20-px name tab, then receivers. Every slot gets Bounds spanning the strip
        /// height and a pivot 4 px above the strip bottom, centred horizontally.
        /// </summary>
        protected void LayoutEvaluationUnits(float height)
        {
            IteratorComponent it = (IteratorComponent)this.Owner;
            List<ParameterWrapper> propagates = it.Propagate.Params;
            List<ParameterWrapper> receivers = it.Receive.Params;
            List<IterController> controllers = it.Controllers;

            float x_offset = 4.0f; // distance to leave between elements

            float x = x_offset + Bounds.X + 2.0f;

            this.seperators.Clear();
            // total_count sums the slots over all units. Each unit with zero slots is skipped
            // before any division, so a total_count of zero never reaches the division below.
            List<EvaluationUnit> units = ((IteratorComponent)this.Owner).EvaluationUnits.EvalUnits;
            int total_count = 0;
            for (int i = 0; i < units.Count; i++)
            {
                total_count += units[i].Propagates.Length + units[i].Receivers.Length + units[i].Controllers.Length;
            }

            for (int i = 0; i < units.Count; i++)
            {
                #region evaluation_unit_params
                EvaluationUnit eu = units[i];
                string[] propagates_id = eu.Propagates;
                string[] receivers_id = eu.Receivers;
                string[] controllers_id = eu.Controllers;

                int count = propagates_id.Length + receivers_id.Length + controllers_id.Length;
                if (count == 0) continue; // not to be displayed

                // Example: Bounds 200 wide, two units with 3 and 1 slots, names shown. Available
                // width is 200 - 40 = 160. The unit widths are 160/4*3 + 20 = 140 and 160/4*1 + 20
                // = 60, which together fill the 200 px.
                float available_width = Bounds.Width;
                if (showEvalUnitNames)
                {
                    available_width -= 20 * units.Count; // names
                }

                // calculate the width for this component
                float width = (float)(available_width / (float)total_count) * count;
                // This gives each unit back a 20-px name tab, matching the 20 px per unit
                // subtracted above.
                if (showEvalUnitNames) width += 20;

                // calculate the actual width of a parameter ++++++++++++
                float used_width = width - (2.0f * x_offset) - 4;
                float parameter_width = 0;
                if (showEvalUnitNames)
                {
                    parameter_width = (used_width - 20) / (float)count;
                }
                else
                {
                    parameter_width = used_width / (float)count;
                }
                //++++++++++++++++++++++++++++++++++++++++++++++++++++

                float start_x = x;

                // begin with Propagate parameters +++++++++++++++++++
                for (int j = 0; j < propagates_id.Length; j++)
                {
                    // get the parameter +++++++
                    IGH_Param p = it.GetPropagate(propagates_id[j]).Parameter;
                    // A parameter without attributes gets linked attributes parented to this
                    // object, so it can be positioned and drawn as part of the strip.
                    if (p.Attributes == null)
                    {
                        p.Attributes = new GH_LinkedParamAttributes(p, this);
                    }

                    float px = x;
                    // Each slot runs from the strip top (the Bounds bottom minus the strip height)
                    // down to the Bounds bottom.
                    float py = Bounds.Y + Bounds.Height - height;
                    float pw = parameter_width;
                    float ph = height;
                    // x advances by exactly one slot width per slot, so neighbouring slots touch
                    // without gaps.
                    x += parameter_width;

                    // The pivot sits 4 px above the bottom edge. Render draws the link dot there,
                    // and RespondToMouseDown hit-tests around it.
                    p.Attributes.Pivot = new PointF(px + pw / 2.0f, py + ph - 4);
                    p.Attributes.Bounds = GH_Convert.ToRectangle(new RectangleF(px, py, pw, ph));
                    // +++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                }
                //+++++++++++++++++++++++++++++++++++++++++++++++++++++

                // Propagate > Controllers > Receivers ++++++++++++++
                for (int j = 0; j < controllers_id.Length; j++)
                {
                    // Controller ids are resolved through the owner. The controller's grip plays
                    // the role a pivot plays for parameters, for drawing, wiring and hit testing.
                    IterController controller = it.GetController(controllers_id[j]);

                    float px = x;
                    float py = Bounds.Y + Bounds.Height - height;
                    float pw = parameter_width;
                    float ph = height;
                    x += parameter_width;

                    controller.setGrip(new PointF(px + pw / 2.0f, py + ph - 4));
                    controller.Bounds = GH_Convert.ToRectangle(new RectangleF(px, py, pw, ph));
                }
                //+++++++++++++++++++++++++++++++++++++++++++++++++++++

                if (showEvalUnitNames) x += 20;
                // One separator is recorded per displayed unit, after its propagates, controllers
                // and name tab. PrepareForRender draws the name tab in the 20 px just before this
                // point, and Render draws a divider line here when names are hidden.
                seperators.Add(new SizeF(x, Bounds.Y + Bounds.Height - height));

                // Receivers begin here ++++++++++++++++++++++++++++
                for (int j = 0; j < receivers_id.Length; j++)
                {
                    // get the parameter +++++++
                    IGH_Param p = it.GetReceiver(receivers_id[j]).Parameter;
                    if (p.Attributes == null)
                    {
                        p.Attributes = new GH_LinkedParamAttributes(p, this);
                    }

                    float px = x;
                    float py = Bounds.Y + Bounds.Height - height;
                    float pw = parameter_width;
                    float ph = height;
                    x += parameter_width;

                    p.Attributes.Pivot = new PointF(px + pw / 2.0f, py + ph - 4);
                    p.Attributes.Bounds = GH_Convert.ToRectangle(new RectangleF(px, py, pw, ph));
                    // +++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
                }
                //+++++++++++++++++++++++++++++++++++++++++++++++++++++


                x = start_x + width;
                #endregion
            }
        }

        /// <summary>
        /// Ungrouped mode: propagates share the left part of the strip, in proportion to their
        /// fraction of all propagate and receiver slots. Example: Bounds 200 wide, 3 propagates and
        /// 1 receiver. The share is 200/4*3 = 150; minus 4 and 2*2 this leaves 142, so each slot is
        /// about 47.3 px wide.
        /// </summary>
        protected void LayoutPropagate(float height)
        {
            IteratorComponent it = (IteratorComponent)this.Owner;
            List<ParameterWrapper> propagates = it.Propagate.Params;
            List<ParameterWrapper> receivers = it.Receive.Params;

            // Returning early avoids dividing by a zero propagate count. Receivers are placed
            // separately by LayoutReceiver.
            if (propagates.Count == 0) return;

            float x_offset = 2.0f; // distance to leave between elements

            float parameter_width = ((float)(Bounds.Width / (float)(receivers.Count + propagates.Count)) * propagates.Count - 4 - x_offset * 2) / (float)propagates.Count;
            float x = x_offset + Bounds.X + 2.0f;

            #region putting_the_parameters

            // begin with Propagate parameters +++++++++++++++++++
            for (int j = 0; j < propagates.Count; j++)
            {
                // get the parameter +++++++
                IGH_Param p = propagates[j].Parameter;
                if (p.Attributes == null)
                {
                    p.Attributes = new GH_LinkedParamAttributes(p, this);
                }

                float px = x;
                float py = Bounds.Y + Bounds.Height - height;
                float pw = parameter_width;
                float ph = height;
                x += parameter_width;

                p.Attributes.Pivot = new PointF(px + pw / 2.0f, py + ph - 4);
                p.Attributes.Bounds = GH_Convert.ToRectangle(new RectangleF(px, py, pw, ph));
                // +++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
            }
            //+++++++++++++++++++++++++++++++++++++++++++++++++++++
            #endregion
        }

        /// <summary>
        /// Ungrouped mode: receivers fill the right share of the strip. Their box starts where the
        /// propagate share, minus its padding, ends, and matches the receiver capsule built in
        /// PrepareForRender.
        /// </summary>
        protected void LayoutReceiver(float height)
        {
            IteratorComponent it = (IteratorComponent)this.Owner;
            List<ParameterWrapper> propagates = it.Propagate.Params;
            List<ParameterWrapper> receivers = it.Receive.Params;

            // This also ensures that the count sum used as a divisor below is not zero.
            if (receivers.Count == 0) return;

            float width = (float)(Bounds.Width / (float)(receivers.Count + propagates.Count)) * propagates.Count - 4;
            float width2 = (float)(Bounds.Width / (float)(receivers.Count + propagates.Count)) * receivers.Count;
            // Example: Bounds at x 0, 200 wide, 3 propagates and 1 receiver. width is 146 and
            // width2 is 50, so the box starts at x 148 and is 46 px wide.
            Rectangle box = new Rectangle((int)Bounds.X + (int)width + 2, (int)Bounds.Y + (int)Bounds.Height - (int)this.extend_size.Height - 2, (int)width2 - 4, (int)this.extend_size.Height);

            float x_offset = 2.0f;

            // box.Width and receivers.Count are both int, so this is integer division. A 46-px box
            // with 3 receivers gives 15-px slots, and the remaining pixel is left unused.
            float parameter_width = box.Width / receivers.Count;
            float x = x_offset + box.X + 2.0f;

            #region putting_the_parameters
            for (int j = 0; j < receivers.Count; j++)
            {
                // get the parameter +++++++
                IGH_Param p = receivers[j].Parameter;
                if (p.Attributes == null)
                {
                    p.Attributes = new GH_LinkedParamAttributes(p, this);
                }

                float px = x;
                float py = Bounds.Y + Bounds.Height - height;
                float pw = parameter_width;
                float ph = height;
                x += parameter_width;

                p.Attributes.Pivot = new PointF(px + pw / 2.0f, py + ph - 4);
                p.Attributes.Bounds = GH_Convert.ToRectangle(new RectangleF(px, py, pw, ph));
                // +++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
            }
            #endregion
        }

        /// <summary>
        /// Rebuilds the capsules that Render draws from the current Bounds. When grouping, it also
        /// reads the separators from the latest LayoutEvaluationUnits, so it must run after a
        /// layout. It then rebuilds the host-document highlight data.
        /// </summary>
        protected override void PrepareForRender(GH_Canvas canvas)
        {
            IteratorComponent itc = (IteratorComponent)this.Owner;

            // add droplets ++++++++++++++++++++++++++
            this.outer_box = GH_Capsule.CreateCapsule(this.Bounds, GH_Palette.Normal, 5, 15);

            // Grips are added at the heights the base layout already computed for each parameter.
            foreach (IGH_Param p in this.Owner.Params.Input)
            {
                outer_box.AddInputGrip(p.Attributes.InputGrip.Y);
            }

            foreach (IGH_Param p in this.Owner.Params.Output)
            {
                outer_box.AddOutputGrip(p.Attributes.OutputGrip.Y);
            }
            //+++++++++++++++++++++++++++++++++++++++++

            // display evaluation units
            this.unitBoxes.Clear();
            this.nameBoxes.Clear();

            List<ParameterWrapper> propagates = ((IteratorComponent)this.Owner).Propagate.Params;
            List<ParameterWrapper> receivers = ((IteratorComponent)this.Owner).Receive.Params;

            if (doGrouping)
            {
                List<EvaluationUnit> units = ((IteratorComponent)this.Owner).EvaluationUnits.EvalUnits;

                // x walks left to right using the same unit widths as LayoutEvaluationUnits,
                // starting at the left edge of Bounds.
                float x = (int)this.Bounds.X;
                int total_count = 0;
                for (int i = 0; i < units.Count; i++)
                {
                    total_count += units[i].Propagates.Length + units[i].Receivers.Length + units[i].Controllers.Length;
                }

                for (int i = 0; i < units.Count; i++)
                {
                    #region evaluation_unit_params
                    EvaluationUnit eu = units[i];
                    string[] propagates_id = eu.Propagates;
                    string[] receivers_id = eu.Receivers;
                    string[] controllers_id = eu.Controllers;

                    int count = propagates_id.Length + receivers_id.Length + controllers_id.Length;
                    // Skipping units with no slots here, as LayoutEvaluationUnits does, keeps
                    // unitBoxes and seperators in the same order.
                    if (count == 0) continue; // not to be displayed

                    // The unit's state picks the capsule colour: Warning palette for NotReady or
                    // Warning, Error palette for Error, and white for any other state.
                    GH_Palette gh_pal = GH_Palette.White;
                    if (eu.State == EvaluationUnit.UnitState.NotReady || eu.State == EvaluationUnit.UnitState.Warning)
                    {
                        gh_pal = GH_Palette.Warning;
                    }
                    else  if (eu.State == EvaluationUnit.UnitState.Error)
                    {
                        gh_pal = GH_Palette.Error;
                    }

                    float available_width = Bounds.Width;
                    if (showEvalUnitNames)
                    {
                        available_width -= 20 * units.Count; // names
                    }

                    // calculate the width for this component
                    float width = 0;
                    // Guards the division. total_count is zero only when every unit is empty, and
                    // then every unit has already been skipped.
                    if (total_count > 0)
                    {
                        width = (float)(available_width / (float)total_count) * count;
                    }

                    if (showEvalUnitNames) width += 20;

                    // The capsule spans the strip height, is inset 2 px from the unit's share on
                    // each side, and ends 2 px above the Bounds bottom.
                    GH_Capsule capsule = GH_Capsule.CreateCapsule(new Rectangle((int)x + 2, (int)Bounds.Y + (int)Bounds.Height - (int)this.extend_size.Height - 2, (int)width - 4, (int)this.extend_size.Height), gh_pal, 4, 2);
                    this.unitBoxes.Add(capsule);

                    if (showEvalUnitNames) // capsule containting the names
                    {
                        // The matching separator sits at index unitBoxes.Count - 1, because
                        // exactly one capsule and one separator exist per displayed unit. The tab
                        // covers the 20 px to the left of that separator.
                        SizeF type_size = seperators[this.unitBoxes.Count - 1];
                        GH_Capsule capsule2 = GH_Capsule.CreateCapsule(new Rectangle((int)type_size.Width - 20, (int)Bounds.Y + (int)Bounds.Height - (int)this.extend_size.Height - 2, 20, (int)this.extend_size.Height), GH_Palette.Black, 4, 2);
                        capsule2.Text = units[i].Name;
                        // The unit name reads upward inside a black vertical tab.
                        capsule2.TextOrientation = GH_Orientation.vertical_up;
                        capsule2.Font = new Font("Arial", 8.0f);


                        this.nameBoxes.Add(capsule2);
                    }
                    // += width, will be adjusted at the moment;
                    x += width;
                    #endregion
                }
            }
            else
            {
                // command_width stays zero when there are no propagates, so the receiver capsule
                // then starts at the left edge.
                float command_width=0;
                if (propagates.Count > 0)
                {
                    // This uses the same proportional split as LayoutPropagate. With Bounds 200, 3
                    // propagates and 1 receiver, the shares are 150 and 50 px, and each capsule is
                    // 4 px narrower than its share.
                    command_width = (float)(Bounds.Width / (float)(receivers.Count + propagates.Count)) * propagates.Count;
                    Rectangle propagate_size = new Rectangle((int)Bounds.X + 2, (int)Bounds.Y + (int)Bounds.Height - (int)this.extend_size.Height - 2, (int)command_width - 4, (int)this.extend_size.Height);

                    unitBoxes.Add(GH_Capsule.CreateCapsule(propagate_size, GH_Palette.White, 4, 2));
                }

                if (receivers.Count > 0)
                {
                    float contact_width = (float)(Bounds.Width / (float)(receivers.Count + propagates.Count)) * receivers.Count;
                    Rectangle receiver_size = new Rectangle((int)Bounds.X + (int)command_width + 2, (int)Bounds.Y + (int)Bounds.Height - (int)this.extend_size.Height - 2, (int)contact_width - 4, (int)this.extend_size.Height);

                    unitBoxes.Add(GH_Capsule.CreateCapsule(receiver_size, GH_Palette.White, 4, 2));
                }
            }

            // check for data augmentation
            if (this.augment_original_document)
            {
                // augmentation_data is replaced on every pass where the owner has a document. When
                // the document is null, the previous data is kept and still drawn.
                IteratorDocument IteratorDoc = itc.Document;
                if(IteratorDoc != null)
                {
                    this.augmentation_data = new AugmentationDisplayData();

                    // The host document containing this component. Nodes of the IteratorDocument
                    // are matched to its objects by instance id.
                    GH_Document orgigin_doc = this.Owner.OnPingDocument();

                    // first we create visuals for all the nodes we associated with an Incon ++++++++++
                    IterNode[] nodes = IteratorDoc.Nodes;
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        Guid origin_id = nodes[i].GHObject.InstanceGuid;
                        // true limits the search to top-level objects. Nodes whose object can't be
                        // found or has no attributes get no highlight.
                        IGH_DocumentObject origin_obj = orgigin_doc.FindObject(origin_id, true);

                        if(origin_obj != null && origin_obj.Attributes != null)
                        {
                            GHObjectStateData data = new GHObjectStateData();
                            data.doc_obj = origin_obj;
                            // State codes read by Render: 1 for success, 2 for data provider, 3
                            // for no dependents. Other evaluation states leave state unassigned
                            // here.
                            if (nodes[i].EvalState == EvaluationContext.NodeEvalState.Success) // successful evaluation
                            {
                                data.state = 1;
                            }
                            else if (nodes[i].EvalState == EvaluationContext.NodeEvalState.DataProvider) // this node is just a data provider
                            {
                                data.state = 2;
                            }
                            else if (nodes[i].EvalState == EvaluationContext.NodeEvalState.NoDependents) // no dependents, result wont be used at all
                            {
                                data.state = 3;
                            }

                            this.augmentation_data.bounds.Add(data);
                        }
                    }

                    EvaluationContext context = IteratorDoc.GlobalEvaluationContext;
                    if (context != null)
                    {
                        // Parameters that the evaluation context reports as empty are searched
                        // with top-level-only off, so parameters nested inside components can be
                        // found.
                        List<NodeParameter> emp_list = context.EmptyParameters;
                        for (int i = 0; i < emp_list.Count; i++)
                        {
                            NodeParameter empty_param = emp_list[i];
                            Guid container_id = empty_param.Owner.GHObject.InstanceGuid;

                            // find the object in the orignial document
                            IGH_DocumentObject doc_obj = orgigin_doc.FindObject(empty_param.GHParam.InstanceGuid, false);

                            if (doc_obj != null && doc_obj.Attributes != null)
                            {
                                // The object is stored as IGH_Param; the cast yields null for a
                                // found object that is not a parameter.
                                this.augmentation_data.empty_paramters.Add(doc_obj as IGH_Param);
                            }
                        }
                    }
                } // *** if(IteratorDoc != null)
            }
        }

        /// <summary>
        /// Called once per canvas channel. Groups paints coloured outlines behind host objects.
        /// Wires draws the component's input wires and its link curves. Objects draws the dots,
        /// body, strip capsules and rotated labels. Before the switch, it ensures the canvas holds
        /// a GH_IteratorWidget.
        /// </summary>
        protected override void Render(GH_Canvas iCanvas, Graphics graph, GH_CanvasChannel iChannel)
        {
            // render widgets/menus/buttons etc +++++++++++++++++++++++++++++++++++++++++++++++++++++++++
            FieldInfo field_widgets = iCanvas.GetType().GetField("m_widgets", BindingFlags.Instance | BindingFlags.NonPublic); // gets the list of widgets in the canvas - NAME MIGHT CHANGE
            if (field_widgets != null)
            {
                List<IGH_Widget> widgets = (List<IGH_Widget>)field_widgets.GetValue(iCanvas);
                if (widgets != null)
                {
                    bool test = false;
                    // The type check keeps it to one GH_IteratorWidget per canvas, even though
                    // this runs on every render of every channel.
                    for (int i = 0; i < widgets.Count; i++)
                    {
                        if (widgets[i] is GH_IteratorWidget)
                        {
                            test = true;
                            break;
                        }
                    }

                    if (!test) // create widgets
                    {
                        GH_IteratorWidget widget = new GH_IteratorWidget();
                        widget.Visible = true;
                        widget.Owner = iCanvas;

                        widgets.Add(widget);
                    }
                }
            }
            //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++

            switch (iChannel)
            {
                case GH_CanvasChannel.Groups:
                    // draw additional stuff
                    if (augment_original_document && this.augmentation_data != null)
                    {
                        // Each entry gets a rectangle 6 px larger than its host object on every
                        // side. It is filled with a translucent colour and outlined in a darker
                        // shade of the same hue.
                        List<GHObjectStateData> interference = this.augmentation_data.bounds;
                        for (int i = 0; i < interference.Count; i++)
                        {
                            IGH_Attributes doc_attribute = interference[i].doc_obj.Attributes;

                            // create the outlining
                            Rectangle aura_box = new Rectangle((int)doc_attribute.Bounds.X - 6, (int)doc_attribute.Bounds.Y - 6,
                                (int)doc_attribute.Bounds.Width + 12, (int)doc_attribute.Bounds.Height + 12);

                            Color aura_color_1 = Color.White;
                            Color aura_color_2 = Color.White;

                            // State 3 is orange, 1 is green, 0 is red and 2 is blue. Any other
                            // value stays white.
                            if (interference[i].state == 3)
                            {
                                aura_color_1 = Color.FromArgb(200, 255, 150, 0); // orange
                                aura_color_2 = Color.FromArgb(200, 130, 60, 0);
                            }
                            else if (interference[i].state == 1)
                            {
                                aura_color_1 = Color.FromArgb(200, 150, 255, 0); // light green
                                aura_color_2 = Color.FromArgb(200, 60, 130, 0);
                            }
                            else if (interference[i].state == 0)
                            {
                                aura_color_1 = Color.FromArgb(200, 255, 60, 60); // red
                                aura_color_2 = Color.FromArgb(200, 130, 30, 30);
                            }
                            else if (interference[i].state == 2)
                            {
                                aura_color_1 = Color.FromArgb(200, 0, 150, 255); // blue
                                aura_color_2 = Color.FromArgb(200, 0, 60, 130);
                            }

                            graph.FillRectangle(new SolidBrush(aura_color_1), aura_box);
                            graph.DrawRectangle(new Pen(aura_color_2, 1.0f), aura_box);
                        }
                    }

                    break;

                // Input wires are drawn here explicitly, through each input parameter's own
                // attributes.
                case GH_CanvasChannel.Wires:
                    IteratorComponent it = (IteratorComponent)this.Owner;
                    foreach (IGH_Param p in it.Params.Input)
                    {
                        // render input parameters
                        p.Attributes.RenderToCanvas(iCanvas, GH_CanvasChannel.Wires);
                    }

                    // Propagate links draw one dark-red curve per target, from the slot pivot to
                    // the middle of the target's left edge.
                    List<ParameterWrapper> propagates = it.Propagate.Params;
                    foreach (ParameterWrapper pw in propagates)
                    {
                        foreach (IGH_Param target in pw.Targets)
                        {
                            iCanvas.Graphics.DrawPath(SourceWire_Thin(Color.FromArgb(150, 0, 50)), LinkedTargetWirePath(pw.Parameter.Attributes.Pivot, target.Attributes.Bounds, 0));
                        }
                    }

                    // Controller links run in pink from the controller grip to the top edge of
                    // each target object.
                    List<IterController> controllers = it.Controllers;
                    foreach (IterController ic in controllers)
                    {
                        foreach (IGH_DocumentObject target in ic.Targets)
                        {
                            iCanvas.Graphics.DrawPath(SourceWire_Thin(Color.FromArgb(225, 80, 175)), LinkedControllerPath(ic.getGrip(), target.Attributes.Bounds));
                        }
                    }

                    List<ParameterWrapper> receivers = it.Receive.Params;
                    foreach (ParameterWrapper pw in receivers)
                    {
                        // Each receiver draws a black curve only to its first target, landing on
                        // the target's right edge.
                        if (pw.Targets.Count > 0)
                        {
                            iCanvas.Graphics.DrawPath(SourceWire_Thin(Color.FromArgb(0, 0, 0)), LinkedTargetWirePath(pw.Parameter.Attributes.Pivot, pw.Targets[0].Attributes.Bounds, 1));
                        }
                    }

                    break;

                case GH_CanvasChannel.Objects:
                    // standard rendering procedures +++++++++++++++++++++++++++++
                    RectangleF visible_region = this.Bounds; // render everything if visible
                    // Leaves the Objects pass early when Bounds, grown by 10 px, is off screen;
                    // nothing below is drawn in that case.
                    if (!iCanvas.Viewport.IsVisible(ref visible_region, 10.0f)) // dont render if we cant see this in the viewport anyway
                        return;

                    Graphics canvas_graphic = iCanvas.Graphics;
                    canvas_graphic.SmoothingMode = SmoothingMode.HighQuality;

                    // ZoomFadeLow is an alpha value from 0 to 255 that fades as the canvas zooms
                    // out. The dots and labels use it directly, and the light separator line uses
                    // 100 times its 0-to-1 fraction.
                    int zoom_low = GH_Canvas.ZoomFadeLow;
                    double zoom_double = zoom_low / 255.0;

                    IteratorComponent itc = (IteratorComponent)this.Owner;

                    // render the drip things ++++++++++++++++++++++
                    if (doGrouping)
                    {
                        List<EvaluationUnit> units = itc.EvaluationUnits.EvalUnits;

                        for (int i = 0; i < units.Count; i++)
                        {
                            for (int p = 0; p < units[i].Propagates.Length; p++)
                            {
                                PointF pivot = itc.GetPropagate(units[i].Propagates[p]).Parameter.Attributes.Pivot;
                                // The 8-px dot is centred horizontally on the pivot and hangs down
                                // from it. With the pivot 4 px above the Bounds bottom, the dot
                                // straddles that edge.
                                canvas_graphic.FillEllipse(new SolidBrush(Color.FromArgb(zoom_low, 255, 255, 255)), pivot.X - 4, pivot.Y, 8, 8);
                                canvas_graphic.DrawEllipse(new Pen(Color.FromArgb(zoom_low, 0, 0, 0), 2), pivot.X - 4, pivot.Y, 8, 8);
                            }

                            for (int p = 0; p < units[i].Controllers.Length; p++)
                            {
                                PointF pivot = itc.GetController(units[i].Controllers[p]).getGrip();
                                canvas_graphic.FillEllipse(new SolidBrush(Color.FromArgb(zoom_low, 255, 255, 255)), pivot.X - 4, pivot.Y, 8, 8);
                                canvas_graphic.DrawEllipse(new Pen(Color.FromArgb(zoom_low, 0, 0, 0), 2), pivot.X - 4, pivot.Y, 8, 8);
                            }

                            for (int p = 0; p < units[i].Receivers.Length; p++)
                            {
                                PointF pivot = itc.GetReceiver(units[i].Receivers[p]).Parameter.Attributes.Pivot;
                                canvas_graphic.FillEllipse(new SolidBrush(Color.FromArgb(zoom_low, 255, 255, 255)), pivot.X - 4, pivot.Y, 8, 8);
                                canvas_graphic.DrawEllipse(new Pen(Color.FromArgb(zoom_low, 0, 0, 0), 2), pivot.X - 4, pivot.Y, 8, 8);
                            }
                        }
                    }
                    else
                    {
                        // Ungrouped mode draws dots for propagates and receivers only.
                        foreach (ParameterWrapper pw in ((IteratorComponent)this.Owner).Propagate.Params)
                        {
                            IGH_Param p = pw.Parameter;

                            PointF pivot = p.Attributes.Pivot;
                            canvas_graphic.FillEllipse(new SolidBrush(Color.FromArgb(zoom_low, 255, 255, 255)), pivot.X - 4, pivot.Y, 8, 8);
                            canvas_graphic.DrawEllipse(new Pen(Color.FromArgb(zoom_low, 0, 0, 0), 2), pivot.X - 4, pivot.Y, 8, 8);
                        }

                        foreach (ParameterWrapper pw in ((IteratorComponent)this.Owner).Receive.Params)
                        {
                            IGH_Param p = pw.Parameter;

                            PointF pivot = p.Attributes.Pivot;
                            canvas_graphic.FillEllipse(new SolidBrush(Color.FromArgb(zoom_low, 255, 255, 255)), pivot.X - 4, pivot.Y, 8, 8);
                            canvas_graphic.DrawEllipse(new Pen(Color.FromArgb(zoom_low, 0, 0, 0), 2), pivot.X - 4, pivot.Y, 8, 8);
                        }
                    }
                    //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++


                    // render the default stuff ++++++++++
                    base.Render(iCanvas, graph, iChannel);
                    //++++++++++++++++++++++++++++++++++

                    // displaying evaluation units
                    for (int i = 0; i < this.unitBoxes.Count; i++)
                    {
                        // Unit capsules are drawn over the standard body, and the name tabs over
                        // those.
                        unitBoxes[i].Render(canvas_graphic, Selected, Owner.Locked, Owner.Hidden);
                    }

                    for (int i = 0; i < this.nameBoxes.Count; i++)
                    {
                        nameBoxes[i].Render(canvas_graphic, Selected, Owner.Locked, Owner.Hidden);
                    }

                    if (!this.showEvalUnitNames)
                    {
                    // showing sizes
                    for (int i = 0; i < seperators.Count; i++)
                    {
                        SizeF at = seperators[i];

                        canvas_graphic.DrawLine(new Pen(Color.FromArgb(zoom_low, 80, 80, 80), 1), at.Width, at.Height, at.Width, at.Height + extend_size.Height - 4);
                        canvas_graphic.DrawLine(new Pen(Color.FromArgb((int)(100 * zoom_double), 255, 255, 255), 1), at.Width - 1, at.Height, at.Width - 1, at.Height + extend_size.Height - 4);
                    }
                    }


                    // draw background and rotated names ++++++++++++
                    StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                    // No wrapping; the text is aligned to the far end along its direction and
                    // centred across it.
                    format.Alignment = StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Center;

                    SolidBrush brush_text = new SolidBrush(Color.FromArgb(zoom_low, 0, 0, 0));

                    // Propagate text
                    List<ParameterWrapper> parameters = ((IteratorComponent)this.Owner).Propagate.Params;
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        IGH_Param par = parameters[i].Parameter;
                        RectangleF bounds_other = par.Attributes.Bounds;
                        try
                        {
                            float width2 = bounds_other.Width / 2.0f;
                            float height2 = bounds_other.Height / 2.0f;
                            // The label is laid out in a box centred on the origin with the slot's
                            // width and height swapped. After rotation by -90 degrees and
                            // translation to the slot centre, the name runs bottom-to-top and ends
                            // toward the top of the slot.
                            RectangleF text_box = new RectangleF(-height2, -width2, bounds_other.Height, bounds_other.Width);
                            GraphicsPath path = new GraphicsPath();
                            path.AddString(par.NickName, new FontFamily("Arial"), 0, 12, text_box, format);

                            Matrix m4 = new Matrix();
                            m4.Translate(bounds_other.X + width2, bounds_other.Y + height2);
                            // Matrix operations prepend by default, so the rotation is applied to
                            // the path before the translation.
                            m4.Rotate(-90.0f);
                            path.Transform(m4);

                            canvas_graphic.FillPath(brush_text, path);
                        }
                        catch (Exception e)
                        {
                            // A failing label is logged to the Rhino command line with its stack
                            // trace, and the remaining labels are still drawn.
                            RhinoApp.WriteLine("FAIL\n " + e.StackTrace);
                        }
                    }

                    // Controller text
                    List<IterController> controller_list = ((IteratorComponent)this.Owner).Controllers;
                    // Controllers are labelled the same way, using the Bounds set for them in
                    // LayoutEvaluationUnits.
                    for (int i = 0; i < controller_list.Count; i++)
                    {
                        IterController controller = controller_list[i];
                        RectangleF bounds_other = controller.Bounds;
                        try
                        {
                            float width2 = bounds_other.Width / 2.0f;
                            float height2 = bounds_other.Height / 2.0f;
                            RectangleF text_box = new RectangleF(-height2, -width2, bounds_other.Height, bounds_other.Width);
                            GraphicsPath path = new GraphicsPath();
                            path.AddString(controller.NickName, new FontFamily("Arial"), 0, 12, text_box, format);

                            Matrix m4 = new Matrix();
                            m4.Translate(bounds_other.X + width2, bounds_other.Y + height2);
                            m4.Rotate(-90.0f);
                            path.Transform(m4);

                            canvas_graphic.FillPath(brush_text, path);
                        }
                        catch (Exception e)
                        {
                            RhinoApp.WriteLine("FAIL\n " + e.StackTrace);
                        }
                    }

                    // Receiver text
                    foreach (ParameterWrapper pw in ((IteratorComponent)this.Owner).Receive.Params)
                    {
                        IGH_Param par = pw.Parameter;

                        RectangleF bounds_other = par.Attributes.Bounds;
                        try
                        {
                            float width2 = bounds_other.Width / 2.0f;
                            float height2 = bounds_other.Height / 2.0f;
                            RectangleF text_box = new RectangleF(-height2, -width2, bounds_other.Height, bounds_other.Width);
                            GraphicsPath path = new GraphicsPath();
                            path.AddString(par.NickName, new FontFamily("Arial"), 0, 12, text_box, format);

                            Matrix m4 = new Matrix();
                            m4.Translate(bounds_other.X + width2, bounds_other.Y + height2);
                            m4.Rotate(-90.0f);
                            path.Transform(m4);

                            canvas_graphic.FillPath(brush_text, path);
                        }
                        catch (Exception e)
                        {
                            RhinoApp.WriteLine("FAIL\n " + e.StackTrace);
                        }
                    }
                    //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++


                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Builds the owner's document, opens an IteratorDocumentEditor on it, then runs the
        /// component. It returns Ignore, so the event is not reported as handled.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            IteratorComponent itc = (IteratorComponent)this.Owner;
            itc.BuildDocument(false);

            IteratorDocumentEditor editor = new IteratorDocumentEditor();
            editor.setActiveDocument(itc.Document);
            editor.Show();

            // run the component
            itc.executeInternal();

            return GH_ObjectResponse.Ignore;
        }

        /// <summary>
        /// On a left press, the first slot whose pivot lies within 10 canvas units of the cursor
        /// starts a drag interaction for that slot. Propagates are tested first, then receivers,
        /// then controller grips. Any other press falls through to the base handling.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                List<ParameterWrapper> commands = ((IteratorComponent)this.Owner).Propagate.Params;

                for (int i = 0; i < commands.Count; i++)
                {
                    PointF pivot = commands[i].Parameter.Attributes.Pivot;
                    // Example: pivot at (100, 50) and a click at (106, 58) give a distance of
                    // exactly 10, which still counts as a hit.
                    if (this.distanceTo(pivot, e.CanvasLocation) <= 10)
                    {
                        Iter_Interaction iter_interact = new Iter_Interaction(sender, e, (IteratorComponent)this.Owner, commands[i]);
                        // Setting ActiveInteraction hands the following mouse events to the
                        // interaction object.
                        sender.ActiveInteraction = iter_interact;

                        return GH_ObjectResponse.Handled;
                    }
                }

                List<ParameterWrapper> receivers = ((IteratorComponent)this.Owner).Receive.Params;
                for (int i = 0; i < receivers.Count; i++)
                {
                    PointF pivot = receivers[i].Parameter.Attributes.Pivot;

                    if (this.distanceTo(pivot, e.CanvasLocation) <= 10)
                    {
                        Iter_Receive_Interaction iter_interact = new Iter_Receive_Interaction(sender, e, (IteratorComponent)this.Owner, receivers[i]);
                        sender.ActiveInteraction = iter_interact;

                        return GH_ObjectResponse.Handled;
                    }
                }

                List<IterController> contacts = ((IteratorComponent)this.Owner).Controllers;
                for (int i = 0; i < contacts.Count; i++)
                {
                    PointF pivot = contacts[i].getGrip();
                    if (this.distanceTo(pivot, e.CanvasLocation) <= 10)
                    {
                        Iter_Controller_Interaction iter_interact = new Iter_Controller_Interaction(sender, e, (IteratorComponent)this.Owner, contacts[i]);
                        sender.ActiveInteraction = iter_interact;

                        return GH_ObjectResponse.Handled;
                    }
                }

            
            }

            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Euclidean distance between two points, in canvas units.
        /// </summary>
        private double distanceTo(PointF p1, PointF p2)
        {
            double dy = p1.Y - p2.Y;
            double dx = p1.X - p2.X;

            return Math.Sqrt(dx * dx + dy * dy);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {

            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// Fills the tooltip for whatever lies under the point. A propagate or receiver slot is
        /// checked first, then a unit capsule when grouping, and otherwise the component itself.
        /// Each match returns at once.
        /// </summary>
        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            // the actual iterator component
            IteratorComponent itc = (IteratorComponent)this.Owner;

            // get the info
            List<ParameterWrapper> propagates = itc.Propagate.Params;
            for (int i = 0; i < propagates.Count; i++)
            {
                IGH_Param param = propagates[i].Parameter;

                RectangleF bounds = param.Attributes.Bounds;
                if (bounds.Contains(canvasPoint))
                {
                    e.Icon = param.Icon_24x24;
                    // Propagate titles show the name and type; receiver titles below also include
                    // the nickname.
                    e.Title = param.Name + " (" + param.TypeName + ")";
                    e.Text = param.Description;
                    // The description shows the parameter's current volatile data as text.
                    e.Description = param.VolatileData.ToString();
                    return;
                }
            }

            List<ParameterWrapper> receivers = itc.Receive.Params;
            for (int i = 0; i < receivers.Count; i++)
            {
                IGH_Param param = receivers[i].Parameter;

                RectangleF bounds = param.Attributes.Bounds;
                if (bounds.Contains(canvasPoint))
                {
                    e.Icon = param.Icon_24x24;
                    e.Title = param.Name +  " ("+param.NickName+") " + param.TypeName;
                    e.Text = param.Description;
                    e.Description = param.VolatileData.ToString();
                    return;
                }
            }
            // ++++++++++++++++++


            if (doGrouping)
            {
                for (int i = 0; i < this.unitBoxes.Count; i++)
                {
                    // Unit boxes are tested with truncated integer coordinates, matching the
                    // integer rectangles built for them.
                    if (this.unitBoxes[i].Box.Contains(new Point((int)canvasPoint.X, (int)canvasPoint.Y)))
                    {
                        e.Title = itc.EvaluationUnits.EvalUnits[i].Name;
                        e.Text = itc.EvaluationUnits.EvalUnits[i].Description;

                        RuntimeMessageContainer messages = itc.EvaluationUnits.EvalUnits[i].Messages;
                        if (messages.Messages.Count > 0)
                        {
                            // Each runtime message of the unit is appended as its own line of the
                            // description.
                            for (int m = 0; m < messages.Messages.Count; m++)
                            {
                                e.Description += messages.Messages[m].Message + "\n";
                            }
                        }

                        return;
                    }
                }
            }

            // Fallback: the component's own icon, path name, description and instance description.
            e.Icon = this.Owner.Icon_24x24;
            e.Title = this.PathName;
            e.Text = this.Owner.Description;
            e.Description = this.Owner.InstanceDescription;
        }

        /// <summary>
        /// The whole Bounds is clickable, including the strip, not only the standard body.
        /// </summary>
        public override bool IsPickRegion(PointF pt)
        {
            return this.Bounds.Contains(pt);
        }

        #region own_methods
        /// <summary>
        /// Reported as true whatever the parameter count; the output grip below is likewise always
        /// true.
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


        /// <summary>
        /// Pens for link wires, with a round start and the custom dot-and-arrow end cap. The thick
        /// pen is 4 px and the thin one 1 px; the cap scales with pen width.
        /// </summary>
        public static Pen SourceWire_Thick(Color c)
        {
            return new Pen(c, 4.0f)
            {
                StartCap = LineCap.Round,
                CustomEndCap = WireArrow()
            };
        }

        public static Pen SourceWire_Thin(Color c)
        {
            return new Pen(c, 1.0f)
            {
                StartCap = LineCap.Round,
                CustomEndCap = WireArrow()
            };
        }

        /// <summary>
        /// The cap's stroke path is a circle of diameter 1.2 pen widths around the line end, with
        /// an arrow anchor as its base cap. The temporary path is disposed once the cap is built.
        /// </summary>
        public static CustomLineCap WireArrow()
        {
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(-0.6f, -0.6f, 1.2f, 1.2f);
            CustomLineCap cap = new CustomLineCap(null, path, LineCap.ArrowAnchor);
            cap.SetStrokeCaps(LineCap.Flat, LineCap.Flat);
            path.Dispose();
            return cap;
        }

        /// <summary>
        /// Cubic curve from the anchor to the top centre of the target. It leaves the anchor
        /// heading down and arrives from above. Example: anchor at (0, 100) and target top at y 300
        /// give h = 200, so both control points sit at y 200.
        /// </summary>
        public static GraphicsPath FloatingTargetWirePath(PointF anchor, RectangleF target)
        {
            PointF target_pin = new PointF(target.X + 0.5f * target.Width, target.Top);

            float h = Math.Abs(anchor.Y - target_pin.Y);
            // A minimum h of 5 keeps the control points apart when both ends are at nearly the
            // same height.
            if (h < 5.0f) h = 5.0f;

            GraphicsPath path = new GraphicsPath();
            PointF c1 = new PointF(anchor.X, anchor.Y + h / 2);
            PointF c2 = new PointF(target_pin.X, target_pin.Y - h / 2);
            path.AddBezier(anchor, c1, c2, target_pin);

            return path;
        }

        /// <summary>
        /// Builds a right-angled wire from the source pivot. Propagate mode lands on the middle of
        /// the target's left edge; receive mode on its right edge. With more than 15 px of
        /// clearance, the wire runs vertically to the pin's height and then across. Otherwise it
        /// detours 15 px above the target's top-level object, passes 15 px beside the pin, and
        /// enters horizontally. Returns null when the target has no attributes.
        /// </summary>
        public static GraphicsPath createWire(IGH_Param source, IGH_Param target, bool propagate)
        {
            GraphicsPath path = new GraphicsPath();
            // the anchor node is the same in both cases
            PointF anchor = source.Attributes.Pivot;
            if (target.Attributes == null) return null;
            RectangleF top_level = target.Attributes.GetTopLevel.Bounds;

            if (propagate) // (PUSH) propagate contact targets (well set their value) ++++++++++++++++++++++++++++++
            {
                PointF target_pin = new PointF(target.Attributes.Bounds.Left, target.Attributes.Bounds.Top + 0.5f * target.Attributes.Bounds.Height);

                // Example: anchor at x 100 and pin at x 120 gives 105 > 100, so the L-shaped route
                // is used. With the pin at x 110, the wire takes the detour instead.
                if (target_pin.X - 15 > anchor.X)
                {
                    PointF mid = new PointF(anchor.X, target_pin.Y); // straight on connection
                    path.AddLine(anchor, mid);
                    path.AddLine(mid, target_pin);
                }
                else // need to wrap around
                {
                    PointF t1 = new PointF(anchor.X, top_level.Y - 15);
                    PointF t2 = new PointF(target_pin.X - 15, top_level.Y - 15);
                    PointF t3 = new PointF(target_pin.X - 15, target_pin.Y);

                    path.AddLine(anchor, t1);
                    path.AddLine(t1, t2);
                    path.AddLine(t2, t3);
                    path.AddLine(t3, target_pin);
                }
            }
            else // (PULL) receive contact targets (get the data) +++++++++++++++++++++++++++++++++++++++++++++++++++
            {
                PointF target_pin = new PointF(target.Attributes.Bounds.Right, target.Attributes.Bounds.Top + 0.5f * target.Attributes.Bounds.Height);

                if (target_pin.X + 15 < anchor.X)
                {
                    PointF mid = new PointF(anchor.X, target_pin.Y); // straight on connection
                    path.AddLine(anchor, mid);
                    path.AddLine(mid, target_pin);
                }
                else // need to wrap around
                {
                    PointF t1 = new PointF(anchor.X, top_level.Y - 15);
                    PointF t2 = new PointF(target_pin.X + 15, top_level.Y - 15);
                    PointF t3 = new PointF(target_pin.X + 15, target_pin.Y);

                    path.AddLine(anchor, t1);
                    path.AddLine(t1, t2);
                    path.AddLine(t2, t3);
                    path.AddLine(t3, target_pin);
                }
            }

            return path;
        }

        /// <summary>
        /// Bezier drawn from B to A with horizontal tangents at both ends. The tangent length is
        /// half the horizontal gap, but at least 0.75 of the vertical gap. Example: A (0, 0) and B
        /// (100, 200) give h 150, and w is raised from 50 to 150, so D is (-50, 200) and C is (150,
        /// 0).
        /// </summary>
        public static GraphicsPath ConnectionPath(PointF A, PointF B)
        {
            PointF C, D;
            float h = 0.75f * Math.Abs(B.Y - A.Y);
            float w = Math.Abs(0.5f * (B.X - A.X));
            if (w < h) w = h;

            C = new PointF(A.X + w, A.Y);
            D = new PointF(B.X - w, B.Y);
            GraphicsPath path = new GraphicsPath();
            path.AddBezier(B, D, C, A);

            return path;
        }

        /// <summary>
        /// Closed triangle centred on center. Vertical points downward with its flat side on top;
        /// otherwise it points right with its flat side on the left.
        /// </summary>
        public static GraphicsPath createTriangle(PointF center, float width, float height, bool vertical)
        {
            float width2 = width * 0.5f;
            float height2 = height * 0.5f;

            GraphicsPath path = new GraphicsPath();
            if (vertical)
            {
                path.AddLine(center.X - width2, center.Y - height2, center.X + width2, center.Y - height2);
                path.AddLine(center.X + width2, center.Y - height2, center.X, center.Y + height2);
                path.AddLine(center.X, center.Y + height2, center.X - width2, center.Y - height2);
                path.CloseFigure();
            }
            else
            {
                path.AddLine(center.X - width2, center.Y - height2, center.X + width2, center.Y);
                path.AddLine(center.X + width2, center.Y, center.X - width2, center.Y + height2);
                path.AddLine(center.X - width2, center.Y + height2, center.X - width2, center.Y - height2);
                path.CloseFigure();
            }

            return path;
        }

        /// <summary>
        /// Returns the wide end of the same triangle, cut off at split, a fraction of its length.
        /// The cut edge is 1 - split of the full width, giving a trapezoid. Example: vertical,
        /// width and height 10, split 0.5: the top edge is 10 wide and the cut edge is 5 wide, 5
        /// below the top.
        /// </summary>
        public static GraphicsPath createTriangle(PointF center, float split, float width, float height, bool vertical)
        {
            float psplit = 1.0f - split;
            float width2 = width * 0.5f;
            float height2 = height * 0.5f;

            GraphicsPath path = new GraphicsPath();
            if (vertical)
            {
                float split_h = height * split;
                path.AddLine(center.X - width2, center.Y - height2, center.X + width2, center.Y - height2);
                path.AddLine(center.X + width2, center.Y - height2, center.X + width2 * psplit, center.Y - height2 + split_h);
                path.AddLine(center.X + width2 * psplit, center.Y - height2 + split_h, center.X - width2 * psplit, center.Y - height2 + split_h);
                path.AddLine(center.X - width2 * psplit, center.Y - height2 + split_h, center.X - width2, center.Y - height2);
                path.CloseFigure();
            }
            else
            {
                float split_w = width * split;
                path.AddLine(center.X - width2, center.Y - height2, center.X - width2 + split_w, center.Y - height2 * psplit);
                path.AddLine(center.X - width2 + split_w, center.Y - height2 * psplit, center.X - width2 + split_w, center.Y + height2 * psplit);
                path.AddLine(center.X - width2 + split_w, center.Y + height2 * psplit, center.X - width2, center.Y + height2);
                path.AddLine(center.X - width2, center.Y + height2, center.X - width2, center.Y - height2);
                path.CloseFigure();
            }

            return path;
        }

        /// <summary>
        /// Rounded rectangle made of four 90-degree arcs joined by the closing lines. CornerRadius
        /// is the side of each arc's bounding square, so the visible corner radius is half of it.
        /// </summary>
        public static GraphicsPath createRoundRectangleF(RectangleF Bounds, float CornerRadius)
        {
            GraphicsPath path = new GraphicsPath();

            path.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            path.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            path.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            path.CloseAllFigures();

            return path;
        }

        /// <summary>
        /// Curve from the anchor to the target's top edge. It lands on the near top corner when the
        /// target lies wholly to one side of the anchor, and otherwise directly above or below the
        /// anchor. It uses the same vertical tangents and minimum h of 5 as FloatingTargetWirePath.
        /// </summary>
        public static GraphicsPath LinkedControllerPath(PointF anchor, RectangleF target)
        {

            float target_pin_x = 0.0f;
            if (target.X > anchor.X)
            {
                target_pin_x = target.X;
            }
            else if (target.X + target.Width < anchor.X)
            {
                target_pin_x = target.X + target.Width;
            }
            else
            {
                target_pin_x = anchor.X;
            }

            PointF target_pin = new PointF(target_pin_x, target.Top);

            float h = Math.Abs(anchor.Y - target_pin.Y);
            if (h < 5.0f)
            {
                h = 5.0f;
            }

            GraphicsPath path = new GraphicsPath();
            PointF c1 = new PointF(anchor.X, anchor.Y + h / 2);
            PointF c2 = new PointF(target_pin.X, target_pin.Y - h / 2);
            path.AddBezier(anchor, c1, c2, target_pin);

            return path;
        }

        /// <summary>
        /// side 0 lands on the middle of the left edge and any other value on the right edge. The
        /// curve leaves the anchor downward and arrives horizontally, from the left for side 0 and
        /// from the right otherwise. Render passes 0 for propagates and 1 for receivers.
        /// </summary>
        public static GraphicsPath LinkedTargetWirePath(PointF anchor, RectangleF target, int side)
        {
            GraphicsPath path = new GraphicsPath();

            // figure out how far away the target is
            if (side == 0)
            {
                PointF target_pin = new PointF(target.Left, target.Top + 0.5f * target.Height);

                float h = Math.Abs(anchor.Y - target_pin.Y);
                if (h < 5.0f) h = 5.0f;

                // Example: anchor at (50, 200) and left-edge pin at (300, 100) give h 100, c1 at
                // (50, 250) and c2 at (250, 100).
                PointF c1 = new PointF(anchor.X, anchor.Y + h / 2);
                PointF c2 = new PointF(target_pin.X - h / 2, target_pin.Y);
                path.AddBezier(anchor, c1, c2, target_pin);
            }
            else
            {
                PointF target_pin = new PointF(target.Right, target.Top + 0.5f * target.Height);

                float h = Math.Abs(anchor.Y - target_pin.Y);
                if (h < 5.0f) h = 5.0f;

                PointF c1 = new PointF(anchor.X, anchor.Y + h / 2);
                PointF c2 = new PointF(target_pin.X + h / 2, target_pin.Y);
                path.AddBezier(anchor, c1, c2, target_pin);
            }

            return path;
        }
        #endregion
    }
}
