/*
 * Defines enums with explicit integer values, so casts to and from int stay fixed; ObjectiveType
 * and ParamType use -1 for the unset case.
 */
namespace Octopus.OctopusOriginal
{
    internal enum Command
    {
        Login = 0,
        Logout = 1,
        Message = 2,
        List = 3,
        Null = 4
    }

    public enum MouseHandlingMode
    {
        None = 0,
        DraggingRectangles = 1,
        Panning = 2,
        Zooming = 3,
        DragZooming = 4
    }

    public enum ObjectiveType
    {
        NotSpecified = -1,
        GH = 0,
        GeneticSimilarity = 1,
        GeneticDiversity = 2
    }

    public enum ParamType
    {
        Undefined = -1,
        NumberSlider = 0,
        GenePool = 1
    }
}
