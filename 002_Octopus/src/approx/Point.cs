/*
 * Holds one objective vector with its sampling state: the box's upper corner, the points reaching
 * into the box, the current estimate, and counters for samples, successes and comparisons. The
 * counters only grow, so estimates build up across rounds.
 */
using System;
using System.Collections.Generic;

namespace approx
{
    public class Point
    {
        public int index;
        public double[] point;
        public double[] boundingBox;
        public List<Point> influencingPoints;
        public double boundingBoxVolume;
        public double approximatedContribution;
        public double overlappingVolume;
        public long m_noOperations;
        public long m_noSamples;
        public long m_noSuccessfulSamples;

        public Point(int index, int dim, double[] point, double[] refPoint)
        {
            this.index = index;
            // The caller's array is stored directly, so changes to it are visible here.
            this.point = point;
            // The box starts as a copy of refPoint, so shrinking it leaves the caller's reference
            // point unchanged.
            boundingBox = new double[refPoint.Length];
            for (int i = 0; i < refPoint.Length; i++)
                boundingBox[i] = refPoint[i];
            boundingBoxVolume = 0;
            approximatedContribution = 0;
            m_noOperations = 0;
            m_noSamples = 0;
            m_noSuccessfulSamples = 0;
            influencingPoints = new List<Point>();
        }

        public override String ToString()
        {
            String res = "[";
            for (int i = 0; i < point.Length; i++)
                res += "" + point[i] + " ";
            res += "][";
            for (int i = 0; i < boundingBox.Length; i++)
                res += "" + boundingBox[i] + " ";
            res += "] " + m_noOperations + " " + m_noSamples + " " + m_noSuccessfulSamples + " " + boundingBoxVolume;
            return res;
        }
    }
}
