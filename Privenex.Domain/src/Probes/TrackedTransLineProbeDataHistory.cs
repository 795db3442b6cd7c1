/*
 * Collects per-frame axial strain and average transverse strain from a probe and smooths each with
 * a running median over the probe's window. It records time-stamped median pairs once the axial
 * median reaches the lower threshold. Recording stops for good once a raw axial strain exceeds the
 * upper threshold. GetHistory returns the recorded entries up to a given time, so AddProbeValues
 * should be called in increasing time order.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;

using JetBrains.Annotations;

using MathNet.Numerics.Statistics;

using MoreLinq;

namespace Privenex.Domain.Probes
{
   /// <summary>
   /// Services computation of avg. trans axial/trans strain values for particular timestamps of both posen strain and
   /// avg. trans strain values
   /// </summary>
   internal class TrackedTransLineProbeDataHistory
   {
      public TrackedTransLineProbeDataHistory()
      {
      }

      [NotNull] public static readonly IReadOnlyCollection<ComputedValueType> RelatedValueTypes = new[] {ComputedValueType.PoissonsRatio};

      /// <summary>
      /// The raw series keep every value, nulls included, so that the last SmoothingWindowSize
      /// entries form the median window.
      /// </summary>
      [NotNull] private readonly List<double?>         _axialStrains        = new List<double?>();
      [NotNull] private readonly List<double?>         _averageTransStrains = new List<double?>();
      [NotNull] private readonly List<double>          _timeStampsSeconds   = new List<double>();
      [NotNull] private readonly List<double>          _axialStrainMedians  = new List<double>();
      [NotNull] private readonly List<double>          _transStrainMedians  = new List<double>();

      /// <summary>
      /// Once set, this stays set; nothing in this class clears it.
      /// </summary>
      private bool _upperStrainThresholdReached;

      [NotNull, ItemNotNull]
      public IReadOnlyList<double> TimeStampsSeconds
      {
         get => _timeStampsSeconds;
      }

      [NotNull, ItemNotNull]
      public IReadOnlyList<double> AxialStrainMedians
      {
         get => _axialStrainMedians;
      }

      [NotNull, ItemNotNull]
      public IReadOnlyList<double> TransStrainMedians
      {
         get => _transStrainMedians;
      }

      public void AddProbeValues([NotNull] IReadOnlyTrackedTransLineProbe probe)
      {
         double? timeStamp = probe.TimeStampSeconds;

         // Frames without a timestamp, and all frames after the upper threshold, leave even the
         // raw series untouched.
         if ( !timeStamp.HasValue || _upperStrainThresholdReached )
            return;

         double? rawStrain         = probe.GetCurrentTransLineValueInternal( ComputedValueType.StrainPercent,               false );
         double? rawTransStrain    = probe.GetCurrentTransLineValueInternal( ComputedValueType.AverageTransStrainPercent, false );
         _axialStrains.Add( rawStrain );
         _averageTransStrains.Add( rawTransStrain );

         double axialMedian = _axialStrains.TakeLast( probe.SmoothingWindowSize ).Median();
         double transMedian = _averageTransStrains.TakeLast( probe.SmoothingWindowSize ).Median();
         // The raw values were already appended, so a skipped frame still counts in later median
         // windows.
         if ( double.IsNaN( axialMedian ) || double.IsNaN( transMedian ) )
            return;

         // The upper threshold is checked against the raw value, not the median. Example: with an
         // upper threshold of 5, a raw value of -5.2 stops recording.
         if ( rawStrain.HasValue && System.Math.Abs( rawStrain.Value ) > probe.AdvancedValueUpperStrainThresholdPercent )
         {
            _upperStrainThresholdReached = true;
            return;
         }

         // Example: with a lower threshold of 0.1, an axial median of 0.08 is not recorded. The
         // three lists always grow together, so their indices stay aligned.
         if ( System.Math.Abs( axialMedian ) >= probe.AdvancedValueLowerStrainThresholdPercent )
         {
            _timeStampsSeconds.Add( timeStamp.Value );
            _axialStrainMedians.Add( axialMedian );
            _transStrainMedians.Add( transMedian );
         }
      }

      /// <summary>
      /// Returns new lists. Entries equal to maxTimestampSeconds are included, and the loop stops
      /// at the first later timestamp, which assumes timestamps ascend.
      /// </summary>
      public (List<double> timeStamps, List<double> axialStrainMedians, List<double> transStrainMedians) GetHistory( double maxTimestampSeconds )
      {
         List<double> timeStamps        = new List<double>();
         List<double> axialStrainMedians = new List<double>();
         List<double> transStrainMedians = new List<double>();

         for ( int i = 0; i < TimeStampsSeconds.Count; i++ )
         {
            if ( TimeStampsSeconds[ i ] > maxTimestampSeconds )
               break;
            timeStamps.Add( TimeStampsSeconds[ i ] );
            axialStrainMedians.Add( AxialStrainMedians[ i ] );
            transStrainMedians.Add( TransStrainMedians[ i ] );
         }

         return (timeStamps, axialStrainMedians, transStrainMedians);
      }
   }
}
