/*
 * Keeps a registry of IterController objects, each stored both in an ordered list and in a map
 * keyed by its id, so callers can walk them in registration order or look one up by id.
 * Registration stamps each controller with its id, names, description and list position. When a
 * canvas object is deleted, it is removed from the target list of every controller that holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI.Canvas;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Documentation;
using Grasshopper.Kernel.Attributes;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class ControllerManager
    {
        List<IterController> controller;
        Dictionary<string, IterController> controllerMap;
        IteratorComponent _owner;
        public ControllerManager(IteratorComponent owner)
        {
            this._owner = owner;
            this.controller = new List<IterController>();
            this.controllerMap = new Dictionary<string, IterController>();
        }
        public void Clear()
        {
            this.controller.Clear();
            this.controllerMap.Clear();
        }
        public void RegisterController(string id, string name, string nickname, string description, IterController ctrl)
        {
            ctrl.Id = id;
            ctrl.Name = name;
            ctrl.NickName = nickname;
            ctrl.Description = description;
            // Index is read before the add, so it equals the controller's position in the list,
            // and after Clear the indexes restart at zero.
            ctrl.Index = this.controller.Count;
            controller.Add(ctrl);
            // A repeated id makes Dictionary.Add throw ArgumentException.
            controllerMap.Add(ctrl.Id, ctrl);
        }
        public void OnObjectDeleted(IGH_DocumentObject obj)
        {
            foreach (IterController ctrl in controller)
            {
                if (ctrl.Targets.Contains(obj))
                {
                    ctrl.RemoveTarget(obj);
                    continue;
                }
            }
        }

        public List<IterController> Controller
        {
            get { return this.controller; }
        }
        /// <summary>
        /// Returns null rather than throwing when no controller has the given id.
        /// </summary>
        public IterController GetController(string id)
        {
            IterController result = null;
            this.controllerMap.TryGetValue(id, out result);
            return result;
        }
    }
}
