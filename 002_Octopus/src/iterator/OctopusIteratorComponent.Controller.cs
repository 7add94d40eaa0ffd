/*
 * Declares an empty Controller class with only a parameterless constructor.
 */
namespace iterator
{
    public class Controller
    {
        public Controller()
        {

        }
    }

}
