/*
 * Standardizes sparse libSVM feature vectors. GaussianTransform.Compute takes every vector in a
 * Problem and derives a mean and sample standard deviation for each attribute, and Transform maps
 * each value to its distance from that mean in standard deviations. Attributes are addressed by
 * the 1-based Node.Index and stored at slot Index - 1, so every index must lie between 1 and the
 * problem's MaxIndex. Write and Read store a transform as text, a count line followed by one mean
 * and standard deviation pair per line, with overloads for streams and file names.
 */
using System;

namespace Octopus.libSVM
{
    /// <summary>
    /// An affine transformation for a range.
    /// </summary>
    public interface IRangeTransform
    {
        /// <summary>
        /// Transforms a single value.
        /// </summary>
        /// <param name="input">Value to transform</param>
        /// <param name="index">Index of value in array</param>
        /// <returns>Transformed value</returns>
        double Transform(double input, int index);

        /// <summary>
        /// Transforms an array of values.
        /// </summary>
        /// <param name="input">Array to transform</param>
        /// <returns>Transformed array</returns>
        Node[] Transform(Node[] input);
    }

    /// <summary>
    /// Both arrays share one length and are indexed by attribute index minus one.
    /// </summary>
    public class GaussianTransform : IRangeTransform
    {
        private double[] _means;
        private double[] _stddevs;

        public static GaussianTransform Compute(Problem prob)
        {
            // Counts only the nodes actually present, so a sparse vector adds nothing for the
            // attributes it omits.
            int[] counts = new int[prob.MaxIndex];
            double[] means = new double[prob.MaxIndex];

            // Calculate mean for each attribute
            foreach (Node[] values in prob.X)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // An index outside 1 to MaxIndex would fall outside the arrays and throw.
                    means[values[i].Index - 1] += values[i].Value;
                    counts[values[i].Index - 1]++;
                }
            }
            for (int i = 0; i < prob.MaxIndex; i++)
            {
                if (counts[i] == 0)
                {
                    // Ignore missing attributes
                    counts[i] = 2;
                }
                means[i] /= counts[i];
            }

            double[] stddevs = new double[prob.MaxIndex];

            // Calculate sample standard deviation for each attribute
            foreach (Node[] values in prob.X)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Squared deviations are summed per attribute, using the means computed above.
                    double diffFromMean = values[i].Value - means[values[i].Index - 1];
                    stddevs[values[i].Index - 1] += diffFromMean * diffFromMean;
                }
            }
            for (int i = 0; i < prob.MaxIndex; i++)
            {
                // A total of 0 stays 0, which Transform then maps to an output of 0. A nonzero
                // total needs at least two distinct values, so counts[i] - 1 is at least 1 here.
                if (stddevs[i] != 0.0)
                {
                    // Dividing by n - 1 gives the sample variance. Values 2 and 4 give mean 3,
                    // squared deviations 1 + 1 = 2, divided by 1 gives 2, and the square root is
                    // about 1.414.
                    stddevs[i] /= counts[i] - 1;
                    stddevs[i] = Math.Sqrt(stddevs[i]);
                }
            }

            return new GaussianTransform(means, stddevs);
        }

        /// <summary>
        /// Stores the given arrays as they are; Transform relies on them having the same length.
        /// </summary>
        public GaussianTransform(double[] means, double[] stddevs)
        {
            _means = means;
            _stddevs = stddevs;
        }

        /// <summary>
        /// Output format: the attribute count on the first line, then one line per attribute with
        /// the mean and standard deviation separated by a space.
        /// </summary>
        public static void Write(System.IO.Stream stream, GaussianTransform transform)
        {
            TemporaryCulture.Start();
            // The writer is flushed but not closed, so the stream stays open for the caller.
            System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
            writer.WriteLine(transform._means.Length);
            for (int i = 0; i < transform._means.Length; i++)
            {
                writer.WriteLine("{0} {1}", transform._means[i], transform._stddevs[i]);
            }
            writer.Flush();
            TemporaryCulture.Stop();
        }

        public static GaussianTransform Read(System.IO.Stream stream)
        {
            TemporaryCulture.Start();
            System.IO.StreamReader reader = new System.IO.StreamReader(stream);
            // Values are parsed with the invariant culture, regardless of the current culture.
            int count = int.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
            double[] means = new double[count];
            double[] stddevs = new double[count];
            for (int i = 0; i < count; i++)
            {
                // Split with no arguments splits on whitespace, matching the single space that
                // Write puts between the mean and the standard deviation.
                string[] parts = reader.ReadLine().Split();
                means[i] = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
                stddevs[i] = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            TemporaryCulture.Stop();
            return new GaussianTransform(means, stddevs);
        }

        public static void Write(string filename, GaussianTransform transform)
        {
            // FileMode.Create creates the file or truncates an existing one.
            System.IO.FileStream file = System.IO.File.Open(filename, System.IO.FileMode.Create);
            try
            {
                Write(file, transform);
            }
            finally
            {
                // Closes the file even when writing throws.
                file.Close();
            }
        }

        public static GaussianTransform Read(string filename)
        {
            // FileMode.Open throws if the file does not exist.
            System.IO.FileStream file = System.IO.File.Open(filename, System.IO.FileMode.Open);
            try
            {
                return Read(file);
            }
            finally
            {
                file.Close();
            }
        }

        public double Transform(double input, int index)
        {
            // Converts the 1-based attribute index to an array slot.
            index = index - 1;
            // Attributes with zero spread, including ones absent during Compute, always map to
            // 0.0.
            if (_stddevs[index] == 0)
            {
                return 0.0;
            }
            else
            {
                // With mean 3 and standard deviation 1.414, an input of 4 gives 1 / 1.414, about
                // 0.707.
                return (input - _means[index]) / _stddevs[index];
            }
        }

        public Node[] Transform(Node[] input)
        {
            // Returns new nodes that keep the input indices and leave the input array unchanged;
            // an empty input gives an empty output.
            Node[] output = new Node[input.Length];
            for (int i = 0; i < output.Length; i++)
            {
                int index = input[i].Index;
                double value = input[i].Value;
                output[i] = new Node(index, Transform(value, index));
            }
            return output;
        }
    }
}
