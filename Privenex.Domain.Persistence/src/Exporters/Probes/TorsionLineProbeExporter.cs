/*
 * Exports torsion line probes as rows in which each point adds a group of columns: X, Y, Z only
 * for 3D probes, distance, and twist. Groups come in a fixed order: start point, end point, then
 * one group per inner point. The header counts the reference probe's inner points, while the value
 * rows count the tracked inner points, so these counts must match for the columns to stay aligned.
 */
using System ;
using Privenex.Domain.Persistence.Exporters.Probes.Common ;
using Privenex.Domain.Persistence.Exporters.Writers ;
using Privenex.Domain.Probes ;
using Privenex.Domain.Probes.Reference ;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    internal class TorsionLineProbeExporter : FileProbeExporter<TorsionLineProbe, IComputedTorsionLineProbe>
    {
        public TorsionLineProbeExporter(
            TorsionLineProbe referenceProbe ,
            Func<IFileWriter> textWriterFactory )
            : base( referenceProbe , textWriterFactory )
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            ExportTorsionPointHeader( Writer , "StartPt" , LengthUnitName , Is3dProbe ) ;
            ExportTorsionPointHeader( Writer , "EndPt" , LengthUnitName , Is3dProbe ) ;

            // Inner points are numbered from zero, so two inner points give the groups InnerPt0
            // and InnerPt1.
            for( int i = 0 ; i < ReferenceProbe.ReferenceInnerPoints.Count ; i++ )
            {
                ExportTorsionPointHeader( Writer , $"InnerPt{i}" , LengthUnitName , Is3dProbe ) ;
            }
        }

        protected override void ExportProbeSpecificValues( IComputedTorsionLineProbe trackedProbe )
        {
            var startPointDistanceComputedValue = trackedProbe.GetStartPointDistanceToFixtureComputedValue() ;
            var startPointTwistComputedValue = trackedProbe.GetStartPointTwistComputedValue() ;
            // If the tracked line is null, the coordinates are written as null fields, and the
            // group keeps its full width.
            ExportTorsionPointValues( Writer, trackedProbe.TrackedLine?.Pt0 , startPointDistanceComputedValue.Value , startPointTwistComputedValue.Value , Is3dProbe ) ;

            var endPointDistanceComputedValue = trackedProbe.GetEndPointDistanceToFixtureComputedValue() ;
            // The end point twist is read as the probe's current TwistDegrees value rather than
            // through a dedicated end-point getter.
            var endPointTwistComputedValue = trackedProbe.GetCurrentValue( Privenex.Domain.Methods.Values.ComputedValueType.TwistDegrees , false ) ;
            ExportTorsionPointValues( Writer, trackedProbe.TrackedLine?.Pt1 , endPointDistanceComputedValue.Value , endPointTwistComputedValue.Value , Is3dProbe ) ;

            var innerPointDistancesComputedValues = trackedProbe.GetInnerPointDistancesToFixtureComputedValues() ;
            var innerPointTwistsComputedValues = trackedProbe.GetInnerPointTwistsComputedValues() ;
            // The distance and twist lists are read with the same index i, so each needs at least
            // as many entries as there are tracked inner points.
            for( int i = 0 ; i < trackedProbe.TrackedInnerPoints.Count ; i++ )
            {
                ExportTorsionPointValues( Writer,trackedProbe.TrackedInnerPoints[i] , innerPointDistancesComputedValues[i].Value , innerPointTwistsComputedValues[i].Value , Is3dProbe ) ;
            }
        }

        private static void ExportTorsionPointHeader(
            IFileWriter writer ,
            string pointId ,
            string lengthUnitName ,
            bool is3dProbe )
        {
            writer.WriteField( $"{pointId}.X [{lengthUnitName}]" ) ;
            writer.WriteField( $"{pointId}.Y [{lengthUnitName}]" ) ;
            
            // The Z column exists only for 3D probes. ExportTorsionPointValues makes the same
            // check, which keeps the header and the rows in step.
            if( is3dProbe )
            {
                writer.WriteField( $"{pointId}.Z [{lengthUnitName}]" ) ;
            }

            writer.WriteField( $"{pointId}.Distance [{lengthUnitName}]" ) ;
            // Twist is always labelled in degrees, whatever the length unit is.
            writer.WriteField( $"{pointId}.Twist [°]" ) ;
        }

        private static void ExportTorsionPointValues(
            IFileWriter writer ,
            GalriNor.Types.Geometry.Point3D? point ,
            double? distanceWorld ,
            double? twistDegrees ,
            bool is3dProbe )
        {
            // A null point writes null fields instead of skipping them, so every point group keeps
            // the width its header gave it.
            writer.WriteField( point?.X ) ;
            writer.WriteField( point?.Y ) ;
            if( is3dProbe )
            {
                writer.WriteField( point?.Z ) ;
            }
            writer.WriteField( distanceWorld ) ;
            writer.WriteField( twistDegrees ) ;
        }
    }
}
