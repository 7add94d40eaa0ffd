/*
 * Keeps the iterator's controllers both in a list, in the order they were registered, and in a map
 * keyed by id. Deleting a document object removes it from the targets of any controller that holds
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using GH_IO;
using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using iterator.graph;
using Grasshopper.Kernel.Types;

namespace iterator
{
  public class ControllerManager
  {
    List<IterController> controller;
    Dictionary<string, IterController> controllerMap;
    IteratorComponent _owner;

    public ControllerManager(IteratorComponent owner) {
      this._owner = owner;
      this.controller = new List<IterController>();
      this.controllerMap = new Dictionary<string, IterController>();
    }

    public void Clear() {
      this.controller.Clear();
      this.controllerMap.Clear();
    }

    /// <summary>
    /// Index is set to the current count, so it equals the controller's position in the list. The
    /// list append happens before the map insert, so a duplicate id makes Dictionary.Add throw only
    /// after the controller is already in the list.
    /// </summary>
    public void RegisterController(string id, string name, string nickname,string description, IterController ctrl)
    {
      ctrl.Id = id;
      ctrl.Name = name;
      ctrl.NickName = nickname;
      ctrl.Description = description;
      ctrl.Index = controller.Count;
      controller.Add(ctrl);
      controllerMap.Add(ctrl.Id, ctrl);
    }

    /// <summary>
    /// Only controllers that currently target the object get RemoveTarget.
    /// </summary>
    public void OnObjectDeleted(IGH_DocumentObject obj) {
      foreach (IterController ctrl in controller) {
        if (ctrl.Targets.Contains(obj)) {
          ctrl.RemoveTarget(obj);
        }
      }
    }

    /// <summary>
    /// An unknown id gives null rather than an exception.
    /// </summary>
    public IterController GetController(string id) {
      IterController ctrl = null;
      controllerMap.TryGetValue(id, out ctrl);
      return ctrl;
    }

    public List<IterController> Controller
    {
      get { return controller; }
    }


  }
}
