/*
 * Exposes one entry of a Modbus DTO's multiplication factor list by index, reading and writing the
 * list in place so edits land directly in that DTO.
 */
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Devices.Dtos;

namespace MideNia.Outputs.ViewModels
{
    public class ModbusValueConfigurationViewModel
    {
        private readonly IModbusConfigurationDto _dto;

        public ModbusValueConfigurationViewModel(IModbusConfigurationDto dto, int valueIndex)
        {
            _dto = dto;
            ValueIndex = valueIndex;
        }

        public int ValueIndex { get; }

        public double MultiplicationFactor
        {
            // ValueIndex must stay below the list's count.
            get => _dto.ValueMultiplicationFactors[ValueIndex];
            set => _dto.ValueMultiplicationFactors[ValueIndex] = value;
        }
    }
}
