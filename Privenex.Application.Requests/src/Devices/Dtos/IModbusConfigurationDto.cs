using System.Collections.Generic;

namespace Privenex.Application.Requests.Devices.Dtos;

/// <summary>
/// Settings for one Modbus read.
/// </summary>
public interface IModbusConfigurationDto
{
    IConnectionOptionsDto? ConnectionOptions { get; set; }
    /// <summary>
    /// The slave or unit address on the bus.
    /// </summary>
    int DeviceAddress { get; set; }

    /// <summary>
    /// Starting register address (2-byte address).
    /// </summary>
    int RegisterStartAddress { get; set; }

    /// <summary>
    /// Number of values to read, each taking the size set by DataType. For example, 3 Float32
    /// values need 6 sixteen-bit registers.
    /// </summary>
    int ValueCount { get; set; }

    /// <summary>
    /// Scale factors applied to the values read.
    /// </summary>
    List<double> ValueMultiplicationFactors { get; set; }

    /// <summary>
    /// Specifies the data type of the Modbus register's return value.
    /// Defines how to interpret the register values:
    /// 
    /// - Int16: Signed 16-bit integer (2 bytes)
    /// - UInt16: Unsigned 16-bit integer (2 bytes)
    /// - Int32: Signed 32-bit integer (4 bytes)
    /// - UInt32: Unsigned 32-bit integer (4 bytes)
    /// - Int64: Signed 64-bit integer (8 bytes)
    /// - UInt64: Unsigned 64-bit integer (8 bytes)
    /// - Float32: 32-bit floating point (4 bytes)
    /// - Float64: 64-bit floating point (8 bytes)
    /// 
    /// When reading registers, the returned bytes are interpreted according to this type.
    /// </summary>
    ModbusDataTypeDto DataType { get; set; }
    /// <summary>
    /// How the bytes and words of a multi-register value are ordered before DataType decodes them.
    /// </summary>
    ModbusEndiannessDto Endianness { get; set; }
}
