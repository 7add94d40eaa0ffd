/*
 * Holds one process-wide GHRender, created on the first getRenderer call and returned on every
 * later call.
 */
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;

namespace iterator.grasshopper_native
{
    public class GHRessources
    {
        static GHRender sing_renderer;
        public static GHRender getRenderer()
        {
            if (sing_renderer == null) sing_renderer = new GHRender();
            return sing_renderer;
        }

    }
}
