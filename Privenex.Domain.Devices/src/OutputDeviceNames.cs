/*
 * Holds the fixed strings under which each output device is registered and looked up by name, plus
 * a way to list them all.
 */
namespace Privenex.Domain.Devices
{
    public static class OutputDeviceNames
    {
        public const string Advantech = "Advantech DAQ";
        public const string Mcc = "MCC DAQ";
        public const string HpVideo = "HP Video";
        public const string DoliOutput = "DOLI";
        public const string MercuryRt = "Mercury RT";
        public const string DigitalOutput = "Digital Output";
        public const string PrivenexApi = "Privenex API";
        public const string PulseGen = "PulseGen";
        public const string ModbusOutput = "Modbus Output";

        /// <summary>
        /// Returns a new array of all nine names in declaration order on each call. A constant
        /// added above must be added here as well, or it will be missing from the list.
        /// </summary>
        public static string[] GetAllNames()
        {
            return new[]
            {
                Advantech,
                Mcc,
                HpVideo,
                DoliOutput,
                MercuryRt,
                DigitalOutput,
                PrivenexApi,
                PulseGen,
                ModbusOutput
            };
        }
    }
}
