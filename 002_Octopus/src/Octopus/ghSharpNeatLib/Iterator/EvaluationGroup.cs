/*
 * Holds three lists of external source data, for propagates, receivers and controllers, each
 * created empty in the constructor so callers can add entries at once.
 */
using System.Collections.Generic;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class EvaluationGroup
    {
        public List<ExternalSourceData> propagates;
        public List<ExternalSourceData> receiver;
        public List<ExternalSourceData> controllers;

        public EvaluationGroup()
        {
            propagates = new List<ExternalSourceData>();
            receiver = new List<ExternalSourceData>();
            controllers = new List<ExternalSourceData>();
        }
    }
    
}
