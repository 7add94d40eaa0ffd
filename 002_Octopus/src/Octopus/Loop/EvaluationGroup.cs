/*
 * Holds three lists of external sources grouped by role: propagating, receiving and controlling.
 * Each list starts empty, so callers can add to it at once.
 */
using System.Collections.Generic;

namespace Octopus.Loop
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
