/*
 * Pairs an evaluation context with a container of runtime messages. The container is created in
 * the constructor and has no setter, and the context stays null until it is assigned through
 * Context.
 */
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Octopus.Loop
{
    public class EvaluationResult
    {
        protected EvaluationContext result;
        protected RuntimeMessageContainer messages;

        public EvaluationResult()
        {
            this.messages = new RuntimeMessageContainer();
        }

        public EvaluationContext Context
        {
            set
            {
                this.result = value;
            }
            get
            {
                return this.result;
            }
        }

        public RuntimeMessageContainer Messages
        {
            get
            {
                return messages;
            }
        }
    }
}
