/*
 * Tracks the objects of one Grasshopper document by hooking its ObjectsAdded and ObjectsDeleted
 * events. Each added object is recorded by instance Guid and gets the shared ObjectChanged and
 * SolutionExpired handlers. For a component, every input and output parameter is also recorded and
 * gets the ObjectChanged handler. Deleted objects are removed and unhooked the same way, and the
 * change and expiry handlers have empty bodies.
 */
using System.Collections.Generic;

using Grasshopper.Kernel;

namespace Octopus.ghSharpNeatLib.Iterator
{
    /// <summary>
    /// This class is only used to signal that nothing has changed in the GH Definition
    /// </summary>
    public class DocumentWatcher
    {
        /// <summary>
        /// The delegates are built once in the constructor and kept, so the same instances are
        /// added and removed.
        /// </summary>
        IGH_DocumentObject.ObjectChangedEventHandler handler;
        IGH_DocumentObject.SolutionExpiredEventHandler solutionHandler;

        /// <summary>
        /// Objects registered through ObjectsAdded, keyed by instance Guid string; an existing key
        /// makes a repeated registration of the same object a no-op.
        /// </summary>
        Dictionary<string, IGH_DocumentObject> objects;
        /// <summary>
        /// Input and output parameters of registered components, keyed the same way.
        /// </summary>
        Dictionary<string, IGH_DocumentObject> parameters;

        GH_Document document;
        GH_Document.ObjectsAddedEventHandler objectAddedHandler;
        GH_Document.ObjectsDeletedEventHandler objectDeletedHandler;

        public DocumentWatcher()
	    {
            objects = new Dictionary<string, IGH_DocumentObject>();
            parameters = new Dictionary<string, IGH_DocumentObject>();
            
            handler = new IGH_DocumentObject.ObjectChangedEventHandler(ObjectChanged);
            solutionHandler = new IGH_DocumentObject.SolutionExpiredEventHandler(SolutionExpired);

            objectAddedHandler = new GH_Document.ObjectsAddedEventHandler(ObjectsAdded);
            objectDeletedHandler = new GH_Document.ObjectsDeletedEventHandler(ObjectsDeleted);
        }

        /// <summary>
        /// Binds to the first document passed and ignores later calls while one is set. Objects
        /// already in the document at that point are not registered; only objects added afterwards
        /// are.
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

        /// <summary>
        /// Detaches only the document-level handlers; handlers already placed on individual objects
        /// stay attached.
        /// </summary>
        public void Stop()
        {
            if (document != null)
            {
                document.ObjectsAdded -= objectAddedHandler;
                document.ObjectsDeleted -= objectDeletedHandler;
            }
        }

        private void ObjectsAdded(object sender, GH_DocObjectEventArgs e)
        {
            for (int i = 0; i < e.Objects.Count; i++)
            {
                IGH_DocumentObject obj = e.Objects[i];

                RegisterObjectHandler(obj);
            }
        }

        private void ObjectsDeleted(object sender, GH_DocObjectEventArgs e)
        {
            for (int i = 0; i < e.Objects.Count; i++)
            {
                IGH_DocumentObject obj = e.Objects[i];

                UnregisterObjectHandler(obj);
            }
        }

        /// <summary>
        /// Receives solution expiry from registered objects; the body is empty.
        /// </summary>
        private void SolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
            
        }

        /// <summary>
        /// The objects map guards this so an object's handlers are attached once. Parameter Guids
        /// go through Dictionary.Add, which throws if one is already recorded.
        /// </summary>
        private void RegisterObjectHandler( IGH_DocumentObject obj ){
            string id = obj.InstanceGuid.ToString();
            if (!objects.ContainsKey(id))
            {
                objects.Add(id, obj);

                obj.ObjectChanged += handler;
                obj.SolutionExpired += solutionHandler;

                if (obj is IGH_Component)
                {
                    IGH_Component comp = (IGH_Component)obj;
                    for (int i = 0; i < comp.Params.Input.Count; i++)
                    {
                        IGH_Param param = comp.Params.Input[i];
                        parameters.Add(param.InstanceGuid.ToString(), param);
                        param.ObjectChanged += handler;
                    }

                    for (int i = 0; i < comp.Params.Output.Count; i++)
                    {
                        IGH_Param param = comp.Params.Output[i];
                        parameters.Add(param.InstanceGuid.ToString(), param);
                        param.ObjectChanged += handler;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses RegisterObjectHandler for objects it recorded; objects it never recorded are
        /// ignored.
        /// </summary>
        private void UnregisterObjectHandler (IGH_DocumentObject obj)
        {
            string id = obj.InstanceGuid.ToString();
            if (objects.ContainsKey(id))
            {
                objects.Remove(id);

                obj.ObjectChanged -= handler;
                obj.SolutionExpired -= solutionHandler;

                if (obj is IGH_Component)
                {
                    IGH_Component comp = (IGH_Component)obj;
                    for (int i = 0; i < comp.Params.Input.Count; i++)
                    {
                        IGH_Param param = comp.Params.Input[i];
                        parameters.Remove(param.InstanceGuid.ToString());
                        param.ObjectChanged -= handler;
                    }

                    for (int i = 0; i < comp.Params.Output.Count; i++)
                    {
                        IGH_Param param = comp.Params.Output[i];
                        parameters.Remove(param.InstanceGuid.ToString());
                        param.ObjectChanged -= handler;
                    }
                }
            }
        }

        /// <summary>
        /// Receives change notifications from registered objects and parameters; nothing is done
        /// with them.
        /// </summary>
        private void ObjectChanged ( IGH_DocumentObject sender, GH_ObjectChangedEventArgs e )
        {
        }
    }
}
