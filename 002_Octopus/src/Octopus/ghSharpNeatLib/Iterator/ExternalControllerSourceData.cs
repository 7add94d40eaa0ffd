/*
 * Wraps an IterController as an external source, exposing the controller's Id as its own so plugs
 * can match it by that Id.
 */
using System;
using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator {
    public class ExternalControllerSourceData : ExternalSourceData {
        private IterController controller;

        public ExternalControllerSourceData(IterController controller, SourceType type) : base(type) {
            this.controller = controller;
        }

        public IterController Controller {
            get {
                return this.controller;
            }
        }

        public override String Id {
            get { return this.controller.Id; }
        }
    }
}
