// Replacement for the Encog machine-learning library (not served): only the members the project calls. A fully
// connected feed-forward network (bias neurons on the input and hidden layers) trained by full-batch resilient
// propagation (RPROP+, RPROP-, iRPROP+, iRPROP-), with pause and resume of the training state. Everything the
// network holds is [Serializable], so a network can be saved with a document.
using System;
using System.Collections.Generic;
using System.Linq;
using Encog.Engine.Network.Activation;
using Encog.ML;
using Encog.ML.Data;
using Encog.ML.Data.Basic;
using Encog.Neural.Networks;
using Encog.Neural.Networks.Layers;
using Encog.Neural.Networks.Structure;
using Encog.Neural.Networks.Training;
using Encog.Neural.Networks.Training.Propagation;

namespace Encog
{
  public class EncogFramework
  {
    public static EncogFramework Instance { get; } = new EncogFramework();
    /// <summary>Ends the framework's worker threads; the replacement trains on the caller's thread and has none.</summary>
    public void Shutdown() { }
  }
}

namespace Encog.Engine.Network.Activation
{
  public interface IActivationFunction
  {
    double Activate(double x);
    /// <summary>The derivative, given the input x and the activated value y.</summary>
    double Derivative(double x, double y);
  }

  /// <summary>Bipolar sigmoid with slope 4.9: 2 / (1 + e^(-4.9 x)) - 1, in (-1, 1).</summary>
  [Serializable]
  public class ActivationBipolarSteepenedSigmoid : IActivationFunction
  {
    public double Activate(double x) => 2.0 / (1.0 + Math.Exp(-4.9 * x)) - 1.0;
    public double Derivative(double x, double y) => 2.45 * (1.0 - y * y);
  }

  /// <summary>The identity, for a layer given no activation function.</summary>
  [Serializable]
  public class ActivationLinear : IActivationFunction
  {
    public double Activate(double x) => x;
    public double Derivative(double x, double y) => 1.0;
  }
}

namespace Encog.ML
{
  /// <summary>A machine-learning method.</summary>
  public interface IMLMethod { }
}

namespace Encog.ML.Data
{
  public interface IMLData
  {
    int Count { get; }
    double this[int index] { get; set; }
  }

  public interface IMLDataSet
  {
    int Count { get; }
    int InputSize { get; }
    int IdealSize { get; }
    double[] Input(int index);
    double[] Ideal(int index);
  }
}

namespace Encog.ML.Data.Basic
{
  [Serializable]
  public class BasicMLData : IMLData
  {
    readonly double[] data;
    public BasicMLData(double[] d, bool copy) { data = copy ? (double[])d.Clone() : d; }
    public BasicMLData(int size) { data = new double[size]; }
    public int Count => data.Length;
    public double this[int index] { get => data[index]; set => data[index] = value; }
    public double[] Data => data;
  }

  public class BasicMLDataSet : IMLDataSet
  {
    readonly double[][] input, ideal;
    public BasicMLDataSet(double[][] input, double[][] ideal) { this.input = input; this.ideal = ideal; }
    public int Count => input.Length;
    public int InputSize => input.Length > 0 ? input[0].Length : 0;
    public int IdealSize => ideal.Length > 0 ? ideal[0].Length : 0;
    public double[] Input(int index) => input[index];
    public double[] Ideal(int index) => ideal[index];
  }
}

namespace Encog.Neural.Networks.Layers
{
  public interface ILayer
  {
    IActivationFunction ActivationFunction { get; }
    bool HasBias { get; }
    int NeuronCount { get; }
  }

  [Serializable]
  public class BasicLayer : ILayer
  {
    /// <param name="activationFunction">null for a layer that passes its input on (the input layer).</param>
    public BasicLayer(IActivationFunction activationFunction, bool hasBias, int neuronCount)
    {
      ActivationFunction = activationFunction ?? new ActivationLinear();
      HasBias = hasBias;
      NeuronCount = neuronCount;
    }
    public IActivationFunction ActivationFunction { get; }
    public bool HasBias { get; }
    public int NeuronCount { get; }
  }
}

namespace Encog.Neural.Networks.Structure
{
  /// <summary>Lays out the weights of a network once its layers are added.</summary>
  [Serializable]
  public class NeuralStructure
  {
    readonly BasicNetwork network;
    public NeuralStructure(BasicNetwork network) { this.network = network; }
    public void FinalizeStructure() => network.Finalize_();
  }
}

namespace Encog.Neural.Networks
{
  /// <summary>A network whose weights are one flat array, as the trainers see it.</summary>
  public interface IContainsFlat : IMLMethod
  {
    double[] Weights { get; }
  }

  [Serializable]
  public class BasicNetwork : IContainsFlat, ICloneable
  {
    readonly List<BasicLayer> layers = new List<BasicLayer>();
    readonly int? seed;
    double[] weights = new double[0];
    int[] offsets = new int[0];

    public BasicNetwork() { Structure = new NeuralStructure(this); }
    /// <summary>A network whose Reset draws its weights from a generator with this seed.</summary>
    public BasicNetwork(int seed) : this() { this.seed = seed; }

    public NeuralStructure Structure { get; private set; }
    /// <summary>The state of the last training (kept so that training can resume where it paused).</summary>
    public TrainingContinuation LastTrainingState { get; set; }
    public double[] Weights => weights;
    public int LayerCount => layers.Count;
    public int InputCount => layers.Count > 0 ? layers[0].NeuronCount : 0;
    public int OutputCount => layers.Count > 0 ? layers[layers.Count - 1].NeuronCount : 0;
    /// <summary>Neurons of a layer, its bias neuron included.</summary>
    public int GetLayerTotalNeuronCount(int layer) => layers[layer].NeuronCount + (layers[layer].HasBias ? 1 : 0);
    public int GetLayerNeuronCount(int layer) => layers[layer].NeuronCount;

    public void AddLayer(ILayer layer) => layers.Add((BasicLayer)layer);

    /// <summary>One weight matrix per pair of neighbouring layers: (neurons of the next layer) x (total neurons of
    /// this one), row by row.</summary>
    internal void Finalize_()
    {
      offsets = new int[layers.Count];
      int total = 0;
      for (int l = 0; l + 1 < layers.Count; l++)
      {
        offsets[l] = total;
        total += layers[l + 1].NeuronCount * GetLayerTotalNeuronCount(l);
      }
      weights = new double[total];
    }

    /// <summary>Random weights in [-1, 1].</summary>
    public void Reset()
    {
      var random = seed.HasValue ? new Random(seed.Value) : new Random();
      for (int i = 0; i < weights.Length; i++) weights[i] = random.NextDouble() * 2 - 1;
    }
    public void Reset(int seed)
    {
      var random = new Random(seed);
      for (int i = 0; i < weights.Length; i++) weights[i] = random.NextDouble() * 2 - 1;
    }

    internal int WeightIndex(int layer, int to, int from) => offsets[layer] + to * GetLayerTotalNeuronCount(layer) + from;

    /// <summary>The layer sums and outputs of a forward pass; outputs of a biased layer end with the bias 1.</summary>
    internal void Forward(double[] input, double[][] sums, double[][] outputs)
    {
      for (int n = 0; n < layers[0].NeuronCount; n++) outputs[0][n] = input[n];
      if (layers[0].HasBias) outputs[0][layers[0].NeuronCount] = 1;
      for (int l = 1; l < layers.Count; l++)
      {
        var layer = layers[l];
        int fromCount = GetLayerTotalNeuronCount(l - 1);
        for (int n = 0; n < layer.NeuronCount; n++)
        {
          double sum = 0;
          int row = WeightIndex(l - 1, n, 0);
          for (int k = 0; k < fromCount; k++) sum += weights[row + k] * outputs[l - 1][k];
          sums[l][n] = sum;
          outputs[l][n] = layer.ActivationFunction.Activate(sum);
        }
        if (layer.HasBias) outputs[l][layer.NeuronCount] = 1;
      }
    }

    internal double[][] NewLayerArrays() => layers.Select((l, i) => new double[GetLayerTotalNeuronCount(i)]).ToArray();
    internal BasicLayer Layer(int index) => layers[index];

    public IMLData Compute(IMLData input)
    {
      double[] values = new double[input.Count];
      for (int i = 0; i < values.Length; i++) values[i] = input[i];
      return new BasicMLData(Compute(values), false);
    }

    public double[] Compute(double[] input)
    {
      var sums = NewLayerArrays();
      var outputs = NewLayerArrays();
      Forward(input, sums, outputs);
      return outputs[layers.Count - 1].Take(OutputCount).ToArray();
    }

    /// <summary>A deep copy, the training state included.</summary>
    public object Clone()
    {
      var copy = (BasicNetwork)MemberwiseClone();
      copy.weights = (double[])weights.Clone();
      copy.Structure = new NeuralStructure(copy);
      copy.LastTrainingState = LastTrainingState?.Copy();
      return copy;
    }

    public override string ToString() => $"BasicNetwork: {InputCount} inputs, {OutputCount} outputs, {LayerCount} layers";
  }
}

namespace Encog.Neural.Networks.Training
{
  /// <summary>Something that trains a machine-learning method.</summary>
  public interface ITrain
  {
    double Error { get; }
    void Iteration();
  }
}

namespace Encog.Neural.Networks.Training.Propagation
{
  /// <summary>The saved state of a training: named arrays (the last gradients and the update values for RPROP).</summary>
  [Serializable]
  public class TrainingContinuation
  {
    public Dictionary<string, object> Contents { get; } = new Dictionary<string, object>();
    public string TrainingType { get; set; }
    public object this[string name]
    {
      get => Contents.TryGetValue(name, out var v) ? v : null;
      set => Contents[name] = value;
    }
    internal TrainingContinuation Copy()
    {
      var c = new TrainingContinuation { TrainingType = TrainingType };
      foreach (var pair in Contents) c.Contents[pair.Key] = pair.Value is double[] a ? a.Clone() : pair.Value;
      return c;
    }
  }
}

namespace Encog.Neural.Networks.Training.Propagation.Resilient
{
  public enum RPROPType { RPROPp = 0, RPROPm = 1, iRPROPp = 2, iRPROPm = 3 }

  /// <summary>
  /// Resilient propagation over the whole training set: each weight moves by its own step against the sign of its
  /// gradient; the step grows (x1.2) while the sign stays and shrinks (x0.5) when it flips. The '+' variants take a
  /// step back after a flip (iRPROP+ only when the error grew); the 'i' variants drop the gradient after a flip.
  /// Error is the mean squared error over all outputs of all samples, measured before the last weight update.
  /// </summary>
  public class ResilientPropagation : ITrain
  {
    public const string LastGradients = "LAST_GRADIENTS";
    public const string UpdateValues = "UPDATE_VALUES";
    const double PositiveEta = 1.2, NegativeEta = 0.5, DeltaMin = 1e-6, ZeroTolerance = 1e-17;

    readonly BasicNetwork network;
    readonly IMLDataSet training;
    readonly double maxStep;
    double[] lastGradient, updateValues, lastDelta;
    double lastError = double.MaxValue;

    public ResilientPropagation(IContainsFlat network, IMLDataSet training, double initialUpdate, double maxStep)
    {
      this.network = (BasicNetwork)network;
      this.training = training;
      this.maxStep = maxStep;
      int n = this.network.Weights.Length;
      lastGradient = new double[n];
      lastDelta = new double[n];
      updateValues = Enumerable.Repeat(initialUpdate, n).ToArray();
    }

    public RPROPType RType { get; set; } = RPROPType.RPROPp;
    /// <summary>Worker threads; the replacement trains on the caller's thread.</summary>
    public int NumThreads { get; set; }
    public double Error { get; private set; }
    public IContainsFlat Network => network;

    public void Iteration() => Iteration(1);

    public void Iteration(int count)
    {
      for (int c = 0; c < count; c++) Step();
    }

    void Step()
    {
      double[] gradient = Gradient(out double error);
      Error = error;
      var w = network.Weights;
      for (int i = 0; i < w.Length; i++)
      {
        int change = Math.Sign(gradient[i] * lastGradient[i]);
        double delta = 0;
        switch (RType)
        {
          case RPROPType.RPROPp:
          case RPROPType.iRPROPp:
            if (change > 0)
            {
              updateValues[i] = Math.Min(updateValues[i] * PositiveEta, maxStep);
              delta = -Sign(gradient[i]) * updateValues[i];
              lastGradient[i] = gradient[i];
            }
            else if (change < 0)
            {
              updateValues[i] = Math.Max(updateValues[i] * NegativeEta, DeltaMin);
              if (RType == RPROPType.RPROPp || error > lastError) delta = -lastDelta[i];
              lastGradient[i] = 0;
            }
            else
            {
              delta = -Sign(gradient[i]) * updateValues[i];
              lastGradient[i] = gradient[i];
            }
            break;
          case RPROPType.RPROPm:
            if (change > 0) updateValues[i] = Math.Min(updateValues[i] * PositiveEta, maxStep);
            else if (change < 0) updateValues[i] = Math.Max(updateValues[i] * NegativeEta, DeltaMin);
            delta = -Sign(gradient[i]) * updateValues[i];
            lastGradient[i] = gradient[i];
            break;
          case RPROPType.iRPROPm:
            if (change > 0) updateValues[i] = Math.Min(updateValues[i] * PositiveEta, maxStep);
            else if (change < 0) { updateValues[i] = Math.Max(updateValues[i] * NegativeEta, DeltaMin); gradient[i] = 0; }
            delta = -Sign(gradient[i]) * updateValues[i];
            lastGradient[i] = gradient[i];
            break;
        }
        w[i] += delta;
        lastDelta[i] = delta;
      }
      lastError = error;
    }

    static int Sign(double v) => Math.Abs(v) < ZeroTolerance ? 0 : Math.Sign(v);

    /// <summary>dE/dw over the whole set by back-propagation, E being half the summed squared error; the mean squared
    /// error comes out as well.</summary>
    double[] Gradient(out double mse)
    {
      var gradient = new double[network.Weights.Length];
      var sums = network.NewLayerArrays();
      var outputs = network.NewLayerArrays();
      int last = network.LayerCount - 1;
      double squared = 0;
      for (int s = 0; s < training.Count; s++)
      {
        network.Forward(training.Input(s), sums, outputs);
        var ideal = training.Ideal(s);
        var deltas = new double[network.LayerCount][];
        deltas[last] = new double[network.GetLayerNeuronCount(last)];
        for (int n = 0; n < deltas[last].Length; n++)
        {
          double e = outputs[last][n] - ideal[n];
          squared += e * e;
          deltas[last][n] = e * network.Layer(last).ActivationFunction.Derivative(sums[last][n], outputs[last][n]);
        }
        for (int l = last - 1; l >= 1; l--)
        {
          deltas[l] = new double[network.GetLayerNeuronCount(l)];
          for (int n = 0; n < deltas[l].Length; n++)
          {
            double sum = 0;
            for (int m = 0; m < deltas[l + 1].Length; m++) sum += deltas[l + 1][m] * network.Weights[network.WeightIndex(l, m, n)];
            deltas[l][n] = sum * network.Layer(l).ActivationFunction.Derivative(sums[l][n], outputs[l][n]);
          }
        }
        for (int l = 0; l < last; l++)
          for (int m = 0; m < deltas[l + 1].Length; m++)
            for (int k = 0; k < network.GetLayerTotalNeuronCount(l); k++)
              gradient[network.WeightIndex(l, m, k)] += deltas[l + 1][m] * outputs[l][k];
      }
      mse = squared / Math.Max(1, training.Count * training.IdealSize);
      return gradient;
    }

    /// <summary>The training state: the last gradients and the update values of every weight.</summary>
    public TrainingContinuation Pause()
    {
      var state = new TrainingContinuation { TrainingType = "ResilientPropagation" };
      state[LastGradients] = lastGradient.Clone();
      state[UpdateValues] = updateValues.Clone();
      return state;
    }

    /// <summary>A state can be resumed when it comes from this kind of training and fits the network's weights.</summary>
    public bool IsValidResume(TrainingContinuation state) =>
      state != null && state[LastGradients] is double[] g && state[UpdateValues] is double[] u
      && g.Length == network.Weights.Length && u.Length == network.Weights.Length;

    public void Resume(TrainingContinuation state)
    {
      if (!IsValidResume(state)) throw new InvalidOperationException("Invalid training resume data");
      lastGradient = (double[])((double[])state[LastGradients]).Clone();
      updateValues = (double[])((double[])state[UpdateValues]).Clone();
    }
  }
}

// Namespaces of the library that the project imports and calls nothing of.
namespace Encog.Neural.NEAT { internal static class NamespaceDeclaration { } }
namespace Encog.Neural.RBF { internal static class NamespaceDeclaration { } }
namespace Encog.Neural.Flat.NetworkTypes { internal static class NamespaceDeclaration { } }
