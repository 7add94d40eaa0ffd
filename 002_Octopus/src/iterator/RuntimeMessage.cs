/*
 * Pairs a message text with an importance level of note, warning or error; both can be changed
 * after construction.
 */
using System;

namespace iterator
{
    public class RuntimeMessage
    {
        public enum Level{Note, Warning,Error }
        private Level level;
        private String message;

        public RuntimeMessage(Level level, String message) {
            this.level = level;
            this.message = message;
        }

        public Level Importance {
            get { return level; }
            set { level = value; }
        }
        public String Message {
            get { return message; }
            set { message = value; }
        }

    }
}
