/*
 * Keeps an iterator component's controllers in two forms, an ordered list and a lookup by id.
 * RegisterController writes the id, names and list position onto each controller, and
 * GetController finds one by id or returns null. OnObjectDeleted removes a deleted document object
 * from the targets of every controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
namespace Octopus.Loop
{
    public class ControllerManager
    {
        List<IterController> controller;
        Dictionary<string, IterController> controllerMap;
        IteratorComponent _owner;

        public ControllerManager(IteratorComponent owner)
        {
            _owner = owner;
            controller = new List<IterController>();
            controllerMap = new Dictionary<string, IterController>();
        }

        public void Clear()
        {
            controller.Clear();
            controllerMap.Clear();
        }




        public void RegisterController(string id, string name, string nickname, string description, IterController ctrl)
        {
            ctrl.Id = id;
            ctrl.Name = name;

            ctrl.NickName = nickname;

            ctrl.Description = description;

            // Index is the list position before adding, so the first controller gets 0.
            // Dictionary.Add throws ArgumentException when an id is registered twice.
            ctrl.Index = controller.Count;
            controller.Add(ctrl);
            controllerMap.Add(ctrl.Id, ctrl);
        }



        public void OnObjectDeleted(IGH_DocumentObject obj)
        {
            foreach(IterController ctr in controller)
            {
                if(ctr.Targets.Contains(obj))
                {
                    ctr.RemoveTarget(obj);
                }
            }
        }


        public IterController GetController(string id)
        {
            IterController param = null;
            controllerMap.TryGetValue(id, out param);
            return param;
        }


        public List<IterController> Controller
        {
            get
            {
                return controller;
            }
        }
    }
}
