/*
 * Base for controllers that hold a set of Grasshopper document objects as targets and push data
 * into them. Subclasses name the exact object types a controller accepts and its I-O type.
 * AddTarget filters candidates by those types, rejects duplicates and lets OnTargetAdded veto a
 * candidate before it is stored. SetData is left to subclasses, while ExpireSolution expires every
 * stored target so Grasshopper recomputes it. Write and Read persist only the name, nickname and
 * description, and Duplicate relies on DuplicateData to copy state into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;

namespace iterator
{
    public abstract class IterController
    {
        /// <summary>
        /// DuplicateData does not copy the grip point, the canvas bounds or the id, and Write does
        /// not store them.
        /// </summary>
        PointF grip = new PointF();
        RectangleF bounds = new RectangleF();
        string id = null;

        string name = null;
        string nick_name = null;
        string description = null;

        List<IGH_DocumentObject> targets = null;
        Type[] accepted_types = null;
        int index = 0;

        Type assignable_type = null;

        /// <summary>
        /// GetAcceptedTypes and GetAssignableType are called from this base constructor, so
        /// subclass overrides run before the subclass constructor body and must not depend on
        /// fields that body sets.
        /// </summary>
        public IterController(string id) {
            this.id = id;
            grip = new PointF();
            targets = new List<IGH_DocumentObject>();
            accepted_types = GetAcceptedTypes();
            assignable_type = GetAssignableType();
        }

        public abstract void SetData(object data);

        public virtual void ExpireSolution(bool recompute) {
            if (targets.Count == 0) return;
            for (int i = 0; i < targets.Count; i++) {
                targets[i].ExpireSolution(true);
            }
        }
        public String Id {
            get { return id; }
            set { id = value; }
        }

        public abstract Type[] GetAcceptedTypes();

        /// <summary>
        /// Defines the base assignable type to be used for I-O.
        /// </summary>
        /// <returns></returns>
        public abstract Type GetAssignableType();

        /// <summary>
        /// Called by inherited classes to handle custom logic buildup after a target has been added to the controller.
        /// </summary>
        protected virtual bool OnTargetAdded(IGH_DocumentObject obj){
            return true;
        }

        protected virtual void OnTargetRemoved(IGH_DocumentObject obj) { 
        }

        /// <summary>
        /// Adds a target document object to be controlled by this particular controller instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if the object was accepted as a target, false otherwise.</returns>
        public bool AddTarget(IGH_DocumentObject obj) {
            // The checks run in this order so OnTargetAdded only sees objects of an accepted type
            // that are not already targets; if it returns false, the list stays unchanged.
            if (!AcceptesTarget(obj)) return false;
            if (targets.Contains(obj)) return false;
            if (!OnTargetAdded(obj)) return false;
            targets.Add(obj);
            return true;
        }

        public bool RemoveTarget(IGH_DocumentObject obj) {
            if (!targets.Contains(obj)) return false;
            // The hook runs while the object is still in the list.
            OnTargetRemoved(obj);
            targets.Remove(obj);
            return true;
        }

        public bool AcceptesTarget(IGH_DocumentObject obj) {
            // Matching is by exact runtime type, so a subclass of an accepted type is rejected; a
            // null obj throws NullReferenceException here.
            Type obj_type = obj.GetType();
            for (int i = 0; i < accepted_types.Length; i++) {
                if (obj_type.Equals(accepted_types[i])) return true;
            }
            return false;
        }

        public Type AssignableType {
            get {
                return assignable_type;
            }
        }

        public RectangleF Bounds {
            get { return bounds; }
            set { bounds = value; }
        }
        public int Index {
            get { return index; }
            set { index = value; }
        }
        public String Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }
        public String NickName {
            get {
                return nick_name;
            }
            set {
                nick_name = value;
            }
        }
        public String Description {
            get {
                return description;
            }
            set {
                description = value;
            }
        }
        /// <summary>
        /// Replacing this array after construction changes what AddTarget accepts, but targets
        /// already added are kept.
        /// </summary>
        public Type[] AccpetedObjectTypes {
            get { return accepted_types; }
            set { accepted_types = value; }
        }

        public List<IGH_DocumentObject> Targets {
            get { return targets; }
        }

        public PointF getGrip() {
            return grip;
        }

        public virtual void setGrip(PointF pt){
            grip = pt;
        }

        public virtual bool Write(GH_IWriter writer) {
            // Only the three descriptive strings are stored; targets and index are not, so they
            // must be rebuilt after Read.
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

        protected virtual void DuplicateData(IterController ctrl) {
            ctrl.index = index;
            // The copy shares this accepted type array but gets a new target list holding the same
            // target objects, so adding or removing targets on one controller does not change the
            // other.
            ctrl.accepted_types = accepted_types;
            ctrl.assignable_type = assignable_type;
            ctrl.targets = new List<IGH_DocumentObject>();
            ctrl.targets.AddRange(targets);
            ctrl.name = name;
            ctrl.nick_name = nick_name;
            ctrl.description = description;
        }

        public abstract IterController Duplicate();
    }
}
