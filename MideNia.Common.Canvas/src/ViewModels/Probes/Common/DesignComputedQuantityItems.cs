/*
 * A fixed sample list of three computed quantity items, each built in the constructor from a value
 * type, a display name and a unit string; the first item's unit is empty.
 */
using System.Collections.Generic;

using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Options;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common
{
	internal class DesignComputedQuantityItems : List<ComputedQuantityItem>
	{
		public DesignComputedQuantityItems()
		{
			Add(new ComputedQuantityItem(ComputedValueTypeDto.FrameId, "Dog Count", ""));
			Add(new ComputedQuantityItem(ComputedValueTypeDto.AreaAvgExPercent, "Cat Tail Length", "inch"));
			Add(new ComputedQuantityItem(ComputedValueTypeDto.VelocityZ, "Rhino Weight", "kg"));
		}
	}
}
