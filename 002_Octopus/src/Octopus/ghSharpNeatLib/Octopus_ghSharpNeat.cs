/*
 * Wraps NEAT genomes and their evolution settings as Grasshopper data types and canvas parameters,
 * and supplies helpers for the breeder component. GH_Network holds a NeatGenome and saves it in a
 * definition as two base64 strings of binary-serialized data: one for the genome and one for the
 * meshes in its phenotype list. Reading restores them in that order, through a binder that limits
 * which types may be rebuilt. GH_NeatParameters carries NeatParameters between components, and
 * Helper.MergeSettingsInput folds several of them into one. Helper.ReevalGenomeList feeds each
 * genome back through the breeder via an Iterator.Query to check its stored fitness.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.HTML;
using Rhino;
using Grasshopper;
using SharpNeatLib;
using SharpNeatLib.NeatGenome;
using SharpNeatLib.Evolution;

using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using GH_IO.Types;
using Rhino.Geometry;

namespace Octopus.ghSharpNeatLib
{

    #region helper
    /// <summary>
    /// Holds no state, so one instance can serve any number of calls.
    /// </summary>
    public class Helper
    {
        public Helper() { }

        /// <summary>
        /// Counts the genomes whose Fitness is at or below 0.0000002. For fitnesses 0, 0.5 and
        /// 0.0000001 the result is 2. An empty population gives 0.
        /// </summary>
        public int checkPopulationForLowFitnessIndividuals(Population pop)
        {
            int validIndividuals = 0;
            foreach (IGenome g in pop.GenomeList)
            {
                if (g.Fitness <= 0.0000002)
                    validIndividuals++;
            }
            return validIndividuals;
        }

        /// <summary>
        /// Builds one NeatParameters from many inputs in two passes. It starts from defaults, then
        /// takes a full base copy from a priority-0 input, then overlays selected fields from
        /// priority-1 inputs. Because the passes are separate, the order of the two kinds in the
        /// list does not matter.
        /// </summary>
        public NeatParameters MergeSettingsInput(List<GH_NeatParameters> neatParInput)
        {
            NeatParameters np = new NeatParameters();
            foreach (GH_NeatParameters ghNp in neatParInput)
            {
                // Each priority-0 input replaces the whole result through the copy constructor, so
                // the last one in the list wins. With none, the defaults stay.
                if (ghNp.Value.ghInputTypePriority == 0)
                    np = new NeatParameters(ghNp.Value);
            }
            foreach (GH_NeatParameters ghNp in neatParInput)
            {
                // A priority-1 input overrides only the fields listed below. Every other field
                // keeps its value from the base or the defaults. When there are several priority-1
                // inputs, later ones overwrite earlier ones field by field.
                if (ghNp.Value.ghInputTypePriority == 1)
                {
                    np.populationSize = ghNp.Value.populationSize;
                    np.targetSpeciesCountMax = ghNp.Value.targetSpeciesCountMax;
                    np.targetSpeciesCountMin = ghNp.Value.targetSpeciesCountMin;
                    np.noveltySearch = ghNp.Value.noveltySearch;
                    np.noveltyFixed = ghNp.Value.noveltyFixed;
                    np.noveltyFloat = ghNp.Value.noveltyFloat;
                    np.noveltyHistogram = ghNp.Value.noveltyHistogram;
                    np.multiobjective = ghNp.Value.multiobjective;
                    np.MOHypervolumeRanking = ghNp.Value.MOHypervolumeRanking;
                    // Takes a clone of the input's random generator rather than the input's own
                    // instance.
                    np.fastRandom = (MersenneTwisterFast)ghNp.Value.fastRandom.Clone();
                    
                    // file output settings put together with the CPPN-Params
                    np.recordHistoryMode = ghNp.Value.recordHistoryMode;
                    np.saveInterval = ghNp.Value.saveInterval;
                    np.recordFailedMode = ghNp.Value.recordFailedMode;

                    np.requiredFreeMemoryPercentage = ghNp.Value.requiredFreeMemoryPercentage;

                    np.resetComponentOnStart = ghNp.Value.resetComponentOnStart;

                }
            }
            return np;
        }

        /// <summary>
        /// Re-runs the parent breeder on every genome in order and checks the result against the
        /// fitness stored on it. Returns the index of the first genome that fails, or -1 when every
        /// genome matches.
        /// </summary>
        public int ReevalGenomeList(GenomeList gl, Iterator.Query q, Octopus_ANN_Breeder parent)
        {

            int returnVal = -1;
            GH_Network ghcppn = new GH_Network();

            for (int i = 0; i < gl.Count; i++)
            {

                NeatGenome g = (NeatGenome)gl[i];





                // A new wrapper for each genome is placed on input 0 of the query. Execute then
                // runs the parent component with it, and output 0 is read back as the fitness
                // list.
                ghcppn = new GH_Network(g);
                q.setData(0, ghcppn);
                parent.Execute(q);

                List<GH_Number> ghFitList = new List<GH_Number>();
                if (q.getDataList<GH_Number>(0, ghFitList))
                {
                    // Only the first output value is compared, with a tolerance above 1. For
                    // example, with a stored RealFitness of 10.0, a new value of 10.5 passes,
                    // while a new value of 12.0 returns i.
                    if (Math.Abs(ghFitList[0].Value - g.RealFitness) > 1.0000000000000001)
                    {
                        return i;
                    }

                }
                else
                {
                    // A genome whose run produces no readable fitness output is reported as a
                    // mismatch at its index.
                    return i;
                }


            }



            // Also returned for an empty list, since the loop never runs.
            return returnVal;
        }

        /// <summary>
        /// Pairs genomes across the two lists by GenomeId, checking every pair, and reports whether
        /// the paired fitnesses are equal. It returns false at the first pair that differs. Lists
        /// with no shared ids, or empty lists, give true.
        /// </summary>
        public bool compareTwoGenomeLists(GenomeList p1, GenomeList p2)
        {
            bool retVal = true;
            foreach (IGenome od in p1)
            {
                foreach (IGenome ad in p2)
                {
                    if (od.GenomeId == ad.GenomeId)
                    {
                        // Uses exact floating-point inequality, so even the smallest difference
                        // counts.
                        if (od.Fitness != ad.Fitness)
                        {
                            retVal = false;
                            return retVal;
                        }
                    }
                }
            }
            return retVal;
        }
    }
    #endregion helper

    #region GH_NeatParameters
    /// <summary>
    /// Grasshopper data wrapper that lets a NeatParameters value flow along wires between Octopus
    /// components.
    /// </summary>
    public class GH_NeatParameters : GH_Goo<NeatParameters>
    {
        #region csContructors
        public override bool IsValid
        {
            get { return true; }
        }

        public override string TypeDescription
        {
            get { return "contains a set of parameters for evolving CPPNs"; }
        }

        public override string TypeName
        {
            get { return "CPPN evolution parameters"; }
        }

        #endregion


        public GH_NeatParameters() : base()
        {


        }
        public GH_NeatParameters(GH_NeatParameters other) : base(other.Value)
        {


        }
        public GH_NeatParameters(NeatParameters gr) : base(gr)
        {

           
        }


        /// <summary>
        /// conversion from object               
        /// </summary>            
        public override bool CastFrom(object source)
        {
            // Conversion from any other object is refused, so only existing GH_NeatParameters
            // values can fill a parameter of this type.
            return false;
        }


        public override IGH_Goo Duplicate()
        {
            return new GH_NeatParameters(this);
        }

        
        public override IGH_GooProxy EmitProxy()
        {

            // The proxy gives the Grasshopper UI a handle on this value.
            return new GH_CppnParametersProxy(this);
        }

        public override bool Read(GH_IReader reader)
        {
           
            
            
            return false;
        }


        public override bool Write(GH_IWriter writer)
        {
            
            
            
            
            
            
            
            return false;
        }




        /// <summary>
        /// This method lets you define how the data should be visualized
        /// in the Param Viewer.      
        /// </summary>     
        public override string ToString()
        {

            
            

            
            return "Settings for Octopus Evolutionary Learning";
        }


        #region proxy

        public class GH_CppnParametersProxy : GH_GooProxy<GH_NeatParameters>
        {
            public GH_CppnParametersProxy(GH_NeatParameters Value) : base(Value) { }
        }

        #endregion



    }
    #endregion cppnParameters



    #region GH_BrainI
    /// <summary>
    /// Grasshopper data wrapper around a NeatGenome. Its Phenotype is expected to be a
    /// List&lt;object&gt; whose GH_Mesh entries are kept across save and load.
    /// </summary>
    public class GH_Network : GH_Goo<NeatGenome>
    {
        #region csContructors
        public override bool IsValid
        {
            get { return true; }
        }

        public override string TypeDescription
        {
            get { return "contains a Network (oEL)"; }
        }

        public override string TypeName
        {
            get { return "Network (oEL)"; }
        }

        #endregion


        public GH_Network() : base()
        {


        }
        public GH_Network(GH_Network other) : base(other.Value)
        {

 
        }
        public GH_Network(NeatGenome gr) : base(gr){
            
           
        }


        /// <summary>
        /// conversion from object               
        /// </summary>            
        public override bool CastFrom(object source)
        {
            return false;
        }


        public override IGH_Goo Duplicate()
        {
            return new GH_Network(this);
        }

        
        public override IGH_GooProxy EmitProxy()
        {

            return new GH_NeatGenomeProxy(this);
        }

        /// <summary>
        /// Restores the genome from "NeatGenome_binary", then appends meshes from
        /// "NeatGenomePhenoMeshes_binary". Both are base64 text holding BinaryFormatter output, as
        /// produced by Write. If a key is absent, that block is skipped.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            string neatGenomeContent = "";
            if (reader.TryGetString("NeatGenome_binary", ref neatGenomeContent))
            {
                IFormatter formatter = new BinaryFormatter();
                // The binder limits deserialization to the assemblies and types accepted by
                // NetworkBinder.
                formatter.Binder = new NetworkBinder();
                
                MemoryStream stream = new MemoryStream(Convert.FromBase64String(neatGenomeContent));
                try
                {
                    stream.Position = 0;
                    
                    Value =  formatter.Deserialize(stream) as NeatGenome;
                    
                        // The phenotype is replaced with a fresh empty list, so the mesh block
                        // below has a list to append to.
                        Value.Phenotype = new List<object>();
                    
                }
                catch (Exception e)
                {
                    // A failed deserialization is written to the Rhino command line and not
                    // rethrown, so reading carries on with the next key.
                    RhinoApp.WriteLine("Message:" + e.Message);
                    RhinoApp.WriteLine("Source:" + e.Source);
                    RhinoApp.WriteLine("InnerEx:" + e.InnerException);
                    RhinoApp.WriteLine("StackTr:" + e.StackTrace);
                }
            }

            string neatGenomeContent_pheno = "";
            if (reader.TryGetString("NeatGenomePhenoMeshes_binary", ref neatGenomeContent_pheno))
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Binder = new NetworkBinder();

                MemoryStream stream = new MemoryStream(Convert.FromBase64String(neatGenomeContent_pheno));
                try
                {
                    stream.Position = 0;

                    // Each stored mesh is wrapped in a GH_Mesh before being added, matching the
                    // form that Write filters for.
                    List<Mesh> phenoMeshes = formatter.Deserialize(stream) as List<Mesh>;
                    foreach (Mesh m in phenoMeshes)
                    {
                        ((List<object>)Value.Phenotype).Add(new GH_Mesh(m));
                    }

                    
                }
                catch (Exception e)
                {
                    RhinoApp.WriteLine("Message:" + e.Message);
                    RhinoApp.WriteLine("Source:" + e.Source);
                    RhinoApp.WriteLine("InnerEx:" + e.InnerException);
                    RhinoApp.WriteLine("StackTr:" + e.StackTrace);
                }
            }

            // Lets the base class read its own fields after the two custom keys.
            return base.Read(reader);
        }


        /// <summary>
        /// Type filter for BinaryFormatter. Every type named in the stream must come from the
        /// framework core library, the NEAT library, this plugin's assembly, or the assembly that
        /// defines Mesh.
        /// </summary>
        private sealed class NetworkBinder : SerializationBinder
        {
            private static readonly System.Reflection.Assembly[] allowed = new System.Reflection.Assembly[]
            {
                typeof(object).Assembly, typeof(NeatGenome).Assembly, typeof(GH_Network).Assembly, typeof(Mesh).Assembly
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type t = null;
                // Strips the assembly name down to its simple name, the text before the first
                // comma, so it can be compared with the allowed assemblies without regard to
                // version.
                string simpleName = new System.Reflection.AssemblyName(assemblyName).Name;
                foreach (System.Reflection.Assembly asm in allowed)
                {
                    // The first allowed assembly whose simple name matches is searched for the
                    // type; later matches are ignored.
                    if (t == null && asm.GetName().Name == simpleName)
                        t = asm.GetType(typeName, false);
                }
                if (t == null)
                    t = Type.GetType(typeName + ", " + assemblyName, false);
                if (t == null || !IsAllowed(t))
                    throw new SerializationException("Type not allowed: " + typeName);
                return t;
            }

            /// <summary>
            /// Checks a type recursively through array element types and generic arguments. For
            /// List&lt;Mesh&gt;, List comes from the core library and Mesh from an allowed
            /// assembly, so it passes. A list of a type from any other assembly fails.
            /// </summary>
            private static bool IsAllowed(Type t)
            {
                if (t.IsArray)
                    return IsAllowed(t.GetElementType());
                if (t.IsGenericType)
                {
                    foreach (Type a in t.GetGenericArguments())
                        if (!IsAllowed(a))
                            return false;
                }
                // Delegate types, the delegate serialization holder and anything in a
                // System.Security namespace are refused, even when their assembly is allowed.
                if (typeof(Delegate).IsAssignableFrom(t) || t.FullName == "System.DelegateSerializationHolder"
                    || (t.Namespace != null && t.Namespace.StartsWith("System.Security")))
                    return false;
                return Array.IndexOf(allowed, t.Assembly) >= 0;
            }
        }


        /// <summary>
        /// Stores the genome and its phenotype meshes as two base64 strings under the keys that
        /// Read expects, then lets the base class write its own fields. No binder is set here,
        /// because type filtering is applied only while reading.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            IFormatter formatter = new BinaryFormatter();
            
            MemoryStream stream = new MemoryStream();
            try
            {
                // If serialization throws, the error is logged and the stream may stay empty. In
                // that case an empty string is still written under the key.
                formatter.Serialize(stream, Value);
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine("Message:" + e.Message);
                RhinoApp.WriteLine("Source:" + e.Source);
                RhinoApp.WriteLine("InnerEx:" + e.InnerException);
                RhinoApp.WriteLine("StackTr:" + e.StackTrace);
            }
            string file = Convert.ToBase64String(stream.ToArray());
            if (file.Length == 0 || file == null || file.Trim() == "")
                RhinoApp.WriteLine("Error when saving a Network");
            writer.SetString("NeatGenome_binary", file);


            IFormatter formatter_pheno = new BinaryFormatter();

            MemoryStream stream_pheno = new MemoryStream();

            // Collects only GH_Mesh entries with a non-null mesh. Any other phenotype objects are
            // dropped, so after Read the phenotype holds meshes only.
            List<Mesh> phenoMeshes = new List<Mesh>();
            try
            {
                foreach (object o in (List<object>)Value.Phenotype)
                {
                    if (o is GH_Mesh)
                    {
                        GH_Mesh ghm = o as GH_Mesh;
                        if (ghm != null)
                        {
                            if (ghm.Value != null)
                            {
                                phenoMeshes.Add(ghm.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine("Message:" + e.Message);
                RhinoApp.WriteLine("Source:" + e.Source);
                RhinoApp.WriteLine("InnerEx:" + e.InnerException);
                RhinoApp.WriteLine("StackTr:" + e.StackTrace);
            }

            // The mesh list is serialized even when empty, so the key is always present for Read.
            formatter_pheno.Serialize(stream_pheno, phenoMeshes);
            string file_pheno = Convert.ToBase64String(stream_pheno.ToArray());
            if (file_pheno.Length == 0 || file_pheno == null || file_pheno.Trim() == "")
                RhinoApp.WriteLine("Error when saving a Network's Phenotype Meshes");
            writer.SetString("NeatGenomePhenoMeshes_binary", file_pheno);


            return base.Write(writer);
        }

        /// <summary>
        /// This method lets you define how the data should be visualized
        /// in the Param Viewer.      
        /// </summary>     
        public override string ToString()
        {


            // Describes the network by its input and output neuron counts, for example "Network
            // with 3 Input- and 1 Output Nodes".
            string strI = "Network with " +Value.InputNeuronCount + " Input- and " + Value.OutputNeuronCount + " Output Nodes";
            int stratoAge = Value.EvaluationCount;
            
            return strI;
        }

        #region proxy

        public class GH_NeatGenomeProxy : GH_GooProxy<GH_Network>
        {
            public GH_NeatGenomeProxy(GH_Network Value) : base(Value) { }
        }

        #endregion
    }
    #endregion CPPN

    #region GH_Param SctrTraitUpdate

    /// <summary>
    /// Provides a Grasshopper parameter for holding Network objects.
    /// </summary>
    public class Param_GH_Network : GH_PersistentParam<GH_Network>
    {
        #region csMethods

        /// <summary>
        /// The Guid object is a constant for specifying this parameter across all of Grasshopper, and perhaps even other Rhino PlugIns. 
        /// When Grasshopper reads a definition back into memory - and it has persistent parameters in it - Grasshopper will search 
        /// installed components for a matching Guid so it knows on which parameter the data should be loaded back into.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{E0118C54-6023-421B-9AAD-E75B1F81144D}"); }
        }

        // set the exposure of this node
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources._160107__40; }
        }

        /// <summary>
        /// Constructor of this class, this is the main method that has to be called for creating a new Param_GH_Network
        /// </summary>
        public Param_GH_Network()
            : base(new GH_InstanceDescription("Network (oEL)", "N (octEvoLEarn)", "Network (oEL)", "Octopus", "Evolutionary Learning"))
        { }

        /// <summary>
        /// Builds the HTML help page shown for this parameter in Grasshopper.
        /// </summary>
        protected override string HtmlHelp_Source()
        {
            Grasshopper.GUI.HTML.GH_HtmlFormatter formatter = new Grasshopper.GUI.HTML.GH_HtmlFormatter(this);
            formatter.Title = "Network - CPPN (Compositional Pattern Producing Network)";
            formatter.Description = "Is a class for wrapping a NeatGenome / CPPN as implemented in Alex Marlow's ES-HyperSharpNEAT";
            formatter.ContactURI = "contact@evolearn.example";
            formatter.AddRemark("", GH_HtmlFormatterPalette.Black, GH_HtmlFormatterPalette.Red);

            return formatter.HtmlFormat();
        }

        /// <summary>
        /// Create a new instance of this parameter, we need to define this method so the parameter can be dragged from the
        /// toolbar onto the canvas
        /// </summary>
        /// <returns>A new instance of GH_Network</returns>
        protected override GH_Network InstantiateT()
        {
            // Supplies an empty wrapper when the parameter needs a fresh instance, such as when it
            // is dragged onto the canvas.
            return new GH_Network();
        }

        protected override GH_Network PreferredCast(object data)
        {
            // No preferred conversion is offered, so data must arrive already as GH_Network.
            return null;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Network> values)
        {
            // Setting values by hand from the parameter's menu is cancelled; networks arrive
            // through wires or from a saved definition.
            return GH_GetterResult.cancel;
        }

               
        protected override GH_GetterResult Prompt_Singular(ref GH_Network value)
        {
            return GH_GetterResult.cancel;
        }
        #endregion
    }
    #endregion GH_Param SctrTraitUpdate


    #region GH_Svc Param
    /// <summary>
    /// Persistent canvas parameter that holds breeder settings for evolving networks.
    /// </summary>
    public class Param_GH_CppnParameter : GH_PersistentParam<GH_NeatParameters>
    {
        public override Guid ComponentGuid
        {
            get { return new Guid("{d4b2eb0d-ad3c-4348-b520-a6bca37925ca}"); }
        }

        // set the exposure of this node
        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps this parameter off the toolbar.
            get { return GH_Exposure.hidden; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources._160107__24; }
        }

        public Param_GH_CppnParameter()
            : base(new GH_InstanceDescription("Breeder Settings (oEL)", "BS (octopus Evolutionary Learning)", "Settings to evolve Networks with the Breeder", "Octopus", "Evolutionary Learning"))
        { }

        /// <summary>
        /// Builds the HTML help page shown for the settings parameter.
        /// </summary>
        protected override string HtmlHelp_Source()
        {
            Grasshopper.GUI.HTML.GH_HtmlFormatter formatter = new Grasshopper.GUI.HTML.GH_HtmlFormatter(this);
            formatter.Title = "Network (Compositional Pattern Producing Network) - evolution parameters";
            formatter.Description = "Is a class for wrapping a CPPN as implemented in Alex Marlow's ES-HyperSharpNEAT";
            formatter.ContactURI = "contact@evolearn.example";
            
            formatter.AddRemark("", GH_HtmlFormatterPalette.Black, GH_HtmlFormatterPalette.Red);

            

            return formatter.HtmlFormat();
        }


        protected override GH_NeatParameters InstantiateT()
        {
            // Supplies an empty settings wrapper when Grasshopper needs a new instance.
            return new GH_NeatParameters();
        }

        protected override GH_NeatParameters PreferredCast(object data)
        {
            // No preferred conversion, matching CastFrom on GH_NeatParameters, which also refuses
            // other objects.
            return null;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_NeatParameters> values)
        {
            // Manual entry is cancelled here as well, so settings come only from connected
            // components.
            return GH_GetterResult.cancel;
        }


        protected override GH_GetterResult Prompt_Singular(ref GH_NeatParameters value)
        {
            return GH_GetterResult.cancel;
        }
    }
    #endregion svcParam


}
