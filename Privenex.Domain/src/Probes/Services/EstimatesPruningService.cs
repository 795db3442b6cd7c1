/*
 * For each image, the code builds a circle-based coverage the size of that image's area of
 * interest and prunes the image's stereo estimates against it. It returns the surviving estimates
 * per image, in input order. The first overload wraps each raw estimate list in a KD-tree grid
 * searcher and hands off to the second overload. Estimate sources and areas of interest are paired
 * by index. Pruning changes the searchers in place before their contents are read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalriNor.Common.PointSearchers;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;

using JetBrains.Annotations;

namespace Privenex.Domain.Probes.Services
{
   public static class EstimatesPruningService
   {
      /// <summary>
      /// The coverage margin is this multiple of the template side; for example, a template side of
      /// 21 gives a margin of 63.
      /// </summary>
      private const int TemplateMultiplier = 3;

      [NotNull]
      public static List<IStereoEstimate>[] Prune( [NotNull] IReadOnlyList<IReadOnlyList<IStereoEstimate>> estimates,
                                                   [NotNull] IReadOnlyList<Rectangle2I> firstImageAoIs,
                                                   int templateSide )
      {
         // This is checked here because the Select call on the next line would otherwise fail with
         // an exception that names a different parameter.
         if ( estimates == null ) throw new ArgumentNullException( nameof(estimates) );
         return Prune( estimates.Select( items => new KdTreeDynamicGridSearcher<IStereoEstimate>( items ) ).ToArray(), firstImageAoIs, templateSide );
      }

      [NotNull]
      public static List<IStereoEstimate>[] Prune( [NotNull] IReadOnlyList<IDynamicGridSearcher<IStereoEstimate>> estimateProviders,
                                                   [NotNull] IReadOnlyList<Rectangle2I> firstImageAoIs,
                                                   int templateSide )
      {
         if ( estimateProviders   == null ) throw new ArgumentNullException( nameof(estimateProviders) );
         if ( firstImageAoIs == null ) throw new ArgumentNullException( nameof(firstImageAoIs) );
         // Sources and areas are paired by position, so a length mismatch would leave some image
         // without its area or its estimates.
         if ( estimateProviders.Count != firstImageAoIs.Count ) throw new ArgumentException( "The input collection has an unexpected length.", nameof(firstImageAoIs) );
         // One generator serves all images; only the size and margin passed to Compute change per
         // image.
         ICoverageGenerator coverageGenerator = CoverageGeneratorFactory.Create( CoverageGeneratorType.Circles );
         double             margin            = templateSide * TemplateMultiplier;
         var results = new List<IStereoEstimate>[ estimateProviders.Count ];
         for ( int i = 0; i < estimateProviders.Count; i++ )
         {
            IDynamicGridSearcher<IStereoEstimate> pointSearcher = estimateProviders[ i ];
            Rectangle2I                           areaOfInterest  = firstImageAoIs[ i ];
            // Only the width and height of the area of interest are passed on; its position is not
            // used for the coverage.
            var image1Size = new Rectangle2D(areaOfInterest.Width, areaOfInterest.Height);
            ICoverageResult                       coverageResult  = coverageGenerator.Compute( image1Size, margin );
            // The searcher is pruned in place, so GetAll on the next line returns only what
            // survived the coverage.
            pointSearcher.Prune( coverageResult );
            results[ i ] = pointSearcher.GetAll();
         }

         return results;
      }
   }
}
