// Replacement for SharpNeatLib (not served): the random generator its callers name.
using System;

namespace SharpNeatLib
{
    /// <summary>What an evaluation records of a genome beside its fitness.</summary>
    [Serializable]
    public class BehaviorType
    {
        public double[] objectives;
        public System.Collections.Generic.List<double> behaviorList = new System.Collections.Generic.List<double>();
    }

    /// <summary>The Mersenne twister MT19937: 32-bit outputs with a period of 2^19937 - 1.</summary>
    [Serializable]
    public class MersenneTwisterFast : ICloneable
    {
        const int N = 624, M = 397;
        uint[] mt = new uint[N];
        int index;

        public MersenneTwisterFast() : this(Environment.TickCount) { }
        public MersenneTwisterFast(int seed) { SetSeed(seed); }

        public void SetSeed(int seed)
        {
            mt[0] = (uint)seed;
            for (int i = 1; i < N; i++) mt[i] = 1812433253u * (mt[i - 1] ^ (mt[i - 1] >> 30)) + (uint)i;
            index = N;
        }

        public uint NextUInt()
        {
            if (index >= N)
            {
                for (int i = 0; i < N; i++)
                {
                    uint y = (mt[i] & 0x80000000u) | (mt[(i + 1) % N] & 0x7fffffffu);
                    mt[i] = mt[(i + M) % N] ^ (y >> 1) ^ ((y & 1u) != 0 ? 0x9908b0dfu : 0u);
                }
                index = 0;
            }
            uint z = mt[index++];
            z ^= z >> 11;
            z ^= (z << 7) & 0x9d2c5680u;
            z ^= (z << 15) & 0xefc60000u;
            z ^= z >> 18;
            return z;
        }

        /// <summary>A double in [0, 1).</summary>
        public double NextDouble() => NextUInt() * (1.0 / 4294967296.0);
        /// <summary>An integer in [0, maxValue).</summary>
        public int Next(int maxValue) => (int)(NextDouble() * maxValue);
        public bool NextBoolean() => (NextUInt() & 1u) != 0;

        public object Clone()
        {
            var copy = (MersenneTwisterFast)MemberwiseClone();
            copy.mt = (uint[])mt.Clone();
            return copy;
        }
    }
}

// Namespaces of the library that the callers import and call nothing of.
namespace SharpNeatLib.Maths { internal static class NamespaceDeclaration { } }
namespace SharpNeatLib.MaxMin { internal static class NamespaceDeclaration { } }
// SharpNeat.Genomes.Neat, .Phenomes, .Core, .Decoders and the others below (the later library's namespaces) are imported by the project, which
// calls nothing of them.
namespace SharpNeat.Genomes.Neat { internal static class NamespaceDeclaration { } }
namespace SharpNeat.Phenomes { internal static class NamespaceDeclaration { } }
namespace SharpNeat.Core { internal static class NamespaceDeclaration { } }
namespace SharpNeat.Decoders { internal static class NamespaceDeclaration { } }
namespace SharpNeat.DistanceMetrics { internal static class NamespaceDeclaration { } }
namespace SharpNeat.EvolutionAlgorithms { internal static class NamespaceDeclaration { } }
namespace SharpNeat.Genomes.HyperNeat { internal static class NamespaceDeclaration { } }
namespace SharpNeat.Loggers { internal static class NamespaceDeclaration { } }
namespace SharpNeat.SpeciationStrategies { internal static class NamespaceDeclaration { } }
namespace SharpNeat.Utility { internal static class NamespaceDeclaration { } }
