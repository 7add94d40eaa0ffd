/*
 * Tracks the objects in one Grasshopper document by listening for objects being added and deleted.
 * Each added object is stored under its InstanceGuid string and gets ObjectChanged and
 * SolutionExpired handlers; a component's input and output parameters are also stored and get
 * ObjectChanged handlers. Deleting an object removes these entries and handlers again. Only
 * objects added after StartWatching are tracked, because registration happens only through the
 * ObjectsAdded event.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace Octopus.Loop
{
    public class DocumentWatcher
    {
        /// <summary>
        /// One delegate for each event type is shared by every watched object, so each += in
        /// RegisterObjectHandler has a matching -= in UnregisterObjectHandler.
        /// </summary>
        private IGH_DocumentObject.ObjectChangedEventHandler handler;
        private IGH_DocumentObject.SolutionExpiredEventHandler solutionHandler;

        /// <summary>
        /// Maps InstanceGuid strings to top-level objects; a key here marks an object that already
        /// has handlers attached.
        /// </summary>
        private Dictionary<string, IGH_DocumentObject> objects;
        /// <summary>
        /// Maps InstanceGuid strings to the input and output parameters of registered components.
        /// </summary>
        private Dictionary<string, IGH_DocumentObject> parameters;

        private GH_Document document;
        private GH_Document.ObjectsAddedEventHandler objectAddedHandler;
        private GH_Document.ObjectsDeletedEventHandler objectDeletedHandler;

        public DocumentWatcher()
        {
            objects = new Dictionary<string, IGH_DocumentObject>();
            parameters = new Dictionary<string, IGH_DocumentObject>();

            this.handler = new IGH_DocumentObject.ObjectChangedEventHandler(ObjectChanged);
            this.solutionHandler = new IGH_DocumentObject.SolutionExpiredEventHandler(SolutionExpired);

            this.objectAddedHandler = new GH_Document.ObjectsAddedEventHandler(ObjectsAdded);
            this.objectDeletedHandler = new GH_Document.ObjectsDeletedEventHandler(ObjectsDeleted);

        }

        public void StartWatching(GH_Document document)
        {
            // Only the first document passed in is attached; later calls are ignored while a
            // document is held.
            if (this.document == null)
            {
                this.document = document;
                this.document.ObjectsAdded += this.objectAddedHandler;
                this.document.ObjectsDeleted += this.objectDeletedHandler;
            }
        }

        public void Stop()
        {
            // Detaches only the document-level add and delete handlers.
            if (this.document != null)
            {
                this.document.ObjectsAdded -= this.objectAddedHandler;
                this.document.ObjectsDeleted -= this.objectDeletedHandler;
            }
        }

        private void ObjectsAdded(object sender, GH_DocObjectEventArgs e)
        {
            // Each object in one add event goes through RegisterObjectHandler.
            for (int i = 0; i < e.Objects.Count; i++)
            {
                IGH_DocumentObject obj = e.Objects[i];
                this.RegisterObjectHandler(obj);
            }
        }

        private void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            for (int i = 0; i < e.Objects.Count; i++)
            {
                IGH_DocumentObject obj = e.Objects[i];
                this.UnregisterObjectHandler(obj);
            }
        }

        private void SolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
        }


        private void RegisterObjectHandler(IGH_DocumentObject obj)
        {
            string guid = obj.InstanceGuid.ToString();
            // The guid check means an object that is reported twice is subscribed only once.
            if (!this.objects.ContainsKey(guid))
            {
                this.objects.Add(guid, obj);
                obj.ObjectChanged += this.handler;
                obj.SolutionExpired += this.solutionHandler;

                // For components, every input and output parameter is stored by its own guid and
                // gets only the ObjectChanged handler, not SolutionExpired.
                if (obj is IGH_Component)
                {
                    IGH_Component c = (IGH_Component)obj;
                    for (int i = 0; i < c.Params.Input.Count; i++)
                    {
                        IGH_Param p = c.Params.Input[i];
                        // Dictionary.Add throws if this parameter guid is already a key.
                        this.parameters.Add(p.InstanceGuid.ToString(), p);
                        p.ObjectChanged += this.handler;
                    }
                    for (int i = 0; i < c.Params.Output.Count; i++)
                    {
                        IGH_Param p = c.Params.Output[i];
                        this.parameters.Add(p.InstanceGuid.ToString(), p);
                        p.ObjectChanged += this.handler;
                    }
                }
            }
        }

        private void UnregisterObjectHandler(IGH_DocumentObject obj)
        {
            string guid = obj.InstanceGuid.ToString();
            // Deleted objects that were never registered, such as those present before
            // StartWatching, are skipped.
            if (this.objects.ContainsKey(guid))
            {
                this.objects.Remove(guid);
                obj.ObjectChanged -= this.handler;
                obj.SolutionExpired -= this.solutionHandler;

                // Removes the same parameter entries and handlers that RegisterObjectHandler added
                // for a component.
                if (obj is IGH_Component)
                {
                    IGH_Component c = (IGH_Component)obj;
                    for (int i = 0; i < c.Params.Input.Count; i++)
                    {
                        IGH_Param p = c.Params.Input[i];
                        this.parameters.Remove(p.InstanceGuid.ToString());
                        p.ObjectChanged -= this.handler;
                    }
                    for (int i = 0; i < c.Params.Output.Count; i++)
                    {
                        IGH_Param p = c.Params.Output[i];
                        this.parameters.Remove(p.InstanceGuid.ToString());
                        p.ObjectChanged -= this.handler;
                    }
                }
            }
        }

        private void ObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
        }

    }
}
