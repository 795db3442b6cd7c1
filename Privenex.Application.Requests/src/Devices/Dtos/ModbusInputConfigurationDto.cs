/*
 * Modbus input settings: device and start register addresses, value count, data type, endianness,
 * register type and connection.
 */
using System.Collections.Generic;

namespace Privenex.Application.Requests.Devices.Dtos
{
    public class ModbusInputConfigurationDto : InputDeviceConfigurationDto, IModbusConfigurationDto
    {
        public int DeviceAddress { get; set; }

        public int RegisterStartAddress { get; set; }

        public int ValueCount { get; set; }

        public ModbusDataTypeDto DataType { get; set; }

        public ModbusEndiannessDto Endianness { get; set; }

        public ModbusRegisterTypeDto RegisterType { get; set; }

        /// <summary>
        /// The default connection is a new COM port, and the factor list below starts empty, so
        /// neither is null on a fresh instance.
        /// </summary>
        public IConnectionOptionsDto ConnectionOptions { get; set; } = new ComPortDto();

        public List<double> ValueMultiplicationFactors { get; set; } = new List<double>();
    }
}
