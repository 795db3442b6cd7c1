/*
 * Synchron device: forwards Synchron commands to the shared serial path, stops active mode on
 * shutdown, and turns two kinds of unsolicited line into events.
 */
using System;
using System.Threading.Tasks;
using SyncApp.Domain.Commands.Synchron;
using SyncApp.Domain.Services.Connections;

namespace SyncApp.Domain.Devices
{
    public class SynchronDevice : DeviceBase
    {
        public const float MinOperationalFrequencyHz = 5.0f;
        public const float MaxOperationalFrequencyHz = 200.0f;

        public override DeviceType Type => DeviceType.Synchron;

        public event EventHandler<float>? FrequencyDetected;
        public event EventHandler? FrequencyOutOfRangeDetected;

        public SynchronDevice(SerialPortConnection connection) : base(connection)
        {
        }

        public Task ExecuteCommandAsync(ISynchronCommand command)
        {
            return base.ExecuteCommandAsync(command);
        }

        public override async Task ShutdownAsync()
        {
            await ExecuteCommandAsync(new StopActiveMode()).ConfigureAwait(false);
        }

        protected override void HandleDataReceived(object? sender, string notification)
        {
            switch (notification)
            {
                // This is an exact match only: the line carries no value and raises
                // FrequencyOutOfRangeDetected. Lines matching neither case are ignored.
                case "FLR <nok>":
                    FrequencyOutOfRangeDetected?.Invoke(this, EventArgs.Empty);
                    break;

                case string data when data.StartsWith("FREQ:"):
                    // Characters from index 6 on are parsed and the result is divided by 10. For
                    // example, "FREQ: 500" yields "500", which raises FrequencyDetected with 50.
                    // Lines whose value fails to parse are dropped.
                    string frequencyString = data[6..];

                    if (float.TryParse(frequencyString, out float frequencyHz))
                    {
                        FrequencyDetected?.Invoke(this, frequencyHz / 10f);
                    }

                    break;
            }
        }
    }
}
