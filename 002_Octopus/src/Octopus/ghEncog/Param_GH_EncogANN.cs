/*
 * Wraps an Encog BasicNetwork as Grasshopper data and provides the canvas parameters that carry it
 * and a settings object. GH_EncogANN saves the network by binary-serializing it into a Base64
 * string chunk. It loads it back from either a gzip-compressed byte chunk or that string chunk.
 * Every type named in the stored data is resolved through a binder that admits only Encog types
 * and a fixed set of core types. Param_GH_EncogANN and Param_GH_EncogSettings are persistent
 * parameters whose values arrive only through wires or saved documents, because their prompts
 * cancel and their preferred casts return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

using Grasshopper.Kernel.Types;
using Grasshopper.GUI.HTML;
using Rhino.Geometry;

using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using GH_IO.Serialization;

using System.IO;
using System.Security.Cryptography;
using System.Drawing;
using Grasshopper.Kernel.Data;

using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Grasshopper.GUI;
using Octopus.Properties;


using Encog.Neural.Networks;



#pragma warning disable 0108

namespace Octopus.ghEncog
{
    /// <summary>
    /// Grasshopper goo wrapper whose Value is the Encog network passed between components and
    /// stored in documents.
    /// </summary>
    public class GH_EncogANN : GH_Goo<BasicNetwork>
    {

    
      
        
        /// <summary>
        /// Reports valid whatever Value holds, including null.
        /// </summary>
        public override bool IsValid=> true;
        public override string TypeDescription => "Contains a trained Network (oSL)";
        public override string TypeName => "Network (oSL)";

        public GH_EncogANN() : base()
        {
        }
        /// <summary>
        /// Duplicate relies on this constructor, which hands the other instance's Value to the base
        /// constructor.
        /// </summary>
        public GH_EncogANN(GH_EncogANN other)
          : base(other.Value)
        {
        }
        public GH_EncogANN(BasicNetwork gr):base (gr)
        {
        }

       

        /// <summary>
        /// No source type converts into this wrapper, so a network can only come from another
        /// GH_EncogANN or from a saved document.
        /// </summary>
        public override bool CastFrom(object source)
        {
            return false;
        }
        public override IGH_Goo Duplicate()
        {
            return new GH_EncogANN(this);
        }
        public override IGH_GooProxy EmitProxy()
        {
            return new GH_EncogANNProxy(this);
        }
        /// <summary>
        /// Loads Value from whichever supported chunk exists, then lets the base class read its own
        /// fields.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            try
            {
                // The compressed chunk takes priority, and the string chunk is not consulted when
                // it exists. Any failure in this block, whether decompression, binding or the
                // cast, makes the read return false.
                if (reader.ChunkExists("GH_EncogANN_binaryCompressed"))
                {
                    byte[] rawBytes = reader.GetByteArray("GH_EncogANN_binaryCompressed");
                    var ms = new MemoryStream(Decompress(rawBytes));
                    var f = new BinaryFormatter();
                    f.Binder = new NetworkBinder();
                    this.Value = (BasicNetwork)f.Deserialize(ms);
                    ms.Close();
                    // Returns here so the string-chunk path below is skipped.
                    return base.Read(reader);
                }
            }
            catch
            {
                // the stored network cannot be read: the read fails
                return false;
            }

        

            string ttt = "";

            // Fallback path: the same Base64 string that Write produces, deserialized through the
            // same binder.
            if (reader.TryGetString("GH_EncogANN_binary", ref ttt))
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Binder = new NetworkBinder();
                System.IO.MemoryStream stream = new System.IO.MemoryStream(Convert.FromBase64String(ttt));


                

                try
                {

                    this.Value = (BasicNetwork)formatter.Deserialize(stream);
                    
                }
                catch (Exception)
                {
                    return false;
                }



            }




            // Reached with Value unchanged when neither chunk is present, or after a successful
            // string-chunk load.
            return base.Read(reader);
        }
        /// <summary>
        /// Always writes the uncompressed Base64 string chunk, which the fallback path of Read
        /// accepts.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {


            IFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();

            // If serialization throws, the exception is swallowed, and the string chunk is still
            // set from whatever bytes the stream holds at that point.
            try
            {
                formatter.Serialize(stream, this.Value);
            }
            catch (Exception)
            {
            }


            string tt = Convert.ToBase64String(stream.ToArray());
            writer.SetString("GH_EncogANN_binary", tt);


            return base.Write(writer);
        }

        /// <summary>
        /// Restricts deserialization to types loaded from the Encog assembly or the core library.
        /// Any other type name causes a SerializationException, which ends the read as a failure.
        /// </summary>
        private sealed class NetworkBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Compares by simple assembly name only, so version and culture in the stored name
                // do not affect the match.
                string simple = new System.Reflection.AssemblyName(assemblyName).Name;
                System.Reflection.Assembly encog = typeof(BasicNetwork).Assembly;
                Type t = null;
                if (simple == encog.GetName().Name) t = encog.GetType(typeName);
                else if (simple == typeof(object).Assembly.GetName().Name) t = typeof(object).Assembly.GetType(typeName);
                // Also throws when the name matched an allowed assembly but no such type exists
                // there.
                if (t == null || !IsAllowed(t, encog))
                    throw new SerializationException("Type not permitted in network data: " + typeName);
                return t;
            }

            /// <summary>
            /// Checks a type recursively. For example, List&lt;double[]&gt; passes because List is
            /// in System.Collections.Generic and its argument double[] reduces to double, which is
            /// primitive. Every generic argument must pass as well.
            /// </summary>
            private static bool IsAllowed(Type t, System.Reflection.Assembly encog)
            {
                if (t.IsArray) return IsAllowed(t.GetElementType(), encog);
                if (t.IsGenericType && !t.GetGenericArguments().All(a => IsAllowed(a, encog))) return false;
                if (t.Assembly == encog) return true;
                return t.IsPrimitive || t == typeof(string) || t == typeof(object) || t == typeof(decimal) || t == typeof(DateTime) || t.Namespace == "System.Collections.Generic";
            }
        }

        private byte[] Compress(byte[] raw)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(memory, System.IO.Compression.CompressionMode.Compress, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Inflates gzip data by copying 4096-byte blocks until Read returns zero, then returns
        /// everything collected.
        /// </summary>
        private byte[] Decompress(byte[] gzip)
        {
            using (System.IO.Compression.GZipStream stream = new System.IO.Compression.GZipStream(new MemoryStream(gzip), System.IO.Compression.CompressionMode.Decompress))
            {
                const int size = 4096;
                byte[] buffer = new byte[size];
                using (MemoryStream memory = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        count = stream.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }


        public override string ToString()
        {


            // Assumes one input and one output layer. With LayerCount 4 there are 2 hidden layers,
            // and the layer at index Math.Min(1, 2) = 1 is measured. If that layer's total count
            // is 11, the text reports (11 - 1) * 2 = 20 neurons. With LayerCount 2, the
            // hidden-layer factor is 0, so 0 neurons are reported.
            return "Network (octSupervLearn) with " + this.Value.InputCount + " Inputs, " + this.Value.OutputCount +" Outputs, " + (this.Value.LayerCount-2) + " Hidden Layers and " + ((this.Value.GetLayerTotalNeuronCount(Math.Min(1,this.Value.LayerCount-2))-1) * (this.Value.LayerCount-2)) + " Neurons";
        }

        /// <summary>
        /// Default proxy, which adds nothing to the base behaviour.
        /// </summary>
        public class GH_EncogANNProxy : GH_GooProxy<GH_EncogANN>
        {
            public GH_EncogANNProxy(GH_EncogANN Value)
              : base(Value)
            {
            }
        }
    }




    /// <summary>
    /// Parameter for settings objects. Its hidden exposure keeps it off the toolbar.
    /// </summary>
    public class Param_GH_EncogSettings : GH_PersistentParam<GH_EncogSettings>
    {
        /// <summary>
        /// Grasshopper identifies this parameter in saved documents by this GUID, so it has to stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{233D3CDD-E9B2-4B7A-B4C9-FAA2F6167869}");
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Resources._160107__26;

        public Param_GH_EncogSettings()
          : base(new GH_InstanceDescription( "Settings  (oSL)", "Settings (oSL)", "Settings (octopus Supervised Learning)", "Octopus", "Supervised Learning"))
        {
        }

        protected override string HtmlHelp_Source()
        {
            GH_HtmlFormatter ttt = new GH_HtmlFormatter(this);
            ttt.Title = "RPROP Supervised Learning Settings";
            ttt.Description = "To clean up the canvas";
            ttt.ContactURI = "contact@mail.example";

            ttt.AddRemark("");


            return ttt.HtmlFormat();
        }

        protected override GH_EncogSettings InstantiateT()
        {
            return new GH_EncogSettings();
        }
        /// <summary>
        /// Returning null means no automatic conversion from arbitrary input.
        /// </summary>
        protected override GH_EncogSettings PreferredCast(object data)
        {
            return null;
        }
        /// <summary>
        /// Cancelling both prompts means the user cannot set values manually from the parameter's
        /// menu.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_EncogSettings> values)
        {
            return GH_GetterResult.cancel;
        }
        protected override GH_GetterResult Prompt_Singular(ref GH_EncogSettings value)
        {
            return GH_GetterResult.cancel;
        }
    }



    /// <summary>
    /// Parameter that carries networks between components and persists them in the document through
    /// GH_EncogANN's Read and Write.
    /// </summary>
    public class Param_GH_EncogANN : GH_PersistentParam<GH_EncogANN>
    {
        public override Guid ComponentGuid => new Guid("{DCEDDE95-6CE6-4D36-8D28-55719D2DDD2F}");
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Resources._160107__38;

        public Param_GH_EncogANN()
          : base(new GH_InstanceDescription("Network (oSL)", "Network (octSupervLearn)", "Network of functions which can learn under supervised training", "Octopus", "Supervised Learning"))
        {
        }

        protected override string HtmlHelp_Source()
        {
            GH_HtmlFormatter ttt = new GH_HtmlFormatter(this);
            ttt.Title = "ANN in Encog format";
            ttt.Description = "Contains a trained ANN";
            ttt.ContactURI = "contact@mail.example";
            ttt.AddRemark("");


            return ttt.HtmlFormat();
        }

        protected override GH_EncogANN InstantiateT()
        {
            return new GH_EncogANN();
        }
        /// <summary>
        /// Null here leaves conversion of wired data to the base parameter logic and to
        /// GH_EncogANN.CastFrom, which accepts nothing.
        /// </summary>
        protected override GH_EncogANN PreferredCast(object data)
        {
            return null;
        }
        protected override GH_GetterResult Prompt_Plural(ref List<GH_EncogANN> values)
        {
            return GH_GetterResult.cancel;
        }
        /// <summary>
        /// As with the settings parameter, manual entry is declined, so networks must come from
        /// upstream components or saved data.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_EncogANN value)
        {
            return GH_GetterResult.cancel;
        }
    }
}
