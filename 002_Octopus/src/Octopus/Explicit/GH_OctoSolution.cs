/*
 * Wraps an OctoSolution as Grasshopper goo so it can pass between components and be saved in
 * documents. Write stores a Base64 string of BinaryFormatter output under the key
 * OctoSolution_bin. Read prefers that key and falls back to a DataContract XML string under
 * OctoSolution. Both then hand the reader or writer to the base class. Duplicate goes through the
 * copy constructor, which passes along the other wrapper's Value.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Grasshopper.Kernel.Types;

using GH_IO;
using GH_IO.Serialization;

namespace Octopus.Explicit
{
	public class GH_OctoSolution : Grasshopper.Kernel.Types.GH_Goo<OctoSolution>
	{
		#region amb_cons_and_fin
		public GH_OctoSolution()
		  : base()
		{
		}
		public GH_OctoSolution(GH_OctoSolution other)
		  : base(other.Value)
		{
		}

		public GH_OctoSolution(OctoSolution gr)
		  : base(gr)
		{
		}
		#endregion

		/// <summary>
		/// Rejects every source, so no other type converts into this wrapper.
		/// </summary>
		public override bool CastFrom(object source)
		{
			return false;
		}

		public override Grasshopper.Kernel.Types.IGH_Goo Duplicate()
		{
			return new GH_OctoSolution(this);
		}

		public override Grasshopper.Kernel.Types.IGH_GooProxy EmitProxy()
		{
			return new GH_OctoSolutionProxy(this);
		}

		public override bool IsValid
		{
			get
			{
				return true;
			}
		}

		public override string TypeDescription
		{
			get
			{
				return "represents a collection of parameter and objective values + metadata such as phenotype-objects";
			}
		}

		public override string TypeName
		{
			get
			{
				return "Octopus Solution";
			}
		}

		public override bool Read(GH_IReader reader)
		{
			string archive3 = "";
			// The binary key is checked first; if deserialization throws, the exception is
			// swallowed and Value keeps whatever it held before.
			if (reader.TryGetString("OctoSolution_bin", ref archive3))
			{
				// read the BINARY CONTENT
				IFormatter formatter = new BinaryFormatter();
				formatter.Binder = new Octopus.Utilities.NamespaceBinder("Octopus.Explicit");
				Stream stream = new MemoryStream(System.Convert.FromBase64String(archive3));
				try
				{
					Value = (OctoSolution)formatter.Deserialize(stream);
				}
				catch (Exception)
				{
				}
			}
			else if (reader.TryGetString("OctoSolution", ref archive3))
			{
				// Fallback for the XML form, read from the string's UTF-8 bytes; unlike the binary
				// branch, a failure here is not caught.
				DataContractSerializer dcs = new DataContractSerializer(typeof(OctoSolution));
				Stream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(archive3));
				Value = (OctoSolution)dcs.ReadObject(stream);
			}
			return base.Read(reader);
		}

		public override bool Write(GH_IWriter writer)
		{
			if (Value == null)
				return base.Write(writer);
			// The phenotype is written only when the solution asks for it (serializePhenotype).
			OctoSolution solution = Value;
			// The phenotype list is replaced on a clone, not on the held Value, so saving leaves
			// the live solution's phenotype in place.
			if (!solution.serializePhenotype)
			{
				solution = (OctoSolution)solution.Clone();
				solution.Phenotype = new System.Collections.Generic.List<object>();
			}
			IFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, solution);
			writer.SetString("OctoSolution_bin", System.Convert.ToBase64String(stream.ToArray()));
			return base.Write(writer);
		}


		public override string ToString()
		{
			return "Octopus Solution containing " + Value.Parameters.Count + " parameter values and " + Value.Objectives.Count + " objective values";
		}

		public class GH_OctoSolutionProxy : GH_GooProxy<GH_OctoSolution>
		{
			public GH_OctoSolutionProxy(GH_OctoSolution Value)
			  : base(Value)
			{
			}
		}
	}
}
