/*
 * Wraps an ExternalParameter as an external source, exposing the parameter's Id as its own so
 * plugs can match it by that Id.
 */
using System;
using Octopus.ghSharpNeatLib.Iterator.graph;

namespace Octopus.ghSharpNeatLib.Iterator {
    public class ExternalParameterSourceData : ExternalSourceData {
        private ExternalParameter parameter;

        public ExternalParameterSourceData(ExternalParameter parameter, SourceType type) : base(type) {
            this.parameter = parameter;
        }

        public ExternalParameter Parameter {
            get {
                return this.parameter;
            }
        }

        public override String Id {
            get { return this.parameter.Id; }
        }
    }
}
