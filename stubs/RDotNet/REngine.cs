// Replacement for R.NET (namespace RDotNet), which is not served: only the members the project calls. The work is
// handed on to R from Debian's r-base-core: one R session per engine, kept in a child process, that keeps its
// symbols between calls as R.NET's embedded R does. Values go in as R code and come back from R itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace RDotNet
{
  /// <summary>An error R reported while evaluating.</summary>
  public class EvaluationException : Exception
  {
    public EvaluationException(string message) : base(message) { }
  }

  public class REngine : IDisposable
  {
    static REngine instance;
    Process r;
    int nextId;
    readonly StringBuilder errors = new StringBuilder();

    REngine() { }

    /// <summary>R.NET finds R's home here; the replacement runs the R on the PATH (or R_HOME/bin/R).</summary>
    public static void SetEnvironmentVariables() { }

    public static REngine GetInstance() => instance ?? (instance = new REngine());

    public bool IsRunning => r != null && !r.HasExited;

    /// <summary>Starts the R session; a running session is kept.</summary>
    public void Initialize()
    {
      if (IsRunning) return;
      string driver = Path.Combine(Path.GetTempPath(), "rdotnet-driver-" + Process.GetCurrentProcess().Id + ".R");
      using (var s = typeof(REngine).Assembly.GetManifestResourceStream("RDotNet.driver.R"))
      using (var f = File.Create(driver)) s.CopyTo(f);
      string home = Environment.GetEnvironmentVariable("R_HOME");
      var start = new ProcessStartInfo(home != null && File.Exists(Path.Combine(home, "bin", "R")) ? Path.Combine(home, "bin", "R") : "R",
        "--vanilla --slave --no-readline -f \"" + driver + "\"")
      {
        UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        StandardOutputEncoding = new UTF8Encoding(false)
      };
      try { r = Process.Start(start); }
      catch (System.ComponentModel.Win32Exception e) { throw new InvalidOperationException("R could not be started: " + e.Message, e); }
      r.StandardInput.AutoFlush = true;
      r.StandardInput.NewLine = "\n";
      r.ErrorDataReceived += (o, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
      r.BeginErrorReadLine();
    }

    public void Dispose()
    {
      if (IsRunning) { r.StandardInput.Close(); r.WaitForExit(5000); }
      r = null;
      if (instance == this) instance = null;
    }

    string Reply()
    {
      string line;
      while ((line = r.StandardOutput.ReadLine()) != null)
        if (line.StartsWith("\u0001")) return line.Substring(1);
      string err;
      lock (errors) err = errors.ToString();
      throw new EvaluationException("R stopped. " + err);
    }

    /// <summary>Evaluates code in R's global environment; the value is kept in R under a new handle.</summary>
    internal string Run(string code)
    {
      if (!IsRunning) Initialize();
      string id = "r" + (++nextId);
      r.StandardInput.WriteLine("E " + id + " " + Hex(code));
      string reply = Reply();
      if (reply.StartsWith("ERR ")) throw new EvaluationException("Error: " + Unhex(reply.Substring(4)));
      return id;
    }

    /// <summary>The value kept under a handle, as R sends it back.</summary>
    internal object[] Values(string id, out char kind)
    {
      r.StandardInput.WriteLine("V " + id);
      string[] head = Reply().Split(' ');
      kind = head[0][0];
      if (kind == 'X') throw new EvaluationException("R value of class " + head[1] + " cannot be read");
      if (kind == 'F') return new object[] { int.Parse(head[1]), int.Parse(head[2]) };
      var values = new object[int.Parse(head[1])];
      for (int i = 0; i < values.Length; i++)
      {
        string v = r.StandardOutput.ReadLine();
        switch (kind)
        {
          case 'S': values[i] = v == "NA" ? null : Unhex(v); break;
          case 'L': values[i] = v == "NA" ? (object)null : v == "1"; break;
          case 'I': values[i] = v == "NA" ? int.MinValue : int.Parse(v, CultureInfo.InvariantCulture); break;
          default: values[i] = Number(v); break;
        }
      }
      return values;
    }

    static double Number(string v)
    {
      switch (v)
      {
        case "NA": case "NaN": return double.NaN;
        case "Inf": return double.PositiveInfinity;
        case "-Inf": return double.NegativeInfinity;
      }
      return double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    static string Hex(string s) => string.Concat(Encoding.UTF8.GetBytes(s).Select(b => b.ToString("x2")));
    static string Unhex(string h) =>
      Encoding.UTF8.GetString(Enumerable.Range(0, h.Length / 2).Select(i => Convert.ToByte(h.Substring(2 * i, 2), 16)).ToArray());

    internal static string Literal(double d)
    {
      if (double.IsNaN(d)) return "NaN";
      if (double.IsPositiveInfinity(d)) return "Inf";
      if (double.IsNegativeInfinity(d)) return "-Inf";
      return d.ToString("R", CultureInfo.InvariantCulture);
    }

    internal static string Literal(string s)
    {
      if (s == null) return "NA_character_";
      var b = new StringBuilder("\"");
      foreach (char c in s)
      {
        switch (c)
        {
          case '\\': b.Append("\\\\"); break;
          case '"': b.Append("\\\""); break;
          case '\n': b.Append("\\n"); break;
          case '\r': b.Append("\\r"); break;
          case '\t': b.Append("\\t"); break;
          default:
            if (c < 32 || c > 126) b.Append("\\u").Append(((int)c).ToString("x4"));
            else b.Append(c);
            break;
        }
      }
      return b.Append('"').ToString();
    }

    public SymbolicExpression Evaluate(string statement) => new SymbolicExpression(this, Run(statement));

    public SymbolicExpression GetSymbol(string name) => new SymbolicExpression(this, Run("get(" + Literal(name) + ", envir = globalenv())"));

    public void SetSymbol(string name, SymbolicExpression expression) =>
      Run("assign(" + Literal(name) + ", get(\"" + expression.Handle + "\", envir = .rdn), envir = globalenv())");

    SymbolicExpression Create(string code) => new SymbolicExpression(this, Run(code));

    public NumericVector CreateNumericVector(IEnumerable<double> values) =>
      Create("as.numeric(c(" + string.Join(",", values.Select(Literal)) + "))").AsNumeric();
    public IntegerVector CreateIntegerVector(IEnumerable<int> values) =>
      Create("as.integer(c(" + string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture))) + "))").AsInteger();
    public CharacterVector CreateCharacterVector(IEnumerable<string> values) =>
      Create("as.character(c(" + string.Join(",", values.Select(Literal)) + "))").AsCharacter();
    public NumericVector CreateNumeric(double value) => CreateNumericVector(new[] { value });
    public IntegerVector CreateInteger(int value) => CreateIntegerVector(new[] { value });
    public CharacterVector CreateCharacter(string value) => CreateCharacterVector(new[] { value });
  }

  /// <summary>A value held by the R session.</summary>
  public class SymbolicExpression
  {
    internal readonly REngine Engine;
    internal readonly string Handle;
    internal SymbolicExpression(REngine engine, string handle) { Engine = engine; Handle = handle; }

    string Coerce(string function) => Engine.Run(function + "(get(\"" + Handle + "\", envir = .rdn))");

    public NumericVector AsNumeric() => new NumericVector(Engine, Coerce("as.numeric"));
    public IntegerVector AsInteger() => new IntegerVector(Engine, Coerce("as.integer"));
    public CharacterVector AsCharacter() => new CharacterVector(Engine, Coerce("as.character"));
    public DataFrame AsDataFrame() => new DataFrame(Engine, Coerce("as.data.frame"));
    public NumericMatrix AsNumericMatrix() => new NumericMatrix(Engine, Coerce("as.matrix"));
  }

  public abstract class Vector<T> : SymbolicExpression, IEnumerable<T>
  {
    T[] values;
    internal Vector(REngine engine, string handle) : base(engine, handle) { }
    T[] Values => values ?? (values = Engine.Values(Handle, out _).Select(v => v == null ? default(T) : (T)v).ToArray());
    public int Length => Values.Length;
    public T this[int index] => Values[index];
    public T[] ToArray() => (T[])Values.Clone();
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Values).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class NumericVector : Vector<double> { internal NumericVector(REngine e, string h) : base(e, h) { } }
  public class IntegerVector : Vector<int> { internal IntegerVector(REngine e, string h) : base(e, h) { } }
  public class CharacterVector : Vector<string> { internal CharacterVector(REngine e, string h) : base(e, h) { } }
  public class NumericMatrix : SymbolicExpression { internal NumericMatrix(REngine e, string h) : base(e, h) { } }

  /// <summary>A data frame: its cells are read column by column from R.</summary>
  public class DataFrame : SymbolicExpression
  {
    readonly int rows, columns;
    readonly Dictionary<int, object[]> cache = new Dictionary<int, object[]>();
    internal DataFrame(REngine engine, string handle) : base(engine, handle)
    {
      var shape = engine.Values(handle, out _);
      rows = (int)shape[0]; columns = (int)shape[1];
    }
    public int RowCount => rows;
    public int ColumnCount => columns;
    public object this[int row, int column]
    {
      get
      {
        if (!cache.TryGetValue(column, out var values))
          cache[column] = values = Engine.Values(Engine.Run("get(\"" + Handle + "\", envir = .rdn)[[" + (column + 1) + "]]"), out _);
        return values[row];
      }
    }
  }
}
