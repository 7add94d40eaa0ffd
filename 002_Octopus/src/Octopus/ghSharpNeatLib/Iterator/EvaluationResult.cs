/*
 * Pairs an evaluation context, which is settable and null until assigned, with a message container
 * created in the constructor and exposed read-only.
 */
namespace Octopus.ghSharpNeatLib.Iterator
{
    public class EvaluationResult
    {
        protected EvaluationContext result;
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
