/*
 * Empty class with only a parameterless constructor and no state.
 */
using Octopus.ghSharpNeatLib.Iterator;


namespace Octopus.ghSharpNeatLib.Iterator
{
    public class Controller
    {      
        public Controller()
        {

        }
    }
}
