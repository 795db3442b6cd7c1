/*
 * Modbus output settings that match the input form but have no register type: addresses, value
 * count, data type, endianness and connection.
 */
using System.Collections.Generic;

namespace Privenex.Application.Requests.Devices.Dtos
{
    public class ModbusOutputConfigurationDto : OutputDeviceConfigurationDto, IModbusConfigurationDto
    {
        public int DeviceAddress { get; set; }

        public int RegisterStartAddress { get; set; }

        public int ValueCount { get; set; }

        public ModbusDataTypeDto DataType { get; set; }

        public ModbusEndiannessDto Endianness { get; set; }

        public IConnectionOptionsDto ConnectionOptions { get; set; } = new ComPortDto();

        /// <summary>
        /// Starts as an empty list, and the COM port connection default likewise keeps a new
        /// instance free of nulls.
        /// </summary>
        public List<double> ValueMultiplicationFactors { get; set; } = new List<double>();
    }
}
