using System;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Produces normally distributed values from the shared uniform source using the Box-Muller
    /// transform, keeping only the sine branch of each pair.
    /// </summary>
    public class NormalRandomNumberGeneratorTs : IRandomNumberGenerator
    {
        /// <summary>
        /// The 'mean' or average of the distribution of random values.
        /// In an unbounded distribution, this should be close to the average of all your generated values.
        /// </summary>
        public double Mean { get; }
        /// <summary>
        /// The 'standard deviation' of the distribution of random values.
        /// This indicates how close to the mean your results should cluster.
        /// Approximately 68% of your values will be between ( <see cref="Mean"/> - <see cref="StdDev"/> ) and ( <see cref="Mean"/> + <see cref="StdDev"/> )
        /// Approximately 95% of your values will be between ( <see cref="Mean"/> - 2 * <see cref="StdDev"/> ) and ( <see cref="Mean"/> + 2 * <see cref="StdDev"/> )
        /// </summary>
        public double StdDev { get; }

        public NormalRandomNumberGeneratorTs(double mean, double stdDev)
        {
            // A zero deviation is allowed and makes every call return exactly the mean.
            if (stdDev < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(stdDev));
            }

            Mean = mean;
            StdDev = stdDev;
        }

        public double NextDouble()
        {
            // Subtracting from 1 turns the [0,1) range into (0,1], so Math.Log never sees zero and
            // never yields infinity.
            var u1 = 1.0 - StaticRandomTs.NextDouble(); //uniform(0,1] random doubles
            var u2 = 1.0 - StaticRandomTs.NextDouble();
            var randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2); //random normal(0,1)
            return Mean + StdDev * randStdNormal;
        }
    }
}
