/*
 * Collects warning and error messages in a list and later posts them to a Grasshopper component as
 * runtime messages, so messages gathered during work are reported in one pass by Run.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;

namespace BradeNor
{
    public struct Message
    {
        public WarningLevel WarningLevel;
        public string Text;

        public Message(string message, WarningLevel level)
        {
            Text = message;
            WarningLevel = level;
        }
    }

    public class Messenger : List<Message>
    {
        public Messenger()
        {
        }

        public void Add(string text, WarningLevel level)
        {
            this.Add(new Message(text, level));
        }

        /// <summary>
        /// Entries whose level is neither Warning nor Error fall through the switch and post
        /// nothing.
        /// </summary>
        public void Run(GH_Component componenet)
        {
            foreach (Message msg in this)
            {
                switch (msg.WarningLevel)
                {
                    case WarningLevel.Warning:
                        componenet.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg.Text);
                        break;
                    
                    case WarningLevel.Error:
                        componenet.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, msg.Text);
                        break;
                }
            }
        }
    };
}
