using System;

namespace Octopus.Explicit
{
    /// <summary>
    /// Exact hypervolume of a front in the unit cube, for maximisation with the origin as reference: the volume of
    /// the union of the boxes spanned by the origin and each point. It is computed by approx.HypervolumeCalculator,
    /// which measures minimisation fronts against a reference point, on the mirrored front 1 - x against (1, ..., 1).
    /// </summary>
    public class HypervolumeExact
    {
        public HypervolumeExact()
        {
        }

        /// <summary>
        /// Mirrors each coordinate in the unit interval (x becomes 1 - x); values outside [0;1] are clipped first, so
        /// they map to 0 or 1.
        /// </summary>
        public double[][] invertFront(double[][] front)
        {
            double[][] inverted = new double[front.Length][];
            for (int i = 0; i < front.Length; i++)
            {
                inverted[i] = new double[front[i].Length];
                for (int j = 0; j < front[i].Length; j++)
                    inverted[i][j] = 1.0 - Math.Max(0.0, Math.Min(1.0, front[i][j]));
            }
            return inverted;
        }

        /// <summary>
        /// Hypervolume of the first noPoints points of front (maximisation, reference at the origin) in noObjectives
        /// dimensions.
        /// </summary>
        public double calculateHypervolume(double[][] front, int noPoints, int noObjectives)
        {
            if (noPoints <= 0 || noObjectives <= 0)
                return 0;
            double[][] mirrored = new double[noPoints][];
            for (int i = 0; i < noPoints; i++)
            {
                mirrored[i] = new double[noObjectives];
                for (int j = 0; j < noObjectives; j++)
                    mirrored[i][j] = 1.0 - front[i][j];
            }
            double[] reference = new double[noObjectives];
            for (int j = 0; j < noObjectives; j++)
                reference[j] = 1.0;
            return new approx.HypervolumeCalculator().op(mirrored, reference, noObjectives);
        }
    }
}
