// Stand-in for the host's goo types (Grasshopper.Kernel.Types): the wrappers that carry data through parameters,
// with the casts between them. Not the host's code; written from the project's calls.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public interface IGH_Goo : GH_ISerializable
  {
    bool IsValid { get; }
    string TypeName { get; }
    string TypeDescription { get; }
    IGH_Goo Duplicate();
    bool CastFrom(object source);
    bool CastTo<Q>(out Q target);
    object ScriptVariable();
    string ToString();
    IGH_GooProxy EmitProxy();
  }

  /// <summary>An editable view of a goo (the host shows it in its data viewers).</summary>
  public interface IGH_GooProxy
  {
    IGH_Goo ProxyOwner { get; }
  }

  public abstract class GH_GooProxy<T> : IGH_GooProxy where T : IGH_Goo
  {
    protected GH_GooProxy(T owner) { Owner = owner; }
    public T Owner { get; }
    public IGH_Goo ProxyOwner => Owner;
  }

  public abstract class GH_Goo<T> : IGH_Goo
  {
    protected T m_value;
    protected GH_Goo() { }
    protected GH_Goo(T value) { m_value = value; }
    public virtual T Value { get => m_value; set => m_value = value; }
    public abstract bool IsValid { get; }
    public abstract string TypeName { get; }
    public abstract string TypeDescription { get; }
    public abstract IGH_Goo Duplicate();
    public virtual bool CastFrom(object source) => false;
    public virtual bool CastTo<Q>(out Q target)
    {
      if (m_value is Q q) { target = q; return true; }
      target = default(Q);
      return false;
    }
    public virtual object ScriptVariable() => m_value;
    public virtual IGH_GooProxy EmitProxy() => null;
    /// <summary>Writes the value into a chunk of the document's archive; the base writes nothing.</summary>
    public virtual bool Write(GH_IWriter writer) => true;
    public virtual bool Read(GH_IReader reader) => true;
    public override string ToString() => m_value == null ? "Null" : m_value.ToString();

    /// <summary>The plain value inside a goo (or the object itself), for CastFrom.</summary>
    protected static object Unwrap(object source) => source is IGH_Goo g ? g.ScriptVariable() : source;
  }

  public class GH_Number : GH_Goo<double>
  {
    public GH_Number() { }
    public GH_Number(double value) : base(value) { }
    public GH_Number(GH_Number other) : base(other.m_value) { }
    public override bool IsValid => !double.IsNaN(m_value);
    public override string TypeName => "Number";
    public override string TypeDescription => "A double precision floating point number";
    public override IGH_Goo Duplicate() => new GH_Number(m_value);
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      switch (source)
      {
        case double d: m_value = d; return true;
        case int i: m_value = i; return true;
        case long l: m_value = l; return true;
        case float f: m_value = f; return true;
        case bool b: m_value = b ? 1 : 0; return true;
        case string s: return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out m_value);
      }
      return false;
    }
    public override bool CastTo<Q>(out Q target)
    {
      target = default(Q);
      if (typeof(Q) == typeof(int) || typeof(Q) == typeof(GH_Integer))
      {
        int i = (int)Math.Round(m_value);
        target = typeof(Q) == typeof(int) ? (Q)(object)i : (Q)(object)new GH_Integer(i);
        return true;
      }
      if (typeof(Q) == typeof(string)) { target = (Q)(object)ToString(); return true; }
      return base.CastTo(out target);
    }
    public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
    public override bool Write(GH_IWriter writer) { writer.SetDouble("number", m_value); return true; }
    public override bool Read(GH_IReader reader) { m_value = reader.GetDouble("number"); return true; }
  }

  public class GH_Integer : GH_Goo<int>
  {
    public GH_Integer() { }
    public GH_Integer(int value) : base(value) { }
    public override bool IsValid => true;
    public override string TypeName => "Integer";
    public override string TypeDescription => "A 32-bit signed integer";
    public override IGH_Goo Duplicate() => new GH_Integer(m_value);
    public override bool Write(GH_IWriter writer) { writer.SetInt32("number", m_value); return true; }
    public override bool Read(GH_IReader reader) { m_value = reader.GetInt32("number"); return true; }
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      switch (source)
      {
        case int i: m_value = i; return true;
        case long l: m_value = (int)l; return true;
        case double d: m_value = (int)Math.Round(d); return true;
        case bool b: m_value = b ? 1 : 0; return true;
        case string s:
          if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) { m_value = (int)Math.Round(v); return true; }
          return false;
      }
      return false;
    }
    public override bool CastTo<Q>(out Q target)
    {
      target = default(Q);
      if (typeof(Q) == typeof(double)) { target = (Q)(object)(double)m_value; return true; }
      if (typeof(Q) == typeof(GH_Number)) { target = (Q)(object)new GH_Number(m_value); return true; }
      if (typeof(Q) == typeof(string)) { target = (Q)(object)ToString(); return true; }
      return base.CastTo(out target);
    }
  }

  public class GH_Boolean : GH_Goo<bool>
  {
    public GH_Boolean() { }
    public GH_Boolean(bool value) : base(value) { }
    public override bool IsValid => true;
    public override string TypeName => "Boolean";
    public override string TypeDescription => "A boolean value (True or False)";
    public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
    public override bool Write(GH_IWriter writer) { writer.SetBoolean("boolean", m_value); return true; }
    public override bool Read(GH_IReader reader) { m_value = reader.GetBoolean("boolean"); return true; }
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      switch (source)
      {
        case bool b: m_value = b; return true;
        case int i: m_value = i != 0; return true;
        case double d: m_value = d != 0; return true;
        case string s:
          if (bool.TryParse(s, out m_value)) return true;
          if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) { m_value = v != 0; return true; }
          return false;
      }
      return false;
    }
    public override string ToString() => m_value ? "True" : "False";
  }

  public class GH_String : GH_Goo<string>
  {
    public GH_String() { }
    public GH_String(string value) : base(value) { }
    public override bool IsValid => m_value != null;
    public override string TypeName => "Text";
    public override string TypeDescription => "A string of characters";
    public override IGH_Goo Duplicate() => new GH_String(m_value);
    public override bool Write(GH_IWriter writer) { writer.SetString("string", m_value); return true; }
    public override bool Read(GH_IReader reader) { m_value = reader.GetString("string"); return true; }
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      if (source == null) return false;
      m_value = source is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : source.ToString();
      return true;
    }
    public override bool CastTo<Q>(out Q target)
    {
      target = default(Q);
      if (typeof(Q) == typeof(double) || typeof(Q) == typeof(int) || typeof(Q) == typeof(bool))
      {
        var number = new GH_Number();
        if (!number.CastFrom(m_value)) return false;
        object v = typeof(Q) == typeof(double) ? (object)number.Value
          : typeof(Q) == typeof(int) ? (object)(int)Math.Round(number.Value) : (object)(number.Value != 0);
        target = (Q)v;
        return true;
      }
      return base.CastTo(out target);
    }
  }

  public class GH_Colour : GH_Goo<Color>
  {
    public GH_Colour() { }
    public GH_Colour(Color value) : base(value) { }
    public override bool IsValid => true;
    public override string TypeName => "Colour";
    public override string TypeDescription => "A colour (ARGB)";
    public override IGH_Goo Duplicate() => new GH_Colour(m_value);
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      if (source is Color c) { m_value = c; return true; }
      if (source is string s) { try { m_value = ColorTranslator.FromHtml(s); return true; } catch (Exception) { return false; } }
      return false;
    }
    public override string ToString() => $"{m_value.R},{m_value.G},{m_value.B}";
  }

  public class GH_Interval : GH_Goo<Interval>
  {
    public GH_Interval() { }
    public GH_Interval(Interval value) : base(value) { }
    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Domain";
    public override string TypeDescription => "A numeric interval";
    public override IGH_Goo Duplicate() => new GH_Interval(m_value);
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      if (source is Interval i) { m_value = i; return true; }
      if (source is double d) { m_value = new Interval(0, d); return true; }
      if (source is int n) { m_value = new Interval(0, n); return true; }
      return false;
    }
  }

  /// <summary>Geometry goo: a goo whose value is a geometric object.</summary>
  public interface IGH_GeometricGoo : IGH_Goo
  {
    bool IsReferencedGeometry { get; }
    IGH_GeometricGoo DuplicateGeometry();
  }

  public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
  {
    protected GH_GeometricGoo() { }
    protected GH_GeometricGoo(T value) : base(value) { }
    /// <summary>Geometry here is never referenced from a host document.</summary>
    public bool IsReferencedGeometry => false;
    public IGH_GeometricGoo DuplicateGeometry() => (IGH_GeometricGoo)Duplicate();

    /// <summary>Writes the geometry into the archive as bytes, as the host does; for the goos whose geometry is serialisable.</summary>
    protected bool WriteGeometry(GH_IWriter writer)
    {
      if (m_value == null) return true;
      using (var stream = new MemoryStream()) { new BinaryFormatter().Serialize(stream, m_value); writer.SetByteArray("geometry", stream.ToArray()); }
      return true;
    }
    protected bool ReadGeometry(GH_IReader reader)
    {
      if (!reader.ItemExists("geometry")) return true;
      using (var stream = new MemoryStream(reader.GetByteArray("geometry"))) m_value = (T)new BinaryFormatter().Deserialize(stream);
      return true;
    }
  }

  /// <summary>The host's goo types by name.</summary>
  public static class GH_TypeLib
  {
    public static readonly Type t_gh_goo = typeof(GH_Goo<>);
  }

  public class GH_Point : GH_GeometricGoo<Point3d>
  {
    public GH_Point() { }
    public GH_Point(Point3d value) : base(value) { }
    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Point";
    public override string TypeDescription => "A 3D point";
    public override IGH_Goo Duplicate() => new GH_Point(m_value);
    public override bool Write(GH_IWriter writer) => WriteGeometry(writer);
    public override bool Read(GH_IReader reader) => ReadGeometry(reader);
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      if (source is Point3d p) { m_value = p; return true; }
      if (source is Vector3d v) { m_value = new Point3d(v.X, v.Y, v.Z); return true; }
      return false;
    }
    public override bool CastTo<Q>(out Q target)
    {
      target = default(Q);
      if (typeof(Q) == typeof(Vector3d)) { target = (Q)(object)new Vector3d(m_value); return true; }
      return base.CastTo(out target);
    }
    public override string ToString() => "{" + m_value + "}";
  }

  public class GH_Vector : GH_GeometricGoo<Vector3d>
  {
    public GH_Vector() { }
    public GH_Vector(Vector3d value) : base(value) { }
    public override bool IsValid => true;
    public override string TypeName => "Vector";
    public override string TypeDescription => "A 3D vector";
    public override IGH_Goo Duplicate() => new GH_Vector(m_value);
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      if (source is Vector3d v) { m_value = v; return true; }
      if (source is Point3d p) { m_value = new Vector3d(p); return true; }
      return false;
    }
    public override string ToString() => "{" + m_value + "}";
  }

  public class GH_Line : GH_GeometricGoo<Line>
  {
    public GH_Line() { }
    public GH_Line(Line value) : base(value) { }
    public override bool IsValid => m_value.IsValid;
    public override string TypeName => "Line";
    public override string TypeDescription => "A line segment";
    public override IGH_Goo Duplicate() => new GH_Line(m_value);
    public override bool Write(GH_IWriter writer) => WriteGeometry(writer);
    public override bool Read(GH_IReader reader) => ReadGeometry(reader);
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      if (source is Line l) { m_value = l; return true; }
      if (source is LineCurve lc) { m_value = lc.Line; return true; }
      if (source is Curve c && c.TryGetPolyline(out var pl) && pl.Count == 2) { m_value = new Line(pl[0], pl[1]); return true; }
      return false;
    }
    public override bool CastTo<Q>(out Q target)
    {
      target = default(Q);
      if (typeof(Q) == typeof(Curve) || typeof(Q) == typeof(LineCurve)) { target = (Q)(object)new LineCurve(m_value); return true; }
      if (typeof(Q) == typeof(GH_Curve)) { target = (Q)(object)new GH_Curve(new LineCurve(m_value)); return true; }
      return base.CastTo(out target);
    }
  }

  public class GH_Curve : GH_GeometricGoo<Curve>
  {
    public GH_Curve() { }
    public GH_Curve(Curve value) : base(value) { }
    public override bool IsValid => m_value != null && m_value.IsValid;
    public string IsValidWhyNot => m_value == null ? "No curve" : m_value.IsValid ? "" : "The curve has fewer than two distinct points";
    public override string TypeName => "Curve";
    public override string TypeDescription => "A curve";
    public override IGH_Goo Duplicate() => new GH_Curve(m_value?.DuplicateCurve());
    public override bool Write(GH_IWriter writer) => WriteGeometry(writer);
    public override bool Read(GH_IReader reader) => ReadGeometry(reader);
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      switch (source)
      {
        case Curve c: m_value = c; return true;
        case Line l: m_value = new LineCurve(l); return true;
        case Polyline p: m_value = new PolylineCurve(p); return true;
      }
      return false;
    }
    public override bool CastTo<Q>(out Q target)
    {
      target = default(Q);
      if (typeof(Q) == typeof(Line) && m_value is LineCurve lc) { target = (Q)(object)lc.Line; return true; }
      if (typeof(Q) == typeof(Polyline) && m_value != null && m_value.TryGetPolyline(out var pl)) { target = (Q)(object)pl; return true; }
      return base.CastTo(out target);
    }
  }

  public class GH_Mesh : GH_GeometricGoo<Mesh>
  {
    public GH_Mesh() { }
    public GH_Mesh(Mesh value) : base(value) { }
    public override bool IsValid => m_value != null && m_value.IsValid;
    public override string TypeName => "Mesh";
    public override string TypeDescription => "A polygon mesh";
    public override IGH_Goo Duplicate() => new GH_Mesh((Mesh)m_value?.Duplicate());
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      if (source is Mesh m) { m_value = m; return true; }
      return false;
    }
  }

  /// <summary>What the surface and brep goos share: a brep, cast from a brep or a surface, and to a surface.</summary>
  public abstract class GH_BrepGoo : GH_GeometricGoo<Brep>
  {
    protected GH_BrepGoo() { }
    protected GH_BrepGoo(Brep value) : base(value) { }
    public override bool IsValid => m_value != null && m_value.IsValid;
    public override bool CastFrom(object source)
    {
      source = Unwrap(source);
      if (source is Brep b) { m_value = b; return true; }
      if (source is Surface s) { m_value = Brep.CreateFromSurface(s); return true; }
      return false;
    }
    public override bool CastTo<Q>(out Q target)
    {
      target = default(Q);
      if (typeof(Q) == typeof(Surface) && m_value?.Surface != null) { target = (Q)(object)m_value.Surface; return true; }
      return base.CastTo(out target);
    }
  }

  /// <summary>A surface: as in the host, held as a single-face brep.</summary>
  public class GH_Surface : GH_BrepGoo
  {
    public GH_Surface() { }
    public GH_Surface(Brep value) : base(value) { }
    public GH_Surface(Surface value) : base(Brep.CreateFromSurface(value)) { }
    public override string TypeName => "Surface";
    public override string TypeDescription => "A surface";
    public override IGH_Goo Duplicate() => new GH_Surface((Brep)m_value?.Duplicate());
  }

  public class GH_Brep : GH_BrepGoo
  {
    public GH_Brep() { }
    public GH_Brep(Brep value) : base(value) { }
    public override string TypeName => "Brep";
    public override string TypeDescription => "A boundary representation";
    public override IGH_Goo Duplicate() => new GH_Brep((Brep)m_value?.Duplicate());
  }

  /// <summary>Wraps any object that has no goo of its own.</summary>
  public class GH_ObjectWrapper : GH_Goo<object>
  {
    public GH_ObjectWrapper() { }
    public GH_ObjectWrapper(object value) : base(value) { }
    public override bool IsValid => m_value != null;
    public override string TypeName => m_value == null ? "Null" : m_value.GetType().Name;
    public override string TypeDescription => "A wrapped object";
    public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
    public override bool CastFrom(object source) { m_value = Unwrap(source); return true; }
  }

}

namespace Grasshopper.Kernel
{
  using Grasshopper.Kernel.Types;

  /// <summary>The host's conversions: plain values into goo, canvas rectangles to whole numbers.</summary>
  public static class GH_Convert
  {
    public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);
    public static IGH_Goo ToGoo(object value)
    {
      switch (value)
      {
        case null: return null;
        case IGH_Goo g: return g;
        case double d: return new GH_Number(d);
        case float f: return new GH_Number(f);
        case int i: return new GH_Integer(i);
        case bool b: return new GH_Boolean(b);
        case string s: return new GH_String(s);
        case Color c: return new GH_Colour(c);
        case Point3d p: return new GH_Point(p);
        case Vector3d v: return new GH_Vector(v);
        case Line l: return new GH_Line(l);
        case Interval n: return new GH_Interval(n);
        case Polyline pl: return new GH_Curve(new PolylineCurve(pl));
        case Curve c: return new GH_Curve(c);
        case Surface sf: return new GH_Surface(sf);
        case Brep b: return new GH_Brep(b);
        case Mesh m: return new GH_Mesh(m);
      }
      return new GH_ObjectWrapper(value);
    }
  }
}
