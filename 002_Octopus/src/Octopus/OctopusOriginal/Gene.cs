/*
 * Holds one serializable gene record: a numeric value with the parameter type, pool position, GUID
 * and display name that identify it. The full constructor fills these from its arguments, while
 * the parameterless one produces a placeholder whose -1 index and value stand for an unset gene.
 */
using System;
using System.Linq;
using SharpNeat.Phenomes;
using SharpNeat.Decoders;
using SharpNeat.Core;
using SharpNeat.Genomes.Neat;
using SharpNeat.DistanceMetrics;
using SharpNeat.SpeciationStrategies;
using SharpNeat.Loggers;
using SharpNeat.Utility;
using SharpNeat.EvolutionAlgorithms;
using SharpNeat.Genomes.HyperNeat;
using Rhino.Geometry;
using Rhino;
using System.Runtime.Serialization.Formatters.Binary;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper;
using GalapagosComponents;
using System.Drawing.Drawing2D;

namespace Octopus.OctopusOriginal
{
    [Serializable]
    public class Gene
    {
        public double value { get; set; }

        public ParamType ParamType { set; get; }
        public int PoolIndex { set; get; }

        public Guid ID { set; get; }

        public string Name { set; get; }

        public Gene(ParamType type, int PoolIndex_, Object pO, Guid id, string name, double from, double to, double val)
        {
            ParamType = type;
            // A negative PoolIndex_ is skipped, so PoolIndex keeps its default of 0 rather than
            // taking the negative value.
            if (PoolIndex_ >= 0) { PoolIndex = PoolIndex_; }
            ID = id; Name = name;
            value = val;
        }

        /// <summary>
        /// Placeholder state uses ParamType.Undefined, name "-", and -1 for both PoolIndex and
        /// value.
        /// </summary>
        public Gene()
        {
            ParamType = Octopus.OctopusOriginal.ParamType.Undefined;
            PoolIndex = -1;
            ID = new Guid();
            Name = "-";
            value = -1;
        }
    }
}
