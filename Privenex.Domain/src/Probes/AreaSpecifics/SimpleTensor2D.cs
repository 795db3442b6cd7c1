using GalriNor.Common.Deformations;

using JetBrains.Annotations;

namespace Privenex.Domain.Probes.AreaSpecifics
{
   /// <summary>
   /// This type is exposed externally from C-Privenex assemblies used for external plugins (dll projects).
   /// Therefore general GalriNor Geometry classes cannot be used and this type was created.
   /// </summary>
   public readonly struct SimpleTensor2D
   {
      private SimpleTensor2D( double xx, double xy, double yy )
      {
         Xx = xx;
         Xy = xy;
         Yy = yy;
      }

      public double Xx { get; }

      public double Xy { get; }

      public double Yy { get; }

      /// <summary>
      /// Converts fractional tensor components to percent, for example Exx 0.0125 becomes 1.25; a
      /// null input gives null.
      /// </summary>
      [Pure, CanBeNull]
      internal static SimpleTensor2D? CreatePercentNullableFrom( [CanBeNull] PlaneTensor2D? d )
      {
         return d is null ? null : new SimpleTensor2D( d.Value.Exx * 100, d.Value.Exy * 100, d.Value.Eyy * 100 );
      }
   }
}
