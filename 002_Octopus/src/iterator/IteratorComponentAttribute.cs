/*
 * Custom canvas attributes for the iterator component widen and heighten the standard component
 * box and add a strip along its bottom. In that strip each propagate parameter, controller and
 * receiver parameter gets a vertical slot with a wire pivot dot. Layout sizes the strip and places
 * every slot, either grouped by evaluation unit or split into one propagate block and one receiver
 * block. PrepareForRender then rebuilds background capsules from the same formulas and gathers
 * highlight data for the nodes of the iterator document, and Render draws highlights, wires, dots,
 * capsules and rotated labels for each canvas channel. The separators filled during Layout are
 * read by PrepareForRender when unit names are shown, so Layout must run before rendering.
 * Mouse-down near a pivot or grip hands control to an interaction object, and static helpers build
 * the pens and paths for the wires.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;

using System.Collections.Generic;

namespace iterator
{
    /// <summary>
    /// Attributes for an IteratorComponent; every method casts Owner to IteratorComponent, so they
    /// only work with that owner type.
    /// </summary>
    public class IteratorComponentAttribute : GH_ComponentAttributes
    {
        /// <summary>
        /// Background capsules rebuilt on every PrepareForRender. In grouped mode there is one per
        /// evaluation unit that has at least one slot, in list order; otherwise there are up to
        /// two, for the propagate block and the receiver block.
        /// </summary>
        private List<GH_Capsule> unitBoxes = new List<GH_Capsule>();
        /// <summary>
        /// Vertical name tabs for evaluation units, filled only when grouping and showEvalUnitNames
        /// are both on.
        /// </summary>
        private List<GH_Capsule> nameBoxes = new List<GH_Capsule>();
        /// <summary>
        /// One entry per non-empty evaluation unit, added by LayoutEvaluationUnits. Width holds the
        /// x of the boundary after the unit's name gap, and Height holds the y of the top of the
        /// slot strip.
        /// </summary>
        private List<SizeF> seperators = new List<SizeF>();

        /// <summary>
        /// Capsule over the whole Bounds with a grip mark for every input and output parameter,
        /// recreated in PrepareForRender.
        /// </summary>
        private GH_Capsule outer_box;

        /// <summary>
        /// Result of getExtendedParameterSize: Width is the minimum strip width, and Height is the
        /// slot height, taken from the longest nickname because the labels are drawn rotated
        /// upright.
        /// </summary>
        private SizeF extend_size;
        /// <summary>
        /// Extra pixels added below the slot strip; PrepareForRender also derives the outer capsule
        /// radius from it (6/2 + 2 = 5).
        /// </summary>
        private const int HEIGHT_ADD = 6;

        /// <summary>
        /// Requested grouping by evaluation unit; doGrouping holds the value actually used by the
        /// current layout.
        /// </summary>
        private bool groupEvalUnits = true;
        private bool doGrouping;
        /// <summary>
        /// When on, each evaluation unit reserves a 20-pixel column for a vertical name tab; when
        /// off, separator lines are drawn between units instead.
        /// </summary>
        private bool showEvalUnitNames = true;

        #region Augmentation

        /// <summary>
        /// When true, PrepareForRender collects per-node highlight data and Render paints it in the
        /// Groups channel.
        /// </summary>
        private bool augment_original_document = true;
        /// <summary>
        /// Replaced on each PrepareForRender while the component has an iterator document; when
        /// Document is null it keeps its previous value.
        /// </summary>
        private AugmentationDisplayData augmentation_data;

        #endregion


        #region Construction

        /// <summary>
        /// Takes an IteratorComponent so that the casts of Owner made throughout these attributes
        /// hold.
        /// </summary>
        public IteratorComponentAttribute(IteratorComponent owner) : base(owner)
        {
        
        }

        /// <summary>
        /// Builds the default layout first, then widens the inner box so the strip fits, lays the
        /// input and output parameters out again against the wider box, grows Bounds by the strip
        /// height, and finally places the slots inside the new bottom strip. Each step reads the
        /// Bounds produced by the step before it, so the order cannot change.
        /// </summary>
        protected override void Layout()
        {
            // Sets Bounds and m_innerBounds for the plain component, which the width calculation
            // below measures against.
            base.Layout();

            // Grouping falls back to the flat propagate/receiver layout when the component has no
            // evaluation units at all.
            doGrouping = groupEvalUnits;
            if (doGrouping)
            {
                if(((IteratorComponent)Owner).EvaluationUnits.EvalUnits.Count == 0)
                    doGrouping = false;
            }

            // The pre-extension Bounds is passed in so the returned width is never smaller than
            // the default component width.
            extend_size = getExtendedParameterSize(Bounds, doGrouping);

            // The inner box grows by the amount the strip is wider than the default box. For
            // example, a strip width of 120, Bounds width 80 and inner width 40 give a new inner
            // width of 80; when the strip width equals the Bounds width the inner width is
            // unchanged.
            int width_change = (int)(extend_size.Width - Bounds.Width + m_innerBounds.Width);
            RectangleF resizedBounds = new RectangleF(m_innerBounds.X, m_innerBounds.Y, width_change, m_innerBounds.Height);
            m_innerBounds = GH_Convert.ToRectangle(resizedBounds);

            // Laying the parameters out again against the widened inner box keeps the input and
            // output grips on the new left and right edges.
            LayoutInputParams(Owner, m_innerBounds);
            LayoutOutputParams(Owner, m_innerBounds);

            Bounds = LayoutBounds(Owner, m_innerBounds);

            // Must follow LayoutBounds because it adds the strip height and HEIGHT_ADD to the
            // bounds that call just produced.
            LayoutComponentBox(extend_size);

            // Both branches position slots at Bounds.Y + Bounds.Height - height, so they rely on
            // the enlarged Bounds from LayoutComponentBox.
            if (doGrouping){
                LayoutEvaluationUnits(extend_size.Height);
            }else{
                LayoutPropagate(extend_size.Height);
                LayoutReceiver(extend_size.Height);
            }
        }

        /// <summary>
        /// Widens Bounds to size.Width when that is larger and always adds size.Height plus
        /// HEIGHT_ADD to the height. For example, Bounds of 100 x 60 and a size of (120, 50) become
        /// 120 x 116.
        /// </summary>
        protected void LayoutComponentBox(SizeF size)
        {
            float newWidth = Bounds.Width;
            float newHeight = Bounds.Height;

            if (size.Width > newWidth)
                newWidth = size.Width;

            Bounds = new RectangleF(Bounds.X, Bounds.Y, newWidth, Bounds.Height + size.Height + IteratorComponentAttribute.HEIGHT_ADD);
        }

        /// <summary>
        /// Grows Bounds to the union of its current rectangle and the bounds of every input and
        /// output parameter.
        /// </summary>
        protected void LayoutExtents()
        {
            foreach (IGH_Param item in Owner.Params.Input)
                Bounds = RectangleF.Union(Bounds, item.Attributes.Bounds);

            foreach (IGH_Param param in Owner.Params.Output)
                Bounds = RectangleF.Union(Bounds, param.Attributes.Bounds);

            Bounds.Inflate(2f, 2f);
        }


        #endregion

        #region Layout
        
        /// <summary>
        /// Computes the strip size. Height is the widest nickname of the propagate and receive
        /// parameters plus 5, or the widest unit name plus 10 when grouped units show names. Width
        /// is 20 per slot plus 20 per unit for name tabs, or 20 per propagate and receive parameter
        /// when not grouping, and is never less than bounds.Width.
        /// </summary>
        protected SizeF getExtendedParameterSize(RectangleF bounds, bool group)
        {
            int length = 0;
            int width = 0;

            IteratorComponent comp = (IteratorComponent)Owner;

            List<ParameterWrapper> propagate = comp.Propagate.Params;
            // This list and the next both read the receive parameters, so the nickname scan covers
            // propagate and receive parameters, and the ungrouped width below counts propagate
            // plus receive parameters.
            List<ParameterWrapper> controllers = comp.Receive.Params;
            List<ParameterWrapper> receivers = comp.Receive.Params;

            //determine extended height 
            for (int i = 0; i < propagate.Count; i++) // determine the max length of all the nicknames
                length = Math.Max(length, GH_FontServer.StringWidth(propagate[i].Parameter.NickName, GH_FontServer.Standard) + 5);

            for (int i = 0; i < controllers.Count; i++) // determine the max length of all the nicknames
                length = Math.Max(length, GH_FontServer.StringWidth(controllers[i].Parameter.NickName, GH_FontServer.Standard) + 5);

            for (int i = 0; i < receivers.Count; i++) // determine the max length of all the nicknames
                length = Math.Max(length, GH_FontServer.StringWidth(receivers[i].Parameter.NickName, GH_FontServer.Standard) + 5);


            if (group){

                //determine extended width
                List<EvaluationUnit> eus = comp.EvaluationUnits.EvalUnits;
                for (int i = 0; i < eus.Count; i++)
                {

                    EvaluationUnit eu = eus[i];

                    // Units with no propagates, receivers or controllers add neither width nor
                    // name length, matching the units skipped during slot layout.
                    if (eu.Propagates.Length + eu.Receivers.Length + eu.Controllers.Length == 0)
                        continue;

                    // For example, two units with 2 and 3 slots add 100 here; with names shown,
                    // the line further down adds 40 more for a width of 140.
                    width += (eu.Propagates.Length + eu.Receivers.Length + eu.Controllers.Length)*20;

                    if (showEvalUnitNames){ // determine the max length of all the nicknames
                        // The name is drawn vertically in its tab, so its text width becomes a
                        // height requirement, padded by 10.
                        length = Math.Max(length, GH_FontServer.StringWidth(eus[i].Name, GH_FontServer.Standard) + 10);
                    }
                }

                if (showEvalUnitNames){
                    // Counts every unit, including empty ones, just as LayoutEvaluationUnits
                    // subtracts 20 for every unit before dividing the rest.
                    width += comp.EvaluationUnits.EvalUnits.Count * 20;
                }

            }else{
                // For example, 3 propagate and 2 receive parameters give 100; if bounds.Width is
                // 140, the 140 below wins.
                width = (propagate.Count + controllers.Count) * 20;
            }


            if (bounds.Width > width)
                width = (int)bounds.Width;    

            return new SizeF(width, length);       
        }

        /// <summary>
        /// Places slots unit by unit from left to right. Each non-empty unit gets a share of the
        /// width proportional to its slot count, plus a 20-pixel name column when names are shown.
        /// Inside a unit the propagates come first, then the controllers, then the name gap and a
        /// separator, then the receivers.
        /// </summary>
        protected void LayoutEvaluationUnits(float height)
        {
            IteratorComponent comp = (IteratorComponent)Owner;
            List<ParameterWrapper> propagate = comp.Propagate.Params;
            List<ParameterWrapper> receivers = comp.Receive.Params;
            List<IterController> controllers = comp.Controllers;

            //positioning propagate 
            float start_x = 4f;
            // The first slot starts 6 pixels right of the box edge (start_x plus 2).
            float x = start_x + Bounds.X + 2f;
        
            // Cleared so that separator indexes match the non-empty units of this pass;
            // PrepareForRender indexes them by capsule count.
            seperators.Clear();

            List<EvaluationUnit> eus = ((IteratorComponent)Owner).EvaluationUnits.EvalUnits;

            // Total slot count over all units, used as the denominator for the proportional
            // widths. If it is zero, every unit has count zero and is skipped, so the division is
            // never reached.
            int size = 0;
            for (int i = 0; i < eus.Count;i++)
                size += eus[i].Propagates.Length + eus[i].Receivers.Length + eus[i].Controllers.Length;
            
            for (int i = 0; i < eus.Count; i++)
            {
                EvaluationUnit eu = eus[i];

                string[] props = eu.Propagates;
                string[] recvs = eu.Receivers;
                string[] cont = eu.Controllers;

                int count = props.Length + recvs.Length + cont.Length;

                if(count == 0)
                    continue;

                float total_width = Bounds.Width;
                if (showEvalUnitNames){
                    total_width -= 20 * eus.Count;
                }

                // For example, Bounds width 200 with 2 units and names shown leaves 160; a unit
                // holding 3 of 5 slots gets 96, and the line below raises that to 116.
                float width = (float)(total_width / size) * count;

                if (showEvalUnitNames){
                    width += 20;
                }

                // Continuing the example, 116 - 8 - 4 gives 104 for slots, and with names each
                // slot is (104 - 20) / 3 = 28 wide.
                float width_comp = width - 2 * start_x - 4;
                
                float width_param = 0;
                if (showEvalUnitNames){
                    width_param = (width_comp - 20) / count;
                }else{
                    width_param = width_comp / count;
                }


                float origin_x = x;
              

                //Propagate
                for (int j = 0; j < props.Length; j++)
                {
                    // The parameter is looked up by name. Parameters without attributes get linked
                    // attributes parented to this component, so they have Pivot and Bounds to set.
                    IGH_Param param = (comp.GetPropagate(props[j])).Parameter;
                    if (param.Attributes == null)
                        param.Attributes = new GH_LinkedParamAttributes(param, this);
                                   
                    float _x = x;
                    // Every slot fills the bottom height pixels of the enlarged Bounds.
                    float _y = Bounds.Y + Bounds.Height - height;

                    float _width = width_param;
                    float _height = height;

                    x += width_param;

                    // The pivot sits at the horizontal center, 4 pixels above the slot bottom;
                    // wires start here, the dots are drawn from it, and RespondToMouseDown
                    // hit-tests against it.
                    PointF pivot = new PointF((_x + (_width / 2)), (_y + _height - 4));

                    param.Attributes.Pivot = pivot;
                    param.Attributes.Bounds = GH_Convert.ToRectangle(new RectangleF(_x, _y, _width, _height));
                }

                //Controllers
                for (int j = 0; j < cont.Length; j++)
                {
                    IterController contr = (comp.GetController(cont[j]));

                    float _x = x;
                    float _y = Bounds.Y + Bounds.Height - height;

                    float _width = width_param;
                    float _height = height;

                    x += width_param;

                    PointF grip = new PointF((_x + (_width / 2)), (_y + _height - 4));

                    // Controllers store their anchor as a grip rather than a parameter pivot, but
                    // the geometry is the same as for propagates.
                    contr.setGrip(grip);
                    contr.Bounds = GH_Convert.ToRectangle(new RectangleF(_x, _y, _width, _height));
                }

            
                if (showEvalUnitNames){

                    // This 20-pixel gap is where the unit's name tab is drawn; the separator
                    // recorded next marks its right edge, and PrepareForRender places the tab at
                    // that x minus 20.
                    x += 20;
                }

                seperators.Add(new SizeF(x, Bounds.Y + Bounds.Height - height));


                //Receivers                
                for (int j = 0; j < recvs.Length; j++)
                {
                    IGH_Param param = (comp.GetReceiver(recvs[j])).Parameter;
                    if (param.Attributes == null)
                        param.Attributes = new GH_LinkedParamAttributes(param, this);
                                      
                    float _x = x;
                    float _y = Bounds.Y + Bounds.Height - height;

                    float _width = width_param;
                    float _height = height;

                    x += width_param;

                    PointF pivot = new PointF((_x + (_width / 2)), (_y + _height - 4));

                    param.Attributes.Pivot = pivot;
                    param.Attributes.Bounds = GH_Convert.ToRectangle(new RectangleF(_x, _y, _width, _height));
                }
                
                // Resets x to the unit's start plus its full width, so the next unit begins
                // exactly where PrepareForRender starts its capsule, regardless of how much width
                // the slots used.
                x = origin_x + width; // for next evaulation unit, need be calculated based on width
            }
        }

        /// <summary>
        /// Flat layout for propagate parameters: they take the left share of the width,
        /// proportional to their count among propagate plus receive parameters. For example, Bounds
        /// width 200 with 3 propagates and 2 receivers gives 120 - 4 = 116, slots of (116 - 4) / 3
        /// ≈ 37.3, and a first x of Bounds.X + 4.
        /// </summary>
        protected void LayoutPropagate(float height)
        {
            List<ParameterWrapper> propagate = ((IteratorComponent)Owner).Propagate.Params;
            List<ParameterWrapper> receivers = ((IteratorComponent)Owner).Receive.Params;

            // Returning here also keeps the empty case away from the divisions by propagate.Count
            // below.
            if (propagate.Count == 0)
                return;

            float start_x = 2f;
            float width = (float)(Bounds.Width / (receivers.Count + propagate.Count)) * propagate.Count;
            width -= 4;
            float width_param = (width - (2 * start_x)) / propagate.Count;
            float x = start_x + Bounds.X + 2;
                        
            for (int i = 0; i < propagate.Count; i++)
            {
                IGH_Param param = propagate[i].Parameter;
                if (param.Attributes == null)
                    param.Attributes = new GH_LinkedParamAttributes(param, this);

                float _x = x;
                float _y = Bounds.Y + Bounds.Height - height;

                float _width = width_param;
                float _height = height;

                x += width_param;

                PointF pivot = new PointF((_x + (_width / 2)), (_y + _height - 4));

                param.Attributes.Pivot  = pivot;
                param.Attributes.Bounds = GH_Convert.ToRectangle(new RectangleF(_x, _y, _width, _height));
        
            }
        }

        /// <summary>
        /// Flat layout for receiver parameters, placed in the share to the right of the propagate
        /// block. Using the previous example, width_pro is 116, width is 80, the slot starts at
        /// Bounds.X + 118 and is 76 wide, and each receiver gets 38.
        /// </summary>
        protected void LayoutReceiver(float height)
        {
            List<ParameterWrapper> propagate = ((IteratorComponent)Owner).Propagate.Params;
            List<ParameterWrapper> receivers = ((IteratorComponent)Owner).Receive.Params;

            if (receivers.Count == 0)
                return;

            float width_pro = (float)(Bounds.Width / (receivers.Count + propagate.Count)) * propagate.Count;
            width_pro -= 4;

            float width = (float)(Bounds.Width / (receivers.Count + propagate.Count)) * receivers.Count;
            // Same rectangle as the receiver capsule built in PrepareForRender; only its X and
            // Width are used here.
            Rectangle slot = new Rectangle((int)Bounds.X + (int)width_pro + 2, (int)Bounds.Y + (int)Bounds.Height - (int)extend_size.Height - 2, (int)width - 4, (int)extend_size.Height);

            float start_x = 2f;
            // slot.Width and the count are both integers, so this is integer division: 77 / 2
            // gives 38, not 38.5.
            float width_param = slot.Width / (receivers.Count);
            float x = start_x + slot.X + 2;
            
            for (int i = 0; i < receivers.Count; i++)
            {
                IGH_Param param = receivers[i].Parameter;
                if (param.Attributes == null)
                    param.Attributes = new GH_LinkedParamAttributes(param, this);

                float _x = x;
                float _y = Bounds.Y + Bounds.Height - height;

                float _width = width_param;
                float _height = height;

                x += width_param;

                PointF pivot = new PointF((_x + (_width / 2)), (_y + _height - 4));

                param.Attributes.Pivot = pivot;
                param.Attributes.Bounds = GH_Convert.ToRectangle(new RectangleF(_x, _y, _width, _height));
            }
        }

        #endregion

        #region Render

        /// <summary>
        /// Rebuilds the capsules using the same width formulas as the layout methods, so the boxes
        /// sit behind their slots. It then refreshes the highlight data for nodes of the iterator
        /// document when augmentation is on.
        /// </summary>
        protected override void PrepareForRender(GH_Canvas canvas)
        {
            IteratorComponent comp = (IteratorComponent)Owner;

            // HEIGHT_ADD/2 + 2 uses integer division, so the corner radius is 5; the highlight
            // parameter is 15.
            outer_box = GH_Capsule.CreateCapsule(Bounds, GH_Palette.Normal, IteratorComponentAttribute.HEIGHT_ADD/2 + 2, 15);
    
            foreach (IGH_Param param in Owner.Params.Input)
                outer_box.AddInputGrip(param.Attributes.InputGrip.Y);

            foreach (IGH_Param param in Owner.Params.Output)
                outer_box.AddOutputGrip(param.Attributes.OutputGrip.Y);

            
            unitBoxes.Clear();
            nameBoxes.Clear();


            List<ParameterWrapper> propagate = ((IteratorComponent)Owner).Propagate.Params;
            List<ParameterWrapper> receivers = ((IteratorComponent)Owner).Receive.Params;
        
            
            if (doGrouping){

                List<EvaluationUnit> eus = ((IteratorComponent)Owner).EvaluationUnits.EvalUnits;
                // Capsules start at the box edge, while slots start 6 pixels in; each capsule is
                // inset by 2 and narrowed by 4 below.
                float x = (int)Bounds.X;

                int size = 0;
                for (int i = 0; i < eus.Count; i++)
                    size += eus[i].Propagates.Length + eus[i].Receivers.Length + eus[i].Controllers.Length;
            
                for (int i = 0; i < eus.Count; i++)
                {
                    EvaluationUnit eu = eus[i];

                    string[] props = eu.Propagates;
                    string[] recvs = eu.Receivers;
                    string[] cont = eu.Controllers;

                    int count = props.Length + recvs.Length + cont.Length;

                    if (count == 0)
                        continue;


                    // Grey marks an ordinary unit, black marks a unit that is not ready or has a
                    // warning, and pink marks a unit in error.
                    GH_Palette color = GH_Palette.Grey;
                    if (eu.State == EvaluationUnit.UnitState.NotReady || eu.State == EvaluationUnit.UnitState.Warning)
                        color = GH_Palette.Black;
                    else if (eu.State == EvaluationUnit.UnitState.Error)
                        color = GH_Palette.Pink;
                    

                    float _width = Bounds.Width;

                    if (showEvalUnitNames){
                        _width -= 20 * eus.Count;
                    }

                    float width = 0;
                    // Same proportional width as LayoutEvaluationUnits, guarded so that a zero
                    // slot total yields width 0.
                    if(size > 0)
                        width = (float)(_width / size) * count;

                    if (showEvalUnitNames){
                        width += 20;
                    }

                    GH_Capsule capsule = GH_Capsule.CreateCapsule(new Rectangle(
                        (int)x + 2,
                        (int)Bounds.Y + (int)Bounds.Height - (int)extend_size.Height - 2,
                        (int)(width) - 4,
                        (int)extend_size.Height), color, 4, 2);

                    unitBoxes.Add(capsule);
                 

                    if (showEvalUnitNames){

                        // Both this list and the separators skip empty units in the same order, so
                        // the nth capsule pairs with the nth separator. This relies on Layout
                        // having run with the current units.
                        SizeF seperator = seperators[unitBoxes.Count - 1];
                        
                        GH_Capsule nameCapsule = GH_Capsule.CreateCapsule(new Rectangle(
                            (int)(seperator.Width) - 20,
                            (int)Bounds.Y + (int)Bounds.Height - (int)extend_size.Height - 2,
                            20,
                            (int)extend_size.Height), GH_Palette.Blue, 4, 2);

                        nameCapsule.Text = eu.Name;
                        nameCapsule.TextOrientation = GH_Orientation.vertical_left;
                        nameCapsule.Font = new Font("Arial", 8);

                        nameBoxes.Add(nameCapsule);

                    }

                    // Advances by the same unit width as the layout, keeping the capsules aligned
                    // with the slots.
                    x += width;
                }
            
            }else{

                // Stays 0 when there are no propagates, so the receiver box then starts at the
                // left edge.
                float width_prop = 0;
                if (propagate.Count > 0)
                {
                    width_prop = (float)(Bounds.Width / (receivers.Count + propagate.Count)) * propagate.Count;
                    Rectangle slot_prop = new Rectangle((int)Bounds.X + 2, (int)Bounds.Y + (int)Bounds.Height - (int)extend_size.Height - 2, (int)width_prop - 4, (int)extend_size.Height);
                    unitBoxes.Add(GH_Capsule.CreateCapsule(slot_prop, GH_Palette.Grey, 4, 2));
                }

                if (receivers.Count > 0)
                {
                    float width = (float)(Bounds.Width / (receivers.Count + propagate.Count)) * receivers.Count;
                    // Same rectangle that LayoutReceiver computes for its slots.
                    Rectangle slot = new Rectangle((int)Bounds.X + (int)width_prop + 2, (int)Bounds.Y + (int)Bounds.Height - (int)extend_size.Height - 2, (int)width - 4, (int)extend_size.Height);
                    unitBoxes.Add(GH_Capsule.CreateCapsule(slot, GH_Palette.Grey, 4, 2));
                }
            }

            ////////////////////////
            /// Rendering of Document Augmentation
            if (augment_original_document){
                IteratorDocument temp_doc = comp.Document;

                if(temp_doc != null){

                    augmentation_data = new AugmentationDisplayData();

                    // The Grasshopper document hosting this component; node and parameter GUIDs
                    // are resolved against it.
                    GH_Document gh_doc = comp.OnPingDocument();

                    graph.IterNode[] nodes = temp_doc.Nodes;
                    for(int i = 0; i < nodes.Length; i++){

                        Guid guid = nodes[i].GHObject.InstanceGuid;

                        // The second argument of FindObject is topLevelOnly. Nodes are looked up
                        // among top-level objects, while empty parameters further down pass false
                        // so parameters nested inside components are found too.
                        IGH_DocumentObject doc_obj = gh_doc.FindObject(guid, true) as IGH_DocumentObject;
                        // Objects that are not on the canvas or have no attributes are skipped
                        // because Render reads their attribute bounds.
                        if(doc_obj == null)
                            continue;

                        if(doc_obj.Attributes == null)
                            continue;

                        GHObjectStateData state_data = new GHObjectStateData();
                        state_data.doc_obj = doc_obj;

                        // State codes are 1 for mutating, 2 for data provider and 3 for no
                        // dependents; any other eval state leaves state as GHObjectStateData sets
                        // it, and Render gives 0 its own colour.
                        if(nodes[i].EvalState == EvaluationContext.NodeEvalState.Mutating)
                        {
                            state_data.state = 1;
                        }
                        else if(nodes[i].EvalState == EvaluationContext.NodeEvalState.DataProvider)
                        {
                            state_data.state = 2;
                        }
                        else if(nodes[i].EvalState == EvaluationContext.NodeEvalState.NoDependents)
                        {
                            state_data.state = 3;
                        }

                        augmentation_data.bounds.Add(state_data);
                    }


                    EvaluationContext global_context = temp_doc.GlobalEvaluationContext;
                    if(global_context != null){
                        // Parameters that the global evaluation context reports as empty are
                        // collected into empty_paramters.
                        List<graph.NodeParameter> empty_params = global_context.EmptyParameters;

                        for(int i = 0; i < empty_params.Count; i++){
                            graph.NodeParameter param = empty_params[i];

                            Guid owner_guid = param.Owner.GHObject.InstanceGuid;
                            Guid param_guid = param.GHParam.InstanceGuid;

                            IGH_DocumentObject doc_obj = gh_doc.FindObject(param_guid, false) as IGH_DocumentObject;
                            if(doc_obj == null)
                                continue;

                            if(doc_obj.Attributes == null)
                                continue;

                            // The cast assumes the GUID of a node parameter resolves to an
                            // IGH_Param in the host document.
                            augmentation_data.empty_paramters.Add((IGH_Param)doc_obj);
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Before drawing, this makes sure the canvas holds one GH_IteratorWidget by reaching into
        /// its non-public m_widgets list through reflection. It then draws highlights in the Groups
        /// channel, link wires in the Wires channel, and the body, strip and labels in the Objects
        /// channel.
        /// </summary>
        protected override void Render(GH_Canvas iCanvas, Graphics graph, GH_CanvasChannel iChannel)
        {
            FieldInfo field_info = iCanvas.GetType().GetField("m_widgets", BindingFlags.Instance | BindingFlags.NonPublic);
            // If the field cannot be found, widget registration is skipped and drawing goes on.
            if (field_info != null){

                List<Grasshopper.GUI.Widgets.IGH_Widget> m_widgets = (List<Grasshopper.GUI.Widgets.IGH_Widget>)field_info.GetValue(iCanvas);

                if(m_widgets != null){

                    bool exists = false;
                    // Render runs once per channel on every redraw, so this check stops a new
                    // widget being added on each call.
                    for(int i = 0; i < m_widgets.Count; i++){
                        if(m_widgets[i] is GH_IteratorWidget){
                            exists = true;
                            break;
                        }
                    }

                    if(!exists){
                        GH_IteratorWidget widget = new GH_IteratorWidget();
                        widget.Visible = true;
                        widget.Owner = iCanvas;

                        m_widgets.Add(widget);
                    }
                }
            }
            
            switch (iChannel)
            {
                // The Groups channel is drawn beneath objects, so the coloured rectangles show up
                // as halos behind the highlighted components.
                case GH_CanvasChannel.Groups:


                    #region Augmentation

                    if(augment_original_document && augmentation_data != null){
                        
                        List<GHObjectStateData> bounds = augmentation_data.bounds;

                        for(int i = 0; i < bounds.Count; i++){

                            IGH_Attributes att = bounds[i].doc_obj.Attributes;

                            // The highlight extends 6 pixels beyond the object on every side.
                            Rectangle rect = new Rectangle((int)att.Bounds.X - 6, (int)att.Bounds.Y - 6, (int)att.Bounds.Width + 12, (int)att.Bounds.Height + 12);

                            Color main_color = Color.White;
                            Color side_color = Color.White;
                            
                            // Each state code maps to a fill and a darker outline, both at alpha
                            // 200.
                            if(bounds[i].state == 0){
                                main_color = Color.FromArgb(200, 255, 60, 60);
                                side_color = Color.FromArgb(200, 130, 30, 30);
                            }else if(bounds[i].state == 1){
                                main_color = Color.FromArgb(200, 150, 255, 0);
                                side_color = Color.FromArgb(200, 60, 130, 0);
                            }else if(bounds[i].state == 3){
                                main_color = Color.FromArgb(200, 255, 150, 0);
                                side_color = Color.FromArgb(200, 130, 60, 0);
                            }else if(bounds[i].state == 2){
                                main_color = Color.FromArgb(200, 0, 150, 255);
                                side_color = Color.FromArgb(200, 0, 60, 130);                                              
                            }   


                            graph.FillRectangle(new SolidBrush(main_color), rect);
                            graph.DrawRectangle(new Pen(side_color, 1f), rect);
                        }
                    }

                    #endregion

                    break;

                case GH_CanvasChannel.Wires:

                    IteratorComponent comp = (IteratorComponent) Owner;

                    // The input parameters' wires are drawn explicitly in this channel.
                    foreach (IGH_Param item in comp.Params.Input)
                        item.Attributes.RenderToCanvas(iCanvas, GH_CanvasChannel.Wires);
                
                    //Propagate
                    foreach (ParameterWrapper wrapper in comp.Propagate.Params){
                        // Each propagate parameter draws a wire from its pivot to the left middle
                        // of every target (side 0).
                        foreach (IGH_Param target in wrapper.Targets)
                            iCanvas.Graphics.DrawPath(SourceWire_Thin(Color.FromArgb(150, 0, 50)), LinkedTargetWirePath(wrapper.Parameter.Attributes.Pivot, target.Attributes.Bounds, 0));
                    }
                
                    //Controller                                    
                    foreach (IterController controllers in comp.Controllers){


                        // Controller wires run from the grip to the top edge of each target
                        // document object.
                        foreach (IGH_DocumentObject target in controllers.Targets)
                            iCanvas.Graphics.DrawPath(SourceWire_Thin(Color.FromArgb(225, 80, 175)), LinkedControllerPath(controllers.getGrip(), target.Attributes.Bounds));
                    }
                

                    //Receivers
                    foreach (ParameterWrapper wrapper in comp.Receive.Params){
                        // A receiver draws a wire only to its first target, arriving at the
                        // target's right middle (side 1).
                        if (wrapper.Targets.Count > 0)
                            iCanvas.Graphics.DrawPath(SourceWire_Thin(Color.FromArgb(0, 0, 0)), LinkedTargetWirePath(wrapper.Parameter.Attributes.Pivot, wrapper.Targets[0].Attributes.Bounds, 1));
                    }

                    break;

                case GH_CanvasChannel.Objects:

                    RectangleF viewport = Bounds;
                    // The Objects channel skips all drawing when the box is outside the view,
                    // using a 10-unit margin.
                    if (!iCanvas.Viewport.IsVisible(ref viewport, 10f))
                        return;
  
                    Graphics g = iCanvas.Graphics;

                    g.SmoothingMode = SmoothingMode.HighQuality;

                    // ZoomFadeLow is an alpha from 0 to 255 that fades dots, separators and labels
                    // when zoomed out; zf normalizes it so that 255 maps the separator highlight
                    // to alpha 100.
                    int zoom_fade = GH_Canvas.ZoomFadeLow;
                    double zf = (double)zoom_fade/255;

                    IteratorComponent comp1 = (IteratorComponent)Owner;

                    //Center pivot points (for wires, both cableds and virtual) 
                    if (doGrouping)
                    {
                        List<EvaluationUnit> eus = comp1.EvaluationUnits.EvalUnits;

                        for (int i = 0; i < eus.Count; i++)
                        {

                            for (int j = 0; j < eus[i].Propagates.Length; j++)
                            {
                                PointF pivot = comp1.GetPropagate(eus[i].Propagates[j]).Parameter.Attributes.Pivot;

                                // The 8-pixel dot is drawn downward from pivot.Y. Because the
                                // pivot is 4 above the slot bottom, the dot extends 4 pixels below
                                // the slot.
                                g.FillEllipse(new SolidBrush(Color.FromArgb(zoom_fade, 255, 255, 255)), pivot.X - 4, pivot.Y, 8, 8);
                                g.DrawEllipse(new Pen(Color.FromArgb(zoom_fade, 0, 0, 0), 2f), pivot.X - 4, pivot.Y, 8, 8);
                            }

                            for (int j = 0; j < eus[i].Controllers.Length; j++)
                            {
                                PointF grip = comp1.GetController(eus[i].Controllers[j]).getGrip();

                                g.FillEllipse(new SolidBrush(Color.FromArgb(zoom_fade, 255, 255, 255)), grip.X - 4, grip.Y, 8, 8);
                                g.DrawEllipse(new Pen(Color.FromArgb(zoom_fade, 0, 0, 0), 2f), grip.X - 4, grip.Y, 8, 8);
                            }
                           
                            for (int j = 0; j < eus[i].Receivers.Length; j++)
                            {
                                PointF pivot = comp1.GetReceiver(eus[i].Receivers[j]).Parameter.Attributes.Pivot;

                                g.FillEllipse(new SolidBrush(Color.FromArgb(zoom_fade, 255, 255, 255)), pivot.X - 4, pivot.Y, 8, 8);
                                g.DrawEllipse(new Pen(Color.FromArgb(zoom_fade, 0, 0, 0), 2f), pivot.X - 4, pivot.Y, 8, 8);
                            }
  
                        }
                
                    }else{

                        //Propagate - eval dot
                        foreach (ParameterWrapper wrapper in comp1.Propagate.Params){

                            PointF pivot = wrapper.Parameter.Attributes.Pivot;

                            g.FillEllipse(new SolidBrush(Color.FromArgb(zoom_fade, 255, 255, 255)), pivot.X - 4, pivot.Y, 8, 8);
                            g.DrawEllipse(new Pen(Color.FromArgb(zoom_fade, 0, 0, 0), 2f), pivot.X - 4, pivot.Y, 8, 8);
                        }
                    
                        //Receive - eval dot
                        foreach (ParameterWrapper wrapper in comp1.Receive.Params){

                            PointF pivot = wrapper.Parameter.Attributes.Pivot;

                            g.FillEllipse(new SolidBrush(Color.FromArgb(zoom_fade, 255, 255, 255)), pivot.X - 4, pivot.Y, 8, 8);
                            g.DrawEllipse(new Pen(Color.FromArgb(zoom_fade, 0, 0, 0), 2f), pivot.X - 4, pivot.Y, 8, 8);
                        }
                    }


                    // The standard component body and parameters are drawn here, after the dots
                    // and before the capsules, so the capsules and labels sit on top of the body.
                    base.Render(iCanvas, graph, iChannel);


                    foreach (GH_Capsule box in unitBoxes) //groups
                        box.Render(g, Selected, Owner.Locked, Owner.Hidden);

                    foreach (GH_Capsule box in nameBoxes) //names of the eval units
                        box.Render(g, Selected, Owner.Locked, Owner.Hidden);


                    // Separators are drawn only when there are no name tabs, as a dark line with a
                    // lighter line one pixel to its left, running from the strip top down for the
                    // strip height minus 4.
                    if (!showEvalUnitNames){
                        for (int i = 0; i < seperators.Count; i++){

                            SizeF sep = seperators[i];
                            g.DrawLine(new Pen(Color.FromArgb(zoom_fade, 80, 80, 80), 1f), sep.Width, sep.Height, sep.Width, sep.Height + extend_size.Height - 4);
                            g.DrawLine(new Pen(Color.FromArgb((int)(100 * zf), 255, 255, 255), 1f), sep.Width - 1, sep.Height, sep.Width - 1, sep.Height + extend_size.Height - 4);
                        }
                    }

                    // After the -90 degree rotation below, text reads bottom to top, and Far
                    // alignment pushes each label toward the top of its slot.
                    StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                    format.Alignment = StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Center;
                    
                    SolidBrush brush = new SolidBrush(Color.FromArgb(zoom_fade, 0, 0, 0));

                    //Rendering of the text
                    List<ParameterWrapper> propagate = ((IteratorComponent)Owner).Propagate.Params;


                    for (int i = 0; i < propagate.Count; i++){

                        IGH_Param param = propagate[i].Parameter;
                        RectangleF rect = param.Attributes.Bounds;

                        try{
                            float w = rect.Width / 2;
                            float h = rect.Height / 2;

                            // A rectangle centered on the origin with width and height swapped, so
                            // after rotation it exactly covers the slot.
                            RectangleF rect2 = new RectangleF(-h, -w, rect.Height, rect.Width);

                            GraphicsPath gp = new GraphicsPath();
                            // Style 0 is regular; the text is drawn at size 12.
                            gp.AddString(param.NickName, new FontFamily("Arial"), 0, 12, rect2, format);

                            Matrix m = new Matrix();
                            // The matrix uses prepend order, so points are rotated about the
                            // origin first and then moved to the slot center.
                            m.Translate(rect.X + w, rect.Y + h);
                            m.Rotate(-90);

                            gp.Transform(m);
                            g.FillPath(brush, gp);

                        }catch(Exception e){
                            // A failure while drawing one label is written to the Rhino command
                            // line, and the remaining labels are still drawn.
                            Rhino.RhinoApp.WriteLine("FAIL\n " + e.StackTrace);
                        }
                    }

                    List<IterController> controllersa = ((IteratorComponent)Owner).Controllers;
                    for (int i = 0; i < controllersa.Count; i++){

                        IterController controller = controllersa[i];
                        RectangleF rect = controller.Bounds;

                        try{
                            float w = rect.Width / 2;
                            float h = rect.Height / 2;

                            RectangleF rect2 = new RectangleF(-h, -w, rect.Height, rect.Width);

                            GraphicsPath gp = new GraphicsPath();
                            gp.AddString(controller.NickName, new FontFamily("Arial"), 0, 12, rect2, format);

                            Matrix m = new Matrix();
                            m.Translate(rect.X + w, rect.Y + h);
                            m.Rotate(-90);

                            gp.Transform(m);
                            g.FillPath(brush, gp);

                        }catch(Exception e){
                            Rhino.RhinoApp.WriteLine("FAIL\n " + e.StackTrace);
                        }
                    }


                    List<ParameterWrapper> receivers = ((IteratorComponent)Owner).Receive.Params;
                    foreach (ParameterWrapper wrapper in receivers){

                        IGH_Param param = wrapper.Parameter;
                        RectangleF rect = param.Attributes.Bounds;

                        try{
                            float w = rect.Width / 2;
                            float h = rect.Height / 2;

                            RectangleF rect2 = new RectangleF(-h, -w, rect.Height, rect.Width);

                            GraphicsPath gp = new GraphicsPath();
                            gp.AddString(param.NickName, new FontFamily("Arial"), 0, 12, rect2, format);

                            Matrix m = new Matrix();
                            m.Translate(rect.X + w, rect.Y + h);
                            m.Rotate(-90);

                            gp.Transform(m);
                            g.FillPath(brush, gp);

                        }catch(Exception e){
                            Rhino.RhinoApp.WriteLine("FAIL\n " + e.StackTrace);
                        }
                    }

                break;
            }
        }
        #endregion


        #region Interaction

        /// <summary>
        /// A double-click builds the iterator document, opens an editor window on it without
        /// blocking, then runs executeInternal. It returns Ignore, leaving the event unclaimed.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            IteratorComponent comp = (IteratorComponent)Owner;
            comp.BuildDocument(false);

            IteratorDocumentEditor editor = new IteratorDocumentEditor();
            editor.setActiveDocument(comp.Document);
            editor.Show();

            comp.executeInternal();

            return GH_ObjectResponse.Ignore;
        }

        /// <summary>
        /// A left click within 10 canvas units of a pivot or grip starts an interaction for that
        /// slot. Propagates are checked first, then receivers, then controllers, so the first match
        /// wins where slots overlap; anything else falls through to the base handling.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {   
            if (e.Button == System.Windows.Forms.MouseButtons.Left){
                
                foreach (ParameterWrapper p in ((IteratorComponent)Owner).Propagate.Params){

                    PointF pivot = p.Parameter.Attributes.Pivot;

                    if (distanceTo(pivot, e.CanvasLocation) <= 10f){

                        Iter_Interaction interaction = new Iter_Interaction(sender, e, (IteratorComponent)Owner, p);

                        // Setting the canvas's active interaction routes the following mouse
                        // events to the interaction object.
                        sender.ActiveInteraction = interaction;
                        return GH_ObjectResponse.Handled;
                    }                    
                }
                
                foreach (ParameterWrapper r in ((IteratorComponent)Owner).Receive.Params){
                    PointF pivot = r.Parameter.Attributes.Pivot;

                    if (distanceTo(pivot, e.CanvasLocation) <= 10f){

                        Iter_Receive_Interaction interaction = new Iter_Receive_Interaction(sender, e, (IteratorComponent)Owner, r);

                        sender.ActiveInteraction = interaction;
                        return GH_ObjectResponse.Handled;
                    }
                }      

                foreach (IterController r in ((IteratorComponent)Owner).Controllers){
                    PointF grip = r.getGrip();

                    if (distanceTo(grip, e.CanvasLocation) <= 10f){

                        Iter_Controller_Interaction interaction = new Iter_Controller_Interaction(sender, e, (IteratorComponent)Owner, r);

                        sender.ActiveInteraction = interaction;
                        return GH_ObjectResponse.Handled;
                    }
                }          

            }
            return base.RespondToMouseDown(sender, e);          
        }   

        /// <summary>
        /// Euclidean distance, used for the 10-unit hit radius.
        /// </summary>
        private double distanceTo(PointF p1, PointF p2)
        {
            double diffY = p1.Y - p2.Y;
            double diffX = p1.X - p2.X;

            return Math.Sqrt(diffX * diffX + diffY * diffY);
        }


        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// Tooltip priority is a propagate slot, then a receiver slot, then a unit capsule when
        /// grouping, and otherwise the component itself. Receiver titles also include the nickname,
        /// while propagate titles do not.
        /// </summary>
        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            IteratorComponent comp = (IteratorComponent)Owner;

            foreach (ParameterWrapper item in comp.Propagate.Params){

                IGH_Param param = item.Parameter;
                RectangleF canvasBounds = param.Attributes.Bounds;

                if (!canvasBounds.Contains(canvasPoint))
                        continue;

                e.Icon = param.Icon_24x24;
                e.Title = param.Name + " (" + param.TypeName + ")";
                e.Text = param.Description;
                // The summary of the parameter's current volatile data becomes the description.
                e.Description = param.VolatileData.ToString();

                return;
            }

            foreach (ParameterWrapper param in comp.Receive.Params){

                IGH_Param item = param.Parameter;

                if (!item.Attributes.Bounds.Contains(canvasPoint))
                    continue;

                e.Icon = item.Icon_24x24;
                e.Title = item.Name + " (" + item.NickName + ") " + item.TypeName;
                e.Text = item.Description;
                e.Description = item.VolatileData.ToString();

                return;
            }

            if (doGrouping){
                for(int i = 0; i < unitBoxes.Count; i++){

                    // The capsule box is an integer rectangle, so the canvas point is truncated
                    // before the test.
                    Rectangle r = unitBoxes[i].Box;
                    if(!r.Contains(new Point((int)canvasPoint.X, (int)canvasPoint.Y)))
                        continue;

                    EvaluationUnit unit = comp.EvaluationUnits.EvalUnits[i];

                    e.Title = unit.Name;
                    e.Text = unit.Description;

                    RuntimeMessageContainer messages = unit.Messages;
                    if (messages.Messages.Count > 0){
                        // Each runtime message of the unit is appended on its own line.
                        for (int j = 0; j < messages.Messages.Count; j++)
                            e.Description += messages.Messages[j].Message + "\n";
                    }

                    return;
                }
            }

            // Reached only when the point lies in no slot and, when grouping, in no unit capsule.
            e.Icon = comp.Icon_24x24;
            e.Title = PathName;
            e.Text = comp.Description;
            e.Description = comp.InstanceDescription;
        }

        /// <summary>
        /// The whole Bounds, including the slot strip, counts as the pick region, so clicking the
        /// strip selects the component.
        /// </summary>
        public override bool IsPickRegion(PointF pt)
        {
            return Bounds.Contains(pt);
        }

        public override bool HasInputGrip
        {
            get { return true; }
        }
        public override bool HasOutputGrip
        {
            get { return true; }
        }

        #endregion


        #region Rendering Wires

        /// <summary>
        /// A 4-pixel pen with a round start and the custom wire arrow end.
        /// </summary>
        public static Pen SourceWire_Thick(Color c)
        {
            Pen p = new Pen(c, 4f);
            p.StartCap = LineCap.Round;
            p.CustomEndCap = WireArrow();
            return p;
        }

        /// <summary>
        /// A 1-pixel version of the wire pen; all wires in Render use it.
        /// </summary>
        public static Pen SourceWire_Thin(Color c)
        {
            Pen p = new Pen(c, 1f);
            p.StartCap = LineCap.Round;
            p.CustomEndCap = WireArrow();
            return p;
        }

        /// <summary>
        /// The cap's stroke path is a circle of diameter 1.2 centered on the line end, which scales
        /// with the pen width, and the base cap is an arrow anchor.
        /// </summary>
        public static CustomLineCap WireArrow()
        {

            GraphicsPath gp = new GraphicsPath();
            gp.AddEllipse(-0.6f, -0.6f, 1.2f, 1.2f);

            CustomLineCap clc = new CustomLineCap(null, gp, LineCap.ArrowAnchor);
            clc.SetStrokeCaps(LineCap.Flat, LineCap.Flat);

            gp.Dispose();
            return clc;
        }

        /// <summary>
        /// Builds a Bezier from the anchor to the top center of the target. Both control points are
        /// offset vertically by half the vertical gap, with at least 5. For example, anchor y 100
        /// and target top 40 give a gap of 60 and control points at y 130 and 10, so the wire
        /// leaves downward and arrives from above.
        /// </summary>
        public static GraphicsPath FloatingTargetWirePath(PointF anchor, RectangleF target)
        {
            PointF end = new PointF(target.X + 0.5f * target.Width, target.Top);

            float fixlength = Math.Abs(anchor.Y - end.Y);
            if (fixlength < 5)
                fixlength = 5;

            //Rendering the wire
            GraphicsPath gps2 = new GraphicsPath();

            PointF p1 = new PointF(anchor.X, anchor.Y + fixlength / 2);
            PointF p2 = new PointF(end.X, end.Y - fixlength / 2);

            gps2.AddBezier(anchor, p1, p2, end);

            return gps2;
        }



        /// <summary>
        /// Builds an orthogonal polyline from the source pivot to the left middle of the target
        /// (propagate) or the right middle (otherwise). It returns null when the target has no
        /// attributes. For example, start (100, 200) with end (300, 150) is clear by more than 15,
        /// so the path is (100, 200) to (100, 150) to (300, 150); otherwise it detours 15 above the
        /// target's top-level bounds and enters from 15 outside the edge.
        /// </summary>
        public static GraphicsPath createWire(IGH_Param source, IGH_Param target, bool propagate)
        {
            GraphicsPath gps2 = new GraphicsPath();

            PointF start = source.Attributes.Pivot;

            if(target.Attributes == null)
                return null;

            // Uses the bounds of the top-level object, so the detour clears the whole owning
            // component and not just the parameter.
            RectangleF tra = target.Attributes.GetTopLevel.Bounds;

            ///THE BACK OF THE COMPONENT
            if (propagate){

                PointF end2 = new PointF(target.Attributes.Bounds.Left, target.Attributes.Bounds.Top + 0.5f * target.Attributes.Bounds.Height);

                if (end2.X - 15 > start.X){
                    PointF A = new PointF(start.X, end2.Y);
                    gps2.AddLine(start, A);
                    gps2.AddLine(A, end2);
                }else{

                    PointF A = new PointF(start.X, tra.Y - 15);
                    PointF B = new PointF(end2.X - 15, tra.Y - 15);
                    PointF C = new PointF(end2.X - 15, end2.Y);

                    gps2.AddLine(start, A);
                    gps2.AddLine(A, B);
                    gps2.AddLine(B, C);
                    gps2.AddLine(C, end2);
                }

            }else{

                PointF end2 = new PointF(target.Attributes.Bounds.Right, target.Attributes.Bounds.Top + 0.5f * target.Attributes.Bounds.Height);

                if (end2.X + 15 < start.X){
                    PointF A = new PointF(start.X, end2.Y);
                    gps2.AddLine(start, A);
                    gps2.AddLine(A, end2);
                }else{

                    PointF A = new PointF(start.X, tra.Y - 15);
                    PointF B = new PointF(end2.X + 15, tra.Y - 15);
                    PointF C = new PointF(end2.X + 15, end2.Y);

                    gps2.AddLine(start, A);
                    gps2.AddLine(A, B);
                    gps2.AddLine(B, C);
                    gps2.AddLine(C, end2);
                }
            }

            return gps2;
        }


        /// <summary>
        /// Builds a horizontal S-shaped Bezier running from B to A. The handle length is the larger
        /// of half the horizontal gap and 0.75 of the vertical gap. For example, A (0, 0) and B
        /// (100, 40) give max(50, 30) = 50, so the control points are (50, 40) and (50, 0).
        /// </summary>
        public static GraphicsPath ConnectionPath(PointF A, PointF B)
        {
            PointF p1, p2;

            float vertical_dist = 0.75f * Math.Abs((float)(B.Y - A.Y));
            float horizontal_dist = (float)(0.5f * Math.Abs((float)(B.X - A.X)));

            if (horizontal_dist < vertical_dist)
                horizontal_dist = vertical_dist;

            p1 = new PointF(A.X + horizontal_dist, A.Y);
            p2 = new PointF(B.X - horizontal_dist, B.Y);

            GraphicsPath gps = new GraphicsPath();
            gps.AddBezier(B, p2, p1, A);
            return gps;
        }



        /// <summary>
        /// Builds a closed triangle centered on center. The vertical form has its base at the top
        /// and its apex at the bottom center; the horizontal form has its base on the left and its
        /// apex at the right middle.
        /// </summary>
        public static GraphicsPath createTriangle(PointF center, float width, float height, bool vertical)
        {
            float w = width / 2;
            float h = height / 2;

            GraphicsPath gp = new GraphicsPath();

            if (vertical)
            {
                gp.AddLine(center.X - w, center.Y - h, center.X + w, center.Y - h);
                gp.AddLine(center.X + w, center.Y - h, center.X, center.Y + h);
                gp.AddLine(center.X, center.Y + h, center.X - w, center.Y - h);
                gp.CloseFigure();
            }
            else
            {
                gp.AddLine(center.X - w, center.Y - h, center.X + w, center.Y);
                gp.AddLine(center.X + w, center.Y, center.X - w, center.Y + h);
                gp.AddLine(center.X - w, center.Y + h, center.X - w, center.Y - h);
                gp.CloseFigure();
            }

            return gp;
        }

        /// <summary>
        /// Builds a triangle cut off at split, a fraction of its length measured from the base,
        /// giving a trapezoid whose cut edge is scaled by 1 - split. For example, a vertical shape
        /// with width 10, height 20 and split 0.5 runs from a full base at center.Y - 10 to a cut
        /// at center.Y with half-width 2.5.
        /// </summary>
        public static GraphicsPath createTriangle(PointF center, float split, float width, float height, bool vertical)
        {
            float m = 1 - split;
            float w = width / 2;
            float h = height / 2;

            GraphicsPath gp = new GraphicsPath();

            if (vertical)
            {

                float split_height = height * split;

                gp.AddLine(center.X - w, center.Y - h, center.X + w, center.Y - h);
                gp.AddLine(center.X + w, center.Y - h, center.X + w * m, center.Y - h + split_height);
                gp.AddLine(center.X + w * m, center.Y - h + split_height, center.X - w * m, center.Y - h + split_height);
                gp.AddLine(center.X - w * m, center.Y - h + split_height, center.X - w, center.Y - h);
                gp.CloseFigure();
            }
            else
            {
                float split_width = width * split;

                gp.AddLine(center.X - w, center.Y - h, center.X - w + split_width, center.Y - h * m);
                gp.AddLine(center.X - w + split_width, center.Y - h * m, center.X - w + split_width, center.Y + h * m);
                gp.AddLine(center.X - w + split_width, center.Y + h * m, center.X - w, center.Y + h);
                gp.AddLine(center.X - w, center.Y + h, center.X - w, center.Y - h);
                gp.CloseFigure();
            }

            return gp;
        }


        /// <summary>
        /// CornerRadius is passed as the arc's ellipse width and height, so the visible corner
        /// radius is half of it. The four arcs run clockwise from the top left, and CloseAllFigures
        /// joins them with straight edges.
        /// </summary>
        public static GraphicsPath createRoundRectangleF(RectangleF Bounds, float CornerRadius)
        {
            GraphicsPath roundedrect = new GraphicsPath();

            //top left
            roundedrect.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);

            //top right
            roundedrect.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);

            //bottom right
            roundedrect.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);

            //bottom left
            roundedrect.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);

            roundedrect.CloseAllFigures();

            return roundedrect;
        }


        /// <summary>
        /// Ends the wire on the target's top edge at an x clamped into its horizontal span: the
        /// left edge when the target is right of the anchor, the right edge when it is left, and
        /// otherwise straight below the anchor. The Bezier handles are vertical, half the vertical
        /// gap long, with at least 5.
        /// </summary>
        public static GraphicsPath LinkedControllerPath(PointF anchor, RectangleF target)
        {
            float x = 0;
            if (target.X > anchor.X){
                x = target.X;
            }
            else if (target.X + target.Width < anchor.X){
                x = target.X + target.Width;
            }
            else{
                x = anchor.X;
            }

            PointF end = new PointF(x, target.Top);

            float fixlength = Math.Abs(anchor.Y - end.Y);
            if (fixlength < 5)
                fixlength = 5;

            //Rendering the wire
            GraphicsPath gps2 = new GraphicsPath();

            PointF p1 = new PointF(anchor.X, anchor.Y + fixlength / 2);
            PointF p2 = new PointF(end.X, end.Y - fixlength / 2);

            gps2.AddBezier(anchor, p1, p2, end);

            return gps2;
        }

        /// <summary>
        /// Ends at the target's left middle for side 0 and its right middle for any other side. The
        /// first handle points down from the anchor and the second points outward from that side,
        /// each half the vertical gap long with at least 5. For example, anchor (100, 200) and a
        /// target with left 300, top 140 and height 20 end at (300, 150), with control points (100,
        /// 225) and (275, 150).
        /// </summary>
        public static GraphicsPath LinkedTargetWirePath(PointF anchor, RectangleF target, int side)
        {
             //Rendering the wire
            GraphicsPath gps2 = new GraphicsPath();

            if (side == 0){
   
                PointF end = new PointF(target.Left, target.Top + 0.5f * target.Height);

                float fixlength = Math.Abs(anchor.Y - end.Y);
                if (fixlength < 5)
                    fixlength = 5;

                PointF p1 = new PointF(anchor.X, anchor.Y + fixlength / 2);
                PointF p2 = new PointF(end.X - fixlength / 2, end.Y);

                gps2.AddBezier(anchor, p1, p2, end);

            }else{

                PointF end = new PointF(target.Right, target.Top + 0.5f * target.Height);

                float fixlength = Math.Abs(anchor.Y - end.Y);
                if (fixlength < 5)
                    fixlength = 5;

                PointF p1 = new PointF(anchor.X, anchor.Y + fixlength / 2);
                PointF p2 = new PointF(end.X + fixlength / 2, end.Y);

                gps2.AddBezier(anchor, p1, p2, end);
  
            }

            return gps2;
        }


        #endregion
    }
}
