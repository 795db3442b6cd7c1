/*
 * Design-time description with no probe data: ProbeId, ProbeDisplayName and UnitName start empty,
 * and CustomDescription has no setter or initializer, so it stays null.
 */
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Graph.ViewModels
{
	internal class DesignComputedValuesDescDto : IComputedValuesDescriptionDto
	{
		public ComputedValueTypeDto ValueType { get; set; }
		public string CustomDescription { get; }

		public string ProbeId { get; set; } = "";

		public string ProbeDisplayName { get; set; } = "";

		public string UnitName { get; } = "";
	}
}
