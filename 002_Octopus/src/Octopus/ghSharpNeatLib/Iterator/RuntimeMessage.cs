/*
 * Keeps runtime messages with a level and text. The container tracks whether any error or warning
 * has been added, so callers can check the flags without scanning the list.
 */
using System.Collections.Generic;


namespace Octopus.ghSharpNeatLib.Iterator
{
	public class RuntimeMessage
	{
        public enum Level {
            Note, Warning, Error
        };

        Level level;
        string message;


        public RuntimeMessage(Level level, string message) {
            this.level = level;
            this.message = message;
        }

        public Level Importance {
            get { return level; }
            set { level = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }

    public class RuntimeMessageContainer
    {
        protected List<RuntimeMessage> messages;
        protected bool containsError;
        protected bool containsWarning;

        public RuntimeMessageContainer() {
            messages = new List<RuntimeMessage>();
            containsError = false;
            containsWarning = false;
        }

        /// <summary>
        /// Builds the container by copying another one through set.
        /// </summary>
        public RuntimeMessageContainer(RuntimeMessageContainer cont) {
            set(cont);
        }

        /// <summary>
        /// The copy gets its own list but shares the RuntimeMessage objects, so editing a message's
        /// text or level affects both containers.
        /// </summary>
        public void set(RuntimeMessageContainer cont) {
            containsError = cont.containsError;
            containsWarning = cont.containsWarning;
            messages = new List<RuntimeMessage>();
            List<RuntimeMessage> msgs = cont.messages;
            for ( int i = 0; i < msgs.Count; i++) {
                messages.Add(msgs[i]);
            }
                       
        }

        public void clearMessages() {
            messages.Clear();
            containsError = false;
            containsWarning = false;
        }

        /// <summary>
        /// Updates the flags from the message's level; a Note changes neither flag.
        /// </summary>
        public void addMessage( RuntimeMessage msg ) {
            messages.Add(msg);
            if ( msg.Importance == RuntimeMessage.Level.Error) {
                containsError = true;
            }

                if ( msg.Importance == RuntimeMessage.Level.Warning) {
                containsWarning = true;
            }
        }

        public void addNote(string note) {
            messages.Add(new RuntimeMessage(RuntimeMessage.Level.Note, note));
        }

        public void addWarning(string warning) {
            messages.Add(new RuntimeMessage(RuntimeMessage.Level.Warning, warning));
            containsWarning = true;

        }

        public void addError(string error) {
            messages.Add(new RuntimeMessage(RuntimeMessage.Level.Error, error));
            containsError = true;
        }

        /// <summary>
        /// Replacing the list through this setter does not recompute ContainsError or
        /// ContainsWarning.
        /// </summary>
        public List<RuntimeMessage> Messages { 
        get  { return messages; }
        set {messages = value; }
        }

        public bool ContainsError { get { return containsError; } }

        public bool ContainsWarning { get { return containsWarning; } }
    }
}
