// Stand-in for the host's data trees (Grasshopper.Kernel.Data): paths and structures of goo, as the plug-ins call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
  public sealed class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
  {
    readonly int[] indices;
    public GH_Path() : this(0) { }
    public GH_Path(params int[] indices) { this.indices = (int[])indices.Clone(); }
    public GH_Path(GH_Path other) : this(other.indices) { }
    public int[] Indices => (int[])indices.Clone();
    public int Length => indices.Length;
    public int this[int index] => indices[index];
    public GH_Path AppendElement(int element) => new GH_Path(indices.Concat(new[] { element }).ToArray());
    public int CompareTo(GH_Path other)
    {
      for (int i = 0; i < Math.Min(indices.Length, other.indices.Length); i++)
        if (indices[i] != other.indices[i]) return indices[i].CompareTo(other.indices[i]);
      return indices.Length.CompareTo(other.indices.Length);
    }
    public bool Equals(GH_Path other) => other != null && indices.SequenceEqual(other.indices);
    public override bool Equals(object obj) => Equals(obj as GH_Path);
    public override int GetHashCode() => indices.Aggregate(17, (h, i) => h * 31 + i);
    public override string ToString() => "{" + string.Join(";", indices) + "}";
  }

  public interface IGH_Structure
  {
    IList<GH_Path> Paths { get; }
    int PathCount { get; }
    int DataCount { get; }
    IList get_Branch(GH_Path path);
    IList get_Branch(int index);
    IEnumerable<IGH_Goo> AllData(bool skipNulls);
    IEnumerable<IGH_Goo> AllGoo { get; }
    bool IsEmpty { get; }
    void Clear();
  }

  public enum GH_SimplificationMode { None, CollapseLeadingOverlaps, CollapseAllOverlaps, CollapseLowest }

  public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
  {
    readonly SortedList<GH_Path, List<T>> data = new SortedList<GH_Path, List<T>>();
    public GH_Structure() { }
    public GH_Structure(GH_Structure<T> other, bool shallowCopy)
    {
      foreach (var pair in other.data)
        data.Add(pair.Key, pair.Value.Select(g => shallowCopy || g == null ? g : (T)g.Duplicate()).ToList());
    }
    public IList<GH_Path> Paths => data.Keys;
    public IList<List<T>> Branches => data.Values;
    public int PathCount => data.Count;
    public int DataCount => data.Values.Sum(b => b.Count);
    public bool IsEmpty => DataCount == 0;
    public List<T> get_Branch(GH_Path path) => data.TryGetValue(path, out var b) ? b : null;
    public List<T> get_Branch(int index) => data.Values[index];
    public List<T> this[int index] => data.Values[index];
    public GH_Path get_Path(int index) => data.Keys[index];
    /// <summary>The item at an index of all items, in path order.</summary>
    public T get_DataItem(int index) => AllData(false).ElementAt(index);
    public T get_FirstItem(bool skipNulls) => AllData(skipNulls).FirstOrDefault();
    IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);
    IList IGH_Structure.get_Branch(int index) => get_Branch(index);
    IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Cast<IGH_Goo>();
    public bool PathExists(GH_Path path) => data.ContainsKey(path);
    public bool RemovePath(GH_Path path) => data.Remove(path);
    public List<T> EnsurePath(GH_Path path)
    {
      if (!data.TryGetValue(path, out var b)) data.Add(path, b = new List<T>());
      return b;
    }
    public List<T> EnsurePath(params int[] path) => EnsurePath(new GH_Path(path));
    public void Append(T item) => Append(item, data.Count == 0 ? new GH_Path(0) : data.Keys[data.Count - 1]);
    public void Append(T item, GH_Path path) => EnsurePath(path).Add(item);
    public void AppendRange(IEnumerable<T> items, GH_Path path) => EnsurePath(path).AddRange(items);
    /// <summary>Puts an item at an index of a branch, filling the branch with nulls up to it.</summary>
    public void Insert(T item, GH_Path path, int index)
    {
      var branch = EnsurePath(path);
      while (branch.Count <= index) branch.Add(default(T));
      branch[index] = item;
    }
    public void AppendRange(IEnumerable<T> items) => AppendRange(items, new GH_Path(0));
    public IEnumerable<T> AllData(bool skipNulls) => data.Values.SelectMany(b => b).Where(g => !skipNulls || g != null);
    public IEnumerable<IGH_Goo> AllGoo => AllData(false).Cast<IGH_Goo>();
    /// <summary>All items of all branches, in path order.</summary>
    public List<T> FlattenData() => AllData(false).ToList();
    public GH_Structure<T> Duplicate() => new GH_Structure<T>(this, false);
    /// <summary>All items in one branch (path {0} unless given).</summary>
    public void Flatten(GH_Path path = null)
    {
      var items = AllData(false).ToList();
      data.Clear();
      if (items.Count > 0) AppendRange(items, path ?? new GH_Path(0));
    }
    /// <summary>Drops the path elements that all paths share (leading overlaps), keeping at least one element.</summary>
    public bool Simplify(GH_SimplificationMode mode)
    {
      if (mode == GH_SimplificationMode.None || data.Count == 0) return false;
      int shared = 0;
      int shortest = data.Keys.Min(p => p.Length);
      while (shared < shortest - 1 && data.Keys.All(p => p[shared] == data.Keys[0][shared])) shared++;
      if (data.Count == 1) shared = Math.Max(0, data.Keys[0].Length - 1);
      if (shared == 0) return false;
      var old = data.ToList();
      data.Clear();
      foreach (var pair in old) EnsurePath(new GH_Path(pair.Key.Indices.Skip(shared).ToArray())).AddRange(pair.Value);
      return true;
    }
    public GH_Structure<T> ShallowDuplicate() => new GH_Structure<T>(this, true);
    public void Clear() => data.Clear();
    public IEnumerator<T> GetEnumerator() => AllData(false).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public override string ToString() => $"Tree ({PathCount} branches, {DataCount} items)";
  }
}
