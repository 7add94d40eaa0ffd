/*
 * Holds one point of a set for the contribution search: its coordinates, a box that starts at the
 * reference point and gets trimmed, the points overlapping that box, and counters for sampling
 * work.
 */
using System.Collections.Generic;

namespace Octopus.OctopusOriginal.approx
{
    public class Point
    {
        public Point( int index, int dim, double[] point, double[] refPoint )
        {
            this.index = index;
            this.point = point;
            // The box is a fresh copy of refPoint, so trimming it leaves the caller's array alone.
            // point itself is stored as passed in.
            this.boundingBox = new double[refPoint.Length];
            for (int i = 0; i < refPoint.Length; ++i)
            {
                this.boundingBox[i] = refPoint[i];
            }
            this.boundingBoxVolume = 0;
            this.approximatedContribution = 0;
            m_noOperations = 0;
            m_noSamples = 0;
            m_noSuccessfulSamples = 0;

            this.influencingPoints = new List<Point>();
        }

        public override string ToString()
        {
            string result = "[";
            for (int i = 0; i < point.Length; ++i)
                result += point[i] + " ";
            result += "][";
            for (int i = 0; i < boundingBox.Length; ++i)
                result += boundingBox[i] + " ";
            result += "] " + m_noOperations + " " + m_noSamples + " " + m_noSuccessfulSamples + " " + boundingBoxVolume;
            return result;
        }


        public int index;
        public double[] point;
        public double[] boundingBox;
        public List<Point> influencingPoints = null;
        public double boundingBoxVolume;
        public double approximatedContribution;
        /// <summary>
        /// This is set per owning point just before influencingPoints is sorted by it, in
        /// descending order.
        /// </summary>
        public double overlappingVolume;
        public long m_noOperations;
        public long m_noSamples;
        public long m_noSuccessfulSamples;
    }
}
