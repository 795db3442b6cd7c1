/*
 * Reports disk and saving-buffer load, and derives how long the free space lasts at the current
 * data flow.
 */
using System;
using Privenex.Application.Requests.Measurement.Notifications;
using Utils.Common.Extensions;

namespace Privenex.Application.Requests.Measurement.Dtos
{
    public class HwResourcesUsageInfoDto
    {
        public double FreeSpaceGb { get; set; }
        public double DataFlowMbps { get; set; }
        /// <summary>
        /// Seconds = FreeSpaceGb converted from gigabytes to megabytes, divided by DataFlowMbps. A
        /// zero flow returns TimeSpan.Zero instead of dividing by zero, and a negative flow gives a
        /// negative span.
        /// </summary>
        public TimeSpan RemainingTime => DataFlowMbps == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(FreeSpaceGb.Convert(MemoryUnit.GigaByte, MemoryUnit.MegaByte) / DataFlowMbps);
        public DiskUsageStatus Status { get; set; }
        public double? CurrentRecordSizeGb { get; set; }
        public int SavingBufferPercentageLoad { get; set; }
        public int DroppedImageCount { get; set; }
    }
}
