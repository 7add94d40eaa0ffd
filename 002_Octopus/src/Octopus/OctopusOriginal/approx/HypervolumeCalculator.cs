/*
 * Computes the volume that a point set dominates below a reference point, where each point's box
 * runs from the point up to the reference in every objective. op sorts the points by their last
 * objective, finds their per-objective minimum and calls stream on that box. stream works in slabs
 * along the last objective and splits the region at medians until the points form piles, whose
 * volume computeTrellis finds. op sets m_noObjectives and m_sqrtNoPoints and every helper reads
 * them, so op must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;

namespace Octopus.OctopusOriginal.approx
{
    public class HypervolumeCalculator
    {
        public HypervolumeCalculator()
        {
            m_useLogHyp = false;
        }

        /// <summary>
        /// Cost estimate of 0.03·d²·n^(d/2), where counts below 10 are charged as 10. For example,
        /// 100 points in 3 objectives give 0.03·9·1000 = 270.
        /// </summary>
        public static double runtime( int noPoints, int noObjectives )
        {
            if (noPoints < 10)
                return runtime( 10, noObjectives );

            return 0.03 * noObjectives * noObjectives * System.Math.Exp( System.Math.Log( (double)noPoints ) * noObjectives * 0.5 );
        }

        public double op( double[][] set, double[] refPoint, int noObjectives )
        {
            try
            {
                // The sort key is index refPoint.Length - 1, so the length of refPoint picks the
                // key. Ascending order lets stream meet the lowest last-objective values first. A
                // failed sort is only logged, and the points keep their given order.
                System.Array.Sort(set, 0, set.Length, new LastObjectiveComparator(refPoint.Length - 1));
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.WriteLine("Error in 'op' vor HV calculation for 2 dimensions: \n" + e.Message + "\n" + e.InnerException);
            }
            m_noObjectives = noObjectives;
            // This is set from the top-level point count only, and recursive stream calls don't
            // change it.
            m_sqrtNoPoints = (int)System.Math.Sqrt( set.Length );

            double[] lower = new double[noObjectives], upper = new double[noObjectives];
            for (int i = 0; i < noObjectives; ++i)
            {
                lower[i] = -1e15;
                upper[i] = 1e15;
            }
            // The arrays are passed in swapped. upper starts at 1e15 and is shrunk by Min to the
            // points' per-objective minimum, and lower grows to their maximum. With an empty set
            // both stay at ±1e15.
            BoundingBoxCalculator bc = new BoundingBoxCalculator( upper, lower );

            for (int i = 0; i < set.Length; ++i)
                bc.op( set[i] );

            return stream( upper, refPoint, set, 0, refPoint[noObjectives - 1] );
        }

        /// <summary>
        /// Returns 1 when the point is at or below regionLow in every objective but the last, so
        /// its box spans the whole region there. The last coordinate is never checked.
        /// </summary>
        public int covers( double[] cuboid, double[] regionLow )
        {
            for (int i = 0; i < m_noObjectives - 1; ++i)
            {
                if (cuboid[i] > regionLow[i])
                {
                    return 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Returns 1 when the point is strictly below regionUp in every objective but the last,
        /// meaning its box reaches into the region.
        /// </summary>
        public int partCovers( double[] cuboid, double[] regionUp )
        {
            for (int i = 0; i < m_noObjectives - 1; ++i)
            {
                if (cuboid[i] >= regionUp[i])
                {
                    return 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Returns -1 when the point doesn't cut into the region along split. Otherwise it returns
        /// 1 if some lower-indexed objective also cuts in, and 0 if none does.
        /// </summary>
        public int containsBoundary( double[] cub, double[] regLow, int split )
        {
            if (!(regLow[split] < cub[split]))
                return -1;

            for (int i = 0; i < split; ++i)
            {
                if (regLow[i] < cub[i])
                {
                    return 1;
                }
            }

            return 0;
        }

        public double getMeasure( double[] regionLow, double[] regionUp )
        {
            double measure = 1;

            for (int i = 0; i < m_noObjectives - 1; ++i)
            {
                measure *= regionUp[i] - regionLow[i];
            }

            return measure;
        }

        /// <summary>
        /// Returns the single objective (last excluded) where the point is above regionLow, or -1
        /// if there are several. The sentinel cuboid.Length is compared with m_noObjectives, so
        /// this assumes each point has exactly m_noObjectives coordinates.
        /// </summary>
        public int isPile( double[] cuboid, double[] regionLow, double[] regionUp )
        {
            int result = cuboid.Length;
            for (int i = 0; i < m_noObjectives - 1; ++i)
            {
                if (cuboid[i] > regionLow[i])
                {
                    if (result != m_noObjectives)
                        return -1;

                    result = i;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads v as bits, lowest first: {1,0,1} gives 5.
        /// </summary>
        public int binaryToInt( int[] v )
        {
            int result = 0;
            for (int i = 0; i < v.Length; ++i)
                result += (int)(v[i] * System.Math.Pow( 2.0, (double)i ));

            return result;
        }

        /// <summary>
        /// Clears the first m_noObjectives - 1 slots and writes i's bits lowest first, so i = 6
        /// gives {0,1,1}.
        /// </summary>
        public void intToBinary( int i, int[] result )
        {
            for (int j = 0; j < m_noObjectives - 1; ++j)
                result[j] = 0;

            int _i = i;
            int k = 0;
            while (_i != 0)
            {
                result[k] = _i % 2;
                _i /= 2;
                ++k;
            }
        }

        /// <summary>
        /// Gets the area of the union of the slabs from trellis to regUp by inclusion–exclusion
        /// over each non-empty objective subset: odd subsets add and even ones subtract. Example
        /// with regLow (0,0), regUp (4,4), trellis (1,3): 3·4 + 4·1 - 3·1 = 13.
        /// </summary>
        public double computeTrellis( double[] regLow, double[] regUp, double[] trellis )
        {
            int i, j;
            int[] _v = new int[m_noObjectives - 1];
            for (i = 0; i < _v.Length; ++i)
                _v[i] = 1;
            double result = 0;

            int n = binaryToInt( _v );
            for (i = 1; i <= n; ++i)
            {
                double tmp = 1.0;
                intToBinary( i, _v );

                int s = 0;
                for (j = 0; j < m_noObjectives - 1; ++j)
                {
                    if (_v[j] == 1)
                    {
                        tmp *= regUp[j] - trellis[j];
                        ++s;
                    }
                    else
                    {
                        tmp *= regUp[j] - regLow[j];
                    }
                }

                if (s % 2 == 0)
                    result -= tmp;
                else
                    result += tmp;
            }

            return result;
        }

        /// <summary>
        /// A single value is returned as is. For two values the second one is returned as stored,
        /// without sorting. Longer inputs are sorted in a copy, and even lengths average
        /// b[length/2] and b[length/2 + 1], so {1,2,3,4} gives 3.5.
        /// </summary>
        public double getMedian( double[] bounds, int length )
        {
            if (length == 1)
                return bounds[0];
            if (length == 2)
                return bounds[1];

            double[] b = new double[length];
            System.Array.Copy( bounds, 0, b, 0, length );
            System.Array.Sort( b );

            if (length % 2 == 1)
                return b[length / 2];
            else
                return (b[length / 2] + b[length / 2 + 1]) / 2.0;
        }

        /// <summary>
        /// Sums the dominated volume inside regionLow..regionUp (last objective excluded), up to
        /// cover in the last objective. Points must be sorted by their last objective.
        /// </summary>
        public double stream( double[] regionLow, double[] regionUp, double[][] points, int split, double cover )
        {
            double bestCover = cover;
            int end = 0;

            int recheckBegin = -1;
            double result_hv = 0;
            double regMeasure = getMeasure( regionLow, regionUp );
            // The first covering point fills the region from its last objective up to cover. If
            // that gap is zero, the loop would revisit the same index, and recheckBegin turns that
            // into a break.
            while (cover == bestCover && end < points.Length)
            {
                if (recheckBegin == end)
                {
                    break;
                }
                else
                {
                    recheckBegin = end;
                }

                if (covers( points[end], regionLow ) != 0)
                {
                    cover = points[end][m_noObjectives - 1];
                    result_hv += regMeasure * (bestCover - cover);
                }
                else
                {
                    ++end;
                }
            }

            // Points before end didn't cover the region. Those whose last objective equals cover
            // add no height, so they are dropped from the count.
            for (int i = end; i > 0; --i)
            {
                if (points[i - 1][m_noObjectives - 1] == cover)
                {
                    --end;
                }
            }

            if (end == 0)
                return result_hv;

            // Each remaining point is above regionLow somewhere, so isPile returns an objective or
            // -1.
            bool pileFound = true;
            int[] cuboidState = new int[end];
            for (int i = 0; i < end; ++i)
            {
                cuboidState[i] = isPile( points[i], regionLow, regionUp );
                if (cuboidState[i] == -1)
                {
                    pileFound = false;
                    break;
                }
            }

            // Each point pulls the trellis down in its pile objective. After each group of equal
            // last values, the union area times the height up to the next value (or up to cover)
            // is added.
            if (pileFound)
            {
                double[] trellis = new double[regionUp.Length];
                System.Array.Copy( regionUp, 0, trellis, 0, regionUp.Length );

                double cur_cover_value = 0, next_cover_value = 0;
                int j = 0;
                do
                {
                    cur_cover_value = points[j][m_noObjectives - 1];
                    do
                    {
                        if (points[j][cuboidState[j]] < trellis[cuboidState[j]])
                            trellis[cuboidState[j]] = points[j][cuboidState[j]];
                        ++j;
                        if (j < end)
                            next_cover_value = points[j][m_noObjectives - 1];
                        else
                        {
                            next_cover_value = cover;
                            break;
                        }
                    } while (next_cover_value == cur_cover_value);

                    result_hv += computeTrellis( regionLow, regionUp, trellis ) * (next_cover_value - cur_cover_value);
                } while (next_cover_value != cover);
            }
            else
            {
                // A median of -1 means none has been found yet. When neither side qualifies, split
                // moves up one objective and the loop retries.
                double median = -1;

                double[] leftBoundValues = new double[end];
                double[] rightBoundValues = new double[end];
                int rightBoundCounter = 0;
                int leftBoundCounter = 0;

                do
                {
                    rightBoundCounter = 0;
                    leftBoundCounter = 0;
                    for (int i = 0; i < end; ++i)
                    {
                        int result = containsBoundary( points[i], regionLow, split );

                        if (result == 1)
                        {
                            leftBoundValues[rightBoundCounter] = points[i][split];
                            ++rightBoundCounter;
                        }
                        else if (result == 0)
                        {
                            rightBoundValues[leftBoundCounter] = points[i][split];
                            ++leftBoundCounter;
                        }
                    }

                    if (rightBoundCounter > 0)
                        median = getMedian( leftBoundValues, rightBoundCounter );
                    else if (leftBoundCounter > m_sqrtNoPoints)
                    {
                        median = getMedian( rightBoundValues, leftBoundCounter );
                    }
                    else
                    {
                        ++split;
                    }
                } while (median == -1);

                List<double[]> leftPoints = new List<double[]>();
                List<double[]> rightPoints = new List<double[]>();

                double[] tmp = new double[regionUp.Length];
                System.Array.Copy( regionUp, 0, tmp, 0, regionUp.Length );
                tmp[split] = median;

                double[] tmp_old = new double[regionLow.Length];
                System.Array.Copy( regionLow, 0, tmp_old, 0, regionLow.Length );
                tmp_old[split] = median;

                // A point may go into both halves. It goes right whenever it reaches into the
                // region at all, because the upper half keeps the region's top.
                for (int i = 0; i < end; ++i)
                {
                    if (partCovers( points[i], tmp ) != 0)
                    {
                        leftPoints.Add( points[i] );
                    }
                    if (partCovers( points[i], regionUp ) != 0)
                    {
                        rightPoints.Add( points[i] );
                    }
                }

                if (leftPoints.Count > 0)
                {
                    double[][] copyarray = new double[leftPoints.Count][];
                    copyarray = leftPoints.ToArray();
                    result_hv += stream( regionLow, tmp, copyarray, split, cover );
                }
                if (rightPoints.Count > 0)
                {
                    double[][] copyarray = new double[rightPoints.Count][];
                    copyarray = rightPoints.ToArray();
                    result_hv += stream( tmp_old, regionUp, copyarray, split, cover );
                }
            }
            return result_hv;
        }


        public class LastObjectiveComparator : IComparer<double[]>
        {
            public int dim;
            public LastObjectiveComparator( int dim )
            {
                this.dim = dim;
            }

            public int Compare( double[] arg0, double[] arg1 )
            {
                if (arg0[dim] < arg1[dim])
                    return -1;
                else if (arg0[dim] > arg1[dim])
                    return 1;
                else
                    return 0;
            }
        }

        private int m_noObjectives;
        private int m_sqrtNoPoints;
        private bool m_useLogHyp;

        private int global_count;
    }
}
