namespace OptimizationGH
{
    /// <summary>
    /// The growth settings the street-network generator writes before each solve and the network it builds reads:
    /// lengths and distances in the coordinates' units, angles in degrees, the probability to add side arms.
    /// </summary>
    public static class ControlParameters
    {
        public static int MinLength = 30;
        public static int LengthRange = 100;
        public static int MinDistance = 20;
        public static int AngleRange = 10;
        public static int MaxChilds = 4;
        public static int TreeDepth = 7;
        public static float ProbabToAddArms = 1;
    }
}
