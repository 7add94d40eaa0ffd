using System;
using Octopus.OctopusOriginal.approx;
using System.Collections.Generic;

namespace approx {
  /**
   * Implementation of the Stream-Algorithm for calculating the hypervolume
   * for a given SortedSet of Points.
   */
  public class HypervolumeCalculator {
    /// <summary>
    /// Objectives are minimised and refPoint is the upper corner. Set by op before stream runs.
    /// </summary>
    private int m_noObjectives;
    private int m_sqrtNoPoints;
    private bool m_useLogHyp;
    private int global_count;

    public HypervolumeCalculator() {
      m_useLogHyp = false;
    }

    /**
     * Returns the expected runtime for a HypervolumeClaculation with
     * the given number of points and objectives.
     *
     * @param noPoints The number of points to be examined.
     * @param noObjectives The number of points to be examined.
     * @return The expected runtime
     */
    public static double runtime(int noPoints, int noObjectives) {
      // Below 10 points the estimate is fixed at the 10-point value. For example, 16 points and 3
      // objectives give 0.03*9*16^1.5 = 17.28.
      if (noPoints < 10)
        return HypervolumeCalculator.runtime(10, noObjectives);
      return 0.03 * noObjectives * noObjectives * Math.Exp(Math.Log(noPoints) * noObjectives * 0.5);
    }

    public double op(double[][] set, double[] refPoint, int noObjectives)
    {
        double[] upper;
        double[] lower;

        // Exceptions in the sort or the 2-objective path are swallowed, and the general stream
        // path below then runs instead.
        try
        {
            //Sort the SortedSet in respect to objective noObj.
            Array.Sort(set, 0, set.Length, new LastObjectiveComparator(refPoint.Length - 1));

            //Sonderfall 2 Objectives
            if (noObjectives == 2)
            {
                // With ref (4,4) and points sorted by the second objective, (3,1) then (1,3): the
                // first box gives (4-3)*(4-1)=3, and the next point adds (3-1)*(4-3)=2, for a
                // total of 5.
                double res;
                if (m_useLogHyp)
                    res = (Math.Log(refPoint[0]) - Math.Log(set[0][0])) * (Math.Log(refPoint[1]) - Math.Log(set[0][1]));
                else
                    res = (refPoint[0] - set[0][0]) * (refPoint[1] - set[0][1]);
                int other = 0;
                for (int i = 1; i < set.Length; i++)
                {
                    // Only a point that improves the first objective on the last counted point
                    // adds a strip. Other points lie inside area already counted.
                    double diff = set[other][0] - set[i][0];

                    if (m_useLogHyp)
                        diff = Math.Log(set[other][0]) - Math.Log(set[i][0]);

                    if (diff > 0)
                    {
                        if (m_useLogHyp)
                            res += diff * (Math.Log(refPoint[1]) - Math.Log(set[i][1]));
                        else
                            res += diff * (refPoint[1] - set[i][1]);

                        other = i;
                    }
                }
                return res;
            }
        } catch (Exception)
        {
            //ignore
        }

        m_noObjectives = noObjectives;
        // Used in stream as the minimum count of fallback bounds needed before splitting on them.
        m_sqrtNoPoints = (int)Math.Sqrt(set.Length);

        upper = new double[noObjectives];
        lower = new double[noObjectives];
        for (int i = 0; i < noObjectives; i++) {
          upper[i] = -1e15;
          lower[i] = 1e15;
        }

        //Compute maximum and minimum for every objective which will
        //define the initial bounding box from the set of points.
        BoundingBoxCalculator calc = new BoundingBoxCalculator(lower, upper);

        for (int i = 0; i < set.Length; i++)
        {
            calc.op(set[i]);
        }

        // The sweep starts at the reference value of the last objective, which serves as the
        // height. The region runs from lower, as filled by calc, up to refPoint.
        return stream(lower, refPoint, set, 0, refPoint[noObjectives - 1]);
     }

    /*
     * Returns 1 iff the cuboid is dominated by the region.
     *
     * @param cuboid
     * @param regionLow
     * @return
     */
    public int covers(double[] cuboid, double[] regionLow) {

      // Only the first m-1 objectives are compared; the last one is handled as sweep height.
      for (int i = 0; i < m_noObjectives - 1; i++) {
        if (cuboid[i] > regionLow[i]) {
          return 0;
        }
      }
      return 1;
    }

    /*
     * Returns true iff the cuboid dominates parts of the region.
     *
     * @param cuboid
     * @param regionLow
     * @return
     */
    public int partCovers(double[] cuboid, double[] regionUp) {
      for (int i = 0; i < m_noObjectives - 1; i++) {
        // Uses >=, so a point lying exactly on the upper face does not count as part of the
        // region.
        if (cuboid[i] >= regionUp[i]) {
          return 0;
        }
      }
      return 1;
    }

    /*
     * Returns 1 if the split boundary of the cuboids is inside of the region
     * but one of the other objective-boundaries is outside.
     *
     * @param cuboid
     * @param regLow
     * @param split
     * @return
     */
    public int containsBoundary(double[] cub, double[] regLow, int split) {
      // Returns -1 when the split coordinate is not inside, 1 when some earlier coordinate sticks
      // out, and 0 otherwise.
      if (regLow[split] < cub[split]) {
        for (int i = 0; i < split; i++) {
          if (regLow[i] < cub[i]) {
            return 1;
          }
        }
        return 0;
      }
      return -1;
    }

    public double getMeasure(double[] regionLow, double[] regionUp) {
      double res = 1;
      for (int i = 0; i < m_noObjectives - 1; i++) {
        res *= regionUp[i] - regionLow[i];
      }
      return res;
    }

    /*
     * get -1 if pareto-pile
     * get > -1 as index of the dimension which is compared (where it is pareto efficient)
     *
     * @param cuboid
     * @param regLow
     * @param regUp
     * @return index of dimension on which it is partially efficient or -1
     *           if it is not a pile.
     */
    public int isPile(double[] cuboid, double[] regionLow, double[] regionUp) {
      // Returns cuboid.Length when no coordinate exceeds the region's low corner. The check
      // against m_noObjectives assumes both are equal.
      int index = cuboid.Length;
      for (int i = 0; i < m_noObjectives - 1; i++) {
        if (cuboid[i] > regionLow[i]) {
          if (index != m_noObjectives) {
            return -1;
          }
          index = i;
        }
      }
      return index;
    }

    /*
     * Returns the value of a binary-string in ints
     *
     * @param v
     * @return
     */
    public int binaryToInt(int[] v) {
      int res = 0;
      for (int i = 0; i < v.Length; i++) {
        // Bit i has weight 2^i, so {1,1,1} gives 7.
        res += (int) (v[i] * Math.Pow(2, i));
      }
      return res;
    }

    /*
     * Generting the binary representation of an integer into another array.
     *
     * @param i
     * @param result
     */
    public void intToBinary(int i, int[] result) {
      for (int j = 0; j < m_noObjectives - 1; j++) {
        result[j] = 0;
      }

      int n = i;
      int c = 0;
      while (n != 0) {
        result[c] = n % 2;
        n /= 2;
        c++;
      }
    }

    /// <summary>
    /// Sums over all non-empty subsets of the first m-1 dimensions with alternating signs
    /// (inclusion-exclusion). Subsets of odd size add and even size subtract.
    /// </summary>
    public double computeTrellis(double[] regLow, double[] regUp, double[] trellis) {
      int i, iter, h;
      int[] binary = new int[m_noObjectives - 1];

      int length = binary.Length;

      for (i = 0; i < length; i++) {
        binary[i] = 1;
      }

      double sum = 0;
      // All ones gives 2^(m-1)-1, which is the number of non-empty subsets.
      int ions = binaryToInt(binary);

      for (i = 1; i <= ions; i++) {
        double mul = 1;
        intToBinary(i, binary);
        int count = 0;
        for (iter = 0; iter < m_noObjectives - 1; iter++) {
          if (binary[iter] == 1) {
            mul = mul * (regUp[iter] - trellis[iter]);
            count++;
          } else {
            mul = mul * (regUp[iter] - regLow[iter]);
          }
        }
        if (count % 2 == 0) {
          sum = sum - mul;
        } else {
          sum = sum + mul;
        }
      }

      return sum;
    }

    /*
     * Returns the median.
     *
     * @param bounds
     * @param length
     * @return
     */
    public double getMedian(double[] bounds, int length) {
      if (length == 1) {
        return bounds[0];
      }
      // For two values this returns the second as given, without sorting.
      if (length == 2) {
        return bounds[1];
      }

      double[] rebounds = new double[length];
      Array.Copy(bounds, 0, rebounds, 0, length);
      Array.Sort(rebounds);

      if (length % 2 == 1) {
        return rebounds[length / 2];
      } else {
        // Averages the sorted elements length/2 and length/2+1; for length 4 that is the 3rd and
        // 4th value.
        return (rebounds[length / 2] + rebounds[length / 2 + 1]) / 2.0;
      }

    }

    /*
     * Computation of the hypervolume-metric.
     * regionLow and regionup specify the bounding box.
     *
     * @param regionLow
     * @param regionUp
     * @param points
     * @param sp
     * @param cover
     * @return
     */
    public double stream(double[] regionLow, double[] regionUp, double[][] points,
        int split, double cover) {
      double start = cover;
      int i = 0;
      int last = -1;
      double res = 0;
      double measure = getMeasure(regionLow, regionUp);

      // Points come sorted by the last objective. The first point covering the region in the first
      // m-1 objectives sets cover and adds a slab of measure*(start-cover), which ends the loop.
      while (cover == start && i < points.Length) {
        if (last == i) {

            break;
        }

        last = i;

        if (covers(points[i],regionLow) == 1) {
          cover = points[i][m_noObjectives - 1];
          res += measure * (start - cover);
        } else {
          i++;
        }
      }

      // Leading points whose height equals cover are dropped from the count i.
      for (int j = i; j > 0; j--) {
        if (points[j-1][m_noObjectives - 1] == cover) {
          i--;
        }
      }

      if (i == 0) {
        return res;             // weil region nicht von punkten dominiert wird.
      }                        //(sprich: cube not covered)

      /********* Pareto-Kaese gefunden ***********/
      bool allDepths = true;
      // A pile is a point exceeding the region's low corner in at most one dimension; parDims
      // holds that dimension.
      int[] parDims = new int[i];
      for (int j = 0; j < i; j++) {
        parDims[j] = isPile(points[j], regionLow, regionUp);
        if (parDims[j] == -1) {
          allDepths = false;
          break;
        }
      }

      if (allDepths) {

        double[] regUp = new double[regionUp.Length];
        Array.Copy(regionUp, 0, regUp, 0, regionUp.Length);

        double height= 0;
        double height2 = 0;

        int counter = 0;

        do
        {
            height = points[counter][m_noObjectives - 1];
            do
            {
                // For each height level the trellis is narrowed to the lowest coordinate seen in
                // each pile dimension.
                if (points[counter][parDims[counter]] < regUp[parDims[counter]])
                    regUp[parDims[counter]] = points[counter][parDims[counter]];
                counter++;
                if (counter < i)
                    height2 = points[counter][m_noObjectives - 1];
                else
                {
                    height2 = cover;
                    break;
                }

            } while (height2 == height);
            // Trellis area times slab thickness. Points of equal height are merged into one slab.
            res += computeTrellis(regionLow, regionUp, regUp) * (height2 - height);
        } while (height2 != cover);

      } else {

        double split_coord = -1;
        double[] bounds = new double[i];
        double[] fallBackBounds = new double[i];
        int j = 0;
        int j2 = 0;

        // Searches for a split plane starting at dimension split and moves to the next dimension
        // when neither list has enough values.
        do {
          j = 0;
          j2 = 0;
          for (int k = 0; k < i; k++) {
            int res2 = containsBoundary(points[k], regionLow, split);
            if (res2 == 1) {
              bounds[j] = points[k][split];
              j++;
            } else if (res2 == 0) {
              fallBackBounds[j2] = points[k][split];
              j2++;
            }
          }

          //if split-coordinate for a new splitting plane should be found.
          if (j > 0) {
            split_coord = getMedian(bounds, j);
          } else if (j2 > m_sqrtNoPoints) {
            split_coord = getMedian(fallBackBounds, j2);
          } else {
            split++;
          }
        } while (split_coord == -1);

        //lower
        List<double[]> tmp = new List<double[]>(); 
        List<double[]> ct = new List<double[]>();

        //upper
        double[] tmpUp = new double[regionUp.Length];
        Array.Copy(regionUp, 0, tmpUp, 0, regionUp.Length);
        tmpUp[split] = split_coord;

        double[] tmpLow = new double[regionLow.Length];
        Array.Copy(regionLow, 0, tmpLow, 0, regionLow.Length);
        tmpLow[split] = split_coord;

        ///------------------- cut lower side and the upper side -----------------
        for (int k = 0; k < i; k++) {
          // tmp gets the points reaching into the lower part; ct gets those reaching into the
          // upper part of the region.
          if (partCovers(points[k], tmpUp) == 1) {
            tmp.Add(points[k]);
          }

          if (partCovers(points[k], regionUp) == 1) {
            ct.Add(points[k]);
          }
        }

        if (tmp.Count > 0) {
          // in other direction: tmp[][]
          double[][] tmp2 = new double[tmp.Count][];
          tmp2 = tmp.ToArray();

          // Both halves recurse with the same cover height and the current split dimension.
          res += stream(regionLow, tmpUp, tmp2, split, cover);
        }

        if (ct.Count > 0) {
          double[][] ct2 = new double[ct.Count][];
          ct2 = ct.ToArray();

          res += stream(tmpLow, regionUp, ct2, split, cover);
        }
      }

      return res;
    }

    /**
     * Internal use only.
     */
    public class LastObjectiveComparator : IComparer<double[]>
    {
        public int dim;
        public LastObjectiveComparator(int dim) {
          this.dim = dim;
        }
        public int Compare(double[] arg0, double[] arg1)
        {
            if (arg0[dim] < arg1[dim])
                return -1;
            else if (arg0[dim] > arg1[dim])
                return 1;

            return 0;
        }
    }
  }

}
