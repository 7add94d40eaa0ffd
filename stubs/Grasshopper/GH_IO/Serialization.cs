// Stand-in for the host's GH_IO library (GH_IO, GH_IO.Serialization): chunks of named items that objects write and
// read, and the archive that holds a document's chunks in a file (here a BinaryFormatter stream).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace GH_IO.Serialization
{
  public interface GH_IReader
  {
    string Name { get; }
    bool ItemExists(string name);
    bool ItemExists(string name, int index);
    bool ChunkExists(string name);
    bool ChunkExists(string name, int index);
    GH_IReader FindChunk(string name);
    GH_IReader FindChunk(string name, int index);
    bool GetBoolean(string name);
    int GetInt32(string name);
    double GetDouble(string name);
    double GetDouble(string name, int index);
    string GetString(string name);
    string GetString(string name, int index);
    Guid GetGuid(string name);
    Guid GetGuid(string name, int index);
    byte[] GetByteArray(string name);
    byte[] GetByteArray(string name, int index);
    bool TryGetBoolean(string name, ref bool value);
    bool TryGetInt32(string name, ref int value);
    bool TryGetDouble(string name, ref double value);
    bool TryGetString(string name, ref string value);
  }

  public interface GH_IWriter
  {
    string Name { get; }
    void SetBoolean(string name, bool value);
    void SetInt32(string name, int value);
    void SetDouble(string name, double value);
    void SetDouble(string name, int index, double value);
    void SetString(string name, string value);
    void SetString(string name, int index, string value);
    void SetGuid(string name, Guid value);
    void SetGuid(string name, int index, Guid value);
    bool RemoveItem(string name);
    void SetByteArray(string name, byte[] value);
    void SetByteArray(string name, int index, byte[] value);
    GH_IWriter CreateChunk(string name);
    GH_IWriter CreateChunk(string name, int index);
  }

  /// <summary>A chunk: named items and named (optionally indexed) sub-chunks.</summary>
  [Serializable]
  public class GH_Chunk : GH_IReader, GH_IWriter
  {
    readonly Dictionary<string, object> items = new Dictionary<string, object>();
    readonly Dictionary<string, GH_Chunk> chunks = new Dictionary<string, GH_Chunk>();
    public GH_Chunk(string name) { Name = name; }
    public string Name { get; }

    static string Key(string name, int index) => name + "\u0000" + index;

    public void SetBoolean(string name, bool value) => items[name] = value;
    public void SetInt32(string name, int value) => items[name] = value;
    public void SetDouble(string name, double value) => items[name] = value;
    public void SetDouble(string name, int index, double value) => items[Key(name, index)] = value;
    public void SetString(string name, string value) => items[name] = value;
    public void SetString(string name, int index, string value) => items[Key(name, index)] = value;
    public void SetByteArray(string name, byte[] value) => items[name] = value;
    public void SetByteArray(string name, int index, byte[] value) => items[Key(name, index)] = value;
    public void SetGuid(string name, Guid value) => items[name] = value;
    public void SetGuid(string name, int index, Guid value) => items[Key(name, index)] = value;
    public bool RemoveItem(string name) => items.Remove(name);
    public GH_IWriter CreateChunk(string name) => chunks[name] = new GH_Chunk(name);
    public GH_IWriter CreateChunk(string name, int index) => chunks[Key(name, index)] = new GH_Chunk(name);

    public bool ItemExists(string name) => items.ContainsKey(name);
    public bool ItemExists(string name, int index) => items.ContainsKey(Key(name, index));
    public bool ChunkExists(string name) => chunks.ContainsKey(name);
    public bool ChunkExists(string name, int index) => chunks.ContainsKey(Key(name, index));
    public GH_IReader FindChunk(string name) => chunks.TryGetValue(name, out var c) ? c : null;
    public GH_IReader FindChunk(string name, int index) => chunks.TryGetValue(Key(name, index), out var c) ? c : null;

    T Get<T>(string key)
    {
      if (!items.TryGetValue(key, out var v)) throw new KeyNotFoundException($"item '{key.Replace('\u0000', ':')}' not found in chunk '{Name}'");
      return (T)v;
    }
    bool TryGet<T>(string key, ref T value)
    {
      if (!items.TryGetValue(key, out var v) || !(v is T t)) return false;
      value = t;
      return true;
    }
    public bool GetBoolean(string name) => Get<bool>(name);
    public int GetInt32(string name) => Get<int>(name);
    public double GetDouble(string name) => Get<double>(name);
    public double GetDouble(string name, int index) => Get<double>(Key(name, index));
    public string GetString(string name) => Get<string>(name);
    public string GetString(string name, int index) => Get<string>(Key(name, index));
    public byte[] GetByteArray(string name) => Get<byte[]>(name);
    public byte[] GetByteArray(string name, int index) => Get<byte[]>(Key(name, index));
    public Guid GetGuid(string name) => Get<Guid>(name);
    public Guid GetGuid(string name, int index) => Get<Guid>(Key(name, index));
    public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
    public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
    public bool TryGetDouble(string name, ref double value) => TryGet(name, ref value);
    public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
  }

  /// <summary>Something that writes itself into a chunk and reads itself back.</summary>
  public interface GH_ISerializable
  {
    bool Write(GH_IWriter writer);
    bool Read(GH_IReader reader);
  }

  /// <summary>The host's archive: a root chunk holding named objects, stored in a file.</summary>
  public class GH_Archive
  {
    GH_Chunk root = new GH_Chunk("Archive");
    public GH_IWriter CreateTopLevelNode(string name) => root.CreateChunk(name);
    public GH_IReader GetRootNode => root;
    public byte[] Serialize_Binary()
    {
      using (var stream = new MemoryStream()) { new BinaryFormatter().Serialize(stream, root); return stream.ToArray(); }
    }
    public bool Deserialize_Binary(byte[] data)
    {
      using (var stream = new MemoryStream(data)) root = (GH_Chunk)new BinaryFormatter().Deserialize(stream);
      return true;
    }
    /// <summary>The text form of the archive: here the binary form in base 64 inside one element.</summary>
    public string Serialize_Xml() => "<Archive>" + Convert.ToBase64String(Serialize_Binary()) + "</Archive>";
    public bool Deserialize_Xml(string xml) => Deserialize_Binary(Convert.FromBase64String(xml.Replace("<Archive>", "").Replace("</Archive>", "")));
    public bool AppendObject(GH_ISerializable obj, string name) => obj.Write(root.CreateChunk(name));
    public bool ExtractObject(GH_ISerializable obj, string name)
    {
      var chunk = root.FindChunk(name);
      return chunk != null && obj.Read(chunk);
    }
    public bool WriteToFile(string path, bool overwrite, bool createBackup)
    {
      if (File.Exists(path) && !overwrite) return false;
      using (var stream = File.Create(path)) new BinaryFormatter().Serialize(stream, root);
      return true;
    }
    public bool ReadFromFile(string path)
    {
      using (var stream = File.OpenRead(path)) root = (GH_Chunk)new BinaryFormatter().Deserialize(stream);
      return true;
    }
  }
}

// The namespace GH_IO itself is imported by the plug-ins for its serialization types.
namespace GH_IO { internal static class NamespaceDeclaration { } }
