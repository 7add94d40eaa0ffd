/*
 * Pushes data into a set of Grasshopper document objects and then expires their solutions.
 * Subclasses decide how data is applied and which types are accepted or assignable. The base keeps
 * the target list and guards additions against wrong types and duplicates. It also holds layout
 * state (grip, bounds, index) and the descriptive strings. DuplicateData copies the base fields
 * onto another controller, and Write/Read persist only the three strings.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;

using Grasshopper.Kernel;

using GH_IO.Serialization;

namespace Octopus.Loop
{
    public abstract class IterController
    {
        protected PointF grip;
        protected RectangleF bounds;
        protected string id;
        protected string name, nick_name, description;
        protected List<IGH_DocumentObject> targets;
        protected Type[] accepted_types;
        protected int index;

        protected Type assignable_type;

        public IterController(string id)
        {
            this.id = id;
            grip = new PointF();
            targets = new List<IGH_DocumentObject>();
            // GetAcceptedTypes and GetAssignableType are virtual calls made from the base
            // constructor, so overrides run before the subclass constructor body and must not rely
            // on fields it sets.
            accepted_types = GetAcceptedTypes();
            assignable_type = GetAssignableType();
        }

        public abstract void SetData(object data);
        public abstract Type[] GetAcceptedTypes();
        public abstract Type GetAssignableType();

        public abstract IterController Duplicate();

        /// <summary>
        /// Calls ExpireSolution(true) on every target whatever recompute holds; with no targets
        /// nothing happens.
        /// </summary>
        public virtual void ExpireSolution(bool recompute)
        {
            if (targets.Count == 0)
            {
                return;
            }
            for (int i=0;i<targets.Count;i++)
            {
                targets[i].ExpireSolution(true);
            }
        }

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Runs in AddTarget after the type and duplicate checks; returning false vetoes the
        /// addition, and the base accepts everything.
        /// </summary>
        protected virtual bool OnTargetAdded(IGH_DocumentObject obj)
        {
            return true;
        }
        protected virtual void OnTargetRemoved(IGH_DocumentObject obj)
        {
        }

        /// <summary>
        /// Adds obj only if its exact type is accepted, it is not already listed and OnTargetAdded
        /// agrees; any rejection returns false and leaves the list unchanged.
        /// </summary>
        public bool AddTarget(IGH_DocumentObject obj)
        {
            if (!AcceptesTarget(obj))
            {
                return false;
            }
            if (targets.Contains(obj))
            {
                return false;
            }
            if (!OnTargetAdded(obj))
            {
                return false;
            }
            targets.Add(obj);
            return true;
        }

        public bool RemoveTarget(IGH_DocumentObject obj)
        {
            if (!targets.Contains(obj))
            {
                return false;
            }
            OnTargetRemoved(obj);
            targets.Remove(obj);
            return true;
        }

        /// <summary>
        /// Compares the exact runtime type with Equals, so an instance of a subclass of an accepted
        /// type is rejected; a null obj throws at GetType.
        /// </summary>
        public bool AcceptesTarget(IGH_DocumentObject obj)
        {
            Type objType = obj.GetType();
            for (int i = 0; i < accepted_types.Length;i++)
            {
                if (objType.Equals(accepted_types[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public Type AssignableType
        {
            get
            {
                return assignable_type;
            }
        }

        public RectangleF Bounds{
            get
            {
                return bounds;
            }
            set
            {
                bounds = value;
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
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
            get
            {
                return targets;
            }
        }

        public PointF getGrip()
        {
            return grip;
        }

        public virtual void setGrip(PointF pt)
        {
            grip = pt;
        }
     
        /// <summary>
        /// Only name, nickname and description are stored; id, index, grip, bounds and targets are
        /// not written.
        /// </summary>
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetString("name", name);
            writer.SetString("nickname", nick_name);
            writer.SetString("description", description);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            name = reader.GetString("name");
            nick_name = reader.GetString("nickname");
            description = reader.GetString("description");
            return true;
        }

        /// <summary>
        /// Targets go into a new list holding the same objects, while the accepted type array is
        /// shared by reference; id, grip and bounds are not copied.
        /// </summary>
        protected virtual void DuplicateData(IterController ctrl)
        {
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
}
