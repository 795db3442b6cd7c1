/*
 * Names the byte orders a Modbus reading can use. Numbering starts at 1, so
 * default(ModbusEndiannessDto), which is 0, matches no member.
 */
using System.ComponentModel.DataAnnotations;

namespace Privenex.Application.Requests.Devices.Dtos;

public enum ModbusEndiannessDto
{
    [Display(Name = "Little Endian")]
    LittleEndian = 1,

    [Display(Name = "Big Endian")]
    BigEndian = 2,

    [Display(Name = "Little Endian Byte Swap")]
    LittleEndianByteSwap = 3,

    [Display(Name = "Big Endian Byte Swap")]
    BigEndianByteSwap = 4,
}
