using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Devices.Dtos;

/// <summary>
/// Values are implicit, 0 to 7, so reordering changes their meaning. Modbus registers are 16 bits
/// wide, so a 16-bit type needs 1 register, a 32-bit type 2 and a 64-bit type 4.
/// </summary>
public enum ModbusDataTypeDto
{
    /// <summary>
    /// The value requested from the Modbus register is a 16-bit signed integer.
    /// </summary>
    Int16,

    /// <summary>
    /// The value requested from the Modbus register is a 16-bit unsigned integer.
    /// </summary>
    UInt16,

    /// <summary>
    /// The value requested from the Modbus register is a 32-bit signed integer.
    /// </summary>
    Int32,

    /// <summary>
    /// The value requested from the Modbus register is a 32-bit unsigned integer.
    /// </summary>
    UInt32,

    /// <summary>
    /// The value requested from the Modbus register is a 64-bit signed integer.
    /// </summary>
    Int64,

    /// <summary>
    /// The value requested from the Modbus register is a 64-bit unsigned integer.
    /// </summary>
    UInt64,

    /// <summary>
    /// The value requested from the Modbus register is a 32-bit floating-point number.
    /// </summary>
    Float32,

    /// <summary>
    /// The value requested from the Modbus register is a 64-bit floating-point number.
    /// </summary>
    Float64,
}
