/*
 * Picks the point with the smallest hypervolume contribution. BoundingBoxComputer first gives each
 * point a box capped by its one-sided neighbours and a list of overlapping points. sample then
 * sets each point's contribution to its box volume minus what its influencing points cover inside
 * that box, using HypervolumeCalculator. calcLC repeats rounds in which candidates provably larger
 * than the current minimum are dropped, until one candidate is left or the ratio bound meets 1 +
 * eps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Octopus.OctopusOriginal.approx
{
    public class LHCApprox
    {
        public LHCApprox( double startDelta, double multiplierDelta, double minimumDeltaMultiplier, long maxNumSamples, double gamma )
        {
            this.startDelta = startDelta;
            this.multiplierDelta = multiplierDelta;
            this.minimumMultiplierDelta = minimumDeltaMultiplier;
            this.maxNumSamples = maxNumSamples;
            this.gamma = gamma;
        }

        /// <summary>
        /// Draws one uniform point in the box between the point and its bounding box. It returns
        /// false when some influencing point is at or below the sample in every coordinate, and it
        /// adds sample.Length + 1 to the point's operation count for each influencing point
        /// checked.
        /// </summary>
        public bool samplePoint( Point point )
        {
            double[] sample = new double[point.point.Length];
            for (int i = 0; i < sample.Length; ++i)
            {
                sample[i] = point.point[i] + random.NextDouble() * (point.boundingBox[i] - point.point[i]);
            }

            bool result = true;
            for (int i = 0; i < point.influencingPoints.Count; ++i)
            {
                point.m_noOperations += sample.Length + 1;
                bool iResult = true;
                for (int j = 0; j < sample.Length; ++j)
                {
                    if (point.influencingPoints[i].point[j] > sample[j])
                    {
                        iResult = false;
                        break;
                    }
                }
                if (iResult)
                {
                    result = false;
                    break;
                }
            }
            ++total_num_samples;
            return result;
        }

        /// <summary>
        /// The point's sample counters are set to maxNumSamples, so only the first call per point
        /// does the exact work and every later call returns at the check above.
        /// </summary>
        public void sample( Point point, int r, double delta )
        {
            if (point == null) return;
            if (point.m_noSamples >= maxNumSamples)
                return;

            point.m_noSamples = point.m_noSuccessfulSamples = maxNumSamples;

            double[][] pseudoPoints = new double[point.influencingPoints.Count][];
            for (int i = 0; i < point.influencingPoints.Count; ++i)
            {
                pseudoPoints[i] = new double[m_refPoint.Length];
                for (int j = 0; j < m_refPoint.Length; ++j)
                {
                    // Each influencing point is clipped to no lower than this point, then shifted
                    // by refPoint - boundingBox. This moves the box so that its top lands on
                    // m_refPoint, which is what op measures up to.
                    pseudoPoints[i][j] = System.Math.Max( point.point[j], point.influencingPoints[i].point[j] ) + (m_refPoint[j] - point.boundingBox[j]);
                }
            }
            HypervolumeCalculator hypCalculator = new HypervolumeCalculator();
            point.approximatedContribution = point.boundingBoxVolume - hypCalculator.op( pseudoPoints, m_refPoint, m_refPoint.Length );

            // boundingBoxVolume now holds the contribution, so deltaForPoint scales by it from
            // here on.
            point.boundingBoxVolume = point.approximatedContribution;
            ++num_exact_calcs;
        }

        /// <summary>
        /// Computes sqrt(((1+γ)·ln R + logFactor) / (2·samples)) × boundingBoxVolume. For R = 1,
        /// logFactor = 2 and 100 samples, that is sqrt(2/200) = 0.1 of the volume. With zero
        /// samples the double division gives infinity.
        /// </summary>
        public double deltaForPoint( Point point, int R )
        {
            if (point == null) return 0;
            return System.Math.Sqrt( ((1 + gamma) * System.Math.Log( R ) + logFactor) / (2.0 * point.m_noSamples) ) * point.boundingBoxVolume;
        }

        /// <summary>
        /// Returns null on an empty input or on any exception, which is shown in a message box.
        /// With one point, that point is returned without sampling.
        /// </summary>
        public Point calcLC( double[][] pts, double[] refPoint, int dim, double delta, double eps )
        {
            try
            {
                this.m_refPoint = refPoint;

                List<Point> points = new List<Point>( pts.Length );
                for (int i = 0; i < pts.Length; ++i)
                    points.Add( new Point( i, dim, pts[i], refPoint ) );

                // These are the candidates still in the running, all points to start with.
                List<Point> removedPoints = new List<Point>();
                for (int i = 0; i < points.Count; ++i)
                    removedPoints.Add( points[i] );

                BoundingBoxComputer boundingBoxComputer = new BoundingBoxComputer();
                boundingBoxComputer.calc( points, 0, points.Count );
                double maxBoundingBoxVolume = 0;
                for (int i = 0; i < points.Count; ++i)
                    maxBoundingBoxVolume = System.Math.Max( maxBoundingBoxVolume, points[i].boundingBoxVolume );

                // This only scales the delta handed to sample.
                double currentSampleDelta = startDelta * maxBoundingBoxVolume;
                // Depends on the point count, delta and gamma, so it is computed once per call
                // before any deltaForPoint.
                logFactor = System.Math.Log( 2.0 * points.Count * (1.0 + gamma) / (delta * gamma) );
                double VHkMax = double.MaxValue;
                Point worstContributor = removedPoints.Count == 1 ? removedPoints[0] : null;
                int R = 0;
                while (removedPoints.Count > 1)
                {
                    ++R;
                    VHkMax = double.MaxValue;
                    worstContributor = null;

                    for (int i = 0; i < removedPoints.Count; ++i)
                    {
                        Point point = removedPoints[i];
                        sample( point, R, currentSampleDelta );
                        if (point.approximatedContribution < VHkMax)
                        {
                            VHkMax = point.approximatedContribution;
                            worstContributor = point;
                        }
                    }

                    // The worst point gets a second sample call before the minimum is chosen
                    // again.
                    if (removedPoints.Count > 2)
                        sample( worstContributor, R, minimumMultiplierDelta * currentSampleDelta );

                    VHkMax = double.MaxValue;
                    for (int i = 0; i < removedPoints.Count; ++i)
                    {
                        Point point = removedPoints[i];
                        sample( point, R, currentSampleDelta );
                        if (point.approximatedContribution < VHkMax)
                        {
                            VHkMax = point.approximatedContribution;
                            worstContributor = point;
                        }
                    }

                    List<Point> remainingPoints = new List<Point>();
                    for (int i = 0; i < removedPoints.Count; ++i)
                    {
                        Point pT = removedPoints[i];
                        // A point stays unless its contribution exceeds the minimum by more than
                        // both deltas combined. The minimum point itself differs by 0, so it
                        // stays.
                        if (!(pT.approximatedContribution - VHkMax > deltaForPoint( pT, R ) + deltaForPoint( worstContributor, R )))
                        {
                            remainingPoints.Add( pT );
                        }
                    }
                    removedPoints = remainingPoints;
                    if (removedPoints.Count <= 1)
                        break;

                    double approximationRatio = 0;
                    for (int i = 0; i < removedPoints.Count; ++i)
                    {
                        Point pT = removedPoints[i];
                        if (pT.index != worstContributor.index)
                        {
                            double a = VHkMax + deltaForPoint( worstContributor, R );
                            double b = pT.approximatedContribution - deltaForPoint( pT, R );
                            // A non-positive lower estimate makes the ratio unbounded. Otherwise
                            // the ratio takes the largest (min + δworst) / (contribution - δ) over
                            // the other candidates.
                            if (b <= 0)
                            {
                                approximationRatio = double.MaxValue;
                            }
                            else if (approximationRatio < a / b)
                            {
                                approximationRatio = a / b;
                            }
                        }
                    }

                    // Once every other candidate is within a factor 1 + eps of the worst one, the
                    // search stops. If not, the delta grows and another round runs.
                    if (approximationRatio < 1 + eps)
                        break;

                    currentSampleDelta *= multiplierDelta;
                }
                return worstContributor;
            }
            catch (Exception e)
            {
                MessageBox.Show( "Fatal Error in Hypervolume Approximation LHCApprox-calcLC: \n"
                    + e.Message + "\n\n" + e.InnerException + "\n\n" + e.StackTrace + "\n\n" + e.Source );
                return null;
            }
        }

        public double logFactor;
        public double startDelta;
        public double multiplierDelta;
        public double minimumMultiplierDelta;
        public long maxNumSamples;
        public double gamma;

        /// <summary>
        /// The seed is fixed and the generator is shared by all instances, so sample draws repeat
        /// from run to run.
        /// </summary>
        public static Random random = new Random( 234234211 );

        public double[] m_refPoint;
        private int total_num_samples;
        private int num_exact_calcs;

        private class BoundingBoxComputer
        {
            /// <summary>
            /// For each point in [begin, end), it trims the box, computes its volume and collects
            /// overlapping points. The whole pass for one point, sort included, must finish before
            /// the next point starts.
            /// </summary>
            public void calc( List<Point> pts, int begin, int end )
            {
                for (int i = begin; i < end; ++i)
                {
                    Point p = pts[i];

                    for (int j = begin; j < end; ++j)
                    {
                        if (i != j)
                        {
                            Point ps = pts[j];
                            int notZerocounter = 0;
                            int notZeroIndex = 0;
                            for (int k = 0; k < p.point.Length; ++k)
                            {
                                if (ps.point[k] > p.point[k])
                                {
                                    ++notZerocounter;
                                    if (notZerocounter == 2)
                                        break;
                                    notZeroIndex = k;
                                }
                            }
                            // ps is worse than p in exactly one objective and no worse elsewhere,
                            // so beyond ps's value there p's box is already dominated. For
                            // example, p = (1,5) and ps = (2,3) cap p's box at 2 in objective 0.
                            if (notZerocounter == 1 && p.boundingBox[notZeroIndex] > ps.point[notZeroIndex])
                                p.boundingBox[notZeroIndex] = ps.point[notZeroIndex];
                        }
                    }

                    p.boundingBoxVolume = 1;
                    for (int k = 0; k < p.boundingBox.Length; ++k)
                    {
                        p.boundingBoxVolume *= (p.boundingBox[k] - p.point[k]);
                    }

                    for (int j = begin; j < end; ++j)
                    {
                        if (i != j)
                        {
                            Point ps = pts[j];
                            bool isZeroVolume = true;
                            double volIntegrating = 1.0;
                            double volIncreasing = 1.0;
                            for (int k = 0; k < p.point.Length; ++k)
                            {
                                // ps counts only if it lies below p's box top in every objective.
                                if (ps.point[k] >= p.boundingBox[k])
                                {
                                    isZeroVolume = false;
                                    break;
                                }
                                volIntegrating *= (ps.point[k] > p.point[k] ? ps.point[k] : p.point[k]) * (p.boundingBox[k]);
                                volIncreasing *= (p.boundingBox[k] - (ps.point[k] > p.point[k] ? ps.point[k] : p.point[k]));
                            }
                            if (isZeroVolume && !(volIncreasing / p.boundingBoxVolume < 0))
                            {
                                // overlappingVolume lives on ps and is rewritten for each p that
                                // ps influences. The sort just below reads the values from this
                                // p's pass.
                                ps.overlappingVolume = volIntegrating;
                                p.influencingPoints.Add( ps );
                            }
                        }
                    }
                    p.influencingPoints.Sort( new VolumeComparator() );
                }
            }

            private class VolumeComparator : IComparer<Point>
            {
                public int Compare( Point o1, Point o2 )
                {
                    // Orders by descending overlapping volume; equal volumes compare as equal.
                    return o2.overlappingVolume.CompareTo( o1.overlappingVolume );
                }
            }
        }
    }
}
