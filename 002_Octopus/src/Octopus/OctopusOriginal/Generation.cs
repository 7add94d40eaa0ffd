/*
 * Declares a serializable Generation type that has no fields, properties or methods, so an
 * instance carries no state and its constructor does nothing.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using SharpNeat.Decoders;
using SharpNeat.DistanceMetrics;
using SharpNeat.EvolutionAlgorithms;
using SharpNeat.Genomes.HyperNeat;
using SharpNeat.SpeciationStrategies;
using SharpNeat.Utility;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Encog.Neural.NEAT;
using Encog.Neural.RBF;
using Encog;
using Grasshopper.Kernel;
using Encog.Neural;
using Encog.Neural.Flat;
using Encog.Neural.Networks;
using Encog.Neural.Flat.NetworkTypes;
using Encog.Neural.Networks.Layers;
using Grasshopper.Kernel.Types;
using Encog.Neural.Networks.Structure;
using System.Security.Permissions;
using Grasshopper.Kernel.Parameters;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// Marked serializable, so instances can be written by the binary formatter imported above.
    /// </summary>
    [Serializable]
    public class Generation
    {
      

        public Generation()
        {
        }
    }

}
