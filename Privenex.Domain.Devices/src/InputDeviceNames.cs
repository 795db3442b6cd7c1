/*
 * Holds the fixed strings that key each input device registration, plus a way to enumerate all of
 * them.
 */
namespace Privenex.Domain.Devices
{
    public static class InputDeviceNames
    {
        public const string DigitalInput = "Digital Input";
        public const string AdvantechInput = "Analog Input";
        public const string MccInput = "MCC Analog Input";
        public const string PixConnect = "Optris PIX Connect";
        public const string Zp500N = "ZP-500N";
        public const string HeController = "HE Controller";
        public const string ModbusInput = "Modbus Input";
        public const string Epsilon3590Vhr = "Epsilon3590VHR";

        /// <summary>
        /// Builds a fresh array on every call, so callers may change it freely. A new constant
        /// appears here only if it is also added to this list.
        /// </summary>
        public static string[] GetAllNames()
        {
            return new[]
            {
                DigitalInput,
                AdvantechInput,
                MccInput,
                PixConnect,
                Zp500N,
                HeController,
                ModbusInput,
                Epsilon3590Vhr
            };
        }
    }
}
