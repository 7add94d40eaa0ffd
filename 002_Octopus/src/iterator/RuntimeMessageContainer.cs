/*
 * Collects runtime messages and keeps two flags that tell whether any error or warning has been
 * added, so callers can test severity without scanning the list.
 */
using System;
using System.Collections.Generic;

namespace iterator
{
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

        public RuntimeMessageContainer(RuntimeMessageContainer cont) {
            set(cont);
        }

        /// <summary>
        /// The new list holds the same message objects, so a message edited through one container
        /// changes in the other too; the flags are copied, not recomputed.
        /// </summary>
        public void set (RuntimeMessageContainer cont){
            containsError = cont.containsError;
            containsWarning = cont.containsWarning;
            messages = new List<RuntimeMessage>();
            List<RuntimeMessage> msgs = cont.messages;
            for (int i = 0; i < msgs.Count; i++) {
                messages.Add(msgs[i]);
            }
        }

        /// <summary>
        /// Resets both flags along with the list.
        /// </summary>
        public void clearMessages() {
            messages.Clear();
            containsError = false;
            containsWarning = false;
        }

        /// <summary>
        /// The flags follow the message level; a note sets neither.
        /// </summary>
        public void addMessage(RuntimeMessage msg) {
            messages.Add(msg);
            if (msg.Importance == RuntimeMessage.Level.Error) containsError = true;
            if (msg.Importance == RuntimeMessage.Level.Warning) containsWarning = true;
        }

        public void addNote(String note) {
            messages.Add(new RuntimeMessage(RuntimeMessage.Level.Note, note));
        }

        public void addWarning(String warning) {
            messages.Add(new RuntimeMessage(RuntimeMessage.Level.Warning, warning));
            containsWarning = true;
        }

        public void addError(String error) {
            messages.Add(new RuntimeMessage(RuntimeMessage.Level.Error, error));
            containsError = true;
        }

        /// <summary>
        /// Replacing the list through this setter leaves both flags as they were, so they may no
        /// longer match the list.
        /// </summary>
        public List<RuntimeMessage> Messages {
            get { return messages; }
            set { messages = value; }
        }

        public bool ContainsError {
            get { return containsError; }
        }

        public bool ContainsWarning {
            get { return containsWarning; }
        }
    }
}
