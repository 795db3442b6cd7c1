/*
 * Configures one computed value of a probe: its type, input device and channel, averaging time,
 * threshold and condition, unit, description, tare settings and a list of outputs. The category
 * flags are worked out from ComputedValueType on each read.
 */
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos;

public class ValueConfigDto
{
	public string ProbeId { get; set; }
	public ComputedValueTypeDto ComputedValueType { get; set; }

	// Derived categories of value types
	public bool IsProbeValue =>
		!IsFrameInfo && !IsInputValue && !IsCustomValue;

	/// <summary>
	/// Frame info, input value and custom value each test different enum values, so at most one of
	/// them is true; IsProbeValue is true for every other type.
	/// </summary>
	public bool IsFrameInfo =>
		ComputedValueType == ComputedValueTypeDto.FrameId ||
		ComputedValueType == ComputedValueTypeDto.AbsoluteFrameTimeStampSeconds ||
		ComputedValueType == ComputedValueTypeDto.RelativeFrameTimeStampSeconds;

	public bool IsInputValue =>
		ComputedValueType == ComputedValueTypeDto.InputValue;

	public bool IsCustomValue =>
		ComputedValueType == ComputedValueTypeDto.CustomValue;

	public string InputDeviceName { get; set; }
	public string InputChannelName { get; set; }
	public decimal AveragingSec { get; set; }
	public decimal ThresholdValue { get; set; }
	public ThresholdConditionTypeDto ThresholdCondition { get; set; }

	/// <summary>
	/// Get-only and created with the object, so outputs are added to this list, not replaced by
	/// assigning a new one.
	/// </summary>
	public IList<OutputConfigDto> Outputs { get; } = new List<OutputConfigDto>();

	public string UnitName { get; set; }

	public string CustomDescription { get; set; }

	public double TareValue { get; set; }
	public bool TareAtStart { get; set; }
}
