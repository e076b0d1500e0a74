// Stand-in for the Grasshopper host (plain): only the members the project and its start call.
// Plain: a component keeps the runtime messages posted to it, so they can be read back.
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
    public enum GH_RuntimeMessageLevel { Warning, Error }

    public abstract partial class GH_Component
    {
        readonly List<(GH_RuntimeMessageLevel Level, string Text)> messages = new();

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => messages.Where(m => m.Level == level).Select(m => m.Text).ToList();
    }
}
