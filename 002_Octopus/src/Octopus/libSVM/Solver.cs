using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Octopus.libSVM
{
    /// <summary>
    /// One feature of a sample: its 1-based index and its value.
    /// </summary>
    [Serializable]
    public class Node
    {
        public Node()
        {
        }

        public Node(int index, double value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// The training set: Count samples X (sparse, indices ascending) with targets Y; MaxIndex is the largest index.
    /// </summary>
    [Serializable]
    public class Problem
    {
        public Problem()
        {
            X = new Node[0][];
            Y = new double[0];
        }

        public Problem(int count, double[] y, Node[][] x, int maxIndex)
        {
            Count = count;
            Y = y;
            X = x;
            MaxIndex = maxIndex;
        }

        public int Count { get; set; }
        public double[] Y { get; set; }
        public Node[][] X { get; set; }
        public int MaxIndex { get; set; }
    }

    /// <summary>
    /// The machine and its kernel: C (cost), Gamma (RBF width), P (half width of the epsilon tube of EPSILON_SVR),
    /// Nu (share of support vectors of NU_SVR) and Eps (tolerance of the solver).
    /// </summary>
    [Serializable]
    public class Parameter
    {
        public Parameter()
        {
            SvmType = SvmType.EPSILON_SVR;
            KernelType = KernelType.RBF;
            C = 1;
            Gamma = 1;
            P = 0.1;
            Nu = 0.5;
            Eps = 1e-3;
            Degree = 3;
            Coefficient0 = 0;
        }

        public SvmType SvmType { get; set; }
        public KernelType KernelType { get; set; }
        public double C { get; set; }
        public double Gamma { get; set; }
        public double P { get; set; }
        public double Nu { get; set; }
        public double Eps { get; set; }
        public int Degree { get; set; }
        public double Coefficient0 { get; set; }

        public Parameter Clone()
        {
            return (Parameter)MemberwiseClone();
        }
    }

    /// <summary>
    /// A trained regression: f(x) = sum of Coefficients[i] * K(SupportVectors[i], x) + Bias.
    /// </summary>
    [Serializable]
    public class Model
    {
        public Parameter Parameter { get; set; }
        public Node[][] SupportVectors { get; set; }
        public double[] Coefficients { get; set; }
        public double Bias { get; set; }
        public int NumberOfSupportVectors { get { return SupportVectors == null ? 0 : SupportVectors.Length; } }
    }

    internal static class Kernel
    {
        static double Dot(Node[] a, Node[] b)
        {
            double sum = 0;
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (a[i].Index == b[j].Index) sum += a[i++].Value * b[j++].Value;
                else if (a[i].Index < b[j].Index) i++;
                else j++;
            }
            return sum;
        }

        public static double Compute(Node[] a, Node[] b, Parameter parameter)
        {
            switch (parameter.KernelType)
            {
                case KernelType.LINEAR:
                    return Dot(a, b);
                case KernelType.POLY:
                    return Math.Pow(parameter.Gamma * Dot(a, b) + parameter.Coefficient0, parameter.Degree);
                case KernelType.SIGMOID:
                    return Math.Tanh(parameter.Gamma * Dot(a, b) + parameter.Coefficient0);
                default:
                    // RBF: exp(-gamma |a - b|^2)
                    return Math.Exp(-parameter.Gamma * (Dot(a, a) + Dot(b, b) - 2 * Dot(a, b)));
            }
        }
    }

    /// <summary>
    /// Trains epsilon- and nu-support-vector regressions by solving their duals with pairwise (SMO) steps.
    /// </summary>
    public static class Training
    {
        const int MaxIterationsPerSample = 10000;

        public static Model Train(Problem problem, Parameter parameter)
        {
            if (problem == null || problem.Count == 0)
            {
                Rhino.RhinoApp.WriteLine("SVM training: no training samples");
                return null;
            }
            if (parameter.SvmType != SvmType.EPSILON_SVR && parameter.SvmType != SvmType.NU_SVR)
            {
                Rhino.RhinoApp.WriteLine("SVM training: only EPSILON_SVR and NU_SVR are supported");
                return null;
            }
            int n = problem.Count;
            double[,] k = new double[n, n];
            for (int i = 0; i < n; i++)
                for (int j = i; j < n; j++)
                    k[i, j] = k[j, i] = Kernel.Compute(problem.X[i], problem.X[j], parameter);

            double bias;
            double[] beta = parameter.SvmType == SvmType.EPSILON_SVR
                ? SolveEpsilon(k, problem.Y, parameter, out bias)
                : SolveNu(k, problem.Y, parameter, out bias);

            List<Node[]> vectors = new List<Node[]>();
            List<double> coefficients = new List<double>();
            for (int i = 0; i < n; i++)
            {
                if (beta[i] == 0) continue;
                vectors.Add(problem.X[i]);
                coefficients.Add(beta[i]);
            }
            return new Model { Parameter = parameter.Clone(), SupportVectors = vectors.ToArray(), Coefficients = coefficients.ToArray(), Bias = bias };
        }

        /// <summary>
        /// Epsilon-SVR on beta = alpha - alpha*: minimise 1/2 b'Kb + P sum|b| - y'b with sum b = 0 and -C &lt;= b &lt;= C.
        /// Each step moves the pair that violates the optimality conditions most (b_i up, b_j down by the same t) to
        /// the minimum of the piecewise quadratic along that line.
        /// </summary>
        static double[] SolveEpsilon(double[,] k, double[] y, Parameter parameter, out double bias)
        {
            int n = y.Length;
            double c = parameter.C, p = parameter.P;
            double[] beta = new double[n];
            double[] g = y.Select(v => -v).ToArray();   // gradient of the smooth part: K beta - y
            for (int iteration = 0; iteration < MaxIterationsPerSample * n; iteration++)
            {
                int up = -1, down = -1;
                double bestUp = double.MaxValue, bestDown = double.MaxValue;
                for (int s = 0; s < n; s++)
                {
                    if (beta[s] < c)
                    {
                        double d = g[s] + (beta[s] >= 0 ? p : -p);
                        if (d < bestUp) { bestUp = d; up = s; }
                    }
                    if (beta[s] > -c)
                    {
                        double d = -g[s] + (beta[s] <= 0 ? p : -p);
                        if (d < bestDown) { bestDown = d; down = s; }
                    }
                }
                if (up < 0 || down < 0 || up == down || bestUp + bestDown >= -parameter.Eps)
                    break;
                double t = LineMinimum(k[up, up] + k[down, down] - 2 * k[up, down], g[up] - g[down], p, beta[up], beta[down],
                    Math.Min(c - beta[up], beta[down] + c));
                if (t <= 0)
                    break;
                beta[up] += t;
                beta[down] -= t;
                for (int s = 0; s < n; s++)
                    g[s] += t * (k[s, up] - k[s, down]);
            }

            // Bias from the free support vectors (y - f = +-P exactly), else the middle of the feasible range.
            double sum = 0, lower = double.MinValue, upper = double.MaxValue;
            int free = 0;
            for (int s = 0; s < n; s++)
            {
                double r = -g[s];
                if (beta[s] > 0 && beta[s] < c) { sum += r - p; free++; }
                else if (beta[s] < 0 && beta[s] > -c) { sum += r + p; free++; }
                else if (beta[s] == 0) { lower = Math.Max(lower, r - p); upper = Math.Min(upper, r + p); }
                else if (beta[s] >= c) upper = Math.Min(upper, r - p);
                else lower = Math.Max(lower, r + p);
            }
            bias = free > 0 ? sum / free : Middle(lower, upper);
            return beta;
        }

        /// <summary>
        /// Minimum over t in [0, max] of 1/2 a t^2 + b t + p (|u + t| + |v - t|): the quadratic pieces between the kinks
        /// at t = -u and t = v are each minimised and the best is kept.
        /// </summary>
        static double LineMinimum(double a, double b, double p, double u, double v, double max)
        {
            a = Math.Max(a, 1e-12);
            List<double> cuts = new List<double> { 0, max };
            if (-u > 0 && -u < max) cuts.Add(-u);
            if (v > 0 && v < max) cuts.Add(v);
            cuts.Sort();
            double bestT = 0, bestValue = 0;
            for (int s = 0; s + 1 < cuts.Count; s++)
            {
                double mid = (cuts[s] + cuts[s + 1]) / 2;
                double slope = b + p * (Math.Sign(u + mid) - Math.Sign(v - mid));
                double t = Math.Max(cuts[s], Math.Min(cuts[s + 1], -slope / a));
                double value = 0.5 * a * t * t + b * t + p * (Math.Abs(u + t) + Math.Abs(v - t) - Math.Abs(u) - Math.Abs(v));
                if (value < bestValue) { bestValue = value; bestT = t; }
            }
            return bestT;
        }

        /// <summary>
        /// Nu-SVR: minimise 1/2 b'Kb - y'b with b = alpha - alpha*, 0 &lt;= alpha, alpha* &lt;= C and
        /// sum alpha = sum alpha* = C Nu n / 2; steps move two alphas (or two alpha*s) against each other.
        /// </summary>
        static double[] SolveNu(double[,] k, double[] y, Parameter parameter, out double bias)
        {
            int n = y.Length;
            double c = parameter.C;
            double[] a = new double[n], s = new double[n];
            double left = c * parameter.Nu * n / 2;
            for (int i = 0; i < n && left > 0; i++)
            {
                a[i] = s[i] = Math.Min(c, left);
                left -= a[i];
            }
            double[] g = y.Select(v => -v).ToArray();   // K beta - y, with beta = a - s = 0
            for (int iteration = 0; iteration < MaxIterationsPerSample * n; iteration++)
            {
                // In the alpha block beta_i rises and beta_j falls (slope g_i - g_j); in the alpha* block the reverse.
                int ai = -1, aj = -1, si = -1, sj = -1;
                for (int i = 0; i < n; i++)
                {
                    if (a[i] < c && (ai < 0 || g[i] < g[ai])) ai = i;
                    if (a[i] > 0 && (aj < 0 || g[i] > g[aj])) aj = i;
                    if (s[i] < c && (si < 0 || g[i] > g[si])) si = i;
                    if (s[i] > 0 && (sj < 0 || g[i] < g[sj])) sj = i;
                }
                double da = ai >= 0 && aj >= 0 && ai != aj ? g[ai] - g[aj] : 0;
                double ds = si >= 0 && sj >= 0 && si != sj ? g[sj] - g[si] : 0;
                if (Math.Min(da, ds) >= -parameter.Eps)
                    break;
                int up, down;
                double max, slope;
                if (da <= ds) { up = ai; down = aj; slope = da; max = Math.Min(c - a[ai], a[aj]); }
                else { up = sj; down = si; slope = ds; max = Math.Min(c - s[si], s[sj]); }
                double curve = Math.Max(k[up, up] + k[down, down] - 2 * k[up, down], 1e-12);
                double t = Math.Min(max, -slope / curve);
                if (t <= 0)
                    break;
                if (da <= ds) { a[up] += t; a[down] -= t; }
                else { s[down] += t; s[up] -= t; }
                // beta_up rises by t and beta_down falls by t in both cases
                for (int i = 0; i < n; i++)
                    g[i] += t * (k[i, up] - k[i, down]);
            }

            // Free alphas give y - f = bias + epsilon, free alpha*s give bias - epsilon.
            double r1 = Average(Enumerable.Range(0, n).Where(i => a[i] > 0 && a[i] < c).Select(i => -g[i]),
                Enumerable.Range(0, n).Where(i => a[i] > 0).Select(i => -g[i]));
            double r2 = Average(Enumerable.Range(0, n).Where(i => s[i] > 0 && s[i] < c).Select(i => -g[i]),
                Enumerable.Range(0, n).Where(i => s[i] > 0).Select(i => -g[i]));
            bias = (r1 + r2) / 2;
            return Enumerable.Range(0, n).Select(i => a[i] - s[i]).ToArray();
        }

        static double Average(IEnumerable<double> preferred, IEnumerable<double> fallback)
        {
            List<double> values = preferred.ToList();
            if (values.Count == 0) values = fallback.ToList();
            return values.Count == 0 ? 0 : values.Average();
        }

        static double Middle(double lower, double upper)
        {
            if (lower == double.MinValue) return upper == double.MaxValue ? 0 : upper;
            if (upper == double.MaxValue) return lower;
            return (lower + upper) / 2;
        }

        /// <summary>
        /// Mean squared error of a folds-fold cross-validation (sample i is in fold i mod folds).
        /// </summary>
        public static double PerformCrossValidation(Problem problem, Parameter parameter, int folds)
        {
            folds = Math.Max(2, Math.Min(folds, problem.Count));
            double squared = 0;
            for (int f = 0; f < folds; f++)
            {
                List<int> train = Enumerable.Range(0, problem.Count).Where(i => i % folds != f).ToList();
                Problem part = new Problem(train.Count, train.Select(i => problem.Y[i]).ToArray(), train.Select(i => problem.X[i]).ToArray(), problem.MaxIndex);
                Model model = Train(part, parameter);
                for (int i = f; i < problem.Count; i += folds)
                {
                    double e = Prediction.Predict(model, problem.X[i]) - problem.Y[i];
                    squared += e * e;
                }
            }
            return squared / problem.Count;
        }
    }

    public static class Prediction
    {
        public static double Predict(Model model, Node[] x)
        {
            double sum = model.Bias;
            for (int i = 0; i < model.NumberOfSupportVectors; i++)
                sum += model.Coefficients[i] * Kernel.Compute(model.SupportVectors[i], x, model.Parameter);
            return sum;
        }
    }

    /// <summary>
    /// Searches C and Gamma on the grid C = 2^-5, 2^-3 .. 2^15 by Gamma = 2^-15, 2^-13 .. 2^3 with 5-fold cross-validation.
    /// </summary>
    public static class ParameterSelection
    {
        /// <summary>
        /// Keeps the pair with the least cross-validation error and writes "C Gamma error" for every pair tried to
        /// outputFile. With limited, the search ends early when the state's time limit (if any) has passed or its
        /// window was stopped; the given C and Gamma stand until a pair has been tried.
        /// </summary>
        public static void Grid(Problem problem, Parameter parameters, string outputFile, out double C, out double Gamma, bool limited, State state)
        {
            C = parameters.C;
            Gamma = parameters.Gamma;
            double best = double.MaxValue;
            TemporaryCulture.Start();
            try
            {
                using (StreamWriter log = outputFile == null ? null : new StreamWriter(outputFile))
                {
                    for (int c = -5; c <= 15; c += 2)
                    {
                        for (int g = -15; g <= 3; g += 2)
                        {
                            if (limited && state != null && (!state.running || (state.runtimeLimitInMs > 0 && state.sw1.ElapsedMilliseconds > state.runtimeLimitInMs)))
                                return;
                            Parameter trial = parameters.Clone();
                            trial.C = Math.Pow(2, c);
                            trial.Gamma = Math.Pow(2, g);
                            double error = Training.PerformCrossValidation(problem, trial, 5);
                            if (log != null) log.WriteLine("{0} {1} {2}", trial.C, trial.Gamma, error);
                            if (error < best)
                            {
                                best = error;
                                C = trial.C;
                                Gamma = trial.Gamma;
                            }
                        }
                    }
                }
            }
            finally
            {
                TemporaryCulture.Stop();
            }
        }
    }

    /// <summary>
    /// Switches the thread to the invariant culture while numbers are written or read, and back afterwards.
    /// </summary>
    public static class TemporaryCulture
    {
        [ThreadStatic]
        static CultureInfo saved;

        public static void Start()
        {
            saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public static void Stop()
        {
            if (saved != null)
                Thread.CurrentThread.CurrentCulture = saved;
        }
    }
}
