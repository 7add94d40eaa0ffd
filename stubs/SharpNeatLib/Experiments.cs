// Replacement for SharpNeatLib (not served): reading the activation functions and their probabilities into the
// parameters of a run.
using System.Collections.Generic;
using System.Globalization;
using SharpNeatLib.Evolution;
using SharpNeatLib.NeuralNetwork;

namespace SharpNeatLib.Experiments
{
    public class HyperNEATParameters
    {
        /// <summary>
        /// Reads the lines between "StartActivationFunctions" and "EndActivationFunctions", each "Name probability", into
        /// the functions that new neurons draw from; unknown names and unreadable lines are passed over.
        /// </summary>
        public void setParameters(List<string> lines, ref NeatParameters neatParameters)
        {
            var functions = new Dictionary<string, double>();
            bool inside = false;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line == "StartActivationFunctions") { inside = true; continue; }
                if (line == "EndActivationFunctions") { inside = false; continue; }
                if (!inside) continue;
                string[] parts = line.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && ActivationFunctionFactory.Exists(parts[0])
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double p) && p > 0)
                    functions[parts[0]] = p;
            }
            if (functions.Count > 0) neatParameters.activationFunctionProbabilities = functions;
        }
    }
}
