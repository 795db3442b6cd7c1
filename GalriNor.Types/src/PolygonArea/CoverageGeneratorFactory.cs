/*
 * Maps a coverage type to a new generator instance. Circles and Squares each get their own
 * generator, and any other value throws ArgumentOutOfRangeException.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace GalriNor.Types.PolygonArea
{
    public static class CoverageGeneratorFactory
    {
        [SuppressMessage("ReSharper", "SwitchStatementMissingSomeCases")]
        public static ICoverageGenerator Create(CoverageGeneratorType type) => type switch
        {
            CoverageGeneratorType.Circles => new CircleCoverageGenerator(),
            CoverageGeneratorType.Squares => new SquareCoverageGenerator(),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
        };
    }
}
