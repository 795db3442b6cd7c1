/*
 * MediatR notification telling which computed value types are selected for a probe. The
 * constructor throws ArgumentNullException if either the probe id or the list is null, but it
 * accepts a list with no entries.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;
using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Measurement.Notifications
{
    public class ProbeComputedValueSelectionChanged : INotification
    {
        public ProbeComputedValueSelectionChanged(string probeId, IReadOnlyList<ComputedValueTypeDto> selectedValues)
        {
            ProbeId = probeId ?? throw new ArgumentNullException(nameof(probeId));
            SelectedValues = selectedValues ?? throw new ArgumentNullException(nameof(selectedValues));
        }

        public string ProbeId { get; }
        public IReadOnlyList<ComputedValueTypeDto> SelectedValues { get; }
    }
}
