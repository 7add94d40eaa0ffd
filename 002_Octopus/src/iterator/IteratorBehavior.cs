using System;
using Grasshopper.Kernel;

namespace iterator
{
    /*
       class for passing Action<...> as an argument
       also makes sure that we are not passing any default action.
   */
    public sealed class IteratorBehavior
    {
        /// <summary>
        /// Wraps an optional action. With a null action, Act does nothing, so callers need not
        /// check.
        /// </summary>
        private readonly Action<IGH_DataAccess> action;

        public IteratorBehavior(Action<IGH_DataAccess> action)
        {
            this.action = action;
        }

        public void Act(IGH_DataAccess DA)
        {
            if (action != null)
                action(DA);
        }
    }
}
