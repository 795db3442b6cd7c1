/*
 * Shared behaviour of the wireless sync master and slave. It exposes wireless-sync queries
 * publicly, reads device info, and turns pulse-generation notifications from the serial line into
 * events. The two "CSP" lines must match exactly, while pulse info is recognised by its "CPI"
 * prefix.
 */
using System;
using System.Threading.Tasks;
using SyncApp.Domain.Commands.WirelessSync;
using SyncApp.Domain.Services.Connections;

namespace SyncApp.Domain.Devices
{
    public abstract class WirelessSyncDeviceBase : DeviceBase
    {
        public event EventHandler? PulseGenerationStarted;
        public event EventHandler? PulseGenerationStopped;
        public event EventHandler<(int TotalDurationMilliseconds, int SingleRunDurationMilliseconds, int RunsCount)>? PulseInfoNotification;

        protected WirelessSyncDeviceBase(SerialPortConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// Hides the protected base method behind a public one that accepts only wireless-sync
        /// queries.
        /// </summary>
        public new Task<string> ExecuteQueryAsync<T>(IWirelessSyncQuery<T> query)
        {
            return base.ExecuteQueryAsync(query);
        }

        public async Task<string> QueryDeviceInfoAsync()
        {
            var query = new QueryDeviceInfo();
            return await ExecuteQueryAsync(query).ConfigureAwait(false);
        }

        protected override void HandleDataReceived(object? sender, string notification)
        {
            switch (notification)
            {
                case "CSP <start>":
                    PulseGenerationStarted?.Invoke(this, EventArgs.Empty);
                    break;

                case "CSP <done>":
                    PulseGenerationStopped?.Invoke(this, EventArgs.Empty);
                    break;

                case string data when data.StartsWith("CPI"):
                    // Skips the "CPI" prefix plus one separator character, then expects three
                    // '|'-separated integers. For example, "CPI 6000|2000|3" raises
                    // PulseInfoNotification with (6000, 2000, 3). A wrong field count or a
                    // non-numeric field drops the line without any event.
                    string durationsString = data[4..];
                    var splitDurations = durationsString.Split('|');

                    if (splitDurations.Length == 3 &&
                        int.TryParse(splitDurations[0], out int totalDurationMilliseconds) &&
                        int.TryParse(splitDurations[1], out int singleRunDurationMilliseconds) &&
                        int.TryParse(splitDurations[2], out int runsCount))
                    {
                        PulseInfoNotification?.Invoke(this, (totalDurationMilliseconds, singleRunDurationMilliseconds, runsCount));
                    }
                    break;
            }
        }
    }
}
