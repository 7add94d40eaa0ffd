/*
 * Pairs a severity level with message text and collects such messages in a container. The
 * container keeps running flags for whether any error or warning was added, so callers can test
 * severity without scanning the list.
 */
using System;
using System.Collections.Generic;

namespace Octopus.Loop
{
    public class RuntimeMessage
    {

        public enum Level {Note,Warning,Error};

        Level level;
        String message;

        public RuntimeMessage(Level level, String message)
        {
            this.level = level;
            this.message = message;
        }

        public Level Importance
        {
            get { return level; }
            set { level = value; }
        }

        public String Message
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

        public RuntimeMessageContainer()
        {
            messages = new List<RuntimeMessage>();
            containsError = false;
            containsWarning = false;
        }

        /// <summary>
        /// Builds the copy through set, so its list is new but holds the same message objects.
        /// </summary>
        public RuntimeMessageContainer(RuntimeMessageContainer cont)
        {
            this.set(cont);
        }

        /// <summary>
        /// Replaces this container's state with cont's. Flags are copied and a fresh list is filled
        /// with cont's messages, so later additions to either container do not show in the other.
        /// </summary>
        public void set(RuntimeMessageContainer cont)
        {
            containsError = cont.containsError;
            containsWarning = cont.containsWarning;
            messages = new List<RuntimeMessage>();
            List<RuntimeMessage> list = cont.messages;
            for (int i = 0; i < list.Count; i++)
            {
                messages.Add(list[i]);
            }
        }

        public void clearMessages()
        {
            messages.Clear();
            containsError = false;
            containsWarning = false;
        }

        /// <summary>
        /// Sets the flag matching the message level; a note sets neither.
        /// </summary>
        public void addMessage(RuntimeMessage msg)
        {
            messages.Add(msg);
            if (msg.Importance == RuntimeMessage.Level.Error)
            {
                containsError = true;
            }
            if (msg.Importance == RuntimeMessage.Level.Warning)
            {
                containsWarning = true;
            }
        }

        /// <summary>
        /// Notes leave both flags unchanged.
        /// </summary>
        public void addNote(String note)
        {
            messages.Add(new RuntimeMessage(RuntimeMessage.Level.Note, note));
        }
        public void addWarning(String warning)
        {
            messages.Add(new RuntimeMessage(RuntimeMessage.Level.Warning, warning));
            containsWarning = true;
        }
        public void addError(String error)
        {
            messages.Add(new RuntimeMessage(RuntimeMessage.Level.Error, error));
            containsError = true;
        }

        /// <summary>
        /// Replacing or editing the list through this property leaves ContainsError and
        /// ContainsWarning as they were, even if no error remains.
        /// </summary>
        public List<RuntimeMessage> Messages
        {
            get { return messages; }
            set { messages = value; }
        }

        public bool ContainsError
        {
            get
            {
                return containsError;
            }
        }

        public bool ContainsWarning
        {
            get
            {
                return containsWarning;
            }
        }

    }
}
