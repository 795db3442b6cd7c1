using System;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Produces uniformly distributed values in [<see cref="Min"/>, <see cref="Max"/>) from the shared
    /// thread-safe source.
    /// </summary>
    public class UniformRandomNumberGeneratorTs : IRandomNumberGenerator
    {
        public double Min { get; }
        public double Max { get; }

        public UniformRandomNumberGeneratorTs(double min, double max)
        {
            if (max < min)
            {
                throw new ArgumentOutOfRangeException(nameof(max));
            }

            Min = min;
            Max = max;
        }

        public double NextDouble() => Min + (Max - Min) * StaticRandomTs.NextDouble();
    }
}
