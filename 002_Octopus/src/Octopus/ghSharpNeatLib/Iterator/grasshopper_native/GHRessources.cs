/*
 * Hands out one shared GHRender, creating it on first request and returning that same instance
 * afterwards.
 */
namespace Octopus.ghSharpNeatLib.Iterator.grasshopper_native {
	public class GHRessources {
        
        static private GHRender sing_renderer = null;


        public static GHRender getRenderer()
        {
            return sing_renderer == null ? (sing_renderer = new GHRender()) : sing_renderer;
        }
	}
}
