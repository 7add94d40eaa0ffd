// Replacement for the KDTreeDLL library (not served): only the members the project calls. A k-d tree of points
// with a value each; nearest(key, n) gives the values of the n nearest points by Euclidean distance, nearest first.
using System;
using System.Collections.Generic;

namespace KDTreeDLL
{
  /// <summary>Thrown when a key is inserted a second time.</summary>
  public class KeyDuplicateException : Exception
  {
    public KeyDuplicateException() : base("Key already in tree") { }
  }

  /// <summary>Thrown when a key has the wrong number of dimensions.</summary>
  public class KeySizeException : Exception
  {
    public KeySizeException() : base("Key size does not match the tree's dimension") { }
  }

  public class KDTree
  {
    class Node
    {
      public double[] Key;
      public object Value;
      public Node Low, High;
    }

    readonly int k;
    Node root;
    int count;

    public KDTree(int k) { this.k = k; }

    public void insert(double[] key, object value)
    {
      if (key.Length != k) throw new KeySizeException();
      var node = new Node { Key = (double[])key.Clone(), Value = value };
      if (root == null) { root = node; count++; return; }
      var current = root;
      for (int depth = 0; ; depth++)
      {
        if (Same(current.Key, key)) throw new KeyDuplicateException();
        int axis = depth % k;
        ref Node next = ref key[axis] < current.Key[axis] ? ref current.Low : ref current.High;
        if (next == null) { next = node; count++; return; }
        current = next;
      }
    }

    /// <summary>The values of the n points nearest to key, nearest first.</summary>
    public object[] nearest(double[] key, int n)
    {
      if (key.Length != k) throw new KeySizeException();
      if (n < 0 || n > count) throw new ArgumentException("Number of neighbors cannot be negative or greater than number of nodes");
      var best = new List<KeyValuePair<double, Node>>();
      Search(root, key, n, 0, best);
      var result = new object[best.Count];
      for (int i = 0; i < best.Count; i++) result[i] = best[i].Value.Value;
      return result;
    }

    void Search(Node node, double[] key, int n, int depth, List<KeyValuePair<double, Node>> best)
    {
      if (node == null || n == 0) return;
      double d = 0;
      for (int i = 0; i < k; i++) d += (node.Key[i] - key[i]) * (node.Key[i] - key[i]);
      if (best.Count < n || d < best[best.Count - 1].Key)
      {
        int at = best.FindIndex(p => p.Key > d);
        best.Insert(at < 0 ? best.Count : at, new KeyValuePair<double, Node>(d, node));
        if (best.Count > n) best.RemoveAt(best.Count - 1);
      }
      int axis = depth % k;
      double diff = key[axis] - node.Key[axis];
      Search(diff < 0 ? node.Low : node.High, key, n, depth + 1, best);
      if (best.Count < n || diff * diff < best[best.Count - 1].Key)
        Search(diff < 0 ? node.High : node.Low, key, n, depth + 1, best);
    }

    static bool Same(double[] a, double[] b)
    {
      for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
      return true;
    }
  }
}
