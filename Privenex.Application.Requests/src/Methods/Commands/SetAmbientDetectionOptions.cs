/*
 * Command that applies new ambient detection options; the dto is required and is kept by
 * reference.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands
{
	public class SetAmbientDetectionOptions : IRequest
	{
		public SetAmbientDetectionOptions(AmbientDetectionOptionsDto ambientDetectionOptions)
			=> AmbientDetectionOptions = ambientDetectionOptions ?? throw new ArgumentNullException(nameof(ambientDetectionOptions));

		#region Properties

		public AmbientDetectionOptionsDto AmbientDetectionOptions { get; }

		#endregion
	}
}
