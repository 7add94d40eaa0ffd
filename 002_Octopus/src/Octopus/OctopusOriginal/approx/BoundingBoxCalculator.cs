/*
 * Widens a per-dimension box in place. Each op call lowers the stored lower bounds and raises the
 * stored upper bounds to take in one point, writing straight into the arrays the caller passed in.
 */
using System;
using System.Linq;

namespace Octopus.OctopusOriginal.approx
{
    public class BoundingBoxCalculator
    {
        public BoundingBoxCalculator( double[] lowerBound, double[] upperBound )
        {
            this.m_lowerBound = lowerBound;
            this.m_upperBound = upperBound;
        }

        public void op( double[] m )
        {
            for (int i = 0; i < m_upperBound.Length; ++i)
            {
                m_lowerBound[i] = System.Math.Min( m_lowerBound[i], m[i] );
                m_upperBound[i] = System.Math.Max( m_upperBound[i], m[i] );
            }
        }

        private double[] m_lowerBound;
        private double[] m_upperBound;
    }
}
