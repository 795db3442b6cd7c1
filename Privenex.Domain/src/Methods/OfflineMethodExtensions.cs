/*
 * Builds an OfflineMethod in the given record folder from a realtime method, reusing its config,
 * image setup and probes with a default RecordInfo. It copies the computed values, except
 * frame-info entries, along with the input values. Nothing is opened here; Initialize is still
 * needed before any frames can be read.
 */
using System.Linq;
using Privenex.Domain.Methods.Values;
using GalriNor.Common;
using Privenex.Domain.Measurement;

namespace Privenex.Domain.Methods
{
    public static class OfflineMethodExtensions
    {
        public static OfflineMethod ToShallowOfflineMethod(this RealtimeMethod source, string recordFolder)
        {
            var recordInfo = new RecordInfo();
            var destination = new OfflineMethod(recordFolder, source.MethodConfig, source.ImageSetup, source.Probes, recordInfo)
            {
                PreventSerialization = false,
            };

            // Frame-info entries are left out of the copy, and every other computed value is
            // carried over.
            var valuesToCopy = source.ComputedValues.Where(item => !item.Id.IsFrameInfo).ToList();
            destination.SetComputedValues(valuesToCopy);
            destination.SetInputValues(source.InputValues);

            return destination;
        }
    }
}
