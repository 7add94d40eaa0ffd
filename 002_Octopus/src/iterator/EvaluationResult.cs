/*
 * Pairs an evaluation context, null until the Context setter assigns one, with a runtime message
 * container that the constructor creates and that is exposed read-only.
 */
using Grasshopper.Kernel;

namespace iterator
{
    public class EvaluationResult
    {
        protected EvaluationContext result;

        //setup runtime message container
        protected RuntimeMessageContainer messages;

        public EvaluationResult()
        {
            messages = new RuntimeMessageContainer();
        }

        public EvaluationContext Context
        {
            get { return result; }
            set { result = value; }
        }

        public RuntimeMessageContainer Messages
        {
            get { return messages; }
        }
    }
}
