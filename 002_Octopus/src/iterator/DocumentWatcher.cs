/*
 * Tracks objects added to and removed from one Grasshopper document and attaches change handlers
 * to them. StartWatching subscribes to the document's add and delete events. Each added object is
 * recorded by instance id and gets ObjectChanged and SolutionExpired handlers; a component's input
 * and output parameters also get ObjectChanged handlers. Deleting an object reverses those steps.
 * Stop unsubscribes from the document events but leaves the per-object handlers in place.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace iterator
{
    public class DocumentWatcher
    {
        /// <summary>
        /// Each delegate is created once in the constructor, so the same instance is passed to
        /// every += and the matching -=.
        /// </summary>
        private IGH_DocumentObject.ObjectChangedEventHandler handler;
        private IGH_DocumentObject.SolutionExpiredEventHandler solutionHandler;
        /// <summary>
        /// Watched objects keyed by instance id string; a key here means the object's handlers are
        /// attached.
        /// </summary>
        private Dictionary<string, IGH_DocumentObject> objects;
        /// <summary>
        /// Parameters of watched components, keyed by instance id string.
        /// </summary>
        private Dictionary<string, IGH_DocumentObject> parameters;
        private GH_Document document;
        private GH_Document.ObjectsAddedEventHandler objectAddedHandler;
        private GH_Document.ObjectsDeletedEventHandler objectDeletedHandler;
        

        public DocumentWatcher()
        {
            this.objects = new Dictionary<string, IGH_DocumentObject>();
            this.parameters = new Dictionary<string, IGH_DocumentObject>();
            this.handler = new IGH_DocumentObject.ObjectChangedEventHandler(ObjectChanged);
            this.solutionHandler = new IGH_DocumentObject.SolutionExpiredEventHandler(SolutionExpired);
            this.objectAddedHandler = new GH_Document.ObjectsAddedEventHandler(ObjectsAdded);
            this.objectDeletedHandler = new GH_Document.ObjectsDeletedEventHandler(ObjectsDeleted);
        }

        /// <summary>
        /// Only the first call has an effect: document is never reset, Stop included, so later
        /// calls return without subscribing, even with another document. Objects already present
        /// when watching starts are not registered; only later additions are.
        /// </summary>
        public void StartWatching(GH_Document document)
        {
            if (this.document == null)
            {
                this.document = document;
                this.document.ObjectsAdded += objectAddedHandler;
                this.document.ObjectsDeleted += objectDeletedHandler;
            }
        }

        public void Stop()
        {
            if (document != null)
            {
                document.ObjectsAdded -= objectAddedHandler;
                document.ObjectsDeleted -= objectDeletedHandler;
            }
        }

        private void ObjectsAdded(System.Object sender, GH_DocObjectEventArgs e)
        {
            for (int i = 0; i < e.Objects.Count; i++)
            {
                IGH_DocumentObject obj = e.Objects[i];
                this.RegisterObjectHandler(obj);
            }
        }

        private void ObjectsDeleted(System.Object sender , GH_DocObjectEventArgs e)
        {
            for (int i = 0; i < e.Objects.Count; i++)
            {
                IGH_DocumentObject obj = e.Objects[i];
                this.UnregisterObjectHandler(obj);
            }
        }

        private void SolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {}

        private void RegisterObjectHandler( IGH_DocumentObject obj )
        {
            string iid = obj.InstanceGuid.ToString();
            // A second add event for the same instance id is ignored, so handlers are not attached
            // twice.
            if (!objects.ContainsKey(iid))
            {
                this.objects.Add(iid, obj);
                obj.ObjectChanged += handler;
                obj.SolutionExpired += solutionHandler;

                if (obj is IGH_Component)
                {
                    IGH_Component comp = (IGH_Component)obj;

                    for (int i = 0; i < comp.Params.Input.Count; i++)
                    {
                        IGH_Param param = comp.Params.Input[i];
                        // Dictionary.Add throws if this parameter id is already recorded.
                        this.parameters.Add(param.InstanceGuid.ToString(), param);
                        param.ObjectChanged += handler;
                    }

                    for (int i = 0; i < comp.Params.Output.Count; i++)
                    {
                        IGH_Param param = comp.Params.Output[i];
                        this.parameters.Add(param.InstanceGuid.ToString(), param);
                        param.ObjectChanged += handler;
                    }
                }
            }
        }

        private void UnregisterObjectHandler(IGH_DocumentObject obj)
        {
            string iid = obj.InstanceGuid.ToString();
            // Objects that were never registered are ignored.
            if (objects.ContainsKey(iid))
            {
                objects.Remove(iid);
                obj.ObjectChanged -= handler;
                obj.SolutionExpired -= solutionHandler;

                if (obj is IGH_Component)
                {
                    IGH_Component comp = (IGH_Component)obj;

                    for (int i = 0; i < comp.Params.Input.Count; i++)
                    {
                        IGH_Param param = comp.Params.Input[i];
                        this.parameters.Remove(param.InstanceGuid.ToString());
                        param.ObjectChanged -= handler;
                    }

                    for (int i = 0; i < comp.Params.Output.Count; i++)
                    {
                        IGH_Param param = comp.Params.Output[i];
                        this.parameters.Remove(param.InstanceGuid.ToString());
                        param.ObjectChanged -= handler;
                    }
                }
            }
        }

        private void ObjectChanged( IGH_DocumentObject sender , GH_ObjectChangedEventArgs e)
        {
        }
    }
}
