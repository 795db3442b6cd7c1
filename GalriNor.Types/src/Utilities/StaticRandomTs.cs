using System;

namespace GalriNor.Types.Utilities
{
    /// <summary>Thread-safe shared source of uniform random values in [0, 1).</summary>
    public static class StaticRandomTs
    {
        public static double NextDouble() => Random.Shared.NextDouble();
    }
}
