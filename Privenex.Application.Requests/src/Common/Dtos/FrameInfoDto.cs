/*
 * Mutable pair of a computed value's name and its value type.
 */
using Privenex.Application.Requests.Methods.Dtos;

namespace Privenex.Application.Requests.Common.Dtos
{
	public class FrameInfoDto
	{
		public string ValueName { get; set; }

		public ComputedValueTypeDto ValueType { get; set; }
	}
}
