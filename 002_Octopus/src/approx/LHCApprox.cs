/*
 * Picks, by Monte Carlo sampling, the input point whose exclusive hypervolume contribution is
 * estimated to be the smallest, with objectives minimized against a reference point. calcLC wraps
 * each vector in a Point and lets BoundingBoxComputer shrink each point's box and collect the
 * points that reach into it. It then runs rounds in which sample tops every candidate up to a
 * tolerance delta_int, and deltaForPoint gives the matching confidence half-width. Candidates
 * whose interval lies above the smallest estimate are dropped, and the rounds stop when one
 * candidate is left or the best is within a factor 1+eps of every rival.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace approx
{
    //double[][] pts, double refPoint[], noObj
    //lcb, ucb, chooseBest
    public class LHCApprox
    {
        //----parameters--

        public double logFactor; // Interval is 2delta ... should be counted construction time!
        /// <summary>
        /// Multiplied by the largest box volume to give the first round's tolerance delta_int.
        /// </summary>
        public double startDelta; //30,100,0.01
        /// <summary>
        /// delta_int is multiplied by this after every round that does not stop, so a value below 1
        /// tightens the next round's tolerance.
        /// </summary>
        public double multiplierDelta;
        /// <summary>
        /// Scales delta_int for the extra sampling of the current best, done only while more than
        /// two candidates remain.
        /// </summary>
        public double minimumMultiplierDelta;
        /// <summary>
        /// Per-point cap on samples; once a point reaches it, sample returns without drawing or
        /// re-estimating, so the point keeps its last estimate.
        /// </summary>
        public long maxNumSamples;   // 10^5, Anzahl Samples for every HB-Contribution
        public double gamma;
        public double[] m_refPoint;
        /// <summary>
        /// The generator is static and seeded with a fixed value, so a process making the same
        /// calls in the same order draws the same samples.
        /// </summary>
        static public Random random = new Random(234234211);

        private int total_num_samples;
        private int num_exact_calcs;

        public LHCApprox(double startDelta, double multiplierDelta, double minimumDeltaMultiplier, long maxNumSamples, double gamma)
        {
            this.startDelta = startDelta;
            this.multiplierDelta = multiplierDelta;
            this.minimumMultiplierDelta = minimumDeltaMultiplier;
            this.maxNumSamples = maxNumSamples;
            this.gamma = gamma;
        }

        /// <summary>
        /// Draws one point uniformly in the box from point.point to point.boundingBox. It returns
        /// true when no influencing point is less than or equal to the sample in every coordinate,
        /// that is, when the sample falls in the part of the box that only this point dominates.
        /// </summary>
        public bool samplePoint(Point point)
        {
            double[] samplePoint = new double[point.point.Length];
            for (int i = 0; i < samplePoint.Length; i++)
            {
                samplePoint[i] = point.point[i] + random.NextDouble() * (point.boundingBox[i] - point.point[i]);
            }
            bool influenced = true;
            for (int i = 0; i < point.influencingPoints.Count; i++)
            {
                // Counted for every influencing point checked, including the one that ends the
                // scan. The order of influencingPoints therefore changes this count but never the
                // result.
                point.m_noOperations += samplePoint.Length + 1;  // checking for influencing points
                bool dominates = true;
                for (int j = 0; j < samplePoint.Length; j++)
                {
                    if (point.influencingPoints[i].point[j] > samplePoint[j])
                    {
                        dominates = false;
                        break;
                    }
                }
                if (dominates)
                {
                    influenced = false;
                    break;
                }
            }

            total_num_samples++;
            return influenced;
        }

        public void sample(Point point, int r, double delta)
        {
            //if the box has error zero or was removed, then we skip
            if (point == null)
                return;
            //if we've already used maximum samples, we skip
            if (point.m_noSamples >= maxNumSamples)
                return;
            // This is the number of samples needed for a half-width of delta: 0.5·((1+gamma)·ln r
            // + logFactor)·(V/delta)². With r = 1, logFactor = 5 and V/delta = 10, it is 0.5·5·100
            // = 250 samples.
            double sampleBoundary = 0.5 * (((1 + gamma) * Math.Log(r)) + logFactor) * (point.boundingBoxVolume / delta) * (point.boundingBoxVolume / delta);
            // The m_noSamples == 0 test forces one sample even when the bound is below 1, so the
            // division below never sees zero. A repeat call with the same r and delta after the
            // bound is met draws nothing and only recomputes the estimate.
            while ((point.m_noSamples == 0 || point.m_noSamples < sampleBoundary) && point.m_noSamples < maxNumSamples)
            {
                if (samplePoint(point))
                    point.m_noSuccessfulSamples++;
                point.m_noSamples++;
            }
            // The estimate is the box volume times the success fraction; for example, a volume of
            // 2 with 60 successes out of 250 samples gives 0.48.
            point.approximatedContribution = point.boundingBoxVolume * (((double)point.m_noSuccessfulSamples) / point.m_noSamples);
        }

        /// <summary>
        /// Inverts the bound used in sample to give the half-width that m_noSamples samples reach
        /// at round R. With the numbers used above and 250 samples, sqrt(0.5·5/250)·V = 0.1·V,
        /// which equals the delta that asked for them. A null point adds a width of 0.
        /// </summary>
        public double deltaForPoint(Point point, int R)
        {
            if (point == null)
                return 0;
            return Math.Sqrt(0.5 * (((1 + gamma) * Math.Log(R)) + logFactor) / point.m_noSamples) * point.boundingBoxVolume;
        }

        /// <summary>
        /// Returns the candidate with the smallest estimate, or null when pts is empty. aPts
        /// receives every Point built here, including dropped ones. logFactor is set below to
        /// ln(2n(1+gamma)/(delta·gamma)), so n = 10, gamma = 0.1 and delta = 0.1 give ln 2200 ≈
        /// 7.7. logFactor must be set before sample or deltaForPoint are used.
        /// </summary>
        public Point calcLC(double[][] pts, double[] refPoint, int dim, double delta, double eps, ref List<Point> aPts)
        {
          m_refPoint = refPoint;
            //calculates all the values as in the paper, returning the minimum needed samples in R.
            //calculate the bounding boxes
            List<Point> points = new List<Point>(pts.Length);
            for (int i = 0; i < pts.Length; i++)
            {
                points.Add(new Point(i, dim, pts[i], refPoint));
            }

            // Pruning replaces candidates with new lists and leaves points untouched, so aPts
            // still holds every point.
            List<Point> candidates = new List<Point>();
            for (int i = 0; i < points.Count; i++)
            {
              candidates.Add(points[i]);
            }
            BoundingBoxComputer boundingBoxComputer = new BoundingBoxComputer();
            // Box volumes stay 0 until this runs, so it must come before delta_int is derived from
            // them.
            boundingBoxComputer.calc(points, 0, points.Count);

            //calculate delta_int
            double maximumBoundingBox = 0;
            for (int i = 0; i < points.Count; i++)
            {
                maximumBoundingBox = Math.Max(maximumBoundingBox, points[i].boundingBoxVolume);
            }
            // For example, startDelta 0.1 and a largest box volume of 50 give a first tolerance of
            // 5.
            double delta_int = startDelta * maximumBoundingBox;

            //init
            logFactor = Math.Log(2 * points.Count * (1 + gamma) / (delta * gamma));

            double minAC = Double.MaxValue;
            // With exactly one point the loop never runs, and that point is returned without
            // sampling, with a contribution of 0.
            Point bestPoint = candidates.Count == 1 ? candidates[0] : null;
            int j_int = 0;
            int index = 0;
            Stopwatch watch = new Stopwatch();
            watch.Start();
            // 100.000 ~ 1.000.000
            while (candidates.Count > 1 && index < 100000000)
            {
                // The round number is passed as r and R, so the ln term grows and each round
                // demands more samples for the same tolerance.
                j_int++;
                minAC = Double.MaxValue;
                bestPoint = null;
                for (int i = 0; i < candidates.Count; i++)
                {
                    Point point = candidates[i];
                    sample(point, j_int, delta_int);
                    if (point.approximatedContribution < minAC)
                    {
                        minAC = point.approximatedContribution;
                        bestPoint = point;
                    }
                }

                // Refining the current best narrows the interval that both the pruning test and
                // the stop test depend on.
                if (candidates.Count > 2)
                    sample(bestPoint, j_int, minimumMultiplierDelta * delta_int);

                minAC = Double.MaxValue;
                // The other candidates already meet this round's bound and usually draw nothing
                // here. This pass re-reads the estimates, picking up the best's refined value and
                // possibly a different minimum.
                for (int i = 0; i < candidates.Count; i++)
                {
                    Point point = candidates[i];
                    sample(point, j_int, delta_int);
                    if (point.approximatedContribution < minAC)
                    {
                        minAC = point.approximatedContribution;
                        bestPoint = point;
                    }
                }

                List<Point> newCandidates = new List<Point>();
                // Check if point is dominated   ----did not work due to numerical errors
                for (int i = 0; i < candidates.Count; i++)
                {
                    Point point = candidates[i];
                    // A point is dropped only when its estimate exceeds minAC by more than both
                    // half-widths added together, so the best, with a difference of 0, always
                    // stays. For example, minAC 10 with width 1 and a rival at 13 with width 1.5
                    // gives 3 > 2.5, so the rival goes.
                    if (!(point.approximatedContribution - minAC > deltaForPoint(point, j_int) + deltaForPoint(bestPoint, j_int)))
                        newCandidates.Add(point);
                }
                candidates = newCandidates;
                if (candidates.Count <= 1)
                {
                    // bestPoint is still the survivor here, since it can never be pruned.
                    break;
                }

                double maxRelativeError = 0;
                for (int i = 0; i < candidates.Count; i++)
                {
                    Point point = candidates[i];
                    if (point.index != bestPoint.index)
                    {
                        // This is the ratio of the best's estimate plus its width to a rival's
                        // estimate minus its width. A rival whose lower value is zero or below
                        // forces another round. For example, 10 + 1 = 11 over 12 − 0.5 = 11.5
                        // gives about 0.957, which stops the loop for any eps ≥ 0.
                        double lowerBestPoint = minAC + deltaForPoint(bestPoint, j_int);
                        double upperCurrentPoint = point.approximatedContribution - deltaForPoint(point, j_int);
                        if (upperCurrentPoint <= 0)
                            maxRelativeError = double.MaxValue;
                        else if (maxRelativeError < lowerBestPoint / upperCurrentPoint)
                            maxRelativeError = lowerBestPoint / upperCurrentPoint;
                    }
                }
                if (maxRelativeError < 1 + eps)
                {
                    break;
                }
                // Runs only when neither stop test held, so the next round samples to the changed
                // tolerance.
                delta_int = multiplierDelta * delta_int;
                index++;
            }
            long time = watch.ElapsedMilliseconds;
            aPts = points;

            return bestPoint;
        }

        /// <summary>
        /// Gives each point in [begin, end) its box and influencing points by comparing it with
        /// every other point in the range, which is quadratic in the range size.
        /// </summary>
        private class BoundingBoxComputer
        {
            public void calc(List<Point> pts, int begin, int end)
            {
                for (int i = begin; i < end; i++)
                {
                    Point p = pts[i];
                    List<double> overlappingVolumes = new List<double>();
                    for (int j = begin; j < end; j++)
                    {
                        if (i != j)
                        {
                            Point q = pts[j];
                            // Counts the coordinates in which q exceeds p, stopping at two;
                            // sparseDim keeps the coordinate of the first.
                            int hasFoundGreaterDim = 0;
                            int sparseDim = 0;     // last dimension that is greater
                            for (int k = 0; k < p.point.Length; k++)
                            {
                                if (q.point[k] > p.point[k])
                                {
                                    hasFoundGreaterDim++;
                                    if (hasFoundGreaterDim == 2)
                                        break;
                                    else
                                        sparseDim = k;
                                }
                            }
                            // q is above p in exactly one coordinate k and at or below it
                            // elsewhere, so any sample reaching q[k] in k is dominated by q. For
                            // example, p = (1, 3) and q = (2, 1) differ upward only in coordinate
                            // 0, so p's box is cut at 2. A q larger in none or in two or more
                            // coordinates leaves the box unchanged.
                            if (hasFoundGreaterDim == 1 && p.boundingBox[sparseDim] > q.point[sparseDim])
                            {
                                //lies both points relative to q in the same dimension?
                                p.boundingBox[sparseDim] = q.point[sparseDim];
                            }
                        }
                    }
                    //compute the bounding-box-volume of p
                    p.boundingBoxVolume = 1;
                    // The volume is the product of the box edge lengths, measured from the point
                    // to its shrunken upper corner.
                    for (int k = 0; k < p.boundingBox.Length; k++)
                        p.boundingBoxVolume *= p.boundingBox[k] - p.point[k];
                    //get the overlaps and get the influential points
                    for (int j = begin; j < end; j++)
                    {
                        if (i != j)
                        {
                            Point q = pts[j];
                            bool influences = true;
                            double influencedVolume = 1;
                            double overlappingVolume = 1;
                            // q can dominate part of the box only if it lies below the box's upper
                            // edge in every coordinate; otherwise it is skipped.
                            for (int k = 0; k < p.point.Length; k++)
                            {
                                // does not influence if the other points have an amount on any dimension that is
                                // greater than the bounding-box of q.
                                if (q.point[k] >= p.boundingBox[k])
                                {
                                    influences = false;
                                    break;
                                }
                                influencedVolume *= (q.point[k] > p.point[k] ? q.point[k] : p.point[k]) * p.boundingBox[k];
                                // The overlap is the product over coordinates of box[k] −
                                // max(q[k], p[k]), the part of p's box that q dominates.
                                overlappingVolume *= (p.boundingBox[k] - (q.point[k] > p.point[k] ? q.point[k] : p.point[k]));
                            }
                            if (influences && !(overlappingVolume / p.boundingBoxVolume < 0.0))
                            {
                                overlappingVolumes.Add(overlappingVolume);
                                q.overlappingVolume = influencedVolume;
                                p.influencingPoints.Add(q);
                            }
                        }
                    }
                    // Sorts descending by overlappingVolume, which at this moment holds the value
                    // set for this p. The field is overwritten when q is examined for another
                    // point.
                    p.influencingPoints.Sort(new VolumeComparator());
                    if (overlappingVolumes.Count != 0)
                    {
                        overlappingVolumes.Sort();
                        double minOverlap = overlappingVolumes[0];
                        double maxOverlap = overlappingVolumes[overlappingVolumes.Count - 1];

                        double minRelOverlap = minOverlap / p.boundingBoxVolume;
                        double maxRelOverlap = maxOverlap / p.boundingBoxVolume;
                    }
                }
            }

            private class VolumeComparator : IComparer<Point>
            {
                public int Compare(Point o1, Point o2)
                {
                    // Sorts descending by overlappingVolume; equal volumes compare as equal.
                    return o2.overlappingVolume.CompareTo(o1.overlappingVolume);
                }
            }

        }
    }
}
