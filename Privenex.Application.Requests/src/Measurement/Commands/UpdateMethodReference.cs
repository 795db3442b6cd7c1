/*
 * Method-specific request that gathers everything needed to update a method's reference: the
 * reference probes, the computation options, optional correspondence finder options, a display
 * coordinates mapper, and a flag that limits the update to position. The constructor throws
 * ArgumentNullException for a null method ID, probes, options or mapper. The correspondence finder
 * options are the only argument allowed to be null.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using GalriNor.Types.Calibration;

using MediatR;

using System;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateMethodReference : IMethodSpecificRequest
{
    public UpdateMethodReference(string associatedMethodId, ReferenceProbesDto referenceProbesDto,
	    MethodComputationOptionsDto computationOptions, CorrespondenceFinderOptionsDto? correspondenceFinderOptions,
	    IDisplayCoordinatesMapper coordinatesMapper, bool onlyPosition)
    {
	    MethodId = associatedMethodId ?? throw new ArgumentNullException(nameof(associatedMethodId));
	    ReferenceProbes = referenceProbesDto ?? throw new ArgumentNullException(nameof(referenceProbesDto));
	    MethodComputationOptions = computationOptions ?? throw new ArgumentNullException(nameof(computationOptions));
	    // This is the one reference argument stored without a null check, which matches its
	    // nullable type. Handlers reading CorrespondenceFinderOptions must therefore allow for
	    // null.
	    CorrespondenceFinderOptions = correspondenceFinderOptions;
	    CoordinatesMapper = coordinatesMapper ?? throw new ArgumentNullException(nameof(coordinatesMapper));
	    OnlyPosition = onlyPosition;
    }

	public string MethodId { get; }
    public ReferenceProbesDto ReferenceProbes { get; }
    public MethodComputationOptionsDto MethodComputationOptions { get; }
    public CorrespondenceFinderOptionsDto? CorrespondenceFinderOptions { get; }
    public IDisplayCoordinatesMapper CoordinatesMapper { get; }
    public bool OnlyPosition { get; }
}
