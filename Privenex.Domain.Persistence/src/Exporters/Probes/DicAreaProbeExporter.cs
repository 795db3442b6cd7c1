/*
 * Exports a DIC area probe as one column group per reference point: point coordinates, then five
 * percent-strain scalars, then the two principal-strain vectors. The header side derives every
 * count from ReferenceProbe.ReferencePointCount, while the value side enumerates whatever the
 * computed probe returns. Each value sequence must therefore hold exactly that many entries, in
 * the same point order. The static helpers for scalar and vector columns are shared with other
 * exporters, such as ValsaBexoolProbeExporter for its direction vectors.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using GalriNor.Types.Geometry.Transforms;
using System;
using System.Collections.Generic;
using MapValueType = Privenex.Domain.Methods.Values.MapValueType;
using MapVectorType = Privenex.Domain.Methods.Values.MapVectorType;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    internal class DicAreaProbeExporter : FileProbeExporter<DicAreaProbe, IComputedDicAreaProbe>
    {
        public DicAreaProbeExporter(DicAreaProbe referenceProbe, Func<IFileWriter> textWriterFactory)
            : base(referenceProbe, textWriterFactory)
        {
            // Set in the constructor so the base class sees it before either export method is
            // called.
            ExportSingleComputedValues = false;
        }

        /// <summary>
        /// The header and value loops both iterate this sequence, so its order fixes the order of
        /// the scalar column groups, and reordering it changes both sides together.
        /// </summary>
        private static IEnumerable<MapValueType> GetExportedMapValueTypes()
        {
            yield return MapValueType.E1Percent;
            yield return MapValueType.E2Percent;
            yield return MapValueType.ExPercent;
            yield return MapValueType.EyPercent;
            yield return MapValueType.ExyPercent;
        }

        /// <summary>
        /// Plays the same role for the vector groups: the E1VecPercent columns for every point come
        /// before all of the E2VecPercent columns.
        /// </summary>
        private static IEnumerable<MapVectorType> GetExportedMapVectorTypes(bool is3dProbe)
        {
            yield return MapVectorType.E1VecPercent;
            yield return MapVectorType.E2VecPercent;
        }

        protected override void ExportProbeSpecificHeader()
        {
            PointProbeExporter.ExportPointsHeader(ReferenceProbe.ReferencePointCount, Writer, LengthUnitName, Is3dProbe);

            foreach (var mapValueType in GetExportedMapValueTypes())
            {
                // Percentage types get a "%" unit and any other type gets the probe's length unit.
                string unitName = DicAreaProbe.IsUnitPercentage(mapValueType) ? "%" : LengthUnitName;
                ExportDoublesHeader(ReferenceProbe.ReferencePointCount, mapValueType.ToString(), Writer, unitName);
            }
            foreach (var mapVectorType in GetExportedMapVectorTypes(Is3dProbe))
            {
                ExportVectorsHeader(ReferenceProbe.ReferencePointCount, mapVectorType.ToString(), Writer, LengthUnitName, Is3dProbe);
            }
        }

        /// <summary>
        /// Writes one column per point, e.g. prefix "E1Percent", count 3 gives E1Percent0, E1Percent1,
        /// E1Percent2.
        /// </summary>
        internal static void ExportDoublesHeader(
            int valueCount, string prefix, IFileWriter writer, string unitName)
        {
            // A zero or negative count writes no columns.
            for (int j = 0; j < valueCount; j++)
            {
                writer.WriteField(string.Format("{0}{1} [{2}]", prefix, j, unitName));
            }
        }

        /// <summary>
        /// Column names look like "E1VecPercentVec4.X [mm]" for prefix "E1VecPercent", index 4 and
        /// unit "mm".
        /// </summary>
        internal static void ExportVectorHeader(
            int i, string prefix, IFileWriter writer, string lengthUnitName, bool is3dProbe)
        {
            // X and Y are always written and Z only for 3D, matching ExportVectorValues field for
            // field.
            writer.WriteField(string.Format("{0}Vec{1}.X [{2}]", prefix, i, lengthUnitName));
            writer.WriteField(string.Format("{0}Vec{1}.Y [{2}]", prefix, i, lengthUnitName));
            if (is3dProbe)
                writer.WriteField(string.Format("{0}Vec{1}.Z [{2}]", prefix, i, lengthUnitName));
        }

        internal static void ExportVectorsHeader(
            int pointCount, string prefix, IFileWriter writer, string lengthUnitName, bool is3dProbe)
        {
            for (int i = 0; i < pointCount; i++)
            {
                ExportVectorHeader(i, prefix, writer, lengthUnitName, is3dProbe);
            }
        }

        protected override void ExportProbeSpecificValues(IComputedDicAreaProbe trackedProbe)
        {
            // Points come first, then scalars, then vectors, which is the same order the header
            // used.
            PointProbeExporter.ExportPointsValues(trackedProbe.TrackedPoints, Writer, Is3dProbe);

            foreach (var mapValueType in GetExportedMapValueTypes())
            {
                // Each call writes one field per point for that strain type; for example, three
                // points give three E1Percent values.
                ExportDoubleValues(trackedProbe.GetMapValues(mapValueType), Writer);
            }
            foreach (var mapVectorType in GetExportedMapVectorTypes(Is3dProbe))
            {
                ExportVectorsValues(trackedProbe.GetMapVectors(mapVectorType), Writer, Is3dProbe);
            }
        }

        internal static void ExportDoubleValues(IEnumerable<double?> values, IFileWriter writer)
        {
            foreach (var value in values)
            {
                writer.WriteField(value);
            }
        }

        /// <summary>
        /// A null vector still writes two or three null fields, so later columns do not shift.
        /// </summary>
        internal static void ExportVectorValues(Vector3D? vector, IFileWriter writer, bool is3dProbe)
        {
            writer.WriteField(vector?.X);
            writer.WriteField(vector?.Y);
            if (is3dProbe)
                writer.WriteField(vector?.Z);
        }

        /// <summary>
        /// Writes one vector per point, as consecutive X/Y(/Z) groups matching ExportVectorsHeader.
        /// </summary>
        internal static void ExportVectorsValues(IEnumerable<Vector3D?> vectors, IFileWriter writer, bool is3dProbe)
        {
            foreach (var vector in vectors)
            {
                ExportVectorValues(vector, writer, is3dProbe);
            }
        }
    }
}
