// Replacement for SharpNeatLib (not served): activation functions by their ids and the network decoded from a genome,
// which takes input signals and activates recursively (a recurrent network).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpNeatLib.NeuralNetwork
{
    public enum NeuronType { Bias, Input, Output, Hidden }

    public interface IActivationFunction
    {
        string FunctionId { get; }
        double Calculate(double inputSignal);
    }

    /// <summary>A function known by its id (only the id is saved; the function is looked up again).</summary>
    [Serializable]
    sealed class ActivationFunction : IActivationFunction
    {
        readonly string id;
        [NonSerialized] Func<double, double> function;
        public ActivationFunction(string id) { this.id = id; }
        public string FunctionId => id;
        public double Calculate(double x) => (function ?? (function = ActivationFunctionFactory.Function(id)))(x);
    }

    /// <summary>The activation functions by id (the id is the function's name).</summary>
    public class ActivationFunctionFactory
    {
        static readonly Dictionary<string, Func<double, double>> functions = new Dictionary<string, Func<double, double>>
        {
            { "NullFn", x => 0 },
            { "Linear", x => x },
            { "SteepenedSigmoid", x => 1.0 / (1.0 + Math.Exp(-4.9 * x)) },
            { "BipolarSigmoid", x => 2.0 / (1.0 + Math.Exp(-4.9 * x)) - 1.0 },
            { "HyperbolicTangent", Math.Tanh },
            { "Gaussian", x => Math.Exp(-x * x) },
            { "Sine", Math.Sin },
            { "Cosine", Math.Cos },
            { "Tangent", Math.Tan },
            { "Step", x => x > 0 ? 1 : 0 },
            { "Ramp", x => Math.Max(-1, Math.Min(1, x)) },
            { "Spike", x => Math.Max(0, 1 - Math.Abs(x)) },
            { "Modulus", x => x - Math.Floor(x) },
        };

        /// <summary>The function of that id; an unknown id gives the linear function.</summary>
        public IActivationFunction GetActivationFunction(string functionId)
        {
            string id = functionId == null ? "Linear" : functionId.Trim();
            return new ActivationFunction(functions.ContainsKey(id) ? id : "Linear");
        }

        internal static Func<double, double> Function(string id) => functions[id];

        public static bool Exists(string functionId) => functionId != null && functions.ContainsKey(functionId.Trim());
    }

    public interface INetwork
    {
        int InputNeuronCount { get; }
        int OutputNeuronCount { get; }
        void ClearSignals();
        void SetInputSignals(float[] signalArray);
        void RecursiveActivation();
        float GetOutputSignal(int index);
    }

    /// <summary>A decoded network: bias (signal 1), inputs, outputs and hidden neurons joined by weighted connections.</summary>
    public class ModularNetwork : INetwork
    {
        public class Neuron
        {
            public uint Id;
            public NeuronType Type;
            public IActivationFunction Function;
            public double Bias;
            public double Signal;
            internal readonly List<KeyValuePair<Neuron, double>> Incoming = new List<KeyValuePair<Neuron, double>>();
        }

        readonly List<Neuron> neurons;
        readonly Neuron[] inputs, outputs;

        public ModularNetwork(List<Neuron> neurons, IEnumerable<Tuple<uint, uint, double>> connections)
        {
            this.neurons = neurons;
            var byId = neurons.ToDictionary(n => n.Id);
            foreach (var c in connections)
                if (byId.TryGetValue(c.Item1, out var source) && byId.TryGetValue(c.Item2, out var target))
                    target.Incoming.Add(new KeyValuePair<Neuron, double>(source, c.Item3));
            inputs = neurons.Where(n => n.Type == NeuronType.Input).ToArray();
            outputs = neurons.Where(n => n.Type == NeuronType.Output).ToArray();
        }

        public int InputNeuronCount => inputs.Length;
        public int OutputNeuronCount => outputs.Length;

        public void ClearSignals()
        {
            foreach (var n in neurons) n.Signal = n.Type == NeuronType.Bias ? 1 : 0;
        }

        public void SetInputSignals(float[] signalArray)
        {
            for (int i = 0; i < Math.Min(signalArray.Length, inputs.Length); i++) inputs[i].Signal = signalArray[i];
        }

        /// <summary>Computes each output from its sources, recursively; a neuron met again within its own recursion
        /// (a loop) gives its signal of the last activation.</summary>
        public void RecursiveActivation()
        {
            var done = new Dictionary<Neuron, double>();
            var active = new HashSet<Neuron>();
            foreach (var o in outputs) Activate(o, done, active);
            foreach (var pair in done) pair.Key.Signal = pair.Value;
        }

        double Activate(Neuron n, Dictionary<Neuron, double> done, HashSet<Neuron> active)
        {
            if (n.Type == NeuronType.Bias || n.Type == NeuronType.Input) return n.Signal;
            if (done.TryGetValue(n, out var value)) return value;
            if (!active.Add(n)) return n.Signal;
            double sum = n.Bias;
            foreach (var c in n.Incoming) sum += c.Value * Activate(c.Key, done, active);
            active.Remove(n);
            value = n.Function.Calculate(sum);
            done[n] = value;
            return value;
        }

        public float GetOutputSignal(int index) => (float)outputs[index].Signal;
    }
}

// The CPPN functions are the activation functions above.
namespace SharpNeatLib.CppnMath { internal static class NamespaceDeclaration { } }
