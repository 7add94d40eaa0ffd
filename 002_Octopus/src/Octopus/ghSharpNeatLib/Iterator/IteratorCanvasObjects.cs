/*
 * Defines the on-canvas pieces of the iterator editor. IteratorObjectLayout is the abstract
 * geometry and selection contract for an IteratorObject. IterController is the base for
 * controllers: it keeps a typed list of Grasshopper target objects, expires them on demand and
 * persists its labels. IterSurrogate pairs a SurrogateParameter with an IterSurrogateLayout.
 * Whenever that layout's bounds or pivot move, it pushes a grip point back into the parameter, and
 * it draws the parameter as a box plus one wire per target from that grip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using GH_IO.Serialization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;

using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator
{
    /// <summary>
    /// Layouts hold a reference to their owning object. Subclasses decide how Pivot and Bounds
    /// interact and how hit-testing and drawing work.
    /// </summary>
    public abstract class IteratorObjectLayout
    {
        protected IteratorObject owner;

        public IteratorObjectLayout(IteratorObject owner) {
            this.owner = owner;
        }

        public abstract PointF Pivot
        { get; set; }
        public abstract RectangleF Bounds
        { get; set; }

        public abstract void render(IterCanvasRenderArgs args);

        /// <summary>
        /// The touching flag selects partial overlap versus full containment, as
        /// IterSurrogateLayout implements.
        /// </summary>
        public abstract bool insideArea(RectangleF rect, bool touching);

        public abstract void ExpireLayout();

        public abstract bool boundContain(PointF pt);

        public abstract bool Selected
        { get; set; }

        public IteratorObject Owner
        { get { return owner; } }

    }

    /// <summary>
    /// Subclasses supply the accepted target types, the assignable type, data handling and
    /// duplication. This base manages targets, labels and persistence.
    /// </summary>
    public abstract class IterController
    {
        private PointF grip;
        private RectangleF bounds;

        private string id;
        private string name;
        private string nick_name;
        private string description;

        private List<IGH_DocumentObject> targets;
        private Type[] accepted_types;
        private int index;
        private Type assignable_type;

        /// <summary>
        /// GetAcceptedTypes and GetAssignableType are virtual calls made here. They run before the
        /// derived constructor's body, so overrides must not depend on fields that body sets.
        /// </summary>
        public IterController(string id) {
            this.id = id;


            grip = new PointF();
            targets = new List<IGH_DocumentObject>();

            accepted_types = GetAcceptedTypes();
            assignable_type = GetAssignableType();
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public abstract void SetData(object data);

        public abstract Type[] GetAcceptedTypes();

        public abstract Type GetAssignableType();

        public abstract IterController Duplicate();

        /// <summary>
        /// The recompute argument is not used. Each target is always expired with recompute set to
        /// true.
        /// </summary>
        public virtual void ExpireSolution(bool recompute)
        {
            if (targets.Count == 0) {
                return;
            }

            for (int i = 0; i < targets.Count; i++) {
                targets[i].ExpireSolution(true);
            }
        }

        protected virtual bool OnTargetAdded(IGH_DocumentObject obj) { return true; }

        protected virtual void OnTargetRemoved(IGH_DocumentObject obj) { }

        /// <summary>
        /// Checks run in this order: exact accepted type, no duplicate, subclass veto via
        /// OnTargetAdded, then append. A false result means the list is unchanged.
        /// </summary>
        public bool AddTarget(IGH_DocumentObject obj) {
            if (!AcceptesTarget(obj)) {
                return false;
            }

            if ( targets.Contains(obj)) {
                return false;
            }

            if ( !OnTargetAdded(obj) ) {
                return false;
            }

            targets.Add(obj);

            return true;
        }

        public bool RemoveTarget(IGH_DocumentObject obj) {
            if ( !targets.Contains(obj)) {
                return false;
            }

            // The hook runs while the object is still in the target list.
            OnTargetRemoved(obj);

            targets.Remove(obj);

            return true;
        }


        /// <summary>
        /// Matching is by exact runtime type, so a subclass of an accepted type is rejected. An
        /// empty accepted-types array rejects everything.
        /// </summary>
        public bool AcceptesTarget(IGH_DocumentObject obj) {
            Type obj_type = obj.GetType();
            for ( int i = 0; i < accepted_types.Length; i++) {
                if (obj_type.Equals(accepted_types[i])) {
                        return true;
                }
            }
            return false;
        }

        public Type AssignableType
        {
            get { return assignable_type; }
        }

        public RectangleF Bounds
        {
            get { return bounds; }
            set { bounds = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string NickName
        {
            get { return nick_name; }
            set { nick_name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public Type[] AccpetedObjectTypes
        {
            get { return accepted_types; }
            set { accepted_types = value; }
        }

        public List<IGH_DocumentObject> Targets
        {
            get { return targets; }
        }

        public PointF getGrip() {
            return grip;
        }

        public virtual void setGrip(PointF pt) { 
            grip = pt;
        }

        /// <summary>
        /// Only the three text labels are written. The id, index, targets and grip are not
        /// persisted.
        /// </summary>
        public virtual bool Write(GH_IWriter writer) {
            writer.SetString("name", name);
            writer.SetString("nickname", nick_name);
            writer.SetString("description", description);
            return true;
        }

        public virtual bool Read(GH_IReader reader) {
            name = reader.GetString("name");
            nick_name = reader.GetString("nickname");
            description = reader.GetString("description");
            return true;
        }

        /// <summary>
        /// The copy gets its own target list holding the same objects, but shares the
        /// accepted-types array. The id, grip and bounds are not copied here.
        /// </summary>
        protected virtual void DuplicateData(IterController ctrl) {
            ctrl.index = index;
            ctrl.accepted_types = accepted_types;
            ctrl.assignable_type = assignable_type;
            ctrl.targets = new List<IGH_DocumentObject>();   
            ctrl.targets.AddRange(targets);  
            ctrl.name = name;
            ctrl.nick_name = nick_name;
            ctrl.description = description;

        }

    }

    public class IterSurrogate : IteratorObject
    {
        protected SurrogateParameter parameter;
        protected IterSurrogateLayout layout;

        public IterSurrogate(SurrogateParameter param) {
            parameter = param;
            createLayout();           
        }

        public SurrogateParameter Parameter
        {
            get { return parameter; }
        }

        /// <summary>
        /// Replaces any existing layout with a fresh one whose bounds and pivot start at zero.
        /// </summary>
        public void createLayout() {
            layout = new IterSurrogateLayout(this);
        }

        public IteratorObjectLayout Layout
        {
            get { return layout; }
            // Only an IterSurrogateLayout can be assigned; any other layout type throws
            // InvalidCastException.
            set { layout = (IterSurrogateLayout)value; }
        }
    }

    public class IterSurrogateLayout : IteratorObjectLayout
    {
        
        RectangleF bounds;
        PointF pivot;

        bool selected;

        public IterSurrogateLayout(IterSurrogate parent) : base(parent) {
            bounds = new RectangleF();
            pivot = new PointF();
        }

        /// <summary>
        /// Setting Bounds re-applies its corner through Pivot, which also repositions the grip.
        /// </summary>
        public override RectangleF Bounds
        {
            get { return bounds; }
            set {
                bounds = value;
                this.Pivot = new PointF(bounds.X, bounds.Y);
            }
        }

        public override bool boundContain(PointF pt) {
            return bounds.Contains(pt);
        }

        /// <summary>
        /// Moving the pivot moves the box's top-left corner and puts the grip at the middle of its
        /// left edge. For example, bounds (10, 20, 100, 30) give a grip of (10, 35). If the height
        /// is still 0, the grip sits on the pivot itself.
        /// </summary>
        public override PointF Pivot
        {
            get { return pivot; }
            set { 
                pivot = value;
                bounds.X = pivot.X;
                bounds.Y = pivot.Y;
                ((IterSurrogate)owner).Parameter.setGrip(new PointF(bounds.X, bounds.Y + (bounds.Height / 2)));
            }
        }

        /// <summary>
        /// The first four checks reject boxes that are fully apart; edges that exactly meet still
        /// count as overlapping. With touching set, any overlap passes. Otherwise the box must lie
        /// fully inside rect. For example, box x 0–10 against rect x 5–20 passes when touching and
        /// fails otherwise.
        /// </summary>
        public override bool insideArea(RectangleF rect, bool touching) {
            if (bounds.X > rect.Right) {
                return false;
            }

            if (bounds.Right < rect.X){
                return false;
            }
        

            if ( bounds.Bottom < rect.Y ) {
                return false;
            }

            if ( bounds.Y > rect.Bottom ) {
                return false;
            }

            if (touching) {
                return true;
            }

            if ( bounds.Right > rect.Right ) {
                return false;
            }

            if ( bounds.X < rect.X ) {
                return false;
            }

            if ( bounds.Bottom > rect.Bottom ) {
                return false;
            }

            if ( bounds.Y < rect.Y ) {
                return false;
            }

          return true;
        }

        public override bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        public override void ExpireLayout() {
        }

        /// <summary>
        /// Drawing is split by channel so wires can be drawn on a separate pass from the boxes.
        /// </summary>
        public override void render(IterCanvasRenderArgs args) {
            SurrogateParameter surr = ((IterSurrogate)owner).Parameter;

            PointF grip = surr.GetGrip();
           
            if (args.channel == IteratorCanvas.Render_Channel.WIRES) {

                // One wire runs from this surrogate's grip to each target's grip, as reported by
                // that target's GetGrip.
                for (int i = 0; i < surr.Targets.Count; i++) {
                    GraphicsPath pth = IteratorCanvas.draw_wire(grip, surr.Targets[i].GetGrip(), false);
                    args.g.DrawPath( new System.Drawing.Pen(System.Drawing.Color.FromArgb(200, 0, 0, 0), 4), pth) ;

                }
            }
            else if (args.channel == IteratorCanvas.Render_Channel.OBJECTS) {
                // rect is bounds inset by 1 on each side; its rounded outline is the inner
                // gradient border.
                RectangleF rect = new RectangleF(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
                GraphicsPath objp = IteratorCanvas.getRoundRectangleF(bounds, 6);
                GraphicsPath nodep = IteratorCanvas.getRoundRectangleF(rect, 3);

                args.g.FillEllipse(new SolidBrush(Color.White), grip.X - 4, grip.Y - 4, 8, 8);
                args.g.DrawEllipse(new System.Drawing.Pen(Color.Black, 2), grip.X - 4, grip.Y - 4, 8, 8);
                LinearGradientBrush brsh = new LinearGradientBrush(this.bounds, Color.FromArgb(200, 250, 250, 250), Color.FromArgb(100, 0, 0, 0), LinearGradientMode.Vertical);
                    
                Color col = Color.White;
                // The fill colour depends only on the selection flag.
                if (selected) {
                    col = Color.FromArgb(255, 150, 255, 0);
                }
                else {
                    col = Color.FromArgb(255, 255, 150, 0);
                }
                args.g.FillPath(new SolidBrush(col), objp);
                args.g.DrawPath(new System.Drawing.Pen(brsh, 2), nodep);
                args.g.DrawPath(new System.Drawing.Pen(new SolidBrush(Color.Black), 1), objp);
                StringFormat sFormat = new StringFormat();
                sFormat.FormatFlags = StringFormatFlags.NoWrap;
                sFormat.Alignment = StringAlignment.Center;
                sFormat.LineAlignment = StringAlignment.Center;
                // The name is drawn centred in the bounds on one line, without wrapping.
                args.g.DrawString(surr.Name, new System.Drawing.Font("Arial", 10), new SolidBrush(Color.Black), this.bounds, sFormat);
            }
        }
    }
}
