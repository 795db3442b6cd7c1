/*
 * Names the two Modbus register kinds. With implicit numbering, Holding is 0 and Input is 1.
 */
using System.ComponentModel.DataAnnotations;

namespace Privenex.Application.Requests.Devices.Dtos;

public enum ModbusRegisterTypeDto
{
    [Display(Name = "Holding Registers")]
    Holding,

    [Display(Name = "Input Registers")]
    Input,
}
